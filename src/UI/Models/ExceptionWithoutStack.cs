/*
 * Exception type that only forwards a message to the base constructor.
 */
using System;

namespace enova365.TorbeLor.UI.Models
{
    public class ExceptionWithoutStack : Exception
    {
        public ExceptionWithoutStack(string message) : base(message)
        {
        }
    }
}
