namespace Zenleren.BraraRio.Installer.Library.Support.XMLCabHelpers
{
    /// <summary>
    /// One cab of the configuration catalog; the fields are named as in the catalog XML.
    /// </summary>
    public class CabComponent
    {
        public string name;
        public string inf_name;
        public string url;
    }
}
