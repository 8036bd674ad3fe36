using System;
using System.Threading.Tasks;
using Flurl.Http;
using Veltalix.Forms.Model;

namespace Veltalix.Forms.Extensions
{
    /// <summary>
    /// Reads the outcome of a failed server call from its exception.
    /// </summary>
    public static class CallExceptionExtension
    {
        /// <summary>
        /// No answer is a connectivity error, 401 a refused token, 409 an existing voucher, any
        /// other failure an error.
        /// </summary>
        public static CallStatus ToCallStatus(this Exception exception)
        {
            switch (exception)
            {
                case FlurlHttpTimeoutException _:
                    return CallStatus.ConnectivityError;
                case FlurlHttpException httpException when httpException.StatusCode == null:
                    return CallStatus.ConnectivityError;
                case FlurlHttpException httpException when httpException.StatusCode == 401:
                    return CallStatus.TokenExpired;
                case FlurlHttpException httpException when httpException.StatusCode == 409:
                    return CallStatus.VoucherAlreadyExist;
                case TokenExpiredException _:
                    return CallStatus.TokenExpired;
                default:
                    return CallStatus.Error;
            }
        }

        /// <summary>
        /// The body of the server's answer, or null when there was none.
        /// </summary>
        public static async Task<string> GetErrorResponse(this Exception exception)
        {
            if (exception is FlurlHttpException httpException && httpException.Call?.Response != null)
            {
                return await httpException.GetResponseStringAsync();
            }

            return null;
        }

        public static bool IsTokenExpiredStatus(this CallStatus callStatus) => callStatus == CallStatus.TokenExpired;
    }
}
