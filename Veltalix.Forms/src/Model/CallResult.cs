/*
 * Read-only struct pairing a CallStatus with the returned payload.
 */
namespace Veltalix.Forms.Model
{
    public readonly struct CallResult<TResult>
    {
        public CallStatus CallStatus { get; }

        public TResult Data { get; }

        /// <summary>
        /// The result argument is stored in Data.
        /// </summary>
        public CallResult(CallStatus callStatus, TResult result)
        {
            this.CallStatus = callStatus;
            this.Data = result;
        }
    }
}
