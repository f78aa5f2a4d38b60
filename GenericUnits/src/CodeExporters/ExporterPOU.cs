/*
 * Wraps one program unit with its required name and workbench object, plus an optional parent
 * object that may stay null. The constructor throws when name or object is missing; the name is
 * also the text form.
 */
using System;

namespace GenericUnits.CodeExporters
{
    public class ExporterPOU
    {
        public string Name { get; private set; }
        internal object WorkbenchStandardComponent { get; private set; }
        internal object WorkbenchStandardComponentParent { get; private set; }

        public ExporterPOU(string name,object WorkbenchComponent,object WorkbenchComponentParent=null)
        {
            if(string.IsNullOrEmpty(name) || WorkbenchComponent == null)
            {
                throw new InvalidOperationException("Neither name nor WorkbenchComponent can be null");
            }
            Name = name;
            WorkbenchStandardComponent = WorkbenchComponent;
            this.WorkbenchStandardComponentParent = WorkbenchComponentParent;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
