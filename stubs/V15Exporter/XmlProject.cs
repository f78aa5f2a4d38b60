// Stand-in for the workbench's project API, shared by the stand-in V15 exporter and importer: a
// "project" is a plain XML file, <Project><Device name cputype><Folder name><Unit ...>.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace V15Exporter
{
    /// <summary>
    /// Opens an XML project file and finds its devices, and gives the Openness folder that the
    /// environment sets for the stand-in workbench.
    /// </summary>
    public static class XmlProject
    {
        /// <summary>
        /// The environment variable that gives the Openness folder of the stand-in workbench.
        /// </summary>
        public const string OpennessFolderVariable = "WORKBENCH_OPENNESS_DIR";

        /// <summary>
        /// Null, reported as Not_Setup, when the variable is not set.
        /// </summary>
        public static string OpennessFolder()
        {
            return Environment.GetEnvironmentVariable(OpennessFolderVariable);
        }

        public static XElement Open(string projectPath)
        {
            XElement project = XDocument.Load(projectPath).Root;
            if (project.Name != "Project")
            {
                throw new InvalidDataException("Not a project file: " + projectPath);
            }
            return project;
        }

        public static string[] ListDevices(object project)
        {
            return ((XElement)project).Elements("Device").Select(device => (string)device.Attribute("name")).ToArray();
        }

        public static XElement GetDevice(object project, int position)
        {
            return ((XElement)project).Elements("Device").ElementAt(position);
        }
    }
}
