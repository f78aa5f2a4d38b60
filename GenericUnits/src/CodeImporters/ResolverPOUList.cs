/*
 * Orders units for repeated import attempts. Each unit gets an importability index, starting at
 * its dependency count, and a try counter; Current picks a unit whose tries fit the current round,
 * preferring index 0 or else the lowest index. Callers report each result through
 * SucessfullyHandled, which drops the unit, or FailedToHandle, which raises its index and lowers
 * its dependencies'. A round advances only after a success in it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GenericUnits.Utils;

namespace GenericUnits.CodeImporters
{
    public class ResolverPOUList : IEnumerator<ResolverPOU>,IEnumerable<ResolverPOU>
    {
        private Dictionary<ResolverPOU, uint> POUsImportabilityIndices;
        private Dictionary<ResolverPOU, uint> POUsTries;
        private uint CurrentSelectionStep;
        private bool OneSuccessInCurrentStep;
        private uint MinAttemptsAmount;

        public ResolverPOUList(uint minAttemptsAmount)
        {
            POUsImportabilityIndices = new Dictionary<ResolverPOU, uint>();
            POUsTries = new Dictionary<ResolverPOU, uint>();
            CurrentSelectionStep = 1;
            OneSuccessInCurrentStep = false;
            MinAttemptsAmount = minAttemptsAmount;
        }

        /// <summary>
        /// Only TT units are lowered, by MinAttemptsAmount but not below zero: with a minimum of 3,
        /// a TT unit with 5 dependencies starts at 2, one with 2 starts at 0.
        /// </summary>
        private void HelpTTAndUDTs(ResolverPOU pou)
        {
            if(pou.POUType==UnitType.TT)
            {
                if(MinAttemptsAmount > POUsImportabilityIndices[pou])
                {
                    POUsImportabilityIndices[pou] = 0;
                }
                else
                {
                    POUsImportabilityIndices[pou] -= MinAttemptsAmount;
                }
            }
        }

        /// <summary>
        /// A unit already listed is ignored, so its index and tries are not reset.
        /// </summary>
        public void Add(ResolverPOU pou)
        {
            if (!POUsImportabilityIndices.ContainsKey(pou))
            {
                POUsImportabilityIndices.Add(pou, (uint)pou.POUDependancies.Count);
                POUsTries.Add(pou, 1);
                HelpTTAndUDTs(pou);
            }
            
        }

        /// <summary>
        /// The unit's try counter stays in POUsTries.
        /// </summary>
        public void Remove(ResolverPOU pou)
        {
            if(POUsImportabilityIndices.ContainsKey(pou))
            {
                POUsImportabilityIndices.Remove(pou);
            }
        }

        /// <summary>
        /// Each read counts a try for the unit returned, pushing it to a later round. Units are
        /// scanned in key order; with none left for this round, a round with a success advances the
        /// step and scans again, otherwise null comes back.
        /// </summary>
        public ResolverPOU Current
        {
            get
            {
                ResolverPOU result = null;
                foreach(ResolverPOU currentPou in POUsImportabilityIndices.Keys)
                {
                    if(POUsTries[currentPou] <= CurrentSelectionStep)
                    {
                        if(POUsImportabilityIndices[currentPou]==0)
                        {
                            result = currentPou;
                            break;
                        }
                        else if(result == null || POUsImportabilityIndices[result] > POUsImportabilityIndices[currentPou])
                        {
                            result = currentPou;
                            // Safe way to select the first pou not in a circular dependency to remove it from circle
                            bool POURedundant = true;
                            foreach(ResolverPOU dep in currentPou.POUDependancies)
                            {
                                if(POUsImportabilityIndices.ContainsKey(dep))
                                {
                                    POURedundant = false;
                                    break;
                                }
                            }
                            if(POURedundant)
                            {
                                break;
                            }
                        }
                    }
                }
                
                if(result==null)
                {
                    if(MinAttemptsAmount<=CurrentSelectionStep)
                    {
                        return null;
                    }
                    else if(OneSuccessInCurrentStep)
                    {
                        CurrentSelectionStep++;
                        OneSuccessInCurrentStep = false;
                        return Current;
                    }
                    return null;
                }


                POUsTries[result] = POUsTries[result] +1;

                

                return result;
            }
        }

        public void Dispose()
        {
            
        }

        object IEnumerator.Current
        {
            get
            {
                return Current;
            }
        }

        public bool MoveNext()
        {
            // Iteration also stops once the round reaches the minimum attempts, even if units
            // remain, and when no unit is left for this round and none succeeded in it.
            return POUsImportabilityIndices.Count != 0 && CurrentSelectionStep<MinAttemptsAmount &&
                (OneSuccessInCurrentStep || POUsImportabilityIndices.Keys.Any(pou => POUsTries[pou] <= CurrentSelectionStep));
        }

        /// <summary>
        /// Rounds and counters cannot be restored, so resetting throws.
        /// </summary>
        public void Reset()
        {
            throw new InvalidOperationException("Cannot reset the ResolverPOUList");
        }

        public void SucessfullyHandled(ResolverPOU item)
        {
            Remove(item);
            OneSuccessInCurrentStep = true;
        }

        /// <summary>
        /// The unit becomes less likely to be picked and its still-listed dependencies more likely,
        /// so they are tried first. Index 2 with dependencies at 1 and 0 becomes 3, and those
        /// become 0 and stay 0.
        /// </summary>
        public void FailedToHandle(ResolverPOU item)
        {
            if(POUsImportabilityIndices.ContainsKey(item))
            {
                POUsImportabilityIndices[item] += 1;
                foreach(ResolverPOU dep in item.POUDependancies)
                {
                    if(POUsImportabilityIndices.ContainsKey(dep) && dep!=item && POUsImportabilityIndices[dep] > 0)
                    {
                        POUsImportabilityIndices[dep] -= 1;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the list itself, so enumeration consumes its state and cannot be restarted.
        /// </summary>
        public IEnumerator<ResolverPOU> GetEnumerator()
        {
            return this;
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this;
        }
    }
}
