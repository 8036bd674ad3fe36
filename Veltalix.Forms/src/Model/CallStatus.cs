namespace Veltalix.Forms.Model
{
    /// <summary>
    /// How a call to a server ended. The callers name a good outcome in several ways; all of them
    /// are the same value.
    /// </summary>
    public enum CallStatus
    {
        Success,
        Ok = Success,
        OK = Success,
        Completed = Success,
        Succeed = Success,
        Succeeded = Success,
        NoError = Success,

        Error,
        Failed = Error,

        /// <summary>
        /// No answer from the server.
        /// </summary>
        ConnectivityError,

        /// <summary>
        /// The server refused the access token (401).
        /// </summary>
        TokenExpired,

        /// <summary>
        /// The server already holds a voucher for the account (409).
        /// </summary>
        VoucherAlreadyExist
    }
}
