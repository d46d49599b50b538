using System.Collections.Generic;

namespace AdCommLibrary.Model
{
    /// <summary>
    /// A connected device: what the USB monitor knows of it and what the companion app reports.
    /// </summary>
    public class DeviceInfo
    {
        public string SerialNumber { get; set; }
        public string VPID { get; set; }
        public string DeviceName { get; set; }
        public DeviceBaseInfo DeviceBaseData { get; set; }
        public List<StorageModel> DeviceStorage { get; set; }
    }

    /// <summary>
    /// The device's base data as the companion app sends it.
    /// </summary>
    public class DeviceBaseInfo
    {
        public string phoneNumber { get; set; }
    }

    /// <summary>
    /// One storage volume of the device as the companion app sends it.
    /// </summary>
    public class StorageModel
    {
    }
}
