/*
 * Wraps an operation's outcome as one of three statuses (success, error, cancel) together with its
 * typed payload. The constructors keep one rule: a successful result never holds null data, and an
 * ArgumentException is thrown otherwise. Results can be built straight from a value, from a value
 * and an explicit status, or by translating a BrokerResult's status.
 */
using System;
using Talratix.Model;

namespace Talratix.Cloud
{
    sealed class DataResult<T>
    {
        /// <summary>
        /// Defaults to Status.Cancel, the enum's zero value, until a constructor assigns it.
        /// </summary>
        private DataResult<T>.Status status;
        public bool Succeeded => status == DataResult<T>.Status.Success;
        public bool Failed => status == DataResult<T>.Status.Error;
        public bool Cancelled => status == DataResult<T>.Status.Cancel;

        public T Data { get; private set; }

        /// <summary>
        /// Passing null here always throws, because this constructor marks the result as a success.
        /// </summary>
        public DataResult(T data)
        {
            if (data == null)
            {
                Data = default(T);
            }

            Data = data;
            status = DataResult<T>.Status.Success;

            if (Data == null && Succeeded)
                throw new ArgumentException("Successful DataResult must always have non-null data");
        }

        /// <summary>
        /// Error and cancel results may carry null data; only Success with null throws.
        /// </summary>
        public DataResult(T data, DataResult<T>.Status status)
        {
            Data = data;
            this.status = status;

            if (Data == null && Succeeded)
                throw new ArgumentException("Successful DataResult must always have non-null data");
        }

        /// <summary>
        /// Result.Data is cast directly to T, so the broker's payload must already be a T when it
        /// is non-null.
        /// </summary>
        public DataResult(BrokerResult result)
        {
            if (result.Data == null)
            {
                Data = default(T);
            }
            else
            {
                Data = (T) result.Data;
            }

            SetStatus(result.Status);

            if (Data == null && Succeeded)
                throw new ArgumentException("Successful DataResult must always have non-null data");
        }

        /// <summary>
        /// onSuccess is called only when the broker reports success, so non-success results keep
        /// Data at default(T).
        /// </summary>
        public DataResult(BrokerResult result, Func<T> onSuccess)
        {
            SetStatus(result.Status);
            if (Succeeded)
            {
                Data = onSuccess();
            }

            if (Data == null && Succeeded)
                throw new ArgumentException("Successful DataResult must always have non-null data");
        }

        public DataResult<T>.Status GetStatus()
        {
            return status;
        }

        /// <summary>
        /// A ResultStatus matching none of the three cases leaves status unchanged, which is Cancel
        /// when called from a constructor.
        /// </summary>
        private void SetStatus(BrokerResult.ResultStatus resultStatus)
        {
            switch (resultStatus)
            {
                case BrokerResult.ResultStatus.Success:
                    status = DataResult<T>.Status.Success;
                    break;
                case BrokerResult.ResultStatus.Error:
                    status = DataResult<T>.Status.Error;
                    break;
                case BrokerResult.ResultStatus.Cancel:
                    status = DataResult<T>.Status.Cancel;
                    break;
            }
        }

        public enum Status
        {
            Cancel,
            Success,
            Error
        }
    }
}
