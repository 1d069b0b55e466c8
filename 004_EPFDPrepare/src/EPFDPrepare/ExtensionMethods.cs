/*
 * Gathers helpers and small data classes used by one program. Generic extensions merge lists
 * without duplicates, take the symmetric difference of two lists, and compare collections and
 * nested dictionaries without regard to order. Editable row classes record user changes, either in
 * an internal edited flag or by raising change notifications for data binding. OrbitItem loads
 * orbit rows and per-orbit satellite lists from a database file. Operations finds template
 * database files on disk. The remaining classes only hold group, mask, range and limit fields, and
 * ScenarioEdit gathers several row collections under one dirty flag.
 */
using ExtensionMethods;

using System;
using System.Linq;
using System.Data;
using System.Windows;
using System.Collections;
using System.Collections.Generic;

namespace EPFDPrepare
{

    /// <summary>
    /// Extensions and static comparers for lists, sorted sets, data columns and dictionaries.
    /// Nested DictionariesEqual overloads each step down one dictionary level and end at
    /// ScrambledEquals on lists.
    /// </summary>
    public static class ExtensionMethods
    {
        /// <summary>
        /// Appends each item not already in the list, keeping the order of first appearance.
        /// Contains is checked against the growing list, so duplicates within items are dropped
        /// too. Each check is a linear search, which makes the merge quadratic in the list sizes.
        /// </summary>
        public static void AddUnique<T>(this IList<T> self, IEnumerable<T> items)
        {
            // A null source counts as nothing to add, so callers may pass an optional sequence
            // directly.
            if (items == null)
            {
                return;
            }
            foreach (var item in items)
            {
                if (!self.Contains(item))
                {
                    self.Add(item);
                }
            }
        }

        /// <summary>
        /// Same merge for a sorted set, where membership and position follow the set's comparer.
        /// This overload has no null guard, so items must not be null.
        /// </summary>
        public static void AddUnique<T>(this SortedSet<T> self, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                if (!self.Contains(item))
                {
                    self.Add(item);
                }
            }
        }

        /// <summary>
        /// Merges like AddUnique, with one extra rule between the strings "9.14" and "9.14[P]": the
        /// bracketed form replaces the plain one, and the plain one is not added while the
        /// bracketed one is present.
        /// </summary>
        public static void AddUniqueCoord(this IList<String> self, IEnumerable<String> items)
        {
            foreach (var item in items)
            {
                if (!self.Contains(item))
                {
                    // Example: self ["9.14[P]"] with items ["9.14"] stays ["9.14[P]"].
                    if (item.Equals("9.14") && self.Contains("9.14[P]"))
                    {
                        continue;
                    }
                    // Example: self ["9.14"] with items ["9.14[P]"] becomes ["9.14[P]"], because
                    // the plain entry is removed before the add.
                    if (item.Equals("9.14[P]") && self.Contains("9.14"))
                    {
                        self.Remove("9.14");
                    }
                    self.Add(item);
                }
            }
        }



        /// <summary>
        /// Replaces the list's contents with the elements that are in exactly one of the two
        /// sequences. Self's remaining elements come first, then those only in items, all
        /// de-duplicated. Example: self [1,2,3] with items [2,4] becomes [1,3,4]. items must not be
        /// null, because Intersect and Except reject a null source.
        /// </summary>
        public static void ExceptTwoWay<T>(this IList<T> self, IEnumerable<T> items)
        {
            // Intersect is deferred and reads self each time it is enumerated. Both ToList calls
            // below therefore have to run before self.Clear; if the order were swapped, the
            // intersection would be empty and nothing would be removed.
            var intersect = self.Intersect(items);
            var uniqueSelf=self.Except(intersect).ToList();
            uniqueSelf.AddRange(items.Except(intersect).ToList());
            self.Clear();
            self.AddUnique(uniqueSelf);
        }

        /// <summary>
        /// Builds a new list in which each element is the result of its own Clone. How deep each
        /// copy goes depends on the element type's Clone.
        /// </summary>
        public static IList<T> Clone<T>(this IList<T> listToClone) where T : ICloneable
        {
            return listToClone.Select(item => (T)item.Clone()).ToList();
        }

        /// <summary>
        /// Adds a column only if no column with that name exists. An existing column keeps its
        /// original type even when a different type is requested.
        /// </summary>
        public static void AddSafe(this DataColumnCollection dr, string column, Type type)
        {
            if (!dr.Contains(column))
            {
                dr.Add(column, type);
            }
        }


        /// <summary>
        /// Checks whether two sequences hold the same elements the same number of times, in any
        /// order. Elements become dictionary keys, so a null element cannot be counted.
        /// </summary>
        public static bool ScrambledEquals<T>(this IEnumerable<T> list1, IEnumerable<T> list2)
        {
            var cnt = new Dictionary<T, int>();
            // Two null sequences compare equal, and exactly one null compares unequal.
            if (list1 == null && list2 == null)
            {
                return true;
            }
            if (list1 == null || list2 == null)
            {
                return false;
            }
            foreach (T s in list1)
            {
                if (cnt.ContainsKey(s))
                {
                    cnt[s]++;
                }
                else
                {
                    cnt.Add(s, 1);
                }
            }
            // Each element of list2 takes one from its count. An element that list1 never had ends
            // the check at once.
            foreach (T s in list2)
            {
                if (cnt.ContainsKey(s))
                {
                    cnt[s]--;
                }
                else
                {
                    return false;   //last is bigger than first: not equal item sets
                }
            }
            // Every count must be back at zero. Example: [a,a] against [a] leaves a at 1, giving
            // false; [a] against [a,a] drives a to -1, also false.
            return cnt.Values.All(c => c == 0);
        }

        /// <summary>
        /// Index of the table entry nearest to value (002's MaskTable has none): the upper of the
        /// two bracketing entries from their midpoint up, so between 10 and 20, 15 gives 20's index.
        /// </summary>
        public static int FindNearestIndex(this MaskUtils.MaskTable table, double value)
        {
            // FindLatInMask supplies the table entries on either side of value and their indices.
            table.FindLatInMask(value, out double lowerValue, out double upperValue, out int lowerIndex, out int upperIndex);
            // A value exactly halfway goes to the upper index. With bounds 10 and 20, 14 lies 4
            // above the lower bound, which is less than the half span of 5, so the lower index is
            // returned.
            return ((upperValue - lowerValue) / 2 <= (value - lowerValue)) ? upperIndex : lowerIndex;
        }


        /// <summary>
        /// Flat comparison: the counts must match, and each key of x must be in y with a value
        /// equal under Equals. Matching counts plus every x key being found means both dictionaries
        /// have the same key set. Overload resolution prefers the more specific shapes below
        /// whenever the values are nested dictionaries or lists.
        /// </summary>
        public static bool DictionariesEqual<T, T2>(Dictionary<T, T2> x, Dictionary<T, T2> y)
        {
            // If both are null, or both are same instance, return true.
            if (x == y)
            {
                return true;
            }

            // If one is null, but not both, return false.
            if ((x == null) || (y == null))
            {
                return false;
            }

            // Check keys are the same
            bool result = x.Count == y.Count;
            if (result)
            {
                // Check keys and values are the same
                foreach (KeyValuePair<T, T2> pair in x)
                {
                    if (!y.TryGetValue(pair.Key, out T2 value))
                    {
                        result = false;
                        break;
                    }
                    else
                    {
                        // Values are compared with their own Equals, so reference types without an
                        // Equals override are compared by identity.
                        result = pair.Value.Equals(value);
                        if (!result)
                        {
                            break;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Five-level nested comparison. At each key it compares the inner dictionaries through the
        /// four-level overload, and so on down to lists, and it stops at the first mismatch.
        /// </summary>
        public static bool DictionariesEqual<T, T1, T2, T3, T4, T5>(Dictionary<T, Dictionary<T1, Dictionary<T2, Dictionary<T3, Dictionary<T4, List<T5>>>>>> x, Dictionary<T, Dictionary<T1, Dictionary<T2, Dictionary<T3, Dictionary<T4, List<T5>>>>>> y)
        {
            // If both are null, or both are same instance, return true.
            if (x == y)
            {
                return true;
            }

            // If one is null, but not both, return false.
            if ((x == null) || (y == null))
            {
                return false;
            }

            // Check keys are the same
            bool result = x.Count == y.Count;
            if (result)
            {
                // Check keys and values are the same
                foreach (KeyValuePair<T, Dictionary<T1, Dictionary<T2, Dictionary<T3, Dictionary<T4, List<T5>>>>>> pair in x)
                {
                    if (!y.TryGetValue(pair.Key, out Dictionary<T1, Dictionary<T2, Dictionary<T3, Dictionary<T4, List<T5>>>>> value))
                    {
                        result = false;
                        break;
                    }
                    else
                    {
                        // The argument types select the overload one nesting level lower.
                        result = DictionariesEqual(pair.Value, value);
                        if (!result)
                        {
                            break;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Four-level nested comparison. It delegates each value to the three-level overload.
        /// </summary>
        public static bool DictionariesEqual<T, T1, T2, T3, T4>(Dictionary<T, Dictionary<T1, Dictionary<T2, Dictionary<T3, List<T4>>>>> x, Dictionary<T, Dictionary<T1, Dictionary<T2, Dictionary<T3, List<T4>>>>> y)
        {
            // If both are null, or both are same instance, return true.
            if (x == y)
            {
                return true;
            }

            // If one is null, but not both, return false.
            if ((x == null) || (y == null))
            {
                return false;
            }

            // Check keys are the same
            bool result = x.Count == y.Count;
            if (result)
            {
                // Check keys and values are the same
                foreach (KeyValuePair<T, Dictionary<T1, Dictionary<T2, Dictionary<T3, List<T4>>>>> pair in x)
                {
                    if (!y.TryGetValue(pair.Key, out Dictionary<T1, Dictionary<T2, Dictionary<T3, List<T4>>>> value))
                    {
                        result = false;
                        break;
                    }
                    else
                    {
                        result = DictionariesEqual(pair.Value, value);
                        if (!result)
                        {
                            break;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Three-level nested comparison. It delegates each value to the two-level overload.
        /// </summary>
        public static bool DictionariesEqual<T, T1, T2, T3>(Dictionary<T, Dictionary<T1, Dictionary<T2, List<T3>>>> x, Dictionary<T, Dictionary<T1, Dictionary<T2, List<T3>>>> y)
        {
            // If both are null, or both are same instance, return true.
            if (x == y)
            {
                return true;
            }

            // If one is null, but not both, return false.
            if ((x == null) || (y == null))
            {
                return false;
            }

            // Check keys are the same
            bool result = x.Count == y.Count;
            if (result)
            {
                // Check keys and values are the same
                foreach (KeyValuePair<T, Dictionary<T1, Dictionary<T2, List<T3>>>> pair in x)
                {
                    if (!y.TryGetValue(pair.Key, out Dictionary<T1, Dictionary<T2, List<T3>>> value))
                    {
                        result = false;
                        break;
                    }
                    else
                    {
                        result = DictionariesEqual(pair.Value, value);
                        if (!result)
                        {
                            break;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Two-level nested comparison. It delegates each value to the overload for dictionaries of
        /// lists.
        /// </summary>
        public static bool DictionariesEqual<T, T1, T2>(Dictionary<T, Dictionary<T1, List<T2>>> x, Dictionary<T, Dictionary<T1, List<T2>>> y)
        {
            // If both are null, or both are same instance, return true.
            if (x == y)
            {
                return true;
            }

            // If one is null, but not both, return false.
            if ((x == null) || (y == null))
            {
                return false;
            }

            // Check keys are the same
            bool result = x.Count == y.Count;
            if (result)
            {
                // Check keys and values are the same
                foreach (KeyValuePair<T, Dictionary<T1, List<T2>>> pair in x)
                {
                    if (!y.TryGetValue(pair.Key, out Dictionary<T1, List<T2>> value))
                    {
                        result = false;
                        break;
                    }
                    else
                    {
                        result = DictionariesEqual(pair.Value, value);
                        if (!result)
                        {
                            break;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Innermost level. The list under each key is compared as a multiset, so element order
        /// does not matter but repeat counts do.
        /// </summary>
        public static bool DictionariesEqual<T, T2>(Dictionary<T, List<T2>> x, Dictionary<T, List<T2>> y)
        {
            // If both are null, or both are same instance, return true.
            if (x == y)
            {
                return true;
            }

            // If one is null, but not both, return false.
            if ((x == null) || (y == null))
            {
                return false;
            }

            // Check keys are the same
            bool result = x.Count == y.Count;
            if (result)
            {
                // Check keys and values are the same
                foreach (KeyValuePair<T, List<T2>> pair in x)
                {
                    if (!y.TryGetValue(pair.Key, out List<T2> value))
                    {
                        result = false;
                        break;
                    }
                    else
                    {
                        // Example: [1,2,2] equals [2,1,2] but not [1,2].
                        result = pair.Value.ScrambledEquals(value);
                        if (!result)
                        {
                            break;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Copies a dictionary with the same key comparer, giving each entry a clone of its value.
        /// Keys are shared rather than cloned, and original must not be null.
        /// </summary>
        public static Dictionary<TKey, TValue> CloneDictionaryCloningValues<TKey, TValue>(Dictionary<TKey, TValue> original) where TValue : ICloneable
        {
            Dictionary<TKey, TValue> ret = new Dictionary<TKey, TValue>(original.Count, original.Comparer);
            foreach (KeyValuePair<TKey, TValue> entry in original)
            {
                ret.Add(entry.Key, (TValue)entry.Value.Clone());
            }
            return ret;
        }

        /// <summary>
        /// Same multiset comparison for string-keyed dictionaries of lists. For such arguments the
        /// compiler picks this overload over the generic-key one because it is more specific; both
        /// give the same result.
        /// </summary>
        public static bool DictionariesEqual<T>(Dictionary<String, List<T>> x, Dictionary<String, List<T>> y)
        {
            // If both are null, or both are same instance, return true.
            if (x == y)
            {
                return true;
            }

            // If one is null, but not both, return false.
            if ((x == null) || (y == null))
            {
                return false;
            }

            // Check keys are the same
            bool result = x.Count == y.Count;
            if (result)
            {
                // Check keys and values are the same
                foreach (KeyValuePair<String, List<T>> pair in x)
                {
                    if (!y.TryGetValue(pair.Key, out List<T> value))
                    {
                        result = false;
                        break;
                    }
                    else
                    {
                        result = pair.Value.ScrambledEquals(value);
                        if (!result)
                        {
                            break;
                        }
                    }
                }
            }
            return result;
        }


    }

    /// <summary>
    /// Selectable earth station entry. ToString supplies its display text.
    /// </summary>
    public class EarthStationToSelect
    {
        public int SeqNo { get; set; }
        public String ESName { get; set; }
        public String Type { get; set; }

        public override string ToString()
        {
            return "No.: " + SeqNo + " Name: " + ESName+" Type: "+Type;
        }

        /// <summary>
        /// Creates an entry named "ANY" with SeqNo -1 and Type "T", which can be offered next to
        /// real stations in a selection.
        /// </summary>
        public static EarthStationToSelect GetGeneric()
        {
            return new EarthStationToSelect() { ESName = "ANY", SeqNo = -1, Type = "T" };
        }
    }

    /// <summary>
    /// Group row with all properties settable, including an Import choice and an optional minimum
    /// elevation.
    /// </summary>
    public class GroupItem
    {
        public bool Import { get; set; }
        public int GroupID { get; set; }
        public String BeamName { get; set; }
        public String EmiRcp { get; set; }
        public double FreqMin { get; set; }
        public double FreqMax { get; set; }
        public float? MinElevation { get; set; }
    }

    /// <summary>
    /// Group row whose only public setter is MinElevation. Other values are filled through the
    /// internal fields by code in the same assembly.
    /// </summary>
    public class GroupItemElev :System.ComponentModel.INotifyPropertyChanged
    {

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String propertyName)
        {
            this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The internal fields let same-assembly code fill a row without setting edited or raising
        /// notifications.
        /// </summary>
        internal int groupID;
        public int GroupID { get { return this.groupID; } }

        internal String beamName;
        public String BeamName { get { return this.beamName; } }

        internal String emiRcp;
        public String EmiRcp { get { return this.emiRcp; } }

        internal double freqMin;
        public double FreqMin { get { return this.freqMin; } }

        internal double freqMax;
        public double FreqMax { get { return this.freqMax; } }

        internal float? minElevation;
        /// <summary>
        /// Nullable comparison means null to null is no change, while null to a number, or a number
        /// to null, counts as a change. Only a real change marks the row edited and notifies
        /// bindings.
        /// </summary>
        public float? MinElevation { get { return this.minElevation; } set { if (value != this.minElevation) { this.minElevation = value; this.edited = true; this.NotifyPropertyChanged("MinElevation"); } } }

        /// <summary>
        /// Set only by the MinElevation setter. It is never reset here, so same-assembly code must
        /// clear it itself.
        /// </summary>
        internal bool edited;

    }

    /// <summary>
    /// Selectable notice. ToString shows the ID followed by the satellite name.
    /// </summary>
    public class NoticeToSelect
    {
        public int NoticeID { get; set; }
        public String SatName { get; set; }

        public override string ToString()
        {
            return NoticeID + " " + SatName;
        }
    }

    /// <summary>
    /// Editable row of a latitude range and a satellite count. Each setter sets edited only when
    /// the value actually changes, and no change notification is raised.
    /// </summary>
    public class OperItem
    {

        internal float? _lat_fr;
        public float? Lat__fr { get { return this._lat_fr; } set { if (value != this._lat_fr) { this._lat_fr = value; this.edited = true; } } }

        internal float? _lat_to;
        public float? Lat__to { get { return this._lat_to; } set { if (value != this._lat_to) { this._lat_to = value; this.edited = true; } } }

        internal int? _nbr_op_sat;
        public int? Nbr__op__sat { get { return this._nbr_op_sat; } set { if (value != this._nbr_op_sat) { this._nbr_op_sat = value; this.edited = true; } } }
       

        /// <summary>
        /// Starts false and is never reset here. Filling the internal fields directly leaves it
        /// false.
        /// </summary>
        internal bool edited;

    }

    /// <summary>
    /// One orbit with its elements, its satellite numbering and an Included choice whose changes
    /// are recorded in edited.
    /// </summary>
    public class OrbitItem
    {
        internal bool edited;

        private bool included;
        public bool Included { get { return this.included; }
            set { if (this.included != value) { this.included = value; this.edited = true; } } }
    
        public String AllSatellites { get; set; }
        public int OrbitID { get; set; }
        public int SatNumber { get; set; }  //total number of sats in the orbit
        [System.ComponentModel.Browsable(false)]
        public HashSet<int> ExistingSats { get; set; }   //sats that actually exist for this orbit
        /// <summary>
        /// Yields the satellite numbers 1 to SatNumber in order. When ExistingSats is set, numbers
        /// not in it are skipped; when it is null, every number is assumed to exist.
        /// </summary>
        public IEnumerable<int> Satellites()
        {
            for (int s = 1; s <= this.SatNumber; s++)
            {
                if (this.ExistingSats == null || this.ExistingSats.Contains(s))
                    yield return s;
            }
        }
        /// <summary>
        /// Numbers outside 1 to SatNumber never exist, even if ExistingSats lists them.
        /// </summary>
        public bool SatelliteExists(int satId)
        {
            if (satId < 1 || satId > this.SatNumber) 
                return false;

            return this.ExistingSats == null || this.ExistingSats.Contains(satId);
        }
        /// <summary>
        /// Example: SatNumber 4 with ExistingSats {1,3,7} yields 1 and 3, so the count is 2; 7 is
        /// outside the range and is not counted.
        /// </summary>
        public int ExistingSatCount
        {
            get
            {
                if (this.ExistingSats != null)
                    return Satellites().Count();
                else
                    return this.SatNumber;
            }
        }

        public double Apogee { get; set; }
        public double Perigee { get; set; }
        public float Inclination { get; set; }
        public float Lan { get; set; }
        public float PerigeeArgument { get; set; }
        
        public double MinOperatingHeight { get; set; }

        public OrbitItem()
        {
            this.edited = false;
        }

        /// <summary>
        /// Loads all orbits of one notice into a new bindable collection. Any exception is reported
        /// in a message box and an empty collection is returned, so callers see a failed read the
        /// same way as a notice with no orbits.
        /// </summary>
        public static System.Collections.ObjectModel.ObservableCollection<OrbitItem> GetOrbitsCollection(String dbFile, int noticeId)
        {

            try
            {
                // Older database layouts store heights as a mantissa with a power-of-ten exponent.
                // Newer ones store kilometres directly.
                bool v9 = DB.GetVersionDB(dbFile) < 10;
                var rows = DB.QueryFile_IENumerableWrapper(DB.GetOrbits, dbFile, out bool success, noticeId);

                // Maps each orbit ID to the satellite IDs that the phase query lists for it.
                var satMap = new Dictionary<int, HashSet<int>>();
                var phaseRows = DB.QueryFile_IENumerableWrapper(DB.GetPhaseSatellites, dbFile, out bool phaseSuccess, noticeId);
                // If the phase query fails or returns nothing, the map stays empty and every orbit
                // is treated as fully populated.
                if (phaseSuccess && phaseRows != null)
                {
                    foreach (var pr in phaseRows)
                    {
                        int oid = pr.GetIntField("orb_id");
                        int sid = pr.GetIntField("orb_sat_id");
                        // Creates the orbit's set on first sight. Adding an ID that is already in
                        // the set has no effect.
                        if (!satMap.TryGetValue(oid, out var set))
                            satMap[oid] = set = new HashSet<int>();
                        set.Add(sid);
                    }
                }

                var orbitCollection = new System.Collections.ObjectModel.ObservableCollection<OrbitItem>();
                // A null row set yields an empty collection rather than an error.
                if (rows != null)
                {
                    foreach (var row in rows)
                    {
                        int orbitId = row.GetIntField("orb_id");
                        // Old layout example: op_ht 1.2 with op_ht_exp 3 gives 1.2 × 10^3 = 1200.
                        double moh = v9 ? row.Field<double>("op_ht") * Math.Pow(10, row.GetIntField("op_ht_exp")) : row.Field<double>("op_ht_km");
                        double apog = v9 ? row.Field<double>("apog") * Math.Pow(10, row.GetIntField("apog_exp")) : row.Field<double>("apog_km");
                        double perig = v9 ? row.Field<double>("perig") * Math.Pow(10, row.GetIntField("perig_exp")) : row.Field<double>("perig_km");
                        float inclin = row.Field<float>("inclin_ang");
                        // A missing perigee argument becomes 0.
                        float perigArg = row.IsNull("perig_arg") ? 0 : row.Field<float>("perig_arg");
                        // The node longitude is read from right_asc, then from long_asc if
                        // right_asc is null, and is 0 if both are null.
                        float lan = row.IsNull("right_asc") ? (row.IsNull("long_asc") ? 0 : row.Field<float>("long_asc")) : row.Field<float>("right_asc");

                        // An orbit with no phase rows gets a null ExistingSats, which Satellites
                        // and SatelliteExists read as all 1 to SatNumber present.
                        var oi = new OrbitItem()
                        {
                            Included = true,
                            OrbitID = orbitId,
                            Apogee = (float)apog,
                            Perigee = (float)perig,
                            Inclination = inclin,
                            SatNumber = row.GetIntField("nbr_sat_pl"),
                            PerigeeArgument = perigArg,
                            Lan = lan,
                            MinOperatingHeight = (float)moh,
                            ExistingSats = satMap.TryGetValue(orbitId, out var s) ? s : null
                        };
                        // Setting Included above is no user edit.
                        oi.edited = false;
                        orbitCollection.Add(oi);
                    }
                }
                return orbitCollection;
            }
            catch (Exception ex)
            {
                // The error is shown to the user here and not rethrown. Execution then falls
                // through to return an empty collection.
                MessageBox.Show("Error reading orbits from database: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            return new System.Collections.ObjectModel.ObservableCollection<OrbitItem>();
        }

    }

    /// <summary>
    /// Satellite table row linking a mask, an orbit and a satellite. Changes to Assigned are
    /// recorded in edited.
    /// </summary>
    public class SatTableItem
    {
        internal bool edited;

        private bool assigned;
        public bool Assigned { get { return this.assigned; }
            set { if (this.assigned != value) { this.assigned = value; this.edited = true; } } }

        public int MaskID { get; set; }
        public int OrbitID { get; set; }
        public int SatID { get; set; }

        public SatTableItem()
        {
            this.edited = false;
        }
    }

    /// <summary>
    /// Bindable frequency range. Each setter notifies only when the value changes.
    /// </summary>
    public class FreqRangeEdit : System.ComponentModel.INotifyPropertyChanged
    {
        private double _freqMin;
        private double _freqMax;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void Notify(string n) => PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(n));

        public double FreqMin { get => _freqMin; set { if (_freqMin != value) { _freqMin = value; Notify(nameof(FreqMin)); } } }

        public double FreqMax { get => _freqMax; set { if (_freqMax != value) { _freqMax = value; Notify(nameof(FreqMax)); } } }
        /// <summary>
        /// New rows start with direction "E".
        /// </summary>
        private string _emiRcp = "E";
        public string EmiRcp { get => _emiRcp; set { if (_emiRcp != value){ _emiRcp = value; Notify(nameof(EmiRcp)); } } }
    }


    /// <summary>
    /// Bindable latitude range with a satellite count. It is the non-nullable counterpart of
    /// OperItem's values.
    /// </summary>
    public class NcoRangeEdit : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void Notify(string n) => PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(n));

        // never NULL in view model
        public double LatFr { get => _latFr; set { if (_latFr != value) { _latFr = value; Notify(nameof(LatFr)); } } }
        /// <summary>
        /// New rows cover the whole latitude span from -90 to 90, and NbrOpSat starts at 0.
        /// </summary>
        private double _latFr = -90;
        public double LatTo { get => _latTo; set { if (_latTo != value) { _latTo = value; Notify(nameof(LatTo)); } } }
        private double _latTo = 90;

        private int _nbrOpSat;
        public int NbrOpSat { get => _nbrOpSat; set { if (_nbrOpSat != value) { _nbrOpSat = value; Notify(nameof(NbrOpSat)); } } }
    }

    /// <summary>
    /// Bindable scenario editor. IsDirty becomes true on any scalar change, any row added to or
    /// removed from the three collections, and any property change raised by a row currently in
    /// those collections.
    /// </summary>
    public class ScenarioEdit : System.ComponentModel.INotifyPropertyChanged
    {
        private string _name;
        private int? _nbrSatTd;
        private double? _density;
        private double? _avgDist;
        private string _fXZone = "Y";
        private double? _xZone;
        private double? _minElev;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void Notify(string n) => PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(n));

        // dirty tracking
        public bool IsDirty { get; private set; }
        /// <summary>
        /// Only ClearDirty sets the flag back to false, so rows added while a scenario is being
        /// loaded leave it dirty until ClearDirty is called afterwards.
        /// </summary>
        private void MarkDirty() => IsDirty = true;
        public void ClearDirty() => IsDirty = false;

        // child rows
        public System.Collections.ObjectModel.ObservableCollection<FreqRangeEdit> DownFreqRanges { get; } = new System.Collections.ObjectModel.ObservableCollection<FreqRangeEdit>();
        public System.Collections.ObjectModel.ObservableCollection<FreqRangeEdit> UpFreqRanges { get; } = new System.Collections.ObjectModel.ObservableCollection<FreqRangeEdit>();
        public System.Collections.ObjectModel.ObservableCollection<NcoRangeEdit> NcoRanges { get; } = new System.Collections.ObjectModel.ObservableCollection<NcoRangeEdit>();

        /// <summary>
        /// Hooks the collections in the constructor, so rows added at any later time are tracked.
        /// </summary>
        public ScenarioEdit()
        {
            DownFreqRanges.CollectionChanged += OnRowsChanged;
            UpFreqRanges.CollectionChanged += OnRowsChanged;
            NcoRanges.CollectionChanged += OnRowsChanged;
        }

        /// <summary>
        /// Subscribes to rows as they are added and unsubscribes rows as they leave, so a removed
        /// row no longer marks the scenario dirty. The loops rely on every row raising
        /// PropertyChanged, which holds for FreqRangeEdit and NcoRangeEdit.
        /// </summary>
        private void OnRowsChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            MarkDirty();
            if (e.NewItems != null)
                foreach (System.ComponentModel.INotifyPropertyChanged n in e.NewItems)
                    n.PropertyChanged += OnRowEdited;
            if (e.OldItems != null)
                foreach (System.ComponentModel.INotifyPropertyChanged o in e.OldItems)
                    o.PropertyChanged -= OnRowEdited;
        }
        private void OnRowEdited(object sender, System.ComponentModel.PropertyChangedEventArgs e) => MarkDirty();

        /// <summary>
        /// Neither marks the scenario dirty nor raises a notification, including for Display.
        /// </summary>
        public short ScenarioId { get; set; }

        public string ScenarioName
        {
            get => _name;
            // Also notifies Display, because Display is built from the name.
            set { if (_name != value) { _name = value; MarkDirty(); Notify(nameof(ScenarioName)); Notify(nameof(Display)); } }
        }

        // NULL-able properties
        public int? NbrSatTd
        {
            get => _nbrSatTd;
            set { if (_nbrSatTd != value) { _nbrSatTd = value; MarkDirty(); Notify(nameof(NbrSatTd)); } }
        }
        public double? Density
        {
            get => _density;
            set { if (_density != value) { _density = value; MarkDirty(); Notify(nameof(Density)); } }
        }
        public double? AvgDist
        {
            get => _avgDist;
            set { if (_avgDist != value) { _avgDist = value; MarkDirty(); Notify(nameof(AvgDist)); } }
        }
        public string FXZone
        {
            get => _fXZone;
            set { if (_fXZone != value) { _fXZone = value; MarkDirty(); Notify(nameof(FXZone)); } }
        }
        public double? XZone
        {
            get => _xZone;
            set { if (_xZone != value) { _xZone = value; MarkDirty(); Notify(nameof(XZone)); } }
        }
        public double? MinElev
        {
            get => _minElev;
            set { if (_minElev != value) { _minElev = value; MarkDirty(); Notify(nameof(MinElev)); } }
        }

        /// <summary>
        /// Example: ScenarioId 3 and name "Base" give "3  Base", with two spaces between them.
        /// </summary>
        public string Display => $"{ScenarioId}  {ScenarioName}";
    }

    public static partial class Operations
    {
        /// <summary>
        /// Returns the path of an empty masks database. It looks under the common application data
        /// folder first and then in the application's base directory, and returns null when neither
        /// file exists.
        /// </summary>
        public static String GetEmptyMasksDB()
        {
            string masksFile = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ITU\\BR_Space_v9.1\\RefData\\masks_empty.mdb");
            if (System.IO.File.Exists(masksFile))
            {
                return masksFile;
            }
            else if (System.IO.File.Exists(AppDomain.CurrentDomain.BaseDirectory + "\\masks_empty.mdb"))
            {
                return AppDomain.CurrentDomain.BaseDirectory + "\\masks_empty.mdb";
            }
            return null;
        }

        /// <summary>
        /// Returns the path of an empty SRS-style database, or null. It checks the common
        /// application data folder, then the base directory, then another database file in the
        /// first folder as a last resort.
        /// </summary>
        public static string GetEmptySRS()
        {
            string srsFile = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ITU\\BR_Space_v9.1\\RefData\\srs_data_empty.mdb");
            if (System.IO.File.Exists(srsFile))
                return srsFile;

            else if (System.IO.File.Exists(AppDomain.CurrentDomain.BaseDirectory + "\\srs_data_empty.mdb"))
            {
                return AppDomain.CurrentDomain.BaseDirectory + "\\srs_data_empty.mdb";
            }
            else
            {
                srsFile = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ITU\\BR_Space_v9.1\\RefData\\ap4_v91.mdb");
                if (System.IO.File.Exists(srsFile))
                    return srsFile;
            }
            return null;
        }

        /// <summary>
        /// Returns the path of a newer-layout template database from common application data or the
        /// base directory, or null when neither exists.
        /// </summary>
        public static string GetEmptyV10()
        {
            string newfile = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ITU\\BR_Space_v10.0\\RefData\\ap4_v10.mdb");
            if (System.IO.File.Exists(newfile))
                return newfile;

            if (System.IO.File.Exists(AppDomain.CurrentDomain.BaseDirectory + "\\ap4_v10.mdb"))
            {
                return AppDomain.CurrentDomain.BaseDirectory + "\\ap4_v10.mdb";
            }

            return null;
        }
    }

    /// <summary>
    /// Plain holder for one group's IDs, direction, beam, date, frequency bounds, assigned ranges,
    /// linked orbit IDs, limits and optional elevation.
    /// </summary>
    public class GrpInfo
    {
        public int grp_id;
        public int? tgt_grp_id;
        public String emi_rcp;
        public String beam_name;
        public DateTime date;
        public Double grp_min;
        public Double grp_max;
        public FreqRanges Freqs;      //assigned frequency ranges
        public List<int> linkedOrbits; //linked orbits
        public List<LimitInfo> limits;
        public float? elev;
    }

    /// <summary>
    /// Plain holder for one mask's ID, direction, frequency bounds, bandwidth and the orbit IDs it
    /// applies to.
    /// </summary>
    public class MaskInfo
    {

        public int mask_id;
        public String direction;
        public Double freq_min;
        public Double freq_max;
        public int rf_band_wdth;
        public List<int> orbitIDs;
    }

    /// <summary>
    /// Plain holder for a frequency range shared by groups, with the groups' IDs, their combined
    /// texts, ranges, limits and earliest date.
    /// </summary>
    public class RangeInfo
    {

        public String emi_rcp;
        public String beam_name;
        public List<int> grp_ids;
        public Double freq_min;
        public Double freq_max;
        public String all_grp_id;
        public String all_ranges;
        public FreqRanges ranges;
        public List<LimitInfo> limits;
        public DateTime min_date;
    }

    /// <summary>
    /// Plain holder for one limit's direction, frequency bounds, bandwidth, reference, the
    /// frequency used and whether it passed.
    /// </summary>
    public class LimitInfo
    {
        public String direction;
        public double lim_freq_min;
        public double lim_freq_max;
        public int rf_band_wdth;
        public String rr_reference;
        public double freq_used;
        public bool pass;
    }

}
