/*
 * Pairs a DataResult with any exception caught while fetching it, so callers can check success and
 * error separately.
 */
namespace Talratix.Cloud
{
    internal sealed class DispatchedDataResult<T>
    {
        public DataResult<T> Result { get; }
        public System.Exception Ex { get; }
        public bool Succeeded => Result.Succeeded;
        /// <summary>
        /// Judged only by Ex, independent of Succeeded, so a result can succeed and still carry an
        /// exception.
        /// </summary>
        public bool HasError => Ex != null;
        public T Data => Result.Data;

        public DispatchedDataResult(DataResult<T> result, System.Exception ex = null)
        {
            Result = result;
            Ex = ex;
        }
    }
}
