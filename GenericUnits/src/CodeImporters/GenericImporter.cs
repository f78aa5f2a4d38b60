/*
 * Specialises the code processor for importing. After the base class selects a device, SetDevice
 * asks four abstract hooks for the code, tag table, UDT and technology object root folders and
 * caches them. Import picks one of those roots from the POU's type or folder path and hands the
 * work to the abstract ImportImplementation. Exceptions are turned into a false result and a log
 * entry. The expected order of calls is SetProject, OpenProject, ListDevices, SetDevice and then
 * Import.
 */
using System;
using System.Linq;
using GenericUnits.Utils;
using PrineVio;

namespace GenericUnits.CodeImporters
{
    public abstract class GenericImporter : GenericCodeProcessor
    {
        /// <summary>
        /// These roots are set only by a successful SetDevice and cleared by every Initialize,
        /// including the ones run by SetProject and by a successful CloseProject.
        /// </summary>
        private object CodeRootFolder;
        private object TagTablesRootFolder;
        private object UDTRootFolder;
        private object TechnologyObjectRootFolder;

        public GenericImporter() : base()
        {
            Initialize();
        }
        protected override void Initialize()
        {
            base.Initialize();
            CodeRootFolder = null;
            TagTablesRootFolder = null;
            UDTRootFolder = null;
            TechnologyObjectRootFolder = null;
        }
        /// <summary>
        /// Selects the device through the base class and then fetches the four roots. If any hook
        /// throws, false is returned, and roots fetched before the throw stay assigned.
        /// </summary>
        public override Boolean SetDevice(int position)
        {
            if (base.SetDevice(position))
            {
                try
                {
                    CodeRootFolder = GetCodeRootFolderImplementation(DeviceInstance);
                    TagTablesRootFolder = GetTagTablesRootFolderImplementation(DeviceInstance);
                    UDTRootFolder = GetUDTRootFolderImplementation(DeviceInstance);
                    TechnologyObjectRootFolder = GetTechnologyObjectsRootFolderImplementation(DeviceInstance);
                }
                catch (Exception e)
                {
                    OutputFormatter.OutputException(e);
                    Log.AppendLine("SetDevice (e): " + e.ToString(), "SetDevice");
                    return false;
                }
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Unpacks a resolver entry into the detailed overload after logging its name.
        /// </summary>
        public virtual bool Import(ResolverPOU pou) 
        {
            Log.AppendLine("Import " + pou.POUName, "Import");
            return Import(pou.POUType, pou.POUVirtualLocation, pou.POUFilePath, pou.POUSclFilePath, pou.isProtected);
        }
        /// <summary>
        /// Routing order: a UDT goes to the UDT root and a TT to the tag table root. Otherwise, a
        /// folder path with any segment exactly equal to "Technology objects" goes to the
        /// technology object root, and everything else goes to the code root. For example, a FB at
        /// ["Technology objects", "Axis1"] uses the technology object root.
        /// </summary>
        public virtual bool Import(UnitType type, string[] foldersHierarchy, string xmlFilePath, string sclFilePath = null, bool isProtected=false)
        {
            // This exception is thrown outside the try block below, so it reaches the caller
            // instead of becoming false.
            if (foldersHierarchy == null || string.IsNullOrEmpty(xmlFilePath))
            {
                throw new InvalidOperationException("Neither holdersHierarchy nor xmlFilePath can be null");
            }
            Boolean ret;
            Object RootFolder = null;

            if (type == UnitType.UDT)
            {
                RootFolder = this.UDTRootFolder;
            }
            else if (type == UnitType.TT)
            {
                RootFolder = this.TagTablesRootFolder;
            }
            else if (foldersHierarchy.Contains("Technology objects"))
            {
                RootFolder = this.TechnologyObjectRootFolder;
            }
            else
            {
                RootFolder = this.CodeRootFolder;
            }

            // A null root, from a hook returning null or from no device being selected, fails this
            // POU without calling the implementation.
            if (RootFolder != null)
            {
                try
                {
                    ret = this.ImportImplementation(RootFolder, foldersHierarchy, xmlFilePath, sclFilePath, isProtected);
                }
                catch (Exception e)
                {
                    OutputFormatter.OutputException(e);
                    Log.AppendLine("Import (e): "+ e.ToString(), "Import");
                    ret = false;
                }
            }
            else
            {
                OutputFormatter.OutputInformation("No valid root folders for POU datatype " + type.ToString() + " have been provided by the importer");
                Log.AppendLine("Import (e): Failed to find a root folder for the POU datatype " + type.ToString() + " (POU file name is " + xmlFilePath + ")", "Import");
                return false;
            }
            return ret;
        }


        // TO IMPLEMENT

        // Per softwares implementation
        protected abstract Object GetCodeRootFolderImplementation(Object deviceInstance);
        protected abstract Object GetTagTablesRootFolderImplementation(Object deviceInstance);
        protected abstract Object GetUDTRootFolderImplementation(Object deviceInstance);
        protected abstract Object GetTechnologyObjectsRootFolderImplementation(Object deviceInstance);

        /// <summary>
        /// Implemented per target. It receives the chosen root and the folder path, whose last
        /// element is the POU's own name when built by GetVirtualLoc.
        /// </summary>
        public abstract Boolean ImportImplementation(Object rootFolder, string[] foldersHierarchy, string xmlFilePath, string sclFilePath = null, bool isProtectrd = false);
    }
}
