/*
 * Sends a text string to another window with the Win32 WM_COPYDATA message. The target window is
 * found by title, by a Process object, or by process name. Each path fills a CopyDataStruct with
 * the string, marshalled as ANSI LPStr, plus its byte count, then calls the user32 SendMessage.
 * That call does not return until the receiving window has processed the message. For a Process
 * target, GetCurrentWindowHandle enumerates top-level windows and stores the first parentless
 * window of that process in the static processWnd table. A cached handle is reused while IsWindow
 * still reports it valid.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;

namespace PrepareLesson.Core
{
    public class MessageHelper
    {
        /// <summary>
        /// Field order and types follow the Win32 COPYDATASTRUCT layout that WM_COPYDATA expects.
        /// lpData is marshalled as a null-terminated ANSI string.
        /// </summary>
        public struct CopyDataStruct
        {

            public IntPtr dwData;

            public int cbData;

            [MarshalAs(UnmanagedType.LPStr)]

            public string lpData;

        }

        [DllImport("User32.dll")]

        private static extern int SendMessage(
            IntPtr hWnd, // 信息发往的窗口的句柄 

            int Msg,  // 消息体 

            int wParam,  // 其特定于消息的信息

            ref CopyDataStruct lParam  // 其特定于消息的信息

            );

        /// <summary>
        /// 0x004A is the standard Win32 message number for WM_COPYDATA.
        /// </summary>
        public const int WM_COPYDATA = 0x004A;

        [DllImport("User32.dll")]
        public static extern IntPtr FindWindow
            (
            string lpClassName, // Class Name 

            string lpWindowName // Windows Name

            );

        /// <summary>
        /// FindWindow gets a null class name, so any window whose title matches windowName exactly
        /// is the target. If no window matches, nothing is sent and no error is raised.
        /// </summary>
        public static void SendMessage(
            string windowName,
            string strMsg
            )
        {

            if (strMsg == null)
                return;
            // 得到目标Server窗口的句柄 

            IntPtr handle = FindWindow(null, windowName);
            if (handle != IntPtr.Zero)
            {
                // 构造CopyDataStruct数据结构 

                CopyDataStruct cdata;

                cdata.dwData = IntPtr.Zero; // 可以是任意值
                cdata.lpData = strMsg; // 发送给目标Server端的数据
                // 指定lpData内存区域的字节数，这里加1，是为了存储字符串结尾的“/0” 
                cdata.cbData = System.Text.Encoding.Default.GetBytes(strMsg).Length + 1;

                // 调用API函数发送消息 

                int msgType = 0;
                // cbData counts bytes in the system default ANSI code page plus one for the
                // terminator, which matches the LPStr marshalling. For example, "abc" gives 3 + 1
                // = 4.
                SendMessage(
                    handle,  // 消息接收方窗口的句柄

                    WM_COPYDATA,  // 消息标识

                    msgType,    // 自定义消息类型，标识是哪个客户机发送的信息

                    ref cdata   // 发送数据的结构体

                    );
            }
        }

        /// <summary>
        /// Resolves the process's top-level window through the cache below and delegates. A zero
        /// handle means nothing is sent.
        /// </summary>
        public static void SendMessage(Process curProcess, string strMsg)
        {
            IntPtr handle = GetCurrentWindowHandle(curProcess);
            SendMessage(handle, strMsg);
        }

        public static void SendMessage(IntPtr hwnd, string strMsg)
        {
            if (strMsg == null)
                return;
            // 得到目标Server窗口的句柄 

            if (hwnd != IntPtr.Zero)
            {
                // 构造CopyDataStruct数据结构 

                CopyDataStruct cdata;

                cdata.dwData = IntPtr.Zero; // 可以是任意值
                cdata.lpData = strMsg; // 发送给目标Server端的数据
                // 指定lpData内存区域的字节数，这里加1，是为了存储字符串结尾的“/0” 
                cdata.cbData = System.Text.Encoding.Default.GetBytes(strMsg).Length + 1;

                // 调用API函数发送消息 

                int msgType = 0;
                // Same payload as the title-based overload. The handle must already belong to the
                // receiving window.
                SendMessage(
                    hwnd,  // 消息接收方窗口的句柄

                    WM_COPYDATA,  // 消息标识

                    msgType,    // 自定义消息类型，标识是哪个客户机发送的信息

                    ref cdata   // 发送数据的结构体

                    );
            }
        }

        /// <summary>
        /// Uses the first process with the given name and its MainWindowHandle. If there is no such
        /// process or it has no main window, the method returns silently.
        /// </summary>
        public static void SendMessageByProcess(string processName, string strMsg)
        {
            if (strMsg == null)
                return;

            Process curProcess = Process.GetCurrentProcess();
            Process[] processes = Process.GetProcessesByName(processName);
            if (processes.FirstOrDefault() == null)
                return;
            var process = processes.FirstOrDefault();
            IntPtr handle = process.MainWindowHandle;
            if (handle == IntPtr.Zero)
                return;
            // 得到目标Server窗口的句柄 

            if (handle != IntPtr.Zero)
            {
                // 构造CopyDataStruct数据结构 

                CopyDataStruct cdata;

                cdata.dwData = IntPtr.Zero; // 可以是任意值
                cdata.lpData = strMsg; // 发送给目标Server端的数据
                // 指定lpData内存区域的字节数，这里加1，是为了存储字符串结尾的“/0” 
                cdata.cbData = System.Text.Encoding.Default.GetBytes(strMsg).Length + 1;

                // 调用API函数发送消息 

                int msgType = 0;
                SendMessage(
                    handle,  // 消息接收方窗口的句柄

                    WM_COPYDATA,  // 消息标识

                    msgType,    // 自定义消息类型，标识是哪个客户机发送的信息

                    ref cdata   // 发送数据的结构体

                    );
            }
        }

        [DllImport("user32", EntryPoint = "EnableWindow")]
        private static extern bool EnableWindow(IntPtr hWnd, bool bEndble);


        #region 只返回非子窗口
        /// <summary>
        /// A cached handle is returned only while IsWindow confirms it is still a window; otherwise
        /// the windows are enumerated again.
        /// </summary>
        public static IntPtr GetCurrentWindowHandle(Process process)
        {
            IntPtr handle = IntPtr.Zero;
            uint processId = (uint)process.Id;
            object cached = processWnd[processId];
            if (cached != null)
            {
                handle = (IntPtr)cached;
                if ((handle != IntPtr.Zero) && IsWindow(handle))
                {
                    return handle;
                }
                handle = IntPtr.Zero;
            }
            // EnumWindows returns false both on error and when the callback stops enumeration. The
            // callback sets the last error to 0 when it finds a match, so false with error 0 means
            // a window was recorded. If no window matches, the result is true and the handle stays
            // zero.
            if (!EnumWindows(new WNDENUMPROC(MessageHelper.EnumWindowsProc), processId) && (Marshal.GetLastWin32Error() == 0))
            {
                cached = processWnd[processId];
                if (cached != null)
                {
                    handle = (IntPtr)cached;
                }
            }
            return handle;
        }

        /// <summary>
        /// SetLastError = true lets Marshal.GetLastWin32Error read the error code that follows this
        /// call.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]

        public static extern bool EnumWindows(
            WNDENUMPROC lpEnumFunc, // callback function

            uint lParam   // application-defined value
            );

        /// <summary>
        /// Only windows without a parent are considered. The first one owned by the process ID
        /// passed in lParam is cached, and returning false ends the enumeration.
        /// </summary>
        private static bool EnumWindowsProc(IntPtr hwnd, uint lParam)
        {
            uint processId = 0;
            if (GetParent(hwnd) == IntPtr.Zero)
            {

                GetWindowThreadProcessId(hwnd, ref processId);
                if (processId == lParam)
                {
                    processWnd[processId] = hwnd;
                    SetLastError(0);
                    return false;
                }
            }
            // return true to continue enumeration
            return true;
        }
        /// <summary>
        /// Maps boxed uint process IDs to boxed IntPtr handles. It is shared by every call and
        /// entries are only overwritten, never removed.
        /// </summary>
        private static Hashtable processWnd = new Hashtable();
        /// <summary>
        /// Callback signature for EnumWindows, with the application value typed as uint to carry a
        /// process ID.
        /// </summary>
        public delegate bool WNDENUMPROC(IntPtr hwnd, uint lParam);

        [DllImport("user32.dll", SetLastError = true)]

        public static extern IntPtr GetParent(IntPtr hWnd);

        [DllImport("user32.dll")]

        public static extern uint GetWindowThreadProcessId(
            IntPtr hWnd,   // handle to window
            ref uint lpdwProcessId //process identifier
            );

        /// <summary>
        /// Called from the callback so that a stopped enumeration can be told apart from a failed
        /// one.
        /// </summary>
        [DllImport("kernel32.dll")]

        public static extern void SetLastError(
            uint dwErrCode // per-thread error code
            );

        [DllImport("user32.dll")]

        public static extern bool IsWindow(
            IntPtr hWnd // handle to window
            );

        #endregion
    }
}
