/*
 * Collects machine facts through WMI queries into one dictionary, then writes each entry as a task
 * sequence variable through the late-bound Microsoft.SMS.TSEnvironment COM object. ExecuteGather
 * calls the gathering methods in a fixed order. Each WMI method catches and logs its own
 * exceptions, so a failed query leaves its keys unset, or at their defaults for the encryption
 * keys, and does not stop the later methods. The chassis lists are parsed from Common.Global.Conf
 * before the enclosure query, because that query classifies against them. SetTSvariables reads the
 * finished dictionary, so it has to run last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using TSBackground.Common;

namespace TSBackground.Wmi
{
    public class Gather
    {
        /// <summary>
        /// Each key is added once through Dictionary.Add, which throws on a repeat; the calling
        /// method's catch then logs it and skips that method's remaining keys. The keys that come
        /// from several adapters, chassis types or batteries are set through the indexer instead.
        /// </summary>
        private Dictionary<string, string> CustomVars = new Dictionary<string, string>();

        /// <summary>
        /// Turns the numeric EncryptionMethod returned by GetEncryptionMethod into a name. A value
        /// outside 0 to 7 leaves BitlockerEncryptionMethod at "N/A".
        /// </summary>
        private Dictionary<int, string> EncryptionMethods = new Dictionary<int, string>()
        {
            { 0, "UNSPECIFIED" },
            { 1, "AES_128_WITH_DIFFUSER" },
            { 2, "AES_256_WITH_DIFFUSER" },
            { 3, "AES_128" },
            { 4, "AES_256" },
            { 5, "HARDWARE_ENCRYPTION" },
            { 6, "XTS_AES_128" },
            { 7, "XTS_AES_256" }
        };

        /// <summary>
        /// Keyed by the model string chosen in Win32_ComputerSystemProduct. The lookup uses the
        /// default exact, case-sensitive comparer, so "VMware7,1" must match character for
        /// character.
        /// </summary>
        private Dictionary<string, string> VirtualHosts = new Dictionary<string, string>()
        {
            { "Virtual Machine", "Hyper-V" },
            { "VMware Virtual Platform", "VMware" },
            { "VMware7,1", "VMware" },
            { "VirtualBox", "VirtualBox" },
            { "Xen", "Xen" }
        };

        /// <summary>
        /// RefineChassisTypes fills these lists. Win32_SystemEnclosure tests each reported type
        /// against them after widening it to UInt32.
        /// </summary>
        List<UInt32> desktopChassisTypes = new List<UInt32>();
        List<UInt32> laptopChassisTypes = new List<UInt32>();
        List<UInt32> serverChassisTypes = new List<UInt32>();

        public void ExecuteGather()
        {
            Win32_ComputerSystemProduct();
            Win32_ComputerSystem();
            Win32_OperatingSystem();
            Win32_NetworkAdapterConfiguration();
            Win32_NetworkAdapter();
            Win32_BIOS();
            // If any configured list fails to parse, the enclosure query is skipped entirely, so
            // SMBIOSAssetTag, IsDesktop, IsLaptop and IsServer are never set.
            if (RefineChassisTypes())
            {
                Win32_SystemEnclosure();
            }
            Win32_BaseBoard();
            BatteryStatus();
            GetArchitecture();
            Win32_EncryptableVolume();

            SetTSvariables();
        }

        private bool RefineChassisTypes()
        {
            try
            {
                // Each setting is a comma-separated list such as "8,9,10". An empty entry, for
                // example from a trailing comma, or a non-numeric entry makes Convert.ToUInt16
                // throw, and the catch below returns false.
                string[] desktopChassis = Common.Global.Conf["DesktopChassisTypes"].Split(',');
                string[] laptopChassis = Common.Global.Conf["LaptopChassisTypes"].Split(',');
                string[] serverChassis = Common.Global.Conf["ServerChassisTypes"].Split(',');

                foreach (string chassisType in desktopChassis)
                {
                    // The value is parsed as UInt16, the element type of the WMI ChassisTypes
                    // array, so anything over 65535 is rejected. It is then stored as UInt32 to
                    // match the widened values compared in Win32_SystemEnclosure.
                    desktopChassisTypes.Add(Convert.ToUInt32(Convert.ToUInt16(chassisType)));
                }
                foreach (string chassisType in laptopChassis)
                {
                    laptopChassisTypes.Add(Convert.ToUInt32(Convert.ToUInt16(chassisType)));
                }

                foreach (string chassisType in serverChassis)
                {
                    serverChassisTypes.Add(Convert.ToUInt32(Convert.ToUInt16(chassisType)));
                }
            }
            catch (System.Exception ex)
            {
                Common.Logger.Log(new LogObject
                {
                    Message = "'RefineChassisTypes',  Exception: '" + ex.Message + "' ",
                    LogLevel = LogType.Error
                });

                // Lists already filled before the failing entry keep their values, but the false
                // result stops ExecuteGather from using them.
                return false;
            }

            return true;
        }

        private void GetArchitecture()
        {
            // Reports the bitness of the operating system, not of this process, so a 32-bit
            // process on 64-bit Windows still gets "x64".
            string architecture = Environment.Is64BitOperatingSystem ? "x64" : "x86";

            CustomVars.Add("Architecture", architecture);
        }

        private void Win32_ComputerSystemProduct()
        {
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_ComputerSystemProduct");

                foreach (ManagementObject queryObj in searcher.Get())
                {
                    // A null WMI property makes ToString throw here. The catch below then logs it,
                    // and the keys after that point are not added.
                    CustomVars.Add("UUID", queryObj["UUID"].ToString().Trim());
                    string vendor = queryObj["Vendor"].ToString().Trim();
                    CustomVars.Add("Vendor", vendor);
                    string model = queryObj["Name"].ToString().Trim();
                    string version = queryObj["Version"].ToString().Trim();
                    // When the vendor is exactly "LENOVO" after trimming (case-sensitive), the
                    // Version property becomes the Model; for any other vendor, Name is used. For
                    // example, Name "Virtual Machine" from another vendor gives IsVM "True" and
                    // VMPlatform "Hyper-V".
                    var finalModel = vendor.Equals("LENOVO") ? version : model;
                    CustomVars.Add("Model", finalModel);
                    if (VirtualHosts.ContainsKey(finalModel))
                    {
                        CustomVars.Add("IsVM", "True");
                        CustomVars.Add("VMPlatform", VirtualHosts[finalModel]);
                    }
                    else
                    {
                        CustomVars.Add("IsVM", "False");
                        CustomVars.Add("VMPlatform", string.Empty);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Common.Logger.Log(new LogObject
                {
                    Message = "'Win32_ComputerSystemProduct', Exception: '" + ex.Message + "' ",
                    LogLevel = LogType.Error
                });
            }
        }

        private void Win32_OperatingSystem()
        {
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT Version, BuildNumber FROM Win32_OperatingSystem");

                foreach (ManagementObject queryObj in searcher.Get())
                {
                    CustomVars.Add("OSCurrentVersion", queryObj["Version"].ToString());
                    CustomVars.Add("OSCurrentBuild", queryObj["BuildNumber"].ToString());
                }
            }
            catch (System.Exception ex)
            {
                Common.Logger.Log(new LogObject
                {
                    Message = "'Win32_OperatingSystem', Exception: '" + ex.Message + "' ",
                    LogLevel = LogType.Error
                });
            }
        }

        private void Win32_NetworkAdapterConfiguration()
        {
            try
            {
                // Only IP-enabled adapters are returned. Their address and gateway arrays can mix
                // IPv4 and IPv6 entries, so the loops below filter them.
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_NetworkAdapterConfiguration Where IPEnabled = 1");

                foreach (ManagementObject queryObj in searcher.Get())
                {
                    foreach (var address in (string[])queryObj["IPAddress"])
                    {
                        if (address.IndexOf('.') > 0 && !address.StartsWith("169.254") && !address.Equals("0.0.0.0"))
                        {
                            CustomVars["IPAddress"] = address;
                            break;
                        }
                    }
                    // An adapter without a gateway has no list.
                    foreach (var gateway in (string[])queryObj["DefaultIPGateway"] ?? new string[0])
                    {
                        if (gateway.IndexOf('.') > 0)
                        {
                            // Add cannot repeat here, because the outer loop stops as soon as this
                            // key exists.
                            CustomVars.Add("DefaultGateway", gateway);
                            break;
                        }
                    }
                    // The first adapter with an IPv4 gateway gives both values; until then each
                    // adapter's address replaces the one before.
                    if (CustomVars.ContainsKey("DefaultGateway"))
                    {
                        break;
                    }
                }
            }
            catch (System.Exception ex)
            {
                Common.Logger.Log(new LogObject
                {
                    Message = "'Win32_NetworkAdapterConfiguration', Exception: '" + ex.Message + "' ",
                    LogLevel = LogType.Error
                });
            }
        }

        private void Win32_BIOS()
        {
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT SerialNumber, SMBIOSBIOSVersion, ReleaseDate FROM Win32_BIOS");

                foreach (ManagementObject queryObj in searcher.Get())
                {
                    CustomVars.Add("SerialNumber", queryObj["SerialNumber"].ToString());
                    CustomVars.Add("BIOSVersion", queryObj["SMBIOSBIOSVersion"].ToString());

                    // ReleaseDate arrives as a CIM datetime string. ManagementDateTimeConverter
                    // turns it into a local DateTime, which is then written as 14 digits (year,
                    // month, day, hour, minute, second) with no separators.
                    DateTime releaseDate = ManagementDateTimeConverter.ToDateTime(queryObj["ReleaseDate"].ToString());
                    CustomVars.Add("BIOSReleaseDate", releaseDate.ToString("yyyyMMddHHmmss"));
                }
            }
            catch (System.Exception ex)
            {
                Common.Logger.Log(new LogObject
                {
                    Message = "'Win32_BIOS', Exception: '" + ex.Message + "' ",
                    LogLevel = LogType.Error
                });
            }
        }

        private void Win32_SystemEnclosure()
        {
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT SMBIOSAssetTag, ChassisTypes FROM Win32_SystemEnclosure");

                foreach (ManagementObject queryObj in searcher.Get())
                {
                    // A second enclosure instance would make this Add throw, and its chassis types
                    // would then not be checked.
                    CustomVars.Add("SMBIOSAssetTag", queryObj["SMBIOSAssetTag"].ToString());

                    // Every chassis type the enclosure reports is checked in turn, until one is in a
                    // list. Desktop is tested before laptop, and laptop before server.
                    foreach (UInt16 chassisType in (UInt16[])queryObj["ChassisTypes"])
                    {
                        if (desktopChassisTypes.Contains(Convert.ToUInt32(chassisType)))
                        {
                            // The indexer is used because an unmatched type, or a previous
                            // enclosure, may already have set these keys.
                            CustomVars["IsDesktop"] = "True";
                            CustomVars["IsLaptop"] = "False";
                            CustomVars["IsServer"] = "False";
                            break;
                        }
                        else if (laptopChassisTypes.Contains(Convert.ToUInt32(chassisType)))
                        {
                            CustomVars["IsLaptop"] = "True";
                            CustomVars["IsDesktop"] = "False";
                            CustomVars["IsServer"] = "False";
                            break;
                        }
                        else if (serverChassisTypes.Contains(Convert.ToUInt32(chassisType)))
                        {
                            CustomVars["IsServer"] = "True";
                            CustomVars["IsLaptop"] = "False";
                            CustomVars["IsDesktop"] = "False";
                            break;
                        }
                        else
                        {
                            // An unmatched type sets all three flags to "False" but does not
                            // break. A later type in the same array can still match, so with
                            // ChassisTypes {1, 10} and 10 listed as laptop, IsLaptop ends "True".
                            CustomVars["IsServer"] = "False";
                            CustomVars["IsLaptop"] = "False";
                            CustomVars["IsDesktop"] = "False";
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Common.Logger.Log(new LogObject
                {
                    Message = "'Win32_SystemEnclosure', Exception: '" + ex.Message + "' ",
                    LogLevel = LogType.Error
                });
            }
        }

        private void Win32_NetworkAdapter()
        {
            string macAddresses = string.Empty;

            try
            {
                // NetConnectionStatus 2 means connected, so disconnected or disabled adapters
                // contribute no MAC address.
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_NetworkAdapter Where NetConnectionStatus = 2");

                foreach (ManagementObject queryObj in searcher.Get())
                {
                    // Addresses are joined with commas, and the trailing comma is trimmed below.
                    // With no connected adapter the value is an empty string. A connected adapter
                    // with a null MACAddress throws here, and then MacAddress is not added at all.
                    macAddresses += queryObj["MACAddress"].ToString().Trim() + ",";
                }
                CustomVars.Add("MacAddress", macAddresses.TrimEnd(','));
            }
            catch (System.Exception ex)
            {
                Common.Logger.Log(new LogObject
                {
                    Message = "'Win32_NetworkAdapter',  Exception: '" + ex.Message + "' ",
                    LogLevel = LogType.Error
                });
            }
        }

        private void Win32_ComputerSystem()
        {
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT TotalPhysicalMemory FROM Win32_ComputerSystem");
                foreach (ManagementObject queryObj in searcher.Get())
                {
                    // Bytes are converted to MiB by integer division; for example, 17179869184 /
                    // 1024 / 1024 gives "16384". Only the first instance is read.
                    CustomVars.Add("Memory", (Convert.ToInt64(queryObj["TotalPhysicalMemory"].ToString()) / 1024 / 1024).ToString());
                    break;
                }
            }
            catch (System.Exception ex)
            {
                Common.Logger.Log(new LogObject
                {
                    Message = "'Win32_ComputerSystem',  Exception: '" + ex.Message + "' ",
                    LogLevel = LogType.Error
                });
            }
        }

        private void Win32_BaseBoard()
        {
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT Product FROM Win32_BaseBoard");
                foreach (ManagementObject queryObj in searcher.Get())
                {
                    // Only the first baseboard's Product is read, so later instances cannot cause
                    // a duplicate Add.
                    CustomVars.Add("Product", queryObj["Product"].ToString());
                    break;
                }
            }
            catch (System.Exception ex)
            {
                Common.Logger.Log(new LogObject
                {
                    Message = "'Win32_BaseBoard',  Exception: '" + ex.Message + "' ",
                    LogLevel = LogType.Error
                });
            }
        }

        private void BatteryStatus()
        {
            try
            {
                // This query uses the root\wmi namespace, not root\CIMV2. With no battery
                // reporting a voltage, the loop never runs and IsOnBattery stays unset. Only when
                // the query throws is it forced to "False".
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\wmi", "SELECT * FROM BatteryStatus Where Voltage > 0");

                foreach (ManagementObject queryObj in searcher.Get())
                {
                    // PowerOnline is true on mains power; every battery reports the same.
                    CustomVars["IsOnBattery"] = (!(bool)queryObj["PowerOnline"]).ToString();
                }
            }
            catch
            {
                CustomVars["IsOnBattery"] = "False";
            }
        }

        private void Win32_EncryptableVolume()
        {
            bool bitlockerEncryption = false;
            string bitlockerEncryptionType = "N/A";
            string bitlockerEncryptionMethod = "N/A";

            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2\\Security\\MicrosoftVolumeEncryption", "SELECT * FROM Win32_EncryptableVolume");
                foreach (ManagementBaseObject queryObj in searcher.Get())
                {
                    // Binds to the volume by its DeviceID path, so the property read and method
                    // calls below act on that exact instance.
                    var mObject = new ManagementObject("root\\cimv2\\Security\\MicrosoftVolumeEncryption", "Win32_EncryptableVolume.DeviceID='" + queryObj["DeviceID"] + "'", null);
                    // Volumes whose ProtectionStatus is 0 (off) or 1 (on) go on to the method and
                    // conversion queries. A locked volume (2, unknown) leaves the "N/A" defaults in place.
                    if (Convert.ToInt32(mObject["ProtectionStatus"].ToString().Trim()) <= 1)
                    {
                        //Get encryption method
                        ManagementBaseObject getEncryptionMethod = mObject.InvokeMethod("GetEncryptionMethod", null, null);
                        // A ReturnValue of 0 means the call succeeded. Otherwise the method name
                        // from an earlier volume, or "N/A", is kept.
                        if (Convert.ToInt32(getEncryptionMethod["ReturnValue"].ToString()) == 0)
                        {
                            int encryptionMethodValue = Convert.ToInt32(getEncryptionMethod["EncryptionMethod"].ToString());
                            if (EncryptionMethods.ContainsKey(encryptionMethodValue))
                            {
                                bitlockerEncryptionMethod = EncryptionMethods[encryptionMethodValue];
                            }
                        }

                        //Get conversion status
                        ManagementBaseObject conversionStatusParam = mObject.GetMethodParameters("GetConversionStatus");
                        // PrecisionFactor is the method's input, given as an unsigned 0 to match
                        // its uint32 type. Only EncryptionFlags is read from the output.
                        conversionStatusParam["PrecisionFactor"] = 0u;
                        ManagementBaseObject conversionStatus = mObject.InvokeMethod("GetConversionStatus", conversionStatusParam, null);
                        if (Convert.ToInt32(conversionStatus["ReturnValue"].ToString()) == 0)
                        {
                            string encryptionFlags = conversionStatus["EncryptionFlags"].ToString().Trim();

                            // Each qualifying volume overwrites the type, so the last one with
                            // flag 1 or 2 decides it. Once bitlockerEncryption is true, a later
                            // volume with any other flag does not reset it.
                            if (Convert.ToInt32(encryptionFlags) == 1)
                            {
                                bitlockerEncryptionType = "Used Space Only Encrypted";
                                bitlockerEncryption = true;
                            }
                            else if (Convert.ToInt32(encryptionFlags) == 2)
                            {
                                bitlockerEncryptionType = "Full Disk Encryption";
                                bitlockerEncryption = true;
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Common.Logger.Log(new LogObject
                {
                    Message = "'EncryptionRunning', Exception: '" + ex.Message + "' ",
                    LogLevel = LogType.Error
                });
            }

            // These keys are added after the catch, so they are present even when the encryption
            // query fails, holding "False" and "N/A".
            CustomVars.Add("IsBDE", bitlockerEncryption.ToString());
            CustomVars.Add("BitlockerEncryptionMethod", bitlockerEncryptionMethod);
            CustomVars.Add("BitlockerEncryptionType", bitlockerEncryptionType);
        }

        private void SetTSvariables()
        {
            try
            {
                // Outside a task sequence the ProgID is not registered, so GetTypeFromProgID
                // returns null and CreateInstance throws. That exception is logged, and no
                // variables are written.
                dynamic TSenv = Activator.CreateInstance(Type.GetTypeFromProgID("Microsoft.SMS.TSEnvironment"));

                foreach (KeyValuePair<string, string> variable in CustomVars)
                {
                    // Variables are written and logged one at a time in dictionary order. An
                    // exception partway through stops the remaining entries from being set.
                    TSenv.Value[variable.Key] = variable.Value;

                    LogObject logObject = new LogObject();
                    logObject.Message = "'GatherLocal' -  '" + variable.Key + "' = '" + variable.Value + "' ";
                    logObject.LogLevel = LogType.Info;
                    Logger.Log(logObject);
                }

                // GetVariables returns the defined variable names. When OSDComputerName is absent,
                // it is seeded from _SMSTSMachineName; an existing value is left alone.
                if (!((object[])TSenv.GetVariables()).Contains("OSDComputerName"))
                    TSenv.Value["OSDComputerName"] = TSenv.Value["_SMSTSMachineName"];

                if (Marshal.IsComObject(TSenv))
                {
                    Marshal.ReleaseComObject(TSenv);
                }
            }
            catch (System.Exception ex)
            {
                Common.Logger.Log(new LogObject
                {
                    Message = "'SetTSvariables',  Exception: '" + ex.Message + "' ",
                    LogLevel = LogType.Error
                });
            }
        }
    }
}
