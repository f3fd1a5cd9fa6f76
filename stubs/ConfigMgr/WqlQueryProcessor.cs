// Stand-in for the Configuration Manager console's query classes, which no registry serves: runs
// WQL in the site's provider namespace through System.Management.
using Microsoft.ConfigurationManagement.ManagementProvider;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;
using System.Linq;
using System.Management;

namespace AdminUI.WqlQueryEngine
{
    public class WqlQueryProcessor
    {
        private readonly ManagementScope _scope;

        public WqlQueryProcessor(ManagementScope scope)
        {
            _scope = scope;
        }

        /// <summary>
        /// Runs the query and reads all its results; a query the provider refuses throws
        /// SmsQueryException.
        /// </summary>
        public WqlQueryResultsObject ExecuteQuery(string query)
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher(_scope, new ObjectQuery(query)))
                {
                    return new WqlQueryResultsObject(searcher.Get().Cast<ManagementBaseObject>().Select(o => new WqlResultObject(o)).ToList());
                }
            }
            catch (ManagementException ex)
            {
                throw new SmsQueryException(ex.Message, $"{ex.ErrorCode}: {ex.Message} ({query})", ex);
            }
        }
    }
}
