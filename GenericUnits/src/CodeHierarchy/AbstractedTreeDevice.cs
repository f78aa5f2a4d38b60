/*
 * Root of the code hierarchy tree: a trunk whose Name is the project name, carrying device, CPU,
 * workbench and target details. ToCodeHierarchy writes the whole tree as descriptor XML, with a
 * Device element holding Project, Tool and Portal elements followed by the folders, and
 * FromCodeHierarchy reads such a descriptor back.
 */
using System;
using System.Reflection;
using System.Security;
using System.Xml;

namespace GenericUnits.CodeHierarchy
{
    public class AbstractedTreeDevice : AbstractedTreeTrunk
    {

        public string DeviceName { get; private set; }
        public string CPUType { get; private set; }
        public string WorkbenchVersion { get; private set; }
        public string PortalTarget { get; private set; }
        public string Extension { get; private set; }

        /// <summary>
        /// No target gives "1", a target without extension "2", both "2.1". The constructor leaves
        /// the target null, so a new device reads "1" until ToCodeHierarchy fills PortalTarget.
        /// </summary>
        public string Version
        {
            get
            {
                if(string.IsNullOrEmpty(PortalTarget))
                {
                    return "1";
                }
                if(string.IsNullOrEmpty(Extension))
                {
                    return "2";
                }
                return "2.1";
            }
        }

        /// <summary>
        /// Empty or null arguments fall back to fixed placeholder text, and Extension to an empty
        /// string.
        /// </summary>
        public AbstractedTreeDevice(string WorkbenchVersion=null,string ProjectName=null,string DeviceName=null,string CPUType=null, string Extension = null) : base(string.IsNullOrEmpty(ProjectName) ? "Unknow Project" : ProjectName)
        {
            
            this.WorkbenchVersion = string.IsNullOrEmpty(WorkbenchVersion) ? "V13SP1" : WorkbenchVersion;
            this.DeviceName = string.IsNullOrEmpty(DeviceName) ? "Unknow Station" : DeviceName;
            this.CPUType = string.IsNullOrEmpty(CPUType) ? "Unknow Device" : CPUType;
            this.Extension = string.IsNullOrEmpty(Extension) ? "" : Extension;
            PortalTarget = null;
        }

        public override string ToCodeHierarchy()
        {
            string result = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>\r\n";
            // SecurityElement.Escape keeps quotes, ampersands and angle brackets in values from
            // breaking the markup.
            result += "<Device name=\"" + SecurityElement.Escape(DeviceName) + "\" cputype=\"" + SecurityElement.Escape(CPUType) + "\">\r\n";
            result += "<Project name=\"" + SecurityElement.Escape(Name) + "\" />\r\n";
            
            

            // The tool name is the entry domain name up to its first dot, so for a name like
            // Foo.exe it is Foo. A name with no dot is taken whole.
            string ToolName = AppDomain.CurrentDomain.FriendlyName.Split('.')[0];

            string ToolRelease = "yes";

            result += "<Tool name=\"" + SecurityElement.Escape(ToolName) + "\" version=\"" + SecurityElement.Escape(Assembly.GetEntryAssembly().GetName().Version.ToString()) + "\" release=\"" + ToolRelease + "\" />\n";
            
            // Without a stored target the tool name is lowercased, stripped of "exporter" and
            // "importer" and uppercased: FooExporter becomes fooexporter, then foo, then FOO. It
            // is stored in PortalTarget, so later calls and Version reuse it.
            string ToolTarget = PortalTarget == null ? ToolName.ToLower().Replace("exporter","").Replace("importer","").ToUpper() : PortalTarget;
            PortalTarget = ToolTarget;
            
            result += "<Portal identifier=\"" + SecurityElement.Escape(WorkbenchVersion) + "\" tooltarget=\"" + ToolTarget + "\""+(string.IsNullOrEmpty(Extension) ? "" : (" extension=\""+SecurityElement.Escape(Extension)+"\""))+" />";
            
            // Children follow the Portal element on their own lines, and the closing tag starts a
            // new line.
            result += ChildrenCodeHieriarchy();
            result += "\r\n</Device>";

            return result;
        }

        /// <summary>
        /// Expects the reader before the Device element. Each tag up to the closing Device tag is
        /// read once: Device, Project and Portal attributes are collected, each Folder subtree is
        /// parsed by AbstractedTreeTrunk and added, and other tags such as Tool are skipped.
        /// </summary>
        public static AbstractedTreeDevice FromCodeHierarchy(ref XmlReader XmlCode)
        {
            NextXmltag(ref XmlCode);

            AbstractedTreeDevice Device = null;

            string DeviceName=null;
            string CPUType=null;
            string ProjectName=null;
            string WorkbenchVersion=null;
            string ToolTarget=null;
            string Extension = null;

            do
            {
                if(XmlCode.Name.Equals("Device"))
                {
                    DeviceName = XmlCode.GetAttribute("name");
                    CPUType = XmlCode.GetAttribute("cputype");
                }
                else if(XmlCode.Name.Equals("Project"))
                {
                    ProjectName = XmlCode.GetAttribute("name");
                }
                else if (XmlCode.Name.Equals("Portal"))
                {
                    WorkbenchVersion = XmlCode.GetAttribute("identifier");
                    ToolTarget = XmlCode.GetAttribute("tooltarget");
                    Extension = XmlCode.GetAttribute("extension");
                }
                else if(XmlCode.Name.Equals("Folder"))
                {
                    if (Device == null)
                    {
                        // Created at the first Folder because folders need a parent; the values
                        // given here are overwritten after the loop.
                        Device = new AbstractedTreeDevice(WorkbenchVersion, ProjectName, DeviceName, CPUType);
                    }
                    Device.AddChild(AbstractedTreeTrunk.FromCodeHierarchy(ref XmlCode));
                }

                NextXmltag(ref XmlCode);
            }
            while (XmlCode.Name != "Device");

            // Attributes read after the first Folder are applied here as well, and the read values
            // replace the constructor defaults, including null. A descriptor without any Folder
            // gives a device without children.
            Device = Device ?? new AbstractedTreeDevice(WorkbenchVersion, ProjectName, DeviceName, CPUType);
            Device.CPUType = CPUType;
            Device.DeviceName = DeviceName;
            Device.Name = ProjectName;
            Device.PortalTarget = ToolTarget;
            Device.WorkbenchVersion = WorkbenchVersion;
            Device.Extension = Extension;

            return Device;
        }

    }
}
