/*
 * Plain settable data holder: an id, picture and product URL strings, a local picture path and a
 * replace flag.
 */
namespace DriverInstaller.ViewModel
{
    public class ADInfo
    {
        public int ADID { get; set; }
        public string ADPictrueUrl { get; set; }
        public string ADProductUrl { get; set; }
        public string ADPictruePath { get; set; }
        public bool IsReplace { get; set; }        
    }
}
