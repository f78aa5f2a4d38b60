/*
 * Builds a static registry that maps lowercase project extensions to BetterTools records, each
 * holding a PLC brand, exporter and importer executable paths, and their requirement lists.
 * BetterToolsManager fills the registry lazily on first use by walking every folder under the
 * application base directory. A folder with a unit.xml is read for brand, extension, type, entry
 * point and dependencies. Any other folder is tried as a single-executable TIA folder whose
 * version comes from the file name. Projects are then resolved to a tool: a ZIP export is read for
 * the Portal tag in its codeHierarchy.xml to pick an importer, and any other file's extension
 * picks an exporter.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;

namespace ImportExportMainUnitGui.SubUnitsCommunication
{
    /// <summary>
    /// Holds one exporter/importer pair for a single extension. The Add methods return the same
    /// instance, so calls can be chained after New.
    /// </summary>
    public class BetterTools
    {
        // The requirements changes with the version, that is why having a list is needed
        public string TargetPLC { get; private set; }

        public string ExporterPath { get; private set; }

        public bool ExporterAvailable { 
            get 
            {
                return !string.IsNullOrEmpty(this.ExporterPath);
            } 
        }

        /// <summary>
        /// GetVersionInfo needs a real path, so check ExporterAvailable before reading this.
        /// </summary>
        public string ExporterVersion
        {
            get
            {
                return FileVersionInfo.GetVersionInfo(this.ExporterPath).ProductVersion;
            }
        }

        public LinkedList<string> ExporterRequirements { get; private set; }

        public string ImporterPath { get; private set; }

        public bool ImporterAvailable
        {
            get
            {
                return !string.IsNullOrEmpty(this.ImporterPath);
            }
        }

        public string ImporterVersion
        {
            get
            {
                return FileVersionInfo.GetVersionInfo(this.ImporterPath).ProductVersion;
            }
        }

        public LinkedList<string> ImporterRequirements { get; private set; }

        /// <summary>
        /// An empty brand throws. Both requirement lists start empty and both paths start null.
        /// </summary>
        public BetterTools(string PLCBrand)
        {
            if(string.IsNullOrEmpty(PLCBrand))
            {
                throw new System.InvalidOperationException("Parameter PLCBrand cannot be null or empty");
            }
            this.TargetPLC = PLCBrand;

            this.ExporterRequirements = new LinkedList<string>();
            this.ImporterRequirements = new LinkedList<string>();
        }

        public static BetterTools New(string PLCBrand)
        {
            return new BetterTools(PLCBrand);
        }

        public BetterTools AddExporter(string ExporterPath)
        {
            if(!System.IO.File.Exists(ExporterPath))
            {
                throw new InvalidOperationException("The given exporter path cannot be invalid");
            }

            // A later call replaces the earlier path, so each record holds at most one exporter.
            this.ExporterPath = ExporterPath;

            return this;
        }

        public BetterTools AddExporterRequirement(LinkedList<string> Requirement)
        {
            foreach (string req in Requirement)
            {
                // AddFirst reverses the input order, and values are lowercased: ["A","B"] is
                // stored as "b","a". Repeated calls add to the front, and duplicates are kept.
                this.ExporterRequirements.AddFirst(req.ToLower());
            }
            return this;
        }

        public BetterTools AddImporter(string ImporterPath)
        {
            if (!System.IO.File.Exists(ImporterPath))
            {
                throw new InvalidOperationException("The given importer path cannot be invalid");
            }

            // A later call replaces the earlier importer path.
            this.ImporterPath = ImporterPath;

            return this;
        }

        public BetterTools AddImporterRequirement(LinkedList<string> Requirement)
        {
            foreach (string req in Requirement)
            {
                this.ImporterRequirements.AddFirst(req.ToLower());
            }
            return this;
        }
    }

    public class BetterToolsManager
    {
        /// <summary>
        /// Null until first use. Every key is a lowercase extension.
        /// </summary>
        private static Dictionary<String, BetterTools> _ExtensionToUnit = null;
        public static Dictionary<string, BetterTools> ExtensionToUnit
        {
            get
            {
                EnsureDictionaryAvailability();
                // Returns a copy, so callers cannot add or remove entries. The BetterTools values
                // in the copy are the same objects the registry holds.
                return new Dictionary<string, BetterTools>(_ExtensionToUnit);
            }
            private set
            {
                _ExtensionToUnit = value;
            }
        }

        public static void EnsureDictionaryAvailability(bool Force = false)
        {
            // Force discards the current registry so that the scan below runs again.
            if(Force && _ExtensionToUnit != null)
            {
                _ExtensionToUnit.Clear();
                _ExtensionToUnit = null;
            }

            if(_ExtensionToUnit == null)
            {
                // The field is set before scanning, so AddExporterUnit and AddImporterUnit, called
                // during the scan, see a non-null registry and do not start a nested scan.
                _ExtensionToUnit = new Dictionary<string, BetterTools>();
                EnumerateTheUnits();
            }
        }

        /// <summary>
        /// Throws when Path does not exist. Otherwise it creates or reuses the record for the
        /// lowercased extension and sets its exporter path.
        /// </summary>
        protected static void AddExporterUnit(string PLCBrand, string Extension, string Path)
        {
            if (!System.IO.File.Exists(Path))
            {
                throw new InvalidOperationException("The path for the exporter unit is not valid");
            }

            EnsureDictionaryAvailability();

            // Create new Unit if not already in the list
            if (!_ExtensionToUnit.ContainsKey(Extension.ToLower()))
            {
                // The brand is taken only when the record is created. A later unit with the same
                // extension but another brand keeps the first brand.
                _ExtensionToUnit.Add(Extension.ToLower(), new BetterTools(PLCBrand));
            }
            // Because the extension is lowercased both when stored and when looked up, "AP15" and
            // "ap15" share one record.
            _ExtensionToUnit[Extension.ToLower()].AddExporter(Path);
        }

        protected static void AddImporterUnit(string PLCBrand, string Extension, string Path)
        {
            if (!System.IO.File.Exists(Path))
            {
                throw new InvalidOperationException("The path for the importer unit is not valid");
            }

            EnsureDictionaryAvailability();

            // Create new Unit if not already in the list
            if (!_ExtensionToUnit.ContainsKey(Extension.ToLower()))
            {
                _ExtensionToUnit.Add(Extension.ToLower(), new BetterTools(PLCBrand));
            }
            _ExtensionToUnit[Extension.ToLower()].AddImporter(Path);
        }

        protected static void AddOldTIAFormatUnit(string UnitFolder)
        {
            string UnitLocation = "";
            // Find executable, should be only file in folder thus simulating old behavior
            foreach (string UnitFilePath in System.IO.Directory.EnumerateFiles(UnitFolder))
            {
                if(UnitFilePath.ToLower().EndsWith(".exe") &&
                    !UnitFilePath.ToLower().Contains("vshost"))
                {
                    // Each matching file overwrites the previous one, so when there are several
                    // executables, the last one enumerated is used.
                    UnitLocation = UnitFilePath;
                }
            }
            if(string.IsNullOrEmpty(UnitLocation))
            {
                return;
            }

            // The flags are equal when the name holds both words or neither, and such a folder is
            // skipped.
            bool IsExporter = System.IO.Path.GetFileName(UnitLocation).ToLower().Contains("exporter");
            bool IsImporter = System.IO.Path.GetFileName(UnitLocation).ToLower().Contains("importer");
            // Prevent ambiguous naming
            if (IsExporter == IsImporter)
            {
                return;
            }

            // Trace: "V13SP1Importer" becomes "v13sp1importer", the text before the first 's' is
            // "v13", and removing "v" leaves "13". "V14Exporter" becomes "v14exporter", which has
            // no 's', so removing "v" and "exporter" leaves "14".
            string Version = System.IO.Path.GetFileNameWithoutExtension(UnitLocation).ToLower().Split('s')[0].Replace("v","")
                .Replace("exporter", "")
                .Replace("importer", "")
                .Replace("fbck", "");
            // Check if numeric and throw if not
            try
            {
                // short.Parse rejects an empty string, non-digits and values outside the short
                // range, so any of these rejects the folder.
                short.Parse(Version);
            }catch(Exception e)
            {
                // AddUnit catches and prints this exception, so a badly named executable only
                // skips its own folder.
                throw new Exception("Invalid plugin name \"" + UnitLocation + "\", cannot use it");
            }

            if (IsExporter)
            {
                // Both the brand and the extension come from the version: "14" gives "TIA Portal
                // V14" and "ap14".
                AddExporterUnit("TIA Portal V" + Version, "ap" + Version, UnitLocation);
            }
            else
            {
                AddImporterUnit("TIA Portal V" + Version, "ap" + Version, UnitLocation);
            }
        }

        public static void AddUnit(string UnitFolder)
        {
            // A folder with unit.xml is read in the new format. Without it, the folder is tried in
            // the single-executable format.
            string UnitInformationLocation = UnitFolder + System.IO.Path.DirectorySeparatorChar + "unit.xml";
            if(System.IO.File.Exists(UnitInformationLocation))
            {
                // Unit definition exists, can parse it and then add it to the dict
                XmlReader UnitMetaDataReader = XmlReader.Create(UnitInformationLocation);
                string UnitEntrypoint = null;
                string Extension = null;
                string TargetDevice = null;
                bool MarkedAsImporter = false;
                bool MarkedAsExporter = false;
                bool InDependanciesMode = false;
                LinkedList<string> Requirements = new LinkedList<string>();
                // Each value is read up to its end tag, so the next Read reaches the following
                // element even without whitespace between them.
                while (UnitMetaDataReader.Read())
                {
                    if(UnitMetaDataReader.NodeType != XmlNodeType.Element)
                    {
                        // Element names are compared in lowercase, so "PLCBrand" matches
                        // "plcbrand". The dependancies block ends only at its own end tag.
                        if (InDependanciesMode && UnitMetaDataReader.NodeType == XmlNodeType.EndElement && UnitMetaDataReader.Name.ToLower().Equals("dependancies"))
                        {
                            InDependanciesMode = false;
                        }
                        continue;
                    }

                    if (InDependanciesMode)
                    {
                        // Inside the block, each element's name, not its text, becomes a
                        // requirement. This includes nested elements and elements named like
                        // plcbrand.
                        Requirements.AddLast(UnitMetaDataReader.Name);
                    }
                    else if (UnitMetaDataReader.Name.ToLower().Equals("plcbrand"))
                    {
                        // For plcbrand, extension and entrypoint, the first non-empty value wins
                        // and later elements are ignored.
                        if (string.IsNullOrEmpty(TargetDevice))
                        { 
                            TargetDevice = UnitMetaDataReader.ReadString();
                        }
                    }
                    else if(UnitMetaDataReader.Name.ToLower().Equals("extension"))
                    {
                        if(string.IsNullOrEmpty(Extension))
                        {
                            Extension = UnitMetaDataReader.ReadString();
                        }
                    }
                    else if(UnitMetaDataReader.Name.ToLower().Equals("type"))
                    {
                        // Unlike the other fields, type is overwritten each time, so the last type
                        // element decides. A value other than importer or exporter clears both
                        // flags.
                        string FlagMarking = UnitMetaDataReader.ReadString();
                        MarkedAsImporter = FlagMarking.ToLower().Equals("importer");
                        MarkedAsExporter = FlagMarking.ToLower().Equals("exporter");
                    }
                    else if (UnitMetaDataReader.Name.ToLower().Equals("entrypoint"))
                    {
                        if(string.IsNullOrEmpty(UnitEntrypoint))
                        {
                            // The entry point is taken as relative to the unit folder.
                            UnitEntrypoint = UnitFolder + System.IO.Path.DirectorySeparatorChar + UnitMetaDataReader.ReadString();
                        }
                    }
                    else if (UnitMetaDataReader.Name.ToLower().Equals("dependancies"))
                    {
                        // An empty element has no closing tag to end the block.
                        InDependanciesMode = !UnitMetaDataReader.IsEmptyElement;
                    }

                }
                UnitMetaDataReader.Close();

                // Validate we have everything required
                if(MarkedAsImporter != MarkedAsExporter &&
                    !string.IsNullOrEmpty(TargetDevice) &&
                    !string.IsNullOrEmpty(Extension) &&
                    !string.IsNullOrEmpty(UnitEntrypoint) &&
                    System.IO.File.Exists(UnitEntrypoint))
                {
                    if (MarkedAsExporter)
                    {
                        AddExporterUnit(TargetDevice, Extension, UnitEntrypoint);
                        // Requirements are attached once the record exists, and
                        // AddExporterRequirement lowercases and reverses them.
                        _ExtensionToUnit[Extension.ToLower()].AddExporterRequirement(Requirements);
                    }
                    else
                    {
                        AddImporterUnit(TargetDevice, Extension, UnitEntrypoint);
                        _ExtensionToUnit[Extension.ToLower()].AddImporterRequirement(Requirements);
                    }
                }
            }
            else
            {
                try
                {
                    // Old format and new not recognized, should try with old
                    AddOldTIAFormatUnit(UnitFolder);
                }catch(Exception e)
                {
                    // Any failure in the single-executable attempt, such as an unreadable folder
                    // or a bad version name, is printed, and the folder is skipped.
                    Console.WriteLine(e);
                    // Not a valid unit folder, do nothing
                }
            }
        }

        protected static string GetPortalCodeHExtensionAttr(string PortalLineInCodeH)
        {
            XmlDocument xmlDoc = new XmlDocument();
            // The Portal element text is prefixed with an XML declaration so that it parses as a
            // one-element document. Malformed text throws XmlException to the caller.
            xmlDoc.LoadXml("<?xml version='1.0' ?>" + PortalLineInCodeH);

            XmlAttributeCollection xmlAttrColl = xmlDoc.DocumentElement.Attributes;
            if (xmlAttrColl == null || xmlAttrColl.Count == 0 ||
                xmlAttrColl.GetNamedItem("extension") == null)
            {
                // A missing attribute yields "", which matches no registry key.
                return "";
            }
            
            return xmlAttrColl.GetNamedItem("extension").InnerText;
        }

        protected static string GetPortalCodeHToolTargetAttr(string PortalLineInCodeH)
        {
            string ToolTarget = "";
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml("<?xml version='1.0' ?>" + PortalLineInCodeH);

            XmlAttributeCollection xmlAttrColl = xmlDoc.DocumentElement.Attributes;
            if (xmlAttrColl == null || xmlAttrColl.Count == 0 ||
                xmlAttrColl.GetNamedItem("tooltarget") == null)
            {
                return "";
            }

            ToolTarget = xmlAttrColl.GetNamedItem("tooltarget").InnerText;
            ToolTarget = ToolTarget == null ? "": ToolTarget;

            // Formatting checks
            // Example "VT2015SP1"
            if (ToolTarget.Contains("SP"))
            {
                int Index = ToolTarget.IndexOf("SP");
                // Cuts at the first "SP", dropping the service-pack part.
                ToolTarget = ToolTarget.Substring(0, Index);
            }
            // Example "VT2015"
            ToolTarget = System.Text.RegularExpressions.Regex.Replace(ToolTarget, "[^0-9_]", "");
            // After the replace, only digits and underscores remain: "V15_1" becomes "15_1" and
            // gives "ap15_1".
            if (ToolTarget.Length > 0)
            {
                return "ap" + ToolTarget;
            }
            // An empty string is returned when no digits remain.
            return "";
        }

        public static string GetZipTargetProjectExtension(string ProjectZipPath)
        {
            // Only the suffix of the name is checked, case-insensitively; the content is checked
            // next.
            if(!ProjectZipPath.ToLower().EndsWith(".zip"))
            {
                throw new InvalidOperationException("The given project is not a ZIP file");
            }

            // Check for project validity
            string PortalLineInCodeH = GetPortalTagFromCodeHierarchy(ProjectZipPath);
            if(string.IsNullOrEmpty(PortalLineInCodeH))
            {
                throw new InvalidOperationException("The given project is not a valid export ZIP file");
            }

            // Get related extension
            string TargetExtension = "";
            // A substring test on the whole element text picks the parser, and "extension" is
            // tested first. If that word appears without an extension attribute, "" is returned.
            if (PortalLineInCodeH.Contains("extension"))
            {
                TargetExtension = GetPortalCodeHExtensionAttr(PortalLineInCodeH);
            }
            else if(PortalLineInCodeH.Contains("tooltarget"))
            {
                TargetExtension = GetPortalCodeHToolTargetAttr(PortalLineInCodeH);
            } else
            {
                // Default for 2013 version
                TargetExtension = "ap13";
            }

            return TargetExtension;
        }

        public static string GetSubUnitExecutablePathFromProject(string ProjectPath)
        {
            EnsureDictionaryAvailability();

            // Using extension, check the project is valid before doing stuff involving the project
            string Extension = System.IO.Path.GetExtension(ProjectPath).ToLower().Replace(".","");

            // Look in zips for target extension
            if(Extension.Equals("zip"))
            {
                // ZIP exports use importers, keyed by the tool version read from inside the
                // archive rather than by "zip".
                string TargetExtension = GetZipTargetProjectExtension(ProjectPath);

                // Check if for this extension we have the path to an importer unit
                if (_ExtensionToUnit.ContainsKey(TargetExtension) &&
                    !string.IsNullOrEmpty(_ExtensionToUnit[TargetExtension].ImporterPath))
                {
                    return _ExtensionToUnit[TargetExtension].ImporterPath;
                }
            } else
            {
                // Check if for this extension we have the path to an exporter unit
                if (_ExtensionToUnit.ContainsKey(Extension) &&
                    !string.IsNullOrEmpty(_ExtensionToUnit[Extension].ExporterPath))
                {
                    return _ExtensionToUnit[Extension].ExporterPath;
                }
            }

            // Reached when the registry has no record for the key, or the record lacks the needed
            // tool.
            throw new InvalidOperationException("Invalid project \"" +
                    System.IO.Path.GetFileName(ProjectPath) + "\", is there a missing plugin?");
        }

        public static string GetProjectExtensionByUnitPath(string UnitPath)
        {
            if(string.IsNullOrEmpty(UnitPath))
            {
                return null;
            }

            EnsureDictionaryAvailability();

            // Paths are compared exactly and case-sensitively. The first key found in dictionary
            // order is returned, and the exporter is checked before the importer for each key.
            foreach (string Extension in _ExtensionToUnit.Keys)
            {
                // Check for exporter path
                if (!string.IsNullOrEmpty(_ExtensionToUnit[Extension].ExporterPath) &&
                    _ExtensionToUnit[Extension].ExporterPath.Equals(UnitPath))
                {
                    return Extension;
                }

                // Check for importer path
                if (!string.IsNullOrEmpty(_ExtensionToUnit[Extension].ImporterPath) &&
                    _ExtensionToUnit[Extension].ImporterPath.Equals(UnitPath))
                {
                    return Extension;
                }
            }

            // Not found
            return null;
        }

        // NOTE: This depends on export structure of> 13
        // Therefore, only valid for exported zips
        protected static string GetPortalTagFromCodeHierarchy(string ProjectPath)
        {
            // An empty string means a missing file, no matching entry or any read error, and
            // GetZipTargetProjectExtension treats it as an invalid export.
            string PortalVersionTag = "";
            if (!System.IO.File.Exists(ProjectPath))
            {
                return PortalVersionTag;
            }

            // Try decompressing the zip file and reading the PLCM codeHierarchy file
            try
            {
                using (System.IO.Compression.ZipArchive decomprezip =
                    System.IO.Compression.ZipFile.OpenRead(ProjectPath))
                {
                    // Target structure is "/.../PLCM/codeHierarchy.xml"
                    foreach (System.IO.Compression.ZipArchiveEntry entry in decomprezip.Entries)
                    {
                        // The entry's file name must match exactly, in any folder of the archive.
                        // The first such entry whose /Device/Portal element has attributes is
                        // used.
                        if (!entry.Name.Equals("codeHierarchy.xml"))
                        {
                            continue;
                        }

                        using (System.IO.Stream sourceStream = entry.Open())
                        {
                            using (StreamReader reader = new StreamReader(sourceStream))
                            {
                                // Load the xml and get the "Portal" tag which is directly after the root "Device" tag (only one of this tag)
                                XmlDocument doc = new XmlDocument();
                                // With no resolver, external references in the XML are not
                                // fetched.
                                doc.XmlResolver = null;
                                doc.Load(reader);
                                XmlNodeList PLCMProjectTag = doc.SelectNodes("/Device/Portal");
                                if (PLCMProjectTag.Count == 0 || PLCMProjectTag[0].Attributes.Count == 0)
                                {
                                    // Other structure (not within plc.m or wrong File) or bad version
                                    continue;
                                }

                                // The whole Portal element, attributes included, is returned as
                                // text for the attribute parsers.
                                PortalVersionTag = PLCMProjectTag[0].OuterXml;
                                Console.WriteLine("PortalVersionNumber=" + PortalVersionTag);
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Bad file or bad something, doesn't matter
            }

            return PortalVersionTag;
        }

        protected static void EnumerateTheUnits(string Location = null)
        {
            // Defaults to the application base directory when no location is given.
            Location = string.IsNullOrEmpty(Location) ? System.AppDomain.CurrentDomain.BaseDirectory :
                Location;

            // The walk is depth-first: each folder is registered before its subfolders. A
            // subfolder unit with the same extension replaces the tool path set by its parent.
            foreach (string UnitFolder in System.IO.Directory.EnumerateDirectories(Location))
            {
                // A folder whose unit.xml cannot be read is skipped, so the scan goes on.
                try
                {
                    AddUnit(UnitFolder);
                }
                catch (XmlException e)
                {
                    // Only XmlException is caught here; any other exception from AddUnit or from
                    // listing directories leaves the scan.
                    Console.WriteLine(e);
                }

                // Now check for subfolder
                EnumerateTheUnits(UnitFolder);
            }
        }
    }
}
