using Talratix.Cloud;

namespace Talratix
{
    /// <summary>
    /// AsyncResult that also carries the action's data.
    /// </summary>
    public class AsyncResult<T> : AsyncResult
    {
        public T Data { get; }

        public AsyncResult(T data) : base(Status.Success)
        {
            Data = data;
        }

        public AsyncResult(T data, Status status, string info = "") : base(status, info)
        {
            Data = data;
        }

        public AsyncResult(T data, bool succeeded, string info = "") : base(succeeded, info)
        {
            Data = data;
        }

        public static AsyncResult<T> FromSuccess(T data)
        {
            return new AsyncResult<T>(data, Status.Success);
        }

        public static AsyncResult<T> FromFail(string info)
        {
            return new AsyncResult<T>(default(T), Status.Error, info);
        }

        internal static AsyncResult<T> FromDataResult(DataResult<T> result, string info)
        {
            var status = result.Succeeded ? Status.Success : result.Cancelled ? Status.Cancel : Status.Error;
            return new AsyncResult<T>(result.Data, status, info);
        }
    }
}
