/*
 * Collects the units to import, links each unit to the collected units it depends on, and hands
 * them out as an ordered list. Callers first call Collect for every unit and then Resolve. Resolve
 * asks the abstract ResolveImplementation for each unit's dependency names and maps those names
 * back to collected units by name. It then runs a circular-dependency removal pass on each unit.
 * GetResolvedPOUsList wraps the collected units in a ResolverPOUList, which sets the import order.
 */
using System;
using System.Collections.Generic;
using GenericUnits.CodeImporters;

namespace GenericUnits
{
    public abstract class GenericResolver
    {

        public List<ResolverPOU> Collected { get; private set; }
        public GenericResolver() : base()
        {
            Collected = new List<ResolverPOU>();
        }
        /// <summary>
        /// An exact match wins over a case-insensitive one, and within each pass the first
        /// collected unit that matches wins. A null name matches nothing and gives null.
        /// </summary>
        public ResolverPOU GetPOUByName(string name)
        {
            foreach (var pou in Collected)
            {
                if (pou.POUName.Equals(name))
                {
                    return pou;
                }
            }
            foreach (var pou in Collected)
            {
                if (pou.POUName.ToLower().Equals(name?.ToLower()))
                {
                    return pou;
                }
            }
            return null;
        }
        public void Collect(String filePath, String[] virtualLocation, String name, UnitType type, String sclFilePath = null,  bool isTechnologyObject = false, bool isProtected = false)
        {
            Collected.Add(new ResolverPOU(filePath, virtualLocation, name, type, sclFilePath, isTechnologyObject, isProtected));
        }

        /// <summary>
        /// Dependency names that are not among the collected units are ignored, as is a null result
        /// from the implementation.
        /// </summary>
        public void Resolve()
        {
            foreach (var pou in Collected)
            {
                var dependance = ResolveImplementation(pou.POUFilePath, pou.POUSclFilePath, pou.POUType);
                if (dependance != null)
                {
                    if (dependance.Count > 0)
                    {
                        foreach (var pouName in dependance)
                        {
                            var dep = GetPOUByName(pouName);
                            if (dep != null)
                            {
                                // A unit naming itself is not recorded as its own dependency.
                                if (dep != pou)
                                {
                                    pou.POUDependancies.Add(dep);
                                }
                            }
                        }
                    }
                }
            }
            // The circular check runs only after all links exist, because a cycle can span several
            // units.
            foreach (var pou in Collected)
            {
                pou.DetectAndRemoveCirularDependancy();
            }
        }

        /// <summary>
        /// Every collected unit is added in collection order. The order of the returned list is
        /// left to ResolverPOUList.
        /// </summary>
        public ResolverPOUList GetResolvedPOUsList()
        {
            var list = new ResolverPOUList(3);
            foreach (var pou in Collected)
            {
                list.Add(pou);
            }
            return list;
        }

        // should return null if the values are not resolvable
        // if the POU has no dependance, then an empty list should be returned
        public abstract List<String> ResolveImplementation(String filePath, String sclFilePath, UnitType type);
    }
}
