namespace DriverInstaller.Model
{
    /// <summary>
    /// The caller's request: the phone's VID&amp;PID, the driver's name and the caller's window handle.
    /// </summary>
    public class InstallModel
    {
        public string VPID { get; set; }
        public string DriverName { get; set; }
        public long WindowIntper { get; set; }
    }

    /// <summary>
    /// The buttons a ConfirmWindow shows.
    /// </summary>
    public enum ButtonType
    {
        Ok,
        RetryCancel
    }
}
