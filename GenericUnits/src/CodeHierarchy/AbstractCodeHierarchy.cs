/*
 * Entry points for the code hierarchy tree: create an empty device, or rebuild one from a
 * descriptor file or from descriptor text.
 */
using System;
using System.Xml;

namespace GenericUnits.CodeHierarchy
{
    public class AbstractCodeHierarchy
    {
        public static AbstractedTreeDevice NewDevice(string WorbenchVersionIdentifier, string ProjectName=null, string DeviceName = null, string CpuType = null, string Extension = null)
        {
            return new AbstractedTreeDevice(WorbenchVersionIdentifier, ProjectName, DeviceName, CpuType, Extension);
        }

        /// <summary>
        /// Parsing errors are reported and give null; the reader is closed in both cases.
        /// </summary>
        public static AbstractedTreeDevice FromCodeHierarchy(string CodeHierarchyXmlPath)
        {
            XmlReader CodeHiearchy = XmlReader.Create(CodeHierarchyXmlPath);
            AbstractedTreeDevice device = null;

            try
            {
                device = AbstractedTreeDevice.FromCodeHierarchy(ref CodeHiearchy);
            }

            catch (Exception exc)
            {
                Utils.OutputFormatter.OutputException(exc);
                device = null;
            }

            CodeHiearchy.Close();

            return device;
        }

        public static AbstractedTreeDevice FromCodeHierarchyString(string CodeHierarchyXmlContent)
        {
            // The text is parsed through a temporary file deleted afterwards, so the result
            // matches reading a descriptor file with that content.
            string tempFile = System.IO.Path.GetTempFileName();
            System.IO.File.WriteAllText(tempFile, CodeHierarchyXmlContent);
            AbstractedTreeDevice result = FromCodeHierarchy(tempFile);
            System.IO.File.Delete(tempFile);
            return result;
        }
    }
}
