// Stand-in for the Configuration Manager console's query classes, which no registry serves: the
// error of a WQL query that the site provider refused.
using System;

namespace Microsoft.ConfigurationManagement.ManagementProvider
{
    public class SmsQueryException : SmsException
    {
        public SmsQueryException(string message, string details, Exception innerException) : base(message, innerException)
        {
            Details = details;
        }

        /// <summary>
        /// What the provider said of the query.
        /// </summary>
        public string Details { get; }
    }
}
