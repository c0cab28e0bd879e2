namespace HandleInstallAction
{
    /// <summary>
    /// Adds the typed payload; Result stays default when State is false.
    /// </summary>
    public class ResultWrapper<T> : ResultWrapper
    {
        public ResultWrapper() : base(false, "抱歉,处理您的请求时出错。")
        {
        }

        public T Result { get; set; }
    }
}
