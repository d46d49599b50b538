/*
 * Reads HKEY_LOCAL_MACHINE device registry data and matches it against a list of PnP entities to
 * judge whether an Android device's adb interface is present and has a driver.
 * CheckWinUSBDebugModelStatus tries three sources in turn: an adb-named or WinUSB-serviced entity,
 * the values under the WINUSB service's Enum key, and then GetWinADBDriverStatus. It reduces the
 * outcome to one status code. GetWinUSBRegistryData and GetWinADBDriverStatus share one walk:
 * subkeys of Enum\USB whose names contain the device's VID token, then each instance's DeviceDesc
 * tested for "oem", "android composite", "interface" or "adb". GetVIDValue produces that token for
 * both, and the class is static and keeps no state between calls.
 */
using ARUsbLibrary.Model;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using ToolsHelper.SysLog;

namespace ARUsbLibrary
{
    public static class WinUSBRegistry
    {
        /// <summary>
        /// Reduces a VPID string to its VID token: null for empty input, otherwise the regex hit or
        /// the whole input, then narrowed to the first '&amp;'-separated part mentioning "VID" or
        /// "vid". "USB\VID_1234&amp;PID_5678" yields "VID_1234"; "usb\vid_1234&amp;pid_5678" misses
        /// the case-sensitive regex and yields "usb\vid_1234"; "ABC" yields an empty string.
        /// </summary>
        private static string GetVIDValue(string VPID)
        {
              if (string.IsNullOrEmpty(VPID))
            {
                return null;
            }

            string vidValue = "";
            Match m = Regex.Match(VPID, "VID_[0-9|A-F]{4}");
            if (m.Success)
            {
                vidValue = m.Value;
            }

            if (string.IsNullOrEmpty(vidValue))
            {
                vidValue = VPID;
            }

            string matchValue = "";
            if (vidValue.Contains("&"))
            {
                // RemoveEmptyEntries drops blanks from doubled or trailing '&'; a value mentioning
                // VID in neither case form returns an empty string, which callers treat like null.
                string[] items = vidValue.Split(new string[] { "&" }, StringSplitOptions.RemoveEmptyEntries);
                if (items != null && items.Count() > 0)
                {
                    foreach (string s in items)
                    {
                        if (s.Contains("VID") || s.Contains("vid"))
                        {
                            matchValue = s;
                            break;
                        }
                    }
                }
            }
            else if (vidValue.Contains("VID") || vidValue.Contains("vid"))
            {
                matchValue = vidValue;
            }
            return matchValue;
        }

        /// <summary>
        /// 检查调试模式状态
        /// </summary>
        /// <param name="VPID"></param>
        /// <returns>0：调试模式已开启，1：调试模式未开起，-1：检查调试模式错误</returns>
        public static int CheckWinUSBDebugModelStatus(string VPID,List<UsbPnPEntityInfo> usbPnpEntityList)
        {
         
            // Unlike GetVIDValue there is no fallback: an empty VPID, a null list or no uppercase
            // "VID_" token returns -1 straight away.
            if (string.IsNullOrEmpty(VPID)||usbPnpEntityList==null)
            {
                return -1;
            }

            string vidValue = "";
            Match m = Regex.Match(VPID, "VID_[0-9|A-F]{4}");
            if (m.Success)
            {
                vidValue = m.Value;
            }
            else
            {
                return -1;
            }

            // Lowercased because registry values are lowercased before the substring test below.
            string matchValue = vidValue.ToLower();


            string key = @"SYSTEM\CurrentControlSet\Services\WINUSB\Enum";

            // flagCount counts evidence of an adb interface; any nonzero value ends in 0.
            int flagCount = 0;
            // First source: an entity whose Name or Description contains "adb" or "ADB"; mixed
            // case such as "Adb" does not match.
            UsbPnPEntityInfo adbPnPModel = usbPnpEntityList.Find(u => u.Name.Contains("adb")||u.Name.Contains("ADB") || u.Description.Contains("adb") || u.Description.Contains("ADB"));
            if (adbPnPModel !=null)
            {
                LogMessager.WriteInfo("Name:" + adbPnPModel.Name + "        Description:" + adbPnPModel.Description);
                flagCount++;
            }else  {                
                 // Second source, tried only when the first finds nothing: the first entity with
                 // the WinUSB service, counted unless its Name or Description contains "HDB".
                 adbPnPModel = usbPnpEntityList.Find(u => string.Equals(u.Service, "winusb", StringComparison.OrdinalIgnoreCase));
                if (adbPnPModel != null)
                {
                    LogMessager.WriteInfo("Name1:" + adbPnPModel.Name + "        Description1:" + adbPnPModel.Description);
                    if (!adbPnPModel.Description.Contains("HDB") && !adbPnPModel.Name.Contains("HDB"))
                    {
                        flagCount++;
                    }
                }

            }

            // Third source, only when both failed: values of the WINUSB Enum key other than Count
            // and NextInstance whose text contains the lowercased VID token.
            if (flagCount <= 0)
            {
                RegistryKey key2 = null;

                try
                {
                    key2 = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(key);
                    if (key2 != null)
                    {
                        string[] values = key2.GetValueNames();
                        if (values == null || values.Count() == 0)
                        {
                            // Returning from inside the try still runs the finally block, so the
                            // key is closed.
                            return -1;
                        }

                        List<string> regList = new List<string>();
                        foreach (string pkgName in values)
                        {
                            if (pkgName == "Count" || pkgName == "NextInstance")
                                continue;
                            var pkgValue = key2.GetValue(pkgName);

                            if (pkgValue != null)
                            {
                                string serviceValue = pkgValue.ToString();
                                if (!string.IsNullOrEmpty(serviceValue) && serviceValue.ToLower().Contains(matchValue))
                                {
                                    regList.Add(serviceValue);
                                }
                            }
                        }

                        if (regList != null || regList.Count > 0)
                        {
                            foreach (string item in regList)
                            {
                                // Registry values are compared to entity PNPDeviceIDs as whole
                                // strings, ignoring case; the first WinUSB entity without "HDB"
                                // counts and stops the loop.
                                UsbPnPEntityInfo pnp = usbPnpEntityList.Find(u => u.PNPDeviceID.ToLower() == item.ToLower());
                                if (pnp != null)
                                {
                                    LogMessager.WriteInfo("========================================");
                                    LogMessager.WriteInfo("Name:" + pnp.Name);
                                    LogMessager.WriteInfo("Description:" + pnp.Description);
                                    LogMessager.WriteInfo("Service:" + pnp.Service);
                                    if (!string.IsNullOrEmpty(pnp.Service) && pnp.Service.ToLower() == "winusb")
                                    {
                                        if (!pnp.Description.Contains("HDB")&&!pnp.Name.Contains("HDB"))
                                        {
                                            flagCount++;
                                            break;
                                        }
                                    }
                                }
                            }

                        }
                    }
                }
                catch (Exception ex)
                {
                    // A registry failure is only logged; flagCount stays 0 and the driver check
                    // below decides.
                    LogMessager.WriteInfo("Registry OpenSubKey Exception:" + ex.Message);
                }
                finally
                {
                    if (key2 != null)
                    {
                        key2.Close();
                    }
                    key2 = null;
                }
            }

            // With no evidence at all, an empty driver status gives 2 and any non-empty one, such
            // as "0001" or "0002", leads to 1.
            if (flagCount <= 0 )
            {
                string status = GetWinADBDriverStatus(VPID, usbPnpEntityList);
                LogMessager.WriteInfo("WinADB Driver Result:"+status);
                if (string.IsNullOrEmpty(status))
                {
                    return 2;
                }
            }

            if (flagCount > 0)
            {
                return 0;
            }
            else
            {
                return 1;
            }

        }

        /// <summary>
        /// Returns 0 when an adb-like device instance is found, 1 when VID subkeys exist but none
        /// qualifies, and -1 for an unusable VPID, an unreadable Enum\USB key, or no matching
        /// subkey.
        /// </summary>
        public static int GetWinUSBRegistryData(string VPID, List<UsbPnPEntityInfo> usbPnpEntityList)
        {
            if (string.IsNullOrEmpty(VPID))
            {
                LogMessager.WriteInfo("VPID is null, match vpid is failed.");
                return -1;
            }

            string matchValue =GetVIDValue(VPID);
            if (string.IsNullOrEmpty(matchValue))
            {
                LogMessager.WriteInfo("VPID value is null, match vpid is failed.");
                return -1;
            }

            bool flagADB = false;

            string key = @"SYSTEM\CurrentControlSet\Enum\USB"; 

            RegistryKey key2 = null;
            try
            {
                // An exception opening the key is logged and leaves key2 null, which ends in -1.
                key2 = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(key);
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Registry OpenSubKey Exception:" + ex.Message);
            }

            if (key2 != null)
            {
                var targetName = matchValue.ToLower();
                
                List<string> fList = new List<string>();
                string[] subNames = key2.GetSubKeyNames();
                // Subkey names are read and the parent closed at once; each child is reopened from
                // HKLM by full path.
                key2.Close();
                if (subNames == null || subNames.Count() == 0)
                {
                    return -1;
                }

                foreach (string mo in subNames)
                {
                    // Case-insensitive substring match, so token "VID_1234" selects both
                    // "VID_1234&PID_5678" and "VID_1234&PID_5678&MI_01".
                    if (!string.IsNullOrEmpty(mo) && mo.ToLower().Contains(targetName))
                    {
                        fList.Add(mo);
                    }
                }

                if (fList != null && fList.Count > 0)
                {
                    bool found = false;

                   
                    

                    foreach (string fileName in fList)
                    {

                        // found stops both loops after the first qualifying instance.
                        if (found)
                        {
                            break;
                        }

                        string targetPath = key + "\\" + fileName;
                        RegistryKey rKey2 = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(targetPath);
                        if (rKey2 != null)
                        {
                            string[] subNames2 = rKey2.GetSubKeyNames();
                            rKey2.Close();
                            if (subNames2 != null && subNames2.Count() > 0)
                            {
                                foreach (string subName2 in subNames2)
                                {
                                    if (found)
                                    {
                                        break;
                                    }
                                    string childPath = targetPath + "\\" + subName2;
                                    RegistryKey rKey3 = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(childPath);
                                    if (rKey3 != null)
                                    {
                                        string[] subNames3 = rKey3.GetValueNames();
                                        if (subNames3 != null && subNames3.Count() > 0)
                                        {
                                            // Instances without a DeviceDesc value are passed
                                            // over.
                                            if (subNames3.ToList().Contains("DeviceDesc"))
                                            {

                                                var subValue = rKey3.GetValue("DeviceDesc");
                                                if (subValue != null)
                                                {
                                                    string descValue = subValue.ToString();
                                                    if (!string.IsNullOrEmpty(descValue))
                                                    {
                                                        descValue = descValue.ToLower();
                                                        if (descValue.Contains("oem") || descValue.Contains("android composite") || descValue.Contains("interface")||descValue.Contains("adb"))
                                                        {
                                                            // PNPID joins subkey and instance name, e.g.
                                                            // "VID_1234&PID_5678\ABC", and matches any entity
                                                            // whose PNPDeviceID contains it, ignoring case; that
                                                            // entity must also report Status exactly "OK".
                                                            string PNPID = fileName + "\\" + subName2;
                                                            UsbPnPEntityInfo pnp = usbPnpEntityList.Find(u => u.PNPDeviceID.ToLower().Contains(PNPID.ToLower()));
                                                            if (pnp != null && pnp.Status == "OK")
                                                            {
                                                                found = true;
                                                                flagADB = true;
                                                            }
                                                            else if(rKey3.GetValue("Mfg") !=null)
                                                            {
                                                                //device desc is not null,but this pnp is null
                                                                found = true;
                                                                // An instance with an Mfg value also qualifies when
                                                                // a matching entity exists but its status is not
                                                                // "OK".
                                                                flagADB = true;
                                                            }
                                                        }
                                                    }
                                                }

                                            }
                                        }
                                        rKey3.Close();
                                    }
                                    else
                                    {
                                        LogMessager.WriteInfo("Open child key name failed:" + childPath);
                                    }
                                }
                            }

                        }
                        else
                        {
                            LogMessager.WriteInfo("Open key name failed:" + targetPath);
                        }
                    }

                    // Reached after scanning all candidates, or after the first qualifying one.
                    if (flagADB)
                    {
                        return 0;
                    }else
                    { return 1; }

                }else
                {
                    LogMessager.WriteInfo("Not match device enum");
                    return -1;
                }
            }
            else
            {
                LogMessager.WriteInfo("Open SYSTEM\\CurrentControlSet\\Enum\\USB Failed");
            }
            return -1;
        }

        /// <summary>
        /// Uses the same walk as GetWinUSBRegistryData but returns a string: "0001" for an unusable
        /// VPID, unreadable key or no matching subkey; otherwise the outcome of the first instance
        /// whose DeviceDesc has a keyword, or an empty string when none has.
        /// </summary>
        public static string  GetWinADBDriverStatus(string VPID, List<UsbPnPEntityInfo> usbPnpEntityList)
        {
            if (string.IsNullOrEmpty(VPID))
            {
                LogMessager.WriteInfo("VPID is null, match vpid is failed.");
                return "0001";
            }

            string matchValue = GetVIDValue(VPID);
            if (string.IsNullOrEmpty(matchValue))
            {
                LogMessager.WriteInfo("VPID value is null, match vpid is failed.");
                return "0001";
            }

            string result = "";


            string key = @"SYSTEM\CurrentControlSet\Enum\USB";

            RegistryKey key2 = null;

            try
            {
                key2 = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(key);
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Registry OpenSubKey Exception:" + ex.Message);
            }

            if (key2 != null)
            {
                var targetName = matchValue.ToLower();

                List<string> fList = new List<string>();
                string[] subNames = key2.GetSubKeyNames();
                key2.Close();
                if (subNames == null || subNames.Count() == 0)
                {
                    // An Enum\USB key with no subkeys is reported as "0001" too.
                    return "0001";
                }

                foreach (string mo in subNames)
                {
                    if (!string.IsNullOrEmpty(mo) && mo.ToLower().Contains(targetName))
                    {
                        fList.Add(mo);
                    }
                }

                if (fList != null && fList.Count > 0)
                {
                    bool found = false;
                    
                    foreach (string fileName in fList)
                    {

                        if (found)
                        {
                            break;
                        }

                        string targetPath = key + "\\" + fileName;
                        RegistryKey rKey2 = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(targetPath);
                        if (rKey2 != null)
                        {
                            string[] subNames2 = rKey2.GetSubKeyNames();
                            rKey2.Close();
                            if (subNames2 != null && subNames2.Count() > 0)
                            {
                                foreach (string subName2 in subNames2)
                                {
                                    if (found)
                                    {
                                        break;
                                    }
                                    string childPath = targetPath + "\\" + subName2;
                                    RegistryKey rKey3 = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(childPath);
                                    if (rKey3 != null)
                                    {
                                        string[] subNames3 = rKey3.GetValueNames();
                                        if (subNames3 != null && subNames3.Count() > 0)
                                        {
                                            if (subNames3.ToList().Contains("DeviceDesc"))
                                            {

                                                var subValue = rKey3.GetValue("DeviceDesc");
                                                if (subValue != null)
                                                {
                                                    string descValue = subValue.ToString();
                                                    if (!string.IsNullOrEmpty(descValue))
                                                    {
                                                        // Every non-empty description is logged before the
                                                        // keyword test.
                                                        LogMessager.WriteInfo("Device desce:" + descValue);
                                                        descValue = descValue.ToLower();

                                                        if (descValue.Contains("oem") || descValue.Contains("android composite") || descValue.Contains("interface")||descValue.Contains("adb"))
                                                        {
                                                            // found is set on the keyword alone, before any
                                                            // entity check, so the first keyword instance
                                                            // decides the result even without a matching entity;
                                                            // entity status is not looked at here.
                                                            found = true;

                                                            string PNPID = fileName+"\\"+subName2;

                                                            if(usbPnpEntityList.Find(u => u.PNPDeviceID.ToLower().Contains(PNPID.ToLower()))!=null)
                                                            {
                                                                // A matching entity yields the subkey name, e.g.
                                                                // "VID_1234&PID_5678", and none yields "0002";
                                                                // CheckWinUSBDebugModelStatus treats both as
                                                                // non-empty.
                                                                result = fileName;
                                                            }
                                                            else {
                                                                result = "0002";
                                                            }

                                                                
                                                        }
                                                    }
                                                }

                                            }
                                        }
                                        rKey3.Close();
                                    }
                                    else
                                    {
                                        LogMessager.WriteInfo("Open child key name failed:" + childPath);
                                    }
                                }
                            }

                        }
                        else
                        {
                            LogMessager.WriteInfo("Open key name failed:" + targetPath);
                        }
                    }

                    // An empty result here means candidate subkeys existed but no instance had a
                    // keyword in its description; the caller maps that to 2.
                    return result;
                }
                else
                {
                    LogMessager.WriteInfo("Not match device enum");
                    return "0001";
                }
            }
            else
            {
                LogMessager.WriteInfo("Open SYSTEM\\CurrentControlSet\\Enum\\USB Failed");
            }
            return "0001";
        }

    }

}
