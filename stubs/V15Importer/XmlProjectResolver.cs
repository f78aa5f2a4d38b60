// Stand-in for the resolver of a workbench V15 sub-unit: reads the units that an exported unit
// file of the stand-in XML project uses.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using GenericUnits;

namespace V15Importer
{
    /// <summary>
    /// A unit's dependencies are the names of its "uses" attribute.
    /// </summary>
    public class XmlProjectResolver : GenericResolver
    {
        public static string[] UsedNames(XElement unit)
        {
            return ((string)unit.Attribute("uses") ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        }

        public override List<string> ResolveImplementation(string filePath, string sclFilePath, UnitType type)
        {
            return UsedNames(XElement.Load(filePath)).ToList();
        }
    }
}
