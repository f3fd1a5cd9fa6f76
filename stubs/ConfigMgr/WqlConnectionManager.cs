// Stand-in for the Configuration Manager console's query classes, which no registry serves: the
// connection to a site's SMS provider, handed on to System.Management.
using AdminUI.WqlQueryEngine;
using System;
using System.Linq;
using System.Management;

namespace Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine
{
    public class WqlConnectionManager : IDisposable
    {
        /// <summary>
        /// Runs queries in the site's provider namespace; null until Connect.
        /// </summary>
        public WqlQueryProcessor QueryProcessor { get; private set; }

        /// <summary>
        /// Finds the site's provider namespace under \\server\root\sms and connects to it.
        /// </summary>
        public void Connect(string server)
        {
            try
            {
                var smsScope = new ManagementScope($@"\\{server}\root\sms");
                using (var searcher = new ManagementObjectSearcher(smsScope, new ObjectQuery("SELECT NamespacePath FROM SMS_ProviderLocation WHERE ProviderForLocalSite = true")))
                {
                    var location = searcher.Get().Cast<ManagementBaseObject>().First();
                    var siteScope = new ManagementScope(location["NamespacePath"].ToString());
                    siteScope.Connect();
                    QueryProcessor = new WqlQueryProcessor(siteScope);
                }
            }
            catch (Exception ex)
            {
                throw new SmsException($"Could not connect to the SMS provider on '{server}': {ex.Message}", ex);
            }
        }

        public void Close()
        {
            QueryProcessor = null;
        }

        public void Dispose()
        {
            Close();
        }
    }
}
