/*
 * One unit file to import, with its folder path, name, type, flags and the set of units it depends
 * on. DetectAndRemoveCirularDependancy cuts every dependency edge that leads back to this unit
 * from units reachable from it, then clears the visit marks so the detection can run again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using GenericUnits.Utils;

namespace GenericUnits.CodeImporters
{
    public class ResolverPOU
    {
        public string POUFilePath { get; private set; }
        public string POUSclFilePath { get; private set; }
        public string[] POUVirtualLocation { get; private set; }
        public string POUName { get; private set; }
        public UnitType POUType { get; private set; }
        public bool isTechnologyObject { get; private set; }
        public bool isProtected { get; private set; }

        public HashSet<ResolverPOU> POUDependancies { get;private set; }

        /// <summary>
        /// Throws unless file path and name are non-empty and the location is given, and checks
        /// that the XML file, and the SCL file when given, exist.
        /// </summary>
        public ResolverPOU(string filePath,string[] virtualLocation,string name,UnitType type,string sclFilePath=null, bool isTechnologyObject=false, bool isProtected=false)
        {
            if(string.IsNullOrEmpty(filePath) || string.IsNullOrEmpty(name) || virtualLocation == null)
            {
                throw new InvalidOperationException("Neither filepath, virtualLocation nor name can be empty");
            }
            if (!File.Exists(filePath))
            {
                throw new InvalidOperationException(string.Format("File path {0} does not exist", filePath));
            }
            if (sclFilePath != null && !File.Exists(sclFilePath))
            {
                throw new InvalidOperationException(string.Format("File path {0} does not exist", sclFilePath));
            }
            POUFilePath = filePath;
            POUSclFilePath = sclFilePath;
            POUVirtualLocation = virtualLocation;
            POUName = name;
            POUType = type;
            this.isTechnologyObject = isTechnologyObject;
            this.isProtected = isProtected;

            POUDependancies = new HashSet<ResolverPOU>();
            CircularDetectionDone = false;
        }

        /// <summary>
        /// Visit mark of the detection walk; left set, the next walk would skip this unit.
        /// </summary>
        private bool CircularDetectionDone;

        public void DetectAndRemoveCirularDependancy()
        {
            DetectAndRemoveCirularDependancy(this);
            DetectAndRemoveCirularDependancyDone();
        }

        /// <summary>
        /// Depth-first walk keeping every dependency except candidate and recursing into the kept
        /// ones. With A depending on B and B on A, starting from A leaves B with no dependencies
        /// while A still depends on B. Only direct edges to candidate are cut; cycles not passing
        /// through it stay.
        /// </summary>
        protected void DetectAndRemoveCirularDependancy(ResolverPOU candidate)
        {
            if (!CircularDetectionDone)
            {
                CircularDetectionDone = true;
                HashSet<ResolverPOU> newPOUDependancies = new HashSet<ResolverPOU>();
                foreach (ResolverPOU pou in POUDependancies)
                {
                    if(candidate!=pou)
                    {
                        newPOUDependancies.Add(pou);
                        pou.DetectAndRemoveCirularDependancy(candidate);
                    }
                }
                if(newPOUDependancies.Count!=POUDependancies.Count)
                {
                    POUDependancies = newPOUDependancies;
                }
            }
        }

        /// <summary>
        /// Walks the remaining edges to clear the marks, stopping at units already cleared.
        /// </summary>
        protected void DetectAndRemoveCirularDependancyDone()
        {
            if(CircularDetectionDone)
            {
                CircularDetectionDone = false;
                foreach(ResolverPOU pou in POUDependancies)
                {
                    pou.DetectAndRemoveCirularDependancyDone();
                }
            }
        }
        
    }
}
