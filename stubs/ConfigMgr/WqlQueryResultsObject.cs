// Stand-in for the Configuration Manager console's query classes, which no registry serves: the
// results of one query.
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine
{
    public class WqlQueryResultsObject : IEnumerable<WqlResultObject>
    {
        private readonly List<WqlResultObject> _results;

        public WqlQueryResultsObject(List<WqlResultObject> results)
        {
            _results = results;
        }

        public IEnumerator<WqlResultObject> GetEnumerator()
        {
            return _results.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
