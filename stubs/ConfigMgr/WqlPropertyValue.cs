// Stand-in for the Configuration Manager console's query classes, which no registry serves: the
// value of one property of a query result.
using System;
using System.Management;

namespace Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine
{
    public class WqlPropertyValue
    {
        private readonly object _value;

        public WqlPropertyValue(object value)
        {
            _value = value;
        }

        public string StringValue
        {
            get { return _value?.ToString(); }
        }

        /// <summary>
        /// A WMI datetime as a DateTime.
        /// </summary>
        public DateTime DateTimeValue
        {
            get { return ManagementDateTimeConverter.ToDateTime(_value.ToString()); }
        }
    }
}
