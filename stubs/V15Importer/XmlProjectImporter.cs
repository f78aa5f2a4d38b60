// Stand-in for the importer of a workbench V15 sub-unit. The workbench and its Openness API can't
// be had here: its "project" is a plain XML file,
// <Project><Device name cputype><Folder name><Unit name type language protected uses>...</Unit>.
using System;
using System.Linq;
using System.Xml.Linq;
using GenericUnits.CodeImporters;
using GenericUnits.Utils;
using V15Exporter;

namespace V15Importer
{
    /// <summary>
    /// Adds exported units to one device of an XML project file, in the folders that they were
    /// exported from, and saves the file when the project is closed.
    /// </summary>
    public class XmlProjectImporter : GenericImporter
    {
        protected override string GetOpennessSetupFolderImplementation()
        {
            return XmlProject.OpennessFolder();
        }

        protected override object OpenProjectImplementation(string ProjectPath)
        {
            return XmlProject.Open(ProjectPath);
        }

        protected override bool CloseProjectImplementation(object projectInstance)
        {
            ((XElement)projectInstance).Document.Save(this.ProjectSourcePath);
            return true;
        }

        protected override string[] ListDevicesImplementation(object projectInstance)
        {
            return XmlProject.ListDevices(projectInstance);
        }

        protected override object GetDeviceImplementation(string name, int position, object projectInstance)
        {
            return XmlProject.GetDevice(projectInstance, position);
        }

        // Every kind of unit goes under the device itself, in its own folders.
        protected override object GetCodeRootFolderImplementation(object deviceInstance)
        {
            return deviceInstance;
        }

        protected override object GetTagTablesRootFolderImplementation(object deviceInstance)
        {
            return deviceInstance;
        }

        protected override object GetUDTRootFolderImplementation(object deviceInstance)
        {
            return deviceInstance;
        }

        protected override object GetTechnologyObjectsRootFolderImplementation(object deviceInstance)
        {
            return deviceInstance;
        }

        /// <summary>
        /// The virtual location ends with the unit's own name; the names before it are its folders,
        /// created where missing. A unit that uses a unit the device does not hold yet is refused.
        /// </summary>
        public override bool ImportImplementation(object rootFolder, string[] foldersHierarchy, string xmlFilePath, string sclFilePath = null, bool isProtectrd = false)
        {
            XElement unit = XElement.Load(xmlFilePath);
            string[] present = ((XElement)this.DeviceInstance).Descendants("Unit").Select(element => (string)element.Attribute("name")).ToArray();
            string[] missing = XmlProjectResolver.UsedNames(unit).Where(name => !present.Contains(name)).ToArray();
            if (missing.Length > 0)
            {
                OutputFormatter.OutputInformation("Cannot import " + (string)unit.Attribute("name") + ", missing: " + string.Join(" ", missing));
                return false;
            }

            XElement folder = (XElement)rootFolder;
            foreach (string folderName in foldersHierarchy.Take(foldersHierarchy.Length - 1))
            {
                XElement child = folder.Elements("Folder").FirstOrDefault(element => (string)element.Attribute("name") == folderName);
                if (child == null)
                {
                    child = new XElement("Folder", new XAttribute("name", folderName));
                    folder.Add(child);
                }
                folder = child;
            }

            XElement existing = folder.Elements("Unit").FirstOrDefault(element => (string)element.Attribute("name") == (string)unit.Attribute("name"));
            if (existing == null)
            {
                folder.Add(unit);
                return true;
            }
            string answer = GenericUnits.CodeExporters.DefaultEntryPoint.GenericSelectItem(new[] { "Replace", "Keep" }, "The unit " + (string)unit.Attribute("name") + " is already in the project", "Unit already present", true);
            if (answer == null)
            {
                return false;
            }
            if (answer == "Replace")
            {
                existing.ReplaceWith(unit);
            }
            else if (answer != "Keep")
            {
                unit.SetAttributeValue("name", answer);
                folder.Add(unit);
            }
            return true;
        }
    }
}
