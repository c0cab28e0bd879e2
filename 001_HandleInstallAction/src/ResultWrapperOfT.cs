namespace HandleInstallAction
{
    /// <summary>
    /// Adds a typed Result payload and starts out as a failure.
    /// </summary>
    public class ResultWrapper<T> : ResultWrapper
    {
        public ResultWrapper() : base(false, DEFAULTDESC)
        {
        }

        public T Result { get; set; }
    }
}
