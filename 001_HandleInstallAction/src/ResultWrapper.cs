/*
 * Base result carrier holding a success flag, a description and an optional stack trace. The
 * constructor defaults to failure with the stock error text.
 */
namespace HandleInstallAction
{
    public class ResultWrapper
    {
        protected const string DEFAULTDESC = "抱歉,处理您的请求时出错。";

        public ResultWrapper(bool state = false, string desc = DEFAULTDESC)
        {
            this.State = state;
            this.Desc = desc;
        }

        public bool State { get; set; }

        public string Desc { get; set; }

        public string StackTrace { get; set; }
    }
}
