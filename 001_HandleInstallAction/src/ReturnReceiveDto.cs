/*
 * Reply envelope with a status code, message, success flag and typed body.
 */
namespace HandleInstallAction
{
    public class ReturnReceiveDto<T>
    {
        public int Code { get; set; }

        public string Message { get; set; }

        public T Body { get; set; }

        public bool Success { get; set; }
    }
}
