using System;
using System.Management;
using System.Text.RegularExpressions;
using ToolsHelper.SysLog;

namespace ARUsbLibrary
{
    /// <summary>
    /// WMI watchers for USB devices being plugged in and pulled out (Win32_USBControllerDevice
    /// creation and deletion events). Windows only.
    /// </summary>
    public class BaseMonitor
    {
        private ManagementEventWatcher insertWatcher;
        private ManagementEventWatcher removeWatcher;

        public bool AddUSBEventWatcher(EventArrivedEventHandler usbInsertHandler, EventArrivedEventHandler usbRemoveHandler, TimeSpan withinInterval)
        {
            try
            {
                ManagementScope scope = new ManagementScope("root\\CIMV2");
                scope.Options.EnablePrivileges = true;
                if (usbInsertHandler != null)
                {
                    insertWatcher = new ManagementEventWatcher(scope, new WqlEventQuery("__InstanceCreationEvent", withinInterval, "TargetInstance ISA 'Win32_USBControllerDevice'"));
                    insertWatcher.EventArrived += usbInsertHandler;
                    insertWatcher.Start();
                }
                if (usbRemoveHandler != null)
                {
                    removeWatcher = new ManagementEventWatcher(scope, new WqlEventQuery("__InstanceDeletionEvent", withinInterval, "TargetInstance ISA 'Win32_USBControllerDevice'"));
                    removeWatcher.EventArrived += usbRemoveHandler;
                    removeWatcher.Start();
                }
                return true;
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Add usb event watcher failed:" + ex.Message);
                if (insertWatcher != null) { insertWatcher.Stop(); }
                return false;
            }
        }

        /// <summary>
        /// The WMI path of the plugged device, e.g.
        /// \\PC\root\cimv2:Win32_PnPEntity.DeviceID="USB\\VID_18D1&amp;PID_4EE7\\SERIAL".
        /// </summary>
        private static string getDependent(EventArrivedEventArgs e)
        {
            ManagementBaseObject target = e.NewEvent["TargetInstance"] as ManagementBaseObject;
            return target == null ? "" : (target["Dependent"] as string ?? "");
        }

        /// <summary>
        /// vid becomes "VID_xxxx" and pid "PID_xxxx"; both stay unchanged when the device is not a
        /// USB one.
        /// </summary>
        public void getUsbVPid(EventArrivedEventArgs e, ref string vid, ref string pid)
        {
            string vpid = USBInfoManager.getUsbVPIdByUsbccgp(getDeviceIDValue(e));
            Match m = Regex.Match(vpid, "(VID_[0-9A-F]{4})&(PID_[0-9A-F]{4})", RegexOptions.IgnoreCase);
            if (m.Success)
            {
                vid = m.Groups[1].Value.ToUpper();
                pid = m.Groups[2].Value.ToUpper();
            }
        }

        /// <summary>
        /// The device instance id, "USB\VID_xxxx&amp;PID_xxxx\SERIAL", as USBInfoManager reads it.
        /// </summary>
        public string getUsbDeviceID(EventArrivedEventArgs e)
        {
            return getDeviceIDValue(e).Replace("\\\\", "\\");
        }

        /// <summary>
        /// The DeviceID value as the WMI path holds it, backslashes doubled: "USB\\VID_xxxx&amp;PID_xxxx\\SERIAL".
        /// </summary>
        private static string getDeviceIDValue(EventArrivedEventArgs e)
        {
            Match m = Regex.Match(getDependent(e), "DeviceID=\"(.*)\"");
            return m.Success ? m.Groups[1].Value : "";
        }
    }
}
