/*
 * Queries Configuration Manager over WMI for task sequence execution status rows from the last 24
 * hours and turns them into a list of devices to connect to. GetConnectionInfo first gathers each
 * resource's rows with LastStatusMsgID 11143. It then reads the rows whose action is
 * TSBConnectionInfo and whose output contains a fixed marker, newest first. A row is kept only
 * when no newer 11143 row exists for its resource and the resource was not already kept, and
 * ParseInfo splits its output into names, MAC and IP. The constructor opens the connection, and
 * Disconnect releases it.
 */
using AdminUI.WqlQueryEngine;
using Microsoft.ConfigurationManagement.ManagementProvider;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Management;
using System.Windows;

namespace TSBClient.ConfigMgr
{
    public class SuccessResource
    {
        public DateTime ExecTime { get; set; }
        public string ResourceId { get; set; }
    }
    public class TSBConnectionInfo
    {
        public DateTime ExecTime { get; set; }
        public string ResourceId { get; set; }
        public string OSDComputerName { get; set; }
        public string SMSTSMachineName { get; set; }
        public string Mac { get; set; }
        public string IP { get; set; }

    }

    public class ConfigMgrManager
    {
        private readonly WqlConnectionManager _con;
        /// <summary>
        /// Resource IDs already added by GetConnectionInfo; the list lives as long as this
        /// instance, so a second call on the same manager skips every resource it returned before.
        /// </summary>
        private List<string> _blockList = new List<string>();

        /// <summary>
        /// Opens the WMI connection to the given provider host; every query below runs on it, so
        /// the instance cannot be used after Disconnect.
        /// </summary>
        public ConfigMgrManager(string provider)
        {
            _con = new WqlConnectionManager();
            _con.Connect(provider);
        }

        public void Disconnect()
        {
            _con.Close();
            _con.Dispose();
        }

        /// <summary>
        /// Returns the rows newer than dt whose LastStatusMsgID is 11143, newest first, which
        /// GetConnectionInfo uses to drop devices. On a query error a message box is shown and
        /// whatever was collected so far is returned, possibly an empty list.
        /// </summary>
        private List<SuccessResource> BuildSuccessList(DateTime dt)
        {
            var list = new List<SuccessResource>();
            var dmtfDate = ManagementDateTimeConverter.ToDmtfDateTime(dt);
            try
            {
                string wmiQuery = "SELECT ResourceID, ExecutionTime FROM SMS_TaskSequenceExecutionStatus Where ExecutionTime > '" + dmtfDate + "' AND LastStatusMsgID = '11143' Order by ExecutionTime desc";
                if (_con.QueryProcessor.ExecuteQuery(wmiQuery) is WqlQueryResultsObject queryResults)
                {
                    foreach (WqlResultObject o in queryResults)
                    {
                        list.Add(new SuccessResource()
                        {
                            ExecTime = o["ExecutionTime"].DateTimeValue,
                            ResourceId = o["ResourceID"].StringValue
                        });
                    }
                }
            }
            catch (SmsQueryException ex)
            {
                MessageBox.Show(ex.Details);
                return list;
            }
            catch (SmsException ex)
            {
                MessageBox.Show(ex.Message);
                return list;
            }
            return list;

        }

        public ObservableCollection<TSBConnectionInfo> GetConnectionInfo()
        {
            var ret = new ObservableCollection<TSBConnectionInfo>();
            // 24 hours
            DateTime dt = DateTime.Now.ToUniversalTime().AddHours(-24);
            var dmtfDate = ManagementDateTimeConverter.ToDmtfDateTime(dt);
            // Both queries use the same cutoff, so an 11143 row older than 24 hours is never taken
            // into account.
            var successList = BuildSuccessList(dt);
            try
            {
                string wmiQuery = "SELECT * FROM SMS_TaskSequenceExecutionStatus Where ExecutionTime > '" + dmtfDate + "' AND ActionName='TSBConnectionInfo' AND ActionOutput LIKE '%52032916-965B-480E-B2D0-C16FE6BCB4DA%' Order by ExecutionTime desc";
                if (_con.QueryProcessor.ExecuteQuery(wmiQuery) is WqlQueryResultsObject queryResults)
                {
                    // Rows arrive newest first, so the first row kept for a resource is its latest
                    // record. Example: rows for one resource at 10:05 and 09:40 and an 11143 row
                    // at 09:50: the 10:05 row is not older than the 11143 row, so it is kept and
                    // blocks the 09:40 row. With the 11143 row at 10:10 instead, both rows are
                    // dropped.
                    foreach (WqlResultObject connection in queryResults)
                    {
                        // The device has not succeeded installation, and not already inside the list
                        if (!successList.Where(x => x.ResourceId.Equals(connection["ResourceID"].StringValue) && x.ExecTime > connection["ExecutionTime"].DateTimeValue).Any() &&
                            !_blockList.Contains(connection["ResourceID"].StringValue))
                        {
                            // An exception from ParseInfo is not one of the caught Sms exceptions
                            // and propagates to the caller.
                            ret.Add(ParseInfo(connection));
                            _blockList.Add(connection["ResourceID"].StringValue);
                        }
                    }
                }
            }
            catch (SmsQueryException ex)
            {
                MessageBox.Show(ex.Details);
                return ret;
            }
            catch (SmsException ex)
            {
                MessageBox.Show(ex.Message);
                return ret;
            }
            return ret;
        }

        private TSBConnectionInfo ParseInfo(WqlResultObject connection)
        {
            var marker = "52032916-965B-480E-B2D0-C16FE6BCB4DA";
            var output = connection["ActionOutput"].StringValue;
            int markerIndex = output.LastIndexOf(marker);
            var info = output.Substring(markerIndex + marker.Length + 1).Split(';');
            return new TSBConnectionInfo()
            {
                ExecTime = connection["ExecutionTime"].DateTimeValue,
                ResourceId = connection["ResourceID"].StringValue,
                OSDComputerName = info[0],
                SMSTSMachineName = info[1],
                Mac = info[2],
                IP = info[3]
            };
        }
    }
}
