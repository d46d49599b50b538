using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace ARUsbLibrary
{
    /// <summary>
    /// USB vendor ids of Android phone makers and the device type name of each, as the
    /// SupportDeviceEnum names of AdCommLibrary spell them.
    /// </summary>
    public class DEVICEPVID
    {
        private static readonly DEVICEPVID instence = new DEVICEPVID();
        private readonly Dictionary<string, string> vidTypeNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public static DEVICEPVID Instence()
        {
            return instence;
        }

        public void InitDeviceConfig()
        {
            lock (vidTypeNames)
            {
                vidTypeNames.Clear();
                vidTypeNames["VID_04E8"] = "SAMSUNG";
                vidTypeNames["VID_12D1"] = "HUAWEI";
                vidTypeNames["VID_0BB4"] = "HTC";
                vidTypeNames["VID_18D1"] = "GOOGLE";
                vidTypeNames["VID_0FCE"] = "Sony";
                vidTypeNames["VID_1004"] = "LG";
                vidTypeNames["VID_22B8"] = "MOTOROLA";
                vidTypeNames["VID_2717"] = "XIAOMI";
                vidTypeNames["VID_2A70"] = "ONEPLUS";
                vidTypeNames["VID_22D9"] = "OPPO";
                vidTypeNames["VID_2D95"] = "VIVO";
                vidTypeNames["VID_17EF"] = "LENOVO";
                vidTypeNames["VID_19D2"] = "ZTE";
                vidTypeNames["VID_0B05"] = "ASUS";
                vidTypeNames["VID_1BBB"] = "ALCATEL";
            }
        }

        /// <summary>
        /// The type name for "VID_xxxx", or "" for an unknown vendor.
        /// </summary>
        public string GetDeviceTypeName(string vid)
        {
            Match m = Regex.Match(vid ?? "", "VID_[0-9A-F]{4}", RegexOptions.IgnoreCase);
            string name;
            lock (vidTypeNames)
            {
                return m.Success && vidTypeNames.TryGetValue(m.Value, out name) ? name : "";
            }
        }

        public bool CheckIsAndroidDevice(string vpid)
        {
            return !string.IsNullOrEmpty(GetDeviceTypeName(vpid));
        }
    }
}
