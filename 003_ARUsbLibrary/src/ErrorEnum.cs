namespace ARUsbLibrary
{
    /// <summary>
    /// Errors that ARDeviceMonitor raises through DeviceConnectErrorEvent. NotFoundDevice and
    /// ADBPort are the names the monitor raises them under; they are the same values as the ones
    /// the AdCommLibrary listener switches on.
    /// </summary>
    public enum ErrorEnum
    {
        read_device_failed,
        portadb_occupied,
        not_support_device,
        device_mismatched,
        NotFoundDevice = read_device_failed,
        ADBPort = portadb_occupied
    }
}
