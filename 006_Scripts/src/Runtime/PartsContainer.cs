/*
 * Keeps an ordered set of parts entities around one root part: every added part must share the
 * root's ClassId, skin parts may not overlap existing skin BodyFlags, and no part may overlap
 * existing non-skin PartsFlags. Without force a conflicting Add is refused; with force the
 * conflicting parts, or for a different class the whole set, are removed first. Add, Remove and
 * Clear fire onAddParts or onRemoveParts and then recompute the cached flags that Add and
 * GetCulledParts read, and they keep the root at index 0.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AlvoVel;

namespace MIDERIX
{
    public class PartsContainer : IEnumerable<IPartsEntity>
    {
        private List<IPartsEntity> partsList = new List<IPartsEntity>();

        public IPartsEntity RootParts { get; private set; }

        public event Action<IPartsEntity> onAddParts;
        public event Action<IPartsEntity> onRemoveParts;

        /// <summary>
        /// Caches rebuilt by CalculateFlags: bodyFlag unites skin parts' BodyFlags, cullingFlag
        /// non-skin parts' BodyFlags, and partsFlag non-skin parts' PartsFlags.
        /// </summary>
        EBodyFlag bodyFlag, cullingFlag;
        EPartsFlag partsFlag;
        int hairId;


        public int Count => partsList.Count;

        public IPartsEntity this[int index]
        {
            get => partsList[index];
            // Setting replaces an entry without events or flag recalculation.
            set => partsList[index] = value;
        }

        /// <summary>
        /// Returns the first part whose BodyFlags share any bit with type, or null.
        /// </summary>
        public IPartsEntity this[EBodyFlag type]
        {
            get
            {
                for (var i = 0; i < partsList.Count; i++)
                {
                    if ((partsList[i].BodyFlags & type) != 0)
                        return partsList[i];
                }

                return null;
            }
        }

        public EBodyFlag ContainsPartsTypes
        {
            get
            {
                // Unions BodyFlags of skin and non-skin parts alike.
                var types = EBodyFlag.None;
                for (var i = 0; i < partsList.Count; i++)
                {
                    types |= partsList[i].BodyFlags;
                }

                return types;
            }
        }

        public EBodyFlag AvailablePartsTypes
        {
            // Bits of All not held by any part; with nothing added it is All.
            get { return EBodyFlag.All ^ ContainsPartsTypes; }
        }

        /// <summary>
        /// Recomputed as the last non-zero HairId in list order on each flag recalculation, which
        /// overwrites a value set here.
        /// </summary>
        public int HairId
        {
            get => hairId;
            set => hairId = value;
        }
        
        public IEnumerator<IPartsEntity> GetEnumerator() => partsList.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => partsList.GetEnumerator();
        
        public bool Add(IPartsEntity parts, bool force = false)
        {
            if (parts == null)
                return false;
            if (Contains(parts))
                return false;

            // An empty container accepts only a part that can be root.
            if (RootParts == null)
            {
                if (!parts.CanRoot)
                    return false;
                RootParts = parts;
            }
            else if (RootParts.ClassId != parts.ClassId)
            {
                // Force replaces the whole set only when the newcomer can be root; otherwise the
                // class mismatch refuses it.
                if (force && parts.CanRoot)
                {
                    Clear();
                    RootParts = parts;
                }
                else
                {
                    return false;
                }
            }

            if (parts.IsSkin)
            {
                // Skin overlap is checked against skin parts only, but forced removal drops every
                // part, skin or not, sharing any of the new part's BodyFlags.
                if ((bodyFlag & parts.BodyFlags) != 0)
                {
                    if (force)
                        Remove(parts.BodyFlags);
                    else
                        return false;
                }
            }

            // Applies to skin parts too; the conflict is checked against non-skin PartsFlags.
            if ((parts.PartsFlags) != 0)
            {
                if ((partsFlag & parts.PartsFlags) != 0)
                {
                    if (force)
                        Remove(parts.PartsFlags);
                    else
                        return false;
                }
            }

            partsList.Add(parts);

            // Handlers run before CalculateFlags, so HairId still holds the earlier value inside
            // them.
            onAddParts?.Invoke(parts);
            CalculateFlags();

            return true;
        }

        public bool Remove(EBodyFlag type)
        {
            if (type == EBodyFlag.None)
                return false;
            using var removeParts = PList.Take<IPartsEntity>();

            for (int i = 0; i < partsList.Count; i++)
            {
                if ((partsList[i].BodyFlags & type) != 0)
                {
                    removeParts.Add(partsList[i]);
                }
            }

            return RemoveInternal(removeParts);
        }

        public bool Remove(EPartsFlag type)
        {
            if (type == EPartsFlag.None)
                return false;
            using var removeParts = PList.Take<IPartsEntity>();

            for (int i = 0; i < partsList.Count; i++)
            {
                if ((partsList[i].PartsFlags & type) != 0)
                {
                    removeParts.Add(partsList[i]);
                }
            }

            return RemoveInternal(removeParts);
        }

        private bool RemoveInternal(PList<IPartsEntity> removeParts)
        {
            // One pass notes whether the root is among the removals and keeps the index of the
            // last surviving part that can be root.
            var willRemoveRoot = false;
            var rootPartsIndex = -1;
            for (int i = 0; i < partsList.Count; i++)
            {
                if (removeParts.Contains(partsList[i]))
                {
                    if (RootParts == partsList[i])
                        willRemoveRoot = true;
                }
                else if (partsList[i].CanRoot)
                {
                    rootPartsIndex = i;
                }
            }

            if (willRemoveRoot)
            {
                if (removeParts.Count == partsList.Count)
                {
                    RootParts = null;
                }
                else
                {
                    // Removing the root with no surviving candidate refuses the whole removal:
                    // nothing is removed and no event fires.
                    if(rootPartsIndex == -1)
                        return false;
                    partsList.Swap(0, rootPartsIndex);
                    RootParts = partsList[0];
                }
            }


            // An empty match list returns false without events or recalculation.
            bool result = removeParts.Count > 0;
            if (result)
            {
                for (int i = 0, Count = removeParts.Count; i < Count; i++)
                {
                    var parts = removeParts[i];
                    partsList.Remove(parts);
                    onRemoveParts?.Invoke(parts);
                }

                CalculateFlags();
            }

            return result;
        }


        public bool Remove(IPartsEntity parts)
        {
            if (parts == null)
                return false;

            // The root can only go if another part can take over: e.g. [A root, B, C can-root]
            // finds C at 2, the swap gives [C, B, A], and RemoveAt(2) drops A. onRemoveParts fires
            // before the part leaves the list.
            if (parts == RootParts)
            {
                int index = -1;
                for (int i = 0; i < partsList.Count; i++)
                {
                    if (partsList[i] != parts && partsList[i].CanRoot)
                    {
                        index = i;
                        break;
                    }
                }

                if (index == -1)
                    return false;

                partsList.Swap(0, index);
                RootParts = partsList[0];

                onRemoveParts?.Invoke(parts);
                partsList.RemoveAt(index);
            }
            else
            {
                var result = partsList.Remove(parts);
                if (result)
                    onRemoveParts?.Invoke(parts);
                // Flags are recomputed even when the part was absent.
                CalculateFlags();
                return result;
            }

            CalculateFlags();

            return true;
        }


        public void Clear()
        {
            // With i-- after RemoveAt, index 0 is removed each time, so handlers see parts in list
            // order while the rest still remain.
            for (int i = 0; i < partsList.Count; i++)
            {
                IPartsEntity parts = partsList[i];

                onRemoveParts?.Invoke(parts);
                partsList.RemoveAt(i--);
            }

            RootParts = null;
            CalculateFlags();
        }

        public bool Contains(IPartsEntity parts)
        {
            return partsList.Contains(parts);
        }

        public bool ContainsType(IPartsEntity parts)
        {
            for (int i = 0; i < partsList.Count; i++)
            {
                if ((partsList[i].BodyFlags & parts.BodyFlags) != 0)
                {
                    return true;
                }
            }

            return false;
        }

        private void CalculateFlags()
        {
            bodyFlag   = EBodyFlag.None;
            partsFlag  = EPartsFlag.None;
            cullingFlag = EBodyFlag.None;
            hairId   = 0;
            for (var index = 0; index < partsList.Count; index++)
            {
                var parts = partsList[index];
                if (parts.IsSkin)
                {
                    bodyFlag |= parts.BodyFlags;
                }
                else
                {
                    cullingFlag |= parts.BodyFlags;
                    partsFlag |= parts.PartsFlags;
                }

                // A later part's HairId overrides an earlier one.
                if (parts.HairId != 0)
                    hairId = parts.HairId;
            }
        }

        /// <summary>
        /// Yields each non-skin part, and a skin part only when none of its BodyFlags is covered by
        /// a non-skin part; e.g. a skin part with bits 1|2 is skipped while a non-skin part holds
        /// bit 2. Runs lazily on enumeration, using the flags from the last recalculation.
        /// </summary>
        public IEnumerable<IPartsEntity> GetCulledParts()
        {
            for (int i = 0; i < partsList.Count; i++)
            {
                var parts = partsList[i];

                if (!parts.IsSkin || (parts.BodyFlags & cullingFlag) == 0)
                    yield return parts;
            }
        }
    }
}
