/*
 * Exception with no message or data, identified only by its type.
 */
using System;

namespace Veltalix.Forms.Model
{
    public class UnknownCustomerCredentialsException : Exception
    {
        public UnknownCustomerCredentialsException()
        {
        }
    }
}
