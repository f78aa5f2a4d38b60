/*
 * Holds the state shared by the project-processing tools: the open project, the device list, the
 * selected device, a temp folder and a per-run log file. Subclasses supply the opening, closing,
 * listing and device lookup through abstract methods. The public wrappers add validation, logging
 * and exception handling. SetProject must come before OpenProject, and ListDevices before
 * SetDevice. Initialize clears the state on SetProject, on a failed open and on a successful
 * close.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.IO;
using static PrineVio.FilesAndFolders;
using PrineVio;
using GenericUnits.Utils;

namespace GenericUnits
{
    public abstract class GenericCodeProcessor
    {
        /// <summary>
        /// Cached after the first successful ListDevices and cleared by Initialize. SetDevice
        /// indexes into it.
        /// </summary>
        private String[] Devices;

        protected object ProjectInstance;
        protected object DeviceInstance;
        private String _TempFolderPath;

        public string ProjectSourcePath { get; private set; }
        /// <summary>
        /// Computed once on first read and then reused. That first read also passes the folder to
        /// EraseFolder.
        /// </summary>
        public string TempFolderPath
        {
            get
            {
                if (_TempFolderPath == null)
                {
                    _TempFolderPath = FilesAndFolders.GetTempFolder("dramevio-automation");
                    FilesAndFolders.EraseFolder(_TempFolderPath, false);
                }
                return _TempFolderPath;
            }
            private set
            {
                _TempFolderPath = value;
            }
        }

        private Logger _Log;
        /// <summary>
        /// Created on first use in the project's folder with a timestamped name, so each log
        /// created gives a new file. A header with machine and runtime details is written at
        /// creation.
        /// </summary>
        protected Logger Log
        {
            get
            {
                if (_Log == null)
                {
                    _Log = new Logger(Path.GetDirectoryName(ProjectSourcePath), "Dramevio_Import_Export_" + DateTime.Now.ToString("dd_MM_yyyy_HH_mm_ss") + ".txt");
                    // These nested Log reads do not recurse, because _Log is already assigned
                    // above.
                    Log.AppendLine("----------", "Log");
                    Log.AppendLine("Windows version=" + Environment.OSVersion + ", Supports 64 bits instructions=" + Environment.Is64BitOperatingSystem.ToString() + ", Use 64 bits instructions=" + Environment.Is64BitProcess.ToString(), "Log");
                    Log.AppendLine("Computer name=" + Environment.MachineName + ", Current user name=" + Environment.UserName + ", Common env. language version=" + Environment.Version, "Log");
                    Log.AppendLine("----------", "Log");
                }
                return _Log;
            }
            // The setter accepts only null, which closes the current file so that the next access
            // opens a new one. Any other value throws.
            set
            {
                if (value == null)
                {
                    if (_Log != null)
                        _Log.CloseLogFile();
                    _Log = null;
                }
                else
                {
                    throw new InvalidOperationException("Cannot manually reset the log system for safety reasons");
                }
            }
        }

        public GenericCodeProcessor()
        {
            Initialize();
        }

        /// <summary>
        /// Resets the project, device, path and device cache. Subclasses extend it to clear their
        /// own state.
        /// </summary>
        protected virtual void Initialize()
        {
            ProjectInstance = null;
            DeviceInstance = null;
            ProjectSourcePath = null;
            Devices = null;
        }
        /// <summary>
        /// Rejects the call while a project is open, and rejects empty or nonexistent paths,
        /// throwing in each case. Initialize runs before the path is stored, so the device cache
        /// from any earlier project is dropped.
        /// </summary>
        public virtual void SetProject(string APXXPath)
        {
            if (ProjectInstance != null)
            {
                Log.AppendLine("SetProject (e): Try to reset the project after the creation of the instance", "SetProject");
                throw new InvalidOperationException("Cannot change project's path during an operation of exportation");
            }
            if (string.IsNullOrEmpty(APXXPath))
            {
                Log.AppendLine("SetProject (e): Empty or null APXXPath", "SetProject");
                throw new InvalidOperationException("Cannot instanciate GenericUnit using empty or null arguments");
            }
            if (!File.Exists(APXXPath))
            {
                Log.AppendLine("SetProject (e): Invalid APXXPath", "SetProject");
                throw new InvalidOperationException("File " + APXXPath + " does not exists");
            }
            Initialize();
            // Stored in full, so that the log and the export land beside a project given by a
            // relative path.
            ProjectSourcePath = Path.GetFullPath(APXXPath);
            Log.AppendLine("SetProject: this.APXXPath=" + ProjectSourcePath, "SetProject");
        }
        /// <summary>
        /// A thrown exception is reported and resets all state, including the source path. The
        /// result is true only when the implementation returned a non-null project.
        /// </summary>
        public virtual bool OpenProject()
        {
            try
            {
                ProjectInstance = OpenProjectImplementation(ProjectSourcePath);
                Log.AppendLine("OpenProject: Project openned", "OpenProject");
            } 
            catch (Exception e)
            {
                OutputFormatter.OutputException(e);
                Log.AppendLine("OpenProject (e): " + e.ToString(), "OpenProject");
                Initialize();
            }
            return ProjectInstance != null;
        }
        /// <summary>
        /// On success, state is cleared and the log file is closed. On failure, the project and
        /// device stay set, and only an error is logged.
        /// </summary>
        public virtual bool CloseProject()
        {
            Boolean res = false;
            try
            {
                res = CloseProjectImplementation(ProjectInstance);
            }
            catch (Exception e)
            {
                OutputFormatter.OutputException(e);
                Log.AppendLine("CloseProject (e): " + e.ToString(), "CloseProject");
                res = false;
            }
            if (res)
            {
                Initialize();
                Log.AppendLine("CloseProject: Project closed", "CloseProject");
                Log = null;
                return true;
            }
            else
            {
                Log.AppendLine("CloseProject (e): Project closing error", "CloseProject");
                return false;
            }
        }
        /// <summary>
        /// Throws when no project is open. The list is fetched once and cached. A failed fetch
        /// leaves the cache null and returns null, so a later call retries.
        /// </summary>
        public virtual string[] ListDevices()
        {
            if (ProjectInstance == null)
            {
                Log.AppendLine("ListDevices (e): No instance of project is made", "ListDevices");
                throw new InvalidOperationException("Cannot enumerate the devices when no projects are openned");
            }
            if (Devices == null)
            {
                try
                {
                    Devices = ListDevicesImplementation(ProjectInstance);
                    Log.AppendLine("ListDevices: this.Devices=[" + String.Join(", ", Devices) + "]", "ListDevices");
                }
                catch (Exception e)
                {
                    OutputFormatter.OutputException(e);
                    Log.AppendLine("ListDevices (e): " + e.ToString(), "ListDevices");
                    Devices = null;
                }
            }
            return Devices;
        }
        /// <summary>
        /// Throws when ListDevices has not produced a list or the index is out of range. An
        /// exception from the implementation, or a null device, yields false.
        /// </summary>
        public virtual bool SetDevice(int position)
        {
            if (Devices == null || position < 0 || position >= Devices.Length)
            {
                Log.AppendLine("SetDevice (e): Invalid index: " + position.ToString() + ", or invalid internal devices list: " + (Devices == null ? "NULL" : "NOT NULL"), "SetDevice");
                throw new InvalidOperationException("Cannot select the given device because the given parameters are wrong");
            }
			
            try
            {
				DeviceInstance = GetDeviceImplementation(Devices[position], position, ProjectInstance);
				Log.AppendLine("SetDevice: Selected device=" + Devices[position], "SetDevice");
            }
            catch(Exception e)
            {
                OutputFormatter.OutputException(e);
                Log.AppendLine("SetDevice (e): " + e.ToString(), "SetDevice");
                return false;
            }
            return DeviceInstance != null;
        }
        /// <summary>
        /// Returns a free path inside the temp folder. The names codehierarchy.xml and
        /// hardware.xml, in any case, get a leading underscore so they never take the place of
        /// those files.
        /// </summary>
        protected string GetUniqFilePath(string Filename)
        {
            // Code hierarchy and hardware file names are reserved, prefix them
            if (Filename.ToLower().Equals("codehierarchy.xml") || Filename.ToLower().Equals("hardware.xml"))
            {
                Filename = "_" + Filename;
            }
            return Utils.FolderAndFilesUtils.UniqAndValidFileName(TempFolderPath, Filename);
        }
        /// <summary>
        /// Builds an identifier from the setup folder path, using the segment that starts with this
        /// executable's base name. For a folder of "...\\V15\\Bin" and an exe named
        /// "V15Importer.exe", the name becomes "V15" and the result is "V15". Returns an empty
        /// string when there is no setup folder, the folder does not hold the name, or no
        /// separator follows.
        /// </summary>
        protected virtual String GetWorkbenchIdentifyingStringImplementation(object projectInstance)
        {
            // With the default empty setup folder, this becomes a lone separator and the method
            // returns "".
            string SetupFolder = GetOpennessSetupFolder() + Path.DirectorySeparatorChar;
            if (String.IsNullOrEmpty(SetupFolder) || SetupFolder.Equals(Path.DirectorySeparatorChar.ToString())) { return ""; }
            // For an exe named "V15SP1Importer.exe", the name becomes "V15SP1Importer", then
            // "V15SP1" once the case-insensitive "importer" is removed, then "V15" after cutting
            // at "SP".
            string ThisExeName = AppDomain.CurrentDomain.FriendlyName.Split('.')[0];
            ThisExeName = ThisExeName.ToLower().Replace("exporter", "").Replace("importer", "").ToUpper();
            ThisExeName = ThisExeName.Contains("SP") ? ThisExeName.Substring(0, ThisExeName.IndexOf("SP")) : ThisExeName;                

            var idx = SetupFolder.LastIndexOf(ThisExeName);
            if (idx < 0) { return ""; }
            var idx2 = idx + 3;
            while(idx2 < SetupFolder.Length)
            {
                if (SetupFolder[idx2] == Path.DirectorySeparatorChar || SetupFolder[idx2] == Path.AltDirectorySeparatorChar)
                    break;
                else
                    idx2++;
            }
            if (idx2 >= SetupFolder.Length) { return ""; }
            return SetupFolder.Substring(idx, idx2 - idx).Replace(" ", "").ToUpper();
        }
        public string GetOpennessSetupFolder()
        {
            return GetOpennessSetupFolderImplementation();
        }
        /// <summary>
        /// The default reports no setup folder. HandleDefaultArgs then prints an empty line,
        /// because the value is "", not null.
        /// </summary>
        protected virtual string GetOpennessSetupFolderImplementation()
        {
            return "";
        }
        protected abstract object OpenProjectImplementation(string ProjectPath);
        protected abstract bool CloseProjectImplementation(object projectInstance);
        protected abstract string[] ListDevicesImplementation(object projectInstance);
        protected abstract object GetDeviceImplementation(string name, int position, object projectInstance);
    }
}
