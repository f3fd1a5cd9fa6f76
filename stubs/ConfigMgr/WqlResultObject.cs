// Stand-in for the Configuration Manager console's query classes, which no registry serves: one
// result of a query, whose properties are read by name.
using System.Management;

namespace Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine
{
    public class WqlResultObject
    {
        private readonly ManagementBaseObject _managementObject;

        public WqlResultObject(ManagementBaseObject managementObject)
        {
            _managementObject = managementObject;
        }

        public WqlPropertyValue this[string name]
        {
            get { return new WqlPropertyValue(_managementObject[name]); }
        }
    }
}
