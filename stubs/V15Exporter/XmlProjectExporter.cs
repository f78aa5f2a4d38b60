// Stand-in for the exporter of a workbench V15 sub-unit. The workbench and its Openness API can't
// be had here: its "project" is a plain XML file,
// <Project><Device name cputype><Folder name><Unit name type language protected uses>...</Unit>.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using GenericUnits;
using GenericUnits.CodeExporters;

namespace V15Exporter
{
    /// <summary>
    /// Exports the units of one device of an XML project file, one XML file per unit and the text
    /// of SCL units in a .scl file beside it. Protected units are reported and not exported.
    /// </summary>
    public class XmlProjectExporter : GenericExporter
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

        protected override string GetProjectNameImplementation(object projectInstance)
        {
            return Path.GetFileNameWithoutExtension(this.ProjectSourcePath);
        }

        protected override string GetDeviceNameImplementation(object deviceInstance)
        {
            return (string)((XElement)deviceInstance).Attribute("name");
        }

        protected override string GetDeviceCPUTypeImplementation(object deviceInstance)
        {
            return (string)((XElement)deviceInstance).Attribute("cputype");
        }

        protected override ExporterFolder GetRootFolderImplementation(object deviceInstance)
        {
            return new ExporterFolder(this.GetDeviceNameImplementation(deviceInstance), deviceInstance);
        }

        protected override ExporterFolder[] EnumerateFoldersImplementation(object folderComponent)
        {
            return ((XElement)folderComponent).Elements("Folder").Select(folder => new ExporterFolder((string)folder.Attribute("name"), folder)).ToArray();
        }

        protected override ExporterPOU[] EnumeratePOUsImplementation(object folderComponent)
        {
            return ((XElement)folderComponent).Elements("Unit").Select(unit => new ExporterPOU((string)unit.Attribute("name"), unit, folderComponent)).ToArray();
        }

        protected override bool ExportPOUImplementation(object pouComponent, object pouParentComponent, out string unitName, out UnitType type, out UnitLanguage language, out bool knowHowProtected, out string xmlFilePath, out string sclFilePath)
        {
            XElement unit = (XElement)pouComponent;
            unitName = (string)unit.Attribute("name");
            Enum.TryParse((string)unit.Attribute("type"), true, out type);
            Enum.TryParse((string)unit.Attribute("language"), true, out language);
            knowHowProtected = (string)unit.Attribute("protected") == "yes";
            xmlFilePath = null;
            sclFilePath = null;
            if (knowHowProtected)
            {
                return false;
            }
            xmlFilePath = this.GetUniqFilePath(unitName + ".xml");
            unit.Save(xmlFilePath);
            if (language == UnitLanguage.SCL)
            {
                sclFilePath = this.GetUniqFilePath(unitName + ".scl");
                File.WriteAllText(sclFilePath, unit.Value);
            }
            return true;
        }
    }
}
