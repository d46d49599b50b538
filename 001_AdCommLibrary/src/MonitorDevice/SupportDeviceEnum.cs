namespace AdCommLibrary.MonitorDevice
{
    /// <summary>
    /// 支持的设备类型
    /// </summary>
    public enum SupportDeviceEnum
    {
        ALL,
        SAMSUNG,
        HUAWEI,
        HTC,
        GOOGLE,
        Sony,
        LG,
        MOTOROLA
    }
}
