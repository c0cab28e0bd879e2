/*
 * Backs a software-update prompt by exposing warning visibility, download address, version
 * message, file path, progress and button text as bindable properties, each setter raising a
 * change notification under its own name. CheckSoftUpgrade reads the running assembly's version
 * and the server's version and download address from DatabaseTunnel. When
 * ValvoroUtil.CompareVersion accepts the server version against the current one, it records the
 * address and a prompt message and returns true.
 */
using System;
using System.Reflection;
using System.Windows;
using PrepareLesson.Managers;

namespace PrepareLesson.ViewModel
{
    public class UpdateViewModel : BaseViewModel
    {
        public Visibility DownWarnVisibility
        {
            get
            {
                return downWarnVisibility;
            }

            set
            {
                downWarnVisibility = value;
                OnPropertyChanged("DownWarnVisibility");
            }
        }

        public string UpgradeUrl
        {
            get
            {
                return upgradeUrl;
            }

            set
            {
                upgradeUrl = value;
                OnPropertyChanged("UpgradeUrl");
            }
        }

        public string NewVersionStr
        {
            get
            {
                return newVersionStr;
            }

            set
            {
                newVersionStr = value;
                OnPropertyChanged("NewVersionStr");
            }
        }

        public string FilePath
        {
            get
            {
                return filePath;
            }

            set
            {
                filePath = value;
                OnPropertyChanged("FilePath");
            }
        }

        public bool DownOK
        {
            get
            {
                return downOK;
            }

            set
            {
                downOK = value;
                OnPropertyChanged("DownOK");
            }
        }

        public bool KeepRunning
        {
            get
            {
                return keepRunning;
            }

            set
            {
                keepRunning = value;
                OnPropertyChanged("KeepRunning");
            }
        }

        /// <summary>
        /// The download warning starts hidden.
        /// </summary>
        private Visibility downWarnVisibility = Visibility.Collapsed;

        private string upgradeUrl;

        private string newVersionStr;

        private string filePath;

        /// <summary>
        /// The download-complete and keep-running flags both start false.
        /// </summary>
        private bool downOK = false;

        private bool keepRunning = false;

        private string progText;

        public string ProgText
        {
            get
            {
                return progText;
            }

            set
            {
                progText = value;
                OnPropertyChanged("ProgText");
            }
        }

        private double progValue;

        public double ProgValue
        {
            get
            {
                return progValue;
            }

            set
            {
                progValue = value;
                OnPropertyChanged("ProgValue");
            }
        }

        /// <summary>
        /// The progress button caption starts as 取消 (cancel).
        /// </summary>
        private string updateProgressBtnText = "取消";

        public string UpdateProgressBtnText
        {
            get
            {
                return updateProgressBtnText;
            }

            set
            {
                updateProgressBtnText = value;
                OnPropertyChanged("UpdateProgressBtnText");
            }
        }

        #region methods
        // 检查软件是否有更新
        public bool CheckSoftUpgrade()
        {
            // The version comes from the assembly that contains this class and is formatted as
            // dot-separated parts, for example 1.2.0.0.
            AssemblyName assemblyName = Assembly.GetExecutingAssembly().GetName();
            string nowVersion = assemblyName.Version.ToString();

            // Item1 is the server version and Item2 the upgrade address. A null tuple means no
            // update is offered.
            Tuple<string, string> tuple = DatabaseTunnel.Inst.GetServerVersion();
            if (tuple != null && ValvoroUtil.CompareVersion(tuple.Item1, nowVersion))
            {
                // This assigns the field directly, so no UpgradeUrl change notification is raised
                // here, unlike NewVersionStr on the next line.
                upgradeUrl = tuple.Item2;
                // For example, a server version of 2.1.0 produces 检测到最新版本v2.1.0，立即更新享受更好服务！
                this.NewVersionStr = $"检测到最新版本v{tuple.Item1}，立即更新享受更好服务！";
                return true;
            }

            return false;
        }

        #endregion
    }
}
