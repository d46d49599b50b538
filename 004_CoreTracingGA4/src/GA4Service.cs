/*
 * Builds one analytics event for each Tracing call and posts it in the background through GA4Core.
 * A lazily created singleton holds the product, trace version, machine ID and device fields.
 * SetTraceParameter should run before Tracing, or events carry null product and user values. Each
 * Tracing call pulls optional overrides from AdditionalParameterCallBack and copies the non-empty
 * stored fields into the event. It then passes a readable text form to TestAction on the caller's
 * thread and queues the upload on a Task. The OS label is computed once when the singleton is
 * created, while the language code is derived from Language on every call.
 */
namespace Core.Tracing.GA4
{
    using Core.Tracing.GA4.Model;
    using Core.Tracing.GA4.Utilities;
    using System;
    using System.Diagnostics;
    using System.Management;
    using System.Text;
    using System.Threading.Tasks;

    public class GA4Service
    {
        /// <summary>
        /// GA4Core puts the measurement ID and API secret into the collector URL query. Tracing
        /// puts the client ID into each model's client_id.
        /// </summary>
        internal const string _measurementId = "G-XXXXXXXXXX";
        internal const string _appKey = "YOUR_API_SECRET";
        internal const string _webClientID = "pra_Windwos";

        private static GA4Service _instance;
        /// <summary>
        /// Set only by SetTraceParameter and sent as user_id; it is null until that call.
        /// </summary>
        private string machineID;

        /// <summary>
        /// OSVersion is computed once here, so the first Instance access may run a WMI query
        /// through GetOS.
        /// </summary>
        private GA4Service()
        {
            this.OSVersion = GetOS();
        }

        public static GA4Service Instance
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once the instance exists,
                // and the inner test stops two threads that both saw null from building two
                // instances.
                if (_instance == null)
                {
                    lock (_lockInit)
                    {
                        if (_instance == null)
                        {
                            _instance = new GA4Service();
                        }
                    }
                }

                return _instance;
            }
        }

        public string PSource { get; set; }

        public string TraceVersion { get; set; }

        public string OSVersion { get; private set; }

        public string SourceView { get; set; }

        public string DeviceBrand { get; set; }

        public string DeviceModel { get; set; }

        public string DeviceVersion { get; set; }

        public string RootStatus { get; set; }

        public string Language { get; set; }

        public string FreeTrialPeriod { get; set; }

        public string MachineID => machineID;

        /// <summary>
        /// Raised once per Tracing call, and a null return leaves the stored fields untouched. With
        /// several subscribers, the invocation returns only the last handler's result.
        /// </summary>
        public event Func<GA4AdditionalParameter> AdditionalParameterCallBack;

        /// <summary>
        /// Starts with an empty handler, so raising it with no other subscriber does nothing. It
        /// receives the WrapGoogleMessage text of each event before that event is sent.
        /// </summary>
        public event Action<string> TestAction = h => { };

        /// <summary>
        /// name must be non-null because Contains is called on it directly. Spaces become
        /// underscores, so "Video Play" is sent as event name "Video_Play".
        /// </summary>
        public static void Tracing(string name, string action, string label)
        {
            if (name.Contains(" "))
                name = name.Replace(" ", "_");

            GA model = new GA
            {
                WebClientID = _webClientID,
                UserID = Instance.MachineID,
            };

            GAEvent et = new GAEvent
            {
                EventCategory = name,
                Parmeter = new GAEventParmeter
                {
                    eventAction = action,
                    eventLable = label,
                    productVersion = Instance.PSource,
                    traceVersion = Instance.TraceVersion,
                    system = Instance.OSVersion,
                    language = Instance.GetCultureDomainName(),
                },
            };
            // Non-null callback values overwrite the singleton's fields and persist for later
            // events, while null values keep the previous ones. Language is recomputed afterwards
            // because the first value was taken before the callback could change it.
            GA4AdditionalParameter additional = Instance.AdditionalParameterCallBack?.Invoke();
            if (additional != null)
            {
                Instance.SourceView = additional.CurrentModule ?? Instance.SourceView;
                Instance.DeviceModel = additional.AndroidModel ?? Instance.DeviceModel;
                Instance.DeviceBrand = additional.DeviceBrand ?? Instance.DeviceBrand;
                Instance.DeviceVersion = additional.AndroidVersion ?? Instance.DeviceVersion;
                Instance.Language = additional.Language ?? Instance.Language;
                et.Parmeter.language = Instance.GetCultureDomainName();
            }

            // Only non-empty values replace the model's "" defaults, so unset fields still
            // serialize as empty strings.
            if (!string.IsNullOrEmpty(Instance.RootStatus))
                et.Parmeter.rootStatus = Instance.RootStatus;
            if (!string.IsNullOrEmpty(Instance.SourceView))
                et.Parmeter.sourceView = Instance.SourceView;
            if (!string.IsNullOrEmpty(Instance.DeviceBrand))
                et.Parmeter.deviceBrand = Instance.DeviceBrand;
            if (!string.IsNullOrEmpty(Instance.DeviceModel))
                et.Parmeter.deviceModel = Instance.DeviceModel;
            if (!string.IsNullOrEmpty(Instance.DeviceVersion))
                et.Parmeter.deviceVersion = Instance.DeviceVersion;

            if (!string.IsNullOrEmpty(Instance.FreeTrialPeriod))
                et.Parmeter.freeTrialPeriod = Instance.FreeTrialPeriod;

            model.Events.Add(et);
            // The text summary goes to TestAction synchronously. The upload runs on a Task, and
            // its failures are swallowed or traced inside GA4Core without ever reaching the
            // caller.
            Instance.TestAction(Instance.WrapGoogleMessage(et));
            Task.Factory.StartNew(() =>
            {
                GA4Core.Instance.CommitGA(model);

            });
        }

        /// <summary>
        /// Writes one "#key= value" line per field in a fixed order. Optional fields appear only
        /// when non-empty, and the event name, action and label come last as ec, ea and el.
        /// </summary>
        private string WrapGoogleMessage(GAEvent et)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("#pSource= " + et.Parmeter.productVersion);
            sb.AppendLine("#traceVersion= " + et.Parmeter.traceVersion);
            sb.AppendLine("#language= " + et.Parmeter.language);
            sb.AppendLine("#system= " + et.Parmeter.system);
            if (!string.IsNullOrEmpty(et.Parmeter.rootStatus))
                sb.AppendLine("#RootStatus= " + et.Parmeter.rootStatus);
            if (!string.IsNullOrEmpty(et.Parmeter.sourceView))
                sb.AppendLine("#SourceView= " + et.Parmeter.sourceView);
            if (!string.IsNullOrEmpty(et.Parmeter.deviceBrand))
                sb.AppendLine("#DeviceBrand= " + et.Parmeter.deviceBrand);
            if (!string.IsNullOrEmpty(et.Parmeter.deviceModel))
                sb.AppendLine("#DeviceModel= " + et.Parmeter.deviceModel);
            if (!string.IsNullOrEmpty(et.Parmeter.deviceVersion))
                sb.AppendLine("#DeviceVersion= " + et.Parmeter.deviceVersion);
            if (!string.IsNullOrEmpty(et.Parmeter.freeTrialPeriod))
                sb.AppendLine("#FreeTrialPeriod= " + et.Parmeter.freeTrialPeriod);

            sb.AppendLine("#ec= " + et.EventCategory);
            sb.AppendLine("#ea= " + et.Parmeter.eventAction);
            sb.AppendLine("#el= " + et.Parmeter.eventLable);

            return sb.ToString();
        }

        /// <summary>
        /// 映射OS版本
        /// </summary>
        /// <returns></returns>
        private static string GetOS()
        {
            // Major.minor from Environment.OSVersion, e.g. "6.1", which the switch turns into
            // "Windows7".
            string osVersion = Environment.OSVersion.Version.Major + "." + Environment.OSVersion.Version.Minor;
            // On a 6.2 reading, WMI's Version string is consulted. "10.0.19045" parses with major
            // 10 and becomes "10.0". "6.3.9600" stays as is and falls to the default case as
            // "Windows6.3.9600". A failed query returns "", which ends up as "Windows_64" or
            // "Windows_32".
            if (osVersion == "6.2")
            {
                osVersion = GetOSInfo("Version");
                if (Version.TryParse(osVersion, out Version rawversion) && rawversion.Major == 10)
                    osVersion = "10.0";
            }

            switch (osVersion)
            {
                case "5.0":
                    osVersion = "Windows2000";
                    break;

                case "5.1":
                    osVersion = "WindowsXP";
                    break;

                case "5.2":
                    osVersion = "Windows2003";
                    break;

                case "6.0":
                    osVersion = "WindowsVista";
                    break;

                case "6.1":
                    osVersion = "Windows7";
                    break;

                case "6.2":
                    osVersion = "Windows8";
                    break;

                case "10.0":
                    osVersion = "Windows10";
                    break;

                default:
                    osVersion = "Windows" + osVersion;
                    break;
            }

            // Appends bitness, e.g. "Windows10_64".
            return osVersion + (Environment.Is64BitOperatingSystem ? "_64" : "_32");
        }

        /// <summary>
        /// 获取操作系统信息
        /// </summary>
        /// <param name="key">操作系统信息属性名称</param>
        private static string GetOSInfo(string key)
        {
            // Returns "" when WMI fails or yields no instance. Only the first instance is read,
            // and any exception, including a missing property whose null value cannot be
            // converted, is traced rather than thrown.
            string value = "";
            try
            {
                using (ManagementClass mc = new ManagementClass("Win32_OperatingSystem"))
                using (ManagementObjectCollection moc = mc.GetInstances())
                if (moc != null)
                {
                    foreach (ManagementObject mo in moc)
                    {
                        try
                        {
                            value = mo[key].ToString();
                            break;
                        }
                        catch (Exception exProp)
                        {
                            Trace.TraceError(string.Format("GetOSInfo {0} Exception:{1}", key, exProp.ToString()));
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(string.Format("GetOSInfo {0} Exception:{1}", key, ex.ToString()));
            }

            return value;
        }

        /// <summary>
        /// Stores the values every later event uses. Nothing else sets machineID, so this must be
        /// called before Tracing for user_id to be filled.
        /// </summary>
        public void SetTraceParameter(string traceVersion, string trackSource, string machineID)
        {
            this.PSource = trackSource;
            this.TraceVersion = traceVersion;
            this.machineID = machineID;
        }

        /// <summary>
        /// Matches Language by substring in a fixed order, so the first match wins. "zh-CN" gives
        /// "com" and "fr-CA" gives "fr", while null, empty or unmatched values such as "it" give
        /// "en".
        /// </summary>
        public string GetCultureDomainName()
        {
            string value = "";
            if (string.IsNullOrEmpty(this.Language))
            {
                value = "en";
            }
            else if (this.Language.Contains("zh"))
            {
                value = "com";
            }
            else if (this.Language.Contains("ja"))
            {
                value = "jp";
            }
            else if (this.Language.Contains("fr"))
            {
                value = "fr";
            }
            else if (this.Language.Contains("de"))
            {
                value = "de";
            }
            else if (this.Language.Contains("es"))
            {
                value = "es";
            }
            else if (this.Language.Contains("ar"))
            {
                value = "ar";
            }
            else
            {
                value = "en";
            }

            return value;
        }

        /// <summary>
        /// Static initializers run before Instance first touches this field, so the lock object
        /// always exists when Instance needs it.
        /// </summary>
        private static object _lockInit = new object();
    }
}
