namespace ARUsbLibrary.Model
{
    /// <summary>
    /// One Win32_PnPEntity row of a USB device: its service, names, status, "VID_xxxx&PID_xxxx"
    /// and serial number.
    /// </summary>
    public class UsbPnPEntityInfo
    {
        public string PNPDeviceID { get; set; }
        public string Service { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Caption { get; set; }
        public string Status { get; set; }
        public string VPid { get; set; }
        public string SerialNumber { get; set; }
    }
}
