/*
 * OrbitMask holds a selection of orbits and satellites, which starts as all_orbits and narrows as
 * whole orbits or single satellites are assigned. Intersects merges two masks into a deep copy
 * made by Clone and reports whether their selections overlap. DescribeAssignment turns a selection
 * into a readable summary of ranges.
 */
using ExtensionMethods;
using System;
using System.Collections.Generic;
using System.Linq;
namespace EPFDPrepare
{
    public class OrbitMask : ICloneable
    {
        public int mask_id;
        public bool all_orbits;
        /// <summary>
        /// Orbit ids that are selected with all their satellites; AssignCompleteOrbit adds each id
        /// at most once.
        /// </summary>
        public List<int> OrbitsSatsComplete;
        /// <summary>
        /// Maps an orbit id to the satellite ids selected within it; AssignSatInOrbit adds each
        /// satellite at most once per orbit.
        /// </summary>
        public Dictionary<int, List<int>> OrbitsSatsSelected;
        public int NumSatPl { get; private set; }
        public OrbitMask(int _mask_id)
        {
            mask_id = _mask_id;
            all_orbits = true;
            OrbitsSatsComplete = new List<int>();
            OrbitsSatsSelected = new Dictionary<int, List<int>>();
        }
        /// <summary>
        /// Returns whether the masks overlap, and gives in sum the union of both selections. If
        /// other is null or either side is all_orbits, sum is an unmerged copy of this and the
        /// result is true.
        /// </summary>
        public bool Intersects(OrbitMask other, out OrbitMask sum)
        {
            sum = (OrbitMask)this.Clone();
            {
                if (other == null)
                    return true;
                if (all_orbits || other.all_orbits)
                    return true;

                bool intersects = false;
                foreach (var compOrb in other.OrbitsSatsComplete)
                {
                    if (!sum.OrbitsSatsComplete.Contains(compOrb))
                    {
                        sum.OrbitsSatsComplete.Add(compOrb);
                        // An orbit that other selects whole overlaps when this mask picked single
                        // satellites in it. Example: this has {2:[5]} and other completes orbit 2,
                        // so intersects becomes true.
                        if (this.OrbitsSatsSelected != null && sum.OrbitsSatsSelected.ContainsKey(compOrb))
                            intersects = true;
                    }
                    else
                        intersects = true;
                }
                foreach (var satOrb in other.OrbitsSatsSelected)
                {
                    // This check sees complete orbits merged from other in the loop above as well
                    // as this mask's own.
                    if (sum.OrbitsSatsComplete.Contains(satOrb.Key))
                        intersects = true;
                    else
                    {
                        if (sum.OrbitsSatsSelected == null)
                            this.OrbitsSatsSelected = new Dictionary<int, List<int>>();
                        if (!sum.OrbitsSatsSelected.ContainsKey(satOrb.Key))
                            sum.OrbitsSatsSelected.Add(satOrb.Key, new List<int>(satOrb.Value));
                        else
                        {
                            foreach (var sat in satOrb.Value)
                            {
                                // A satellite already listed for the same orbit counts as overlap;
                                // a new one is appended to sum's list.
                                if (sum.OrbitsSatsSelected[satOrb.Key].Contains(sat))
                                    intersects = true;
                                else
                                    sum.OrbitsSatsSelected[satOrb.Key].Add(sat);
                            }
                        }
                    }
                }
                return intersects;
            }
        }
        public void AssignCompleteOrbit(int orb_id)
        {
            if (!OrbitsSatsComplete.Contains(orb_id))
                OrbitsSatsComplete.Add(orb_id);
            // Any explicit assignment ends the default "select everything" state.
            all_orbits = false;
        }
        public void AssignSatInOrbit(int orb_id, int sat_id)
        {
            {
                if (!OrbitsSatsSelected.ContainsKey(orb_id))
                    OrbitsSatsSelected.Add(orb_id, new List<int>());
                if (!OrbitsSatsSelected[orb_id].Contains(sat_id))
                    OrbitsSatsSelected[orb_id].Add(sat_id);
                all_orbits = false;
            }
        }

        /// <summary>
        /// Clears the orbit from both collections but leaves all_orbits false, so emptying a mask
        /// gives "None" and not "All".
        /// </summary>
        internal void RemoveOrbit(int orb_id)
        {
            if (OrbitsSatsSelected.ContainsKey(orb_id))
                OrbitsSatsSelected.Remove(orb_id);
            if (OrbitsSatsComplete.Contains(orb_id))
                OrbitsSatsComplete.Remove(orb_id);

        }

        public string Describe() => DescribeAssignment(all_orbits, OrbitsSatsComplete, OrbitsSatsSelected);
        /// <summary>
        /// A null orbit list or dictionary counts as empty; "None" is returned when no fragment is
        /// produced.
        /// </summary>
        public static string DescribeAssignment(bool all, IEnumerable<int> completeOrbits, IDictionary<int, List<int>> orbitSats)
        {
            if (all)
                return "All";
            var fragments = new List<string>();

            // 1) completeOrbits → "ranges (all sats)"
            var all_orbs = completeOrbits?.ToList() ?? new List<int>();
            if (all_orbs.Any())
            {
                fragments.Add(all_orbs.ToRangeString() + " (all sats)");
            }

            // 2) orbitSats → for each distinct list of sats, its own "ranges (sats X)" fragment
            if (orbitSats != null)
            {
                // Entries with null or empty satellite lists are skipped and add no fragment.
                if (orbitSats.Any(kv => kv.Value != null && kv.Value.Any()))
                {
                    // group by the contents of the .Value list
                    foreach (var grp in orbitSats
                        .Where(kv => kv.Value != null && kv.Value.Any())
                        .GroupBy(kv =>
                        {
                            // canonical signature for this list
                            return kv.Value.OrderBy(s => s).ToList().ToRangeString();
                        })
                        .OrderBy(g => g.Min(kv => kv.Key)))  // order groups by smallest key
                    {
                        // collect the keys in this group
                        var keys = grp.Select(kv => kv.Key).ToList();
                        // Orbits with the same sorted satellite set share one fragment. Example:
                        // {3:[2,1], 4:[1,2], 7:[5]} gives one fragment for orbits 3 and 4 with
                        // sats 1,2, then one for orbit 7, ordered by smallest orbit id.
                        fragments.Add(
                          keys.ToRangeString() +
                          " (sats " + grp.Key + ")"
                        );
                    }
                }
            }

            return fragments.Any()
                ? string.Join(", ", fragments)
                : "None";
        }
    

    public object Clone()
    {
        // The inner lists and the dictionary are rebuilt so that edits to the copy, such as
        // Intersects merging into sum, leave this mask unchanged.
        var newAssignment = this.MemberwiseClone();
        ((OrbitMask)newAssignment).OrbitsSatsComplete = new List<int>(this.OrbitsSatsComplete);
        ((OrbitMask)newAssignment).OrbitsSatsSelected = this.OrbitsSatsSelected.ToDictionary(kv => kv.Key, kv => new List<int>(kv.Value));
        return newAssignment;
    }
}
    }
