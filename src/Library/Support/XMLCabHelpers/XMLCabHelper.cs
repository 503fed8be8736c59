/*
 * Parses the catalog XML once, in the constructor, and answers every later query from that parsed
 * tree.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Zenleren.BraraRio.Installer.Library.Support.XMLCabHelpers
{
    /// <summary>
    /// Reads the configuration catalog:
    /// &lt;catalog relname="" package_class="" app_id=""&gt;&lt;shared|core|partner&gt;&lt;cab name="" inf_name="" url=""/&gt;...
    /// </summary>
    public class XMLCabHelper
    {
        private readonly XElement catalog;

        public XMLCabHelper(string xml)
        {
            catalog = XElement.Parse(xml);
        }

        public string GetReleaseValue(string name)
        {
            // A missing attribute gives an empty string, never null.
            return (string)catalog.Attribute(name) ?? string.Empty;
        }

        public IList<CabComponent> GetCabs(string section)
        {
            // Collects the cab elements under every child with the given section name. A section
            // that is not there gives an empty list, and a missing cab attribute leaves that field
            // null.
            return catalog.Elements(section).Elements("cab").Select(cab => new CabComponent
            {
                name = (string)cab.Attribute("name"),
                inf_name = (string)cab.Attribute("inf_name"),
                url = (string)cab.Attribute("url")
            }).ToList();
        }
    }
}
