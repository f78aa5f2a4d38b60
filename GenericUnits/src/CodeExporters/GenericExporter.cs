/*
 * Gives each workbench-specific step a public wrapper that passes the stored project or device
 * instance, or the component held by a folder or unit, to the matching abstract Implementation
 * method and writes one log line. A caller walks the device's code from GetRootFolder, through
 * EnumerateFolders and EnumeratePOUs, and then calls ExportPOU on each unit. ExportPOU makes the
 * returned file paths relative to the temp folder.
 */
using System;
using System.IO;

namespace GenericUnits.CodeExporters
{
    /// <summary>
    /// Base for exporters: after SetProject, OpenProject and SetDevice it walks the device's
    /// folders and units and exports each one. Subclasses supply the workbench-specific
    /// implementations.
    /// </summary>
    public abstract class GenericExporter : GenericCodeProcessor
    {
        public string GetProjectName()
        {
            // The project instance is passed through as it stands, and nothing here checks that it
            // was set.
            string name = this.GetProjectNameImplementation(this.ProjectInstance);
            this.Log.AppendLine("GetProjectName: " + name, "GetProjectName");
            return name;
        }

        public string GetDeviceName()
        {
            string name = this.GetDeviceNameImplementation(this.DeviceInstance);
            this.Log.AppendLine("GetDeviceName: " + name, "GetDeviceName");
            return name;
        }

        public string GetDeviceCPUType()
        {
            string cpuType = this.GetDeviceCPUTypeImplementation(this.DeviceInstance);
            this.Log.AppendLine("GetDeviceCPUType: " + cpuType, "GetDeviceCPUType");
            return cpuType;
        }

        public string GetWorkbenchIdentifyingString()
        {
            string identifier = this.GetWorkbenchIdentifyingStringImplementation(this.ProjectInstance);
            this.Log.AppendLine("GetWorkbenchIdentifyingString: " + identifier, "GetWorkbenchIdentifyingString");
            return identifier;
        }

        /// <summary>
        /// The folder whose sub-folders hold the device's code.
        /// </summary>
        public ExporterFolder GetRootFolder()
        {
            ExporterFolder root = this.GetRootFolderImplementation(this.DeviceInstance);
            this.Log.AppendLine("GetRootFolder: " + root, "GetRootFolder");
            return root;
        }

        public ExporterFolder[] EnumerateFolders(ExporterFolder parent)
        {
            this.Log.AppendLine("EnumerateFolders: " + parent, "EnumerateFolders");
            // The folder is logged before its component is read, so a null folder still leaves a
            // log line before the call throws.
            return this.EnumerateFoldersImplementation(parent.WorkbenchStandardComponent);
        }

        public ExporterPOU[] EnumeratePOUs(ExporterFolder folder)
        {
            this.Log.AppendLine("EnumeratePOUs: " + folder, "EnumeratePOUs");
            return this.EnumeratePOUsImplementation(folder.WorkbenchStandardComponent);
        }

        /// <summary>
        /// Exports one unit into the temp folder. The unit's identity is given even when its export
        /// fails, and the file names are relative to the temp folder, the root of the ZIP.
        /// </summary>
        public bool ExportPOU(ExporterPOU pou, out string unitName, out UnitType type, out UnitLanguage language, out bool knowHowProtected, out string xmlFilePath, out string sclFilePath)
        {
            // The implementation receives both the unit's component and its parent's component,
            // and it sets every out value before the paths are rewritten.
            bool exported = this.ExportPOUImplementation(pou.WorkbenchStandardComponent, pou.WorkbenchStandardComponentParent, out unitName, out type, out language, out knowHowProtected, out xmlFilePath, out sclFilePath);
            // For example, with TempFolderPath "C:\tmp\exp", the path "C:\tmp\exp\Main.xml"
            // becomes "Main.xml".
            xmlFilePath = this.RelativeToTempFolder(xmlFilePath);
            sclFilePath = this.RelativeToTempFolder(sclFilePath);
            this.Log.AppendLine("ExportPOU: " + pou + " exported=" + exported + ", type=" + type + ", language=" + language + ", protected=" + knowHowProtected + ", xml=" + xmlFilePath + ", scl=" + sclFilePath, "ExportPOU");
            return exported;
        }

        private string RelativeToTempFolder(string filePath)
        {
            // The separator is appended so that a sibling folder such as "C:\tmp\exp2" does not
            // count as inside "C:\tmp\exp", and so that the result has no leading separator.
            string folder = this.TempFolderPath + Path.DirectorySeparatorChar;
            // A null path, or a path outside the temp folder, is returned unchanged.
            return filePath != null && filePath.StartsWith(folder) ? filePath.Substring(folder.Length) : filePath;
        }

        /// <summary>
        /// Subclasses receive the workbench objects untyped, as the project, device, folder or unit
        /// component, and must cast them to their own types.
        /// </summary>
        protected abstract string GetProjectNameImplementation(object projectInstance);
        protected abstract string GetDeviceNameImplementation(object deviceInstance);
        protected abstract string GetDeviceCPUTypeImplementation(object deviceInstance);
        protected abstract ExporterFolder GetRootFolderImplementation(object deviceInstance);
        protected abstract ExporterFolder[] EnumerateFoldersImplementation(object folderComponent);
        protected abstract ExporterPOU[] EnumeratePOUsImplementation(object folderComponent);
        protected abstract bool ExportPOUImplementation(object pouComponent, object pouParentComponent, out string unitName, out UnitType type, out UnitLanguage language, out bool knowHowProtected, out string xmlFilePath, out string sclFilePath);
    }
}
