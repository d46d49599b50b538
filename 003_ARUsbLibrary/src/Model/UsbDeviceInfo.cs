namespace ARUsbLibrary.Model
{
    /// <summary>
    /// A plugged-in USB device as ARDeviceMonitor reports it: "VID_xxxx", "PID_xxxx" and the serial
    /// number taken from its device instance id.
    /// </summary>
    public class UsbDeviceInfo
    {
        public string Vid { get; set; }
        public string Pid { get; set; }
        public string Serialnumber { get; set; }
    }
}
