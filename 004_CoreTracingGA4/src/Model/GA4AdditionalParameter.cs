/*
 * Optional per-event overrides returned through GA4Service's callback; null properties leave
 * stored values unchanged.
 */
namespace Core.Tracing.GA4.Model
{
    public class GA4AdditionalParameter
    {
        public string CurrentModule { get; set; }

        public string AndroidModel { get; set; }

        public string DeviceBrand { get; set; }

        public string AndroidVersion { get; set; }

        public string Language { get; set; }
    }
}
