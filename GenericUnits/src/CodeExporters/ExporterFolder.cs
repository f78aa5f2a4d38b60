/*
 * Wraps one project folder: its required name and the workbench object it stands for. Its text
 * form is the name, which ExportFolders uses in messages and as the branch name.
 */
using System;

namespace GenericUnits.CodeExporters
{
    public class ExporterFolder
    {
        public string Name { get; private set; }
        internal object WorkbenchStandardComponent { get; private set; }


        public ExporterFolder(string name,object WorkbenchComponent)
        {
            if (string.IsNullOrEmpty(name) || WorkbenchComponent == null)
            {
                throw new InvalidOperationException("Neither name nor WorkbenchComponent can be null");
            }
            Name = name;
            WorkbenchStandardComponent = WorkbenchComponent;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
