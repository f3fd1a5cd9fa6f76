// Stand-in for the Configuration Manager console's query classes, which no registry serves: the
// error of a failed site provider call.
using System;

namespace Microsoft.ConfigurationManagement.ManagementProvider
{
    public class SmsException : Exception
    {
        public SmsException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
