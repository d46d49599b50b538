namespace ARUsbLibrary.AdbTool
{
    /// <summary>
    /// State of a device in the list that `adb devices` prints.
    /// </summary>
    public enum DeviceStatus
    {
        Online,
        Offline,
        Unauthorized,
        Unknow
    }

    /// <summary>
    /// One line of `adb devices`: serial number and state.
    /// </summary>
    public class AdbConnectDeviceModel
    {
        public string SerialNumber { get; set; }
        public DeviceStatus Status { get; set; }
    }
}
