/*
 * Builds a Word validation report for one non-geostationary notice from a working database file,
 * using the DocX library to fill a report document whose tables are reached by fixed index.
 * Validate drives everything. CreateApplicableLimits matches each frequency group against the
 * shared limits table and keeps groups that have at least one applicable limit.
 * CreateApplicableRange merges those groups into report rows, and the results fill tables 0, 4 and
 * 5. The isV10 flag then chooses between per-notice checks and per-scenario checks, each writing
 * its own tables. A summary is written last, then the document is saved over the same file and can
 * be opened. The text formats and the mindate field are instance state shared by these methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Novacode;
using System.Diagnostics;
using System.Data;
using System.Windows;
using System.Windows.Forms;
using MessageBox = System.Windows.Forms.MessageBox;
using System.Text.RegularExpressions;
using System.Text;
using ExtensionMethods;


namespace EPFDPrepare
{
    /// <summary>
    /// One instance serves one report run. Validate is the entry point and calls the other members
    /// in a fixed order, and the Formatting fields below are shared by every method that writes a
    /// cell.
    /// </summary>
    public class ValidateNotice
    {
        /// <summary>
        /// Maps the limit-table link_direction values to the arrow text shown in report cells. The
        /// arrow strings also serve as comparison keys for MaskInfo.direction in both mask/link
        /// writers. Indexing with any other key throws KeyNotFoundException, so ValidateCoverageV10
        /// checks with ContainsKey first, while Validate indexes directly with directions taken
        /// from the limits table.
        /// </summary>
        public static Dictionary<string, string> DirSymbols = new Dictionary<string, string>() { { "up", "↑" }, { "down", "↓" }, { "is", "↔" } };


        /// <summary>
        /// Earliest effective date among the groups seen by the latest CreateApplicableLimits call.
        /// It is reset to the current time at the start of each call, so any group date replaces
        /// it.
        /// </summary>
        DateTime mindate;

        /// <summary>
        /// Returns one GrpInfo per frequency group of the notice that has at least one applicable
        /// limit. Each GrpInfo carries the clipped frequency sub-ranges that overlap limit bands
        /// and one LimitInfo per (direction, reference bandwidth, RR reference) whose span covers
        /// every matched limit row. If the notice query fails, a message box is shown and an empty
        /// list is returned, which makes Validate stop before touching the document.
        /// </summary>
        public List<GrpInfo> CreateApplicableLimits(string file, int working_ntc_id, bool only97B)
        {
            var noticeTables = DB.QueryFile_IENumerableWrapper(DB.GetNoticeDateRcv, file, out bool success, new object[] { working_ntc_id });
            if (!success || noticeTables == null)
            {
                System.Windows.MessageBox.Show("Error getting record from the database " + file, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return new List<GrpInfo>();
            }

            // First() needs at least one notice row; only a null result or a failed query is
            // caught above. d_rcv is the fallback date for groups that have neither a protection
            // date nor their own receipt date.
            DateTime d_rcv = noticeTables.First().Field<DateTime>("d_rcv");
            // When ntf_rsn is "N", each group is dated by its receipt date instead of its
            // protection date, and every limit whose reference contains "9.7" is skipped further
            // down.
            bool ntf_rsn_o19 = noticeTables.First().Field<string>("ntf_rsn").Equals("N");

            mindate = DateTime.Now;

            List<GrpInfo> grpInfos = new List<GrpInfo>();
            // The success flag is overwritten here and is not checked again; a null result just
            // yields no groups.
            var grpIdsTables = DB.QueryFile_IENumerableWrapper(DB.GetGrpIdsFromNotice, file, out success, new object[] { working_ntc_id });

            if (grpIdsTables != null)
                foreach (var grp in grpIdsTables)
                {
                    string emi_rcp = grp.Field<string>("emi_rcp");
                    string beam_name = grp.Field<string>("beam_name").Trim();
                    float? elev = grp.IsNull("elev_min") ? (float?)null : grp.Field<float>("elev_min");
                    int grp_id = grp.Field<int>("grp_id");
                    double grp_min = grp.Field<double>("freq_min");
                    double grp_max = grp.Field<double>("freq_max");

                    // Date precedence: the group's d_prot_eff, else the group's d_rcv, else the
                    // notice's d_rcv. Limits whose valid_from is later than this date are not
                    // applied to the group.
                    DateTime date = grp.IsNull("d_prot_eff") ? grp.IsNull("d_rcv") ? d_rcv : grp.Field<DateTime>("d_rcv") : grp.Field<DateTime>("d_prot_eff");
                    // With the ntf_rsn flag set, any d_prot_eff is ignored, leaving only the group
                    // d_rcv or the notice d_rcv.
                    if (ntf_rsn_o19) date = grp.IsNull("d_rcv") ? d_rcv : grp.Field<DateTime>("d_rcv");

                    List<LimitInfo> cur_limitInfo = new List<LimitInfo>();
                    // Collects one clipped intersection per matching (frequency row, limit row)
                    // pair. It is sorted after the loop and later shown through AllRanges and
                    // AllRangesBreak.
                    var ranges = new FreqRanges();

                    if (date < mindate)
                        mindate = date;

                    var freqTables = DB.QueryFile_IENumerableWrapper(DB.GetFreqsFromFreq, file, out success, new object[] { grp_id });

                    if (freqTables != null)
                        foreach (var freq in freqTables)
                        {
                            // The overlap test is strict on both sides, so bands that only touch
                            // do not match. Example: a frequency row 10.7-11.7 and a limit
                            // 11.7-12.2 give 11.7 < 11.7, which is false, so that limit is not
                            // taken.
                            foreach (var limit in Epfd.limits_full.Where(row => row.Field<double>("min") < freq.Field<double>("freq_max") && row.Field<double>("max") > freq.Field<double>("freq_min")))
                            {
                                string rr_reference = limit.Field<string>("rr_reference");

                                // Because & binds tighter than ||, this reads as: skip if the
                                // reference contains "9.7A", or if only97B is set and the
                                // reference lacks "9.7B".
                                if (rr_reference.Contains("9.7A") || !rr_reference.Contains("9.7B") & only97B)
                                    continue;

                                // A missing valid_from becomes a far-past date, so such a limit
                                // counts as in force for any group date.
                                DateTime valid_from = limit.IsNull("valid_from") ? new DateTime(1899, 1, 1) : limit.Field<DateTime>("valid_from");

                                // One fixed valid_from value is replaced by an earlier fixed value
                                // before the comparison with the group date below.
                                if (valid_from == new DateTime(2025, 1, 1))
                                {
                                    valid_from = new DateTime(2023, 12, 16);
                                }

                                // Skips limits that are not yet in force at the group's date, and
                                // every "9.7" reference when the ntf_rsn flag is set.
                                if (valid_from > date || (rr_reference.Contains("9.7") && ntf_rsn_o19))
                                    continue;

                                double limit_min = limit.Field<double>("min");
                                double limit_max = limit.Field<double>("max");
                                int rf_band_wdth = limit.Field<int>("rf_band_wdth");

                                string direction = limit.Field<string>("link_direction");

                                // Direction filter: an emitting group ("E") takes no "up" limits,
                                // and a receiving group ("R") takes no "is" or "down" limits. An
                                // emi_rcp value other than these two passes both checks.
                                if (direction.Equals("up") && emi_rcp.Equals("E"))
                                    continue;
                                if ((direction.Equals("is") || direction.Equals("down")) && emi_rcp.Equals("R"))
                                    continue;

                                // The key for merging limit rows within a group is direction,
                                // rf_band_wdth and rr_reference. Limit rows with the same key but
                                // different bands widen one LimitInfo.
                                var related_limit = cur_limitInfo.Where(row => row.direction.Equals(direction) && row.rf_band_wdth.Equals(rf_band_wdth) && row.rr_reference.Equals(rr_reference)).FirstOrDefault();

                                if (related_limit == null)
                                {
                                    cur_limitInfo.Add(new LimitInfo
                                    {
                                        direction = direction,
                                        lim_freq_min = limit_min,
                                        lim_freq_max = limit_max,
                                        rf_band_wdth = rf_band_wdth,
                                        rr_reference = rr_reference
                                    });
                                }
                                else
                                {
                                    // Widens the stored span to cover both bands. Example: a
                                    // stored 10.7-11.7 merged with 11.7-12.75 gives 10.7-12.75.
                                    // The span can also bridge a gap between two non-adjacent
                                    // limit rows.
                                    related_limit.lim_freq_min = Math.Min(related_limit.lim_freq_min, limit_min);
                                    related_limit.lim_freq_max = Math.Max(related_limit.lim_freq_max, limit_max);
                                }

                                // Clips the group's frequency row to the limit band. Example:
                                // frequency 11.5-12.0 with limit 11.7-12.2 gives the range
                                // 11.7-12.0, tagged with the group's emi_rcp.
                                double range_min = Math.Max(freq.Field<double>("freq_min"), limit_min);
                                double range_max = Math.Min(freq.Field<double>("freq_max"), limit_max);

                                ranges.Add(range_min, range_max, emi_rcp);
                            }
                        }

                    ranges.Sort();
                    // A group with no applicable limit is left out of the result entirely, so it
                    // appears in no report table.
                    if (cur_limitInfo.Count == 0)
                        continue;

                    grpInfos.Add(new GrpInfo
                    {
                        grp_id = grp_id,
                        Freqs = ranges,
                        beam_name = beam_name,
                        elev = elev,
                        emi_rcp = emi_rcp,
                        date = date,
                        grp_min = grp_min,
                        grp_max = grp_max,
                        limits = cur_limitInfo
                    });
                }

            return grpInfos;
        }

        /// <summary>
        /// Merges groups into report rows in two passes. First, groups with equal frequency sets,
        /// beam, direction and group bounds share one RangeInfo. Second, rows of other beams with
        /// the same range text, direction and bounds are absorbed into a row whose limits they all
        /// contain. Finally, each row's group IDs are turned into compact label text.
        /// </summary>
        public List<RangeInfo> CreateApplicableRange(List<GrpInfo> groups)
        {
            var rangeInfos = new List<RangeInfo>();

            // Sorting by emi_rcp descending puts "R" rows before "E" rows, then sorts by beam
            // name. Rows are created in this order, and it becomes the row order of table 4 in
            // Validate.
            foreach (var grp in groups.OrderByDescending(r => r.emi_rcp).ThenBy(r => r.beam_name))
            {
                // A match needs FreqRanges.Equals on the two range sets plus equal beam, direction
                // and group min/max. Only the group ID is appended on a match.
                var range = rangeInfos.Where(r => r.ranges.Equals(grp.Freqs) && r.beam_name.Equals(grp.beam_name) && r.emi_rcp.Equals(grp.emi_rcp) && r.freq_min.Equals(grp.grp_min) && r.freq_max.Equals(grp.grp_max)).FirstOrDefault();

                if (range != null)
                {
                    // The joined group adds only its ID. The row keeps the limits and the date of
                    // the first group that created it.
                    range.grp_ids.Add(grp.grp_id);
                }
                else
                {
                    // min_date is the date of the first group placed in this row, not a minimum
                    // over the row's groups.
                    var ri = new RangeInfo
                    {
                        beam_name = grp.beam_name,
                        emi_rcp = grp.emi_rcp,
                        grp_ids = new List<int>() { grp.grp_id },
                        freq_min = grp.grp_min,
                        freq_max = grp.grp_max,
                        limits = grp.limits,
                        min_date = grp.date,
                        ranges = grp.Freqs
                    };

                    rangeInfos.Add(ri);
                }
            }

            foreach (var ri in rangeInfos)
            {
                // Stores the range text once per row. The merge pass compares these strings, and
                // Validate prints them, so the text must be set before merging.
                ri.all_ranges = ri.ranges.AllRanges;
            }

            // Absorbed rows are collected and removed only after the loops, because removing them
            // while rangeInfos is being enumerated would throw.
            List<RangeInfo> rangesToRemove = new List<RangeInfo>();
            foreach (var range in rangeInfos)
            {
                // check if this range can fit with another one
                bool okGroupId = true;

                // A row already absorbed into another is not used as an absorber itself.
                if (rangesToRemove.Contains(range))
                    continue;

                // The limit check is one-way. It passes when every limit of this row exists in the
                // other row, even if the other row has extra limits. A row already absorbed is not
                // absorbed again.
                foreach (var otherGroup in rangeInfos.Where(row => !rangesToRemove.Contains(row) && row.beam_name != range.beam_name && row.emi_rcp.Equals(range.emi_rcp) && row.all_ranges.Equals(range.all_ranges) && row.freq_min.Equals(range.freq_min) && row.freq_max.Equals(range.freq_max)))
                {
                    // The flag is reset for each candidate, so one candidate missing a limit does
                    // not block the next candidate.
                    okGroupId = true;
                    // check if limits are identical
                    foreach (var limit in range.limits)
                    {
                        var limitFound = otherGroup.limits.Where(row => row.direction.Equals(limit.direction) && row.rf_band_wdth.Equals(limit.rf_band_wdth) && row.rr_reference.Equals(limit.rr_reference)).Any();

                        if (!limitFound)
                        {
                            okGroupId = false;
                            break;
                        }
                    }

                    if (okGroupId)
                    {
                        // The absorbing row takes the other row's beam name and group IDs but
                        // keeps only its own limits. Example: beams "A" and "B" with equal ranges
                        // become the beam text "A, B".
                        range.beam_name += $", {otherGroup.beam_name}";
                        range.grp_ids.AddRange(otherGroup.grp_ids);
                        rangesToRemove.Add(otherGroup);
                    }
                }
            }

            // Removing rows here, after enumeration, leaves only unabsorbed rows for labelling and
            // output.
            foreach (var r in rangesToRemove)
                rangeInfos.Remove(r);

            foreach (var r in rangeInfos)
            {
                // NumerateGrpIDs sorts grp_ids in place, so each row's ID list ends up in
                // ascending order.
                r.all_grp_id = NumerateGrpIDs(r.grp_ids);
            }

            return rangeInfos;
        }

        /// <summary>
        /// Turns group IDs into compact text: runs of three or more become "a-b", while single IDs
        /// and runs of two are listed with ", ". Example: [1,2,3,5,7,8] gives "1", then "-3, 5"
        /// when 5 breaks the run 1..3, then ", 7", then ", 8" at the end, for "1-3, 5, 7, 8". An
        /// empty list gives "".
        /// </summary>
        public string NumerateGrpIDs(List<int> grp_ids)
        {
            // firstNumb holds the last ID of the current run and secondNumb its first ID. A
            // firstNumb of zero means no ID has been read yet.
            string all_grp_id = "";
            int firstNumb = 0;
            int secondNumb = 0;

            // Sorts the caller's list in place; the run detection below depends on ascending
            // order.
            grp_ids.Sort();

            for (int i = 0; i < grp_ids.Count; i++)
            {
                int l = grp_ids[i];
                // The first ID starts both the text and the run.
                if (firstNumb == 0)
                {
                    all_grp_id = l.ToString();
                    firstNumb = l;
                    secondNumb = l;
                }
                else
                {
                    // The next consecutive ID only extends the run; nothing is written until the
                    // run breaks or the list ends.
                    if (l == firstNumb + 1)
                    {
                        firstNumb = firstNumb + 1;

                        // At the last element the open run must be closed here, because no later
                        // break will write it.
                        if (i == grp_ids.Count - 1)
                        {
                            // A run spanning two IDs ends with ", n" and a longer run with "-n".
                            // Example: [7,8] at the end gives "7, 8", while [1,2,3] gives "1-3".
                            if (Math.Abs(firstNumb - secondNumb) < 2)
                            {
                                all_grp_id += ", " + l.ToString();
                            }
                            else
                            {
                                all_grp_id += "-" + l.ToString();
                            }
                        }
                    }
                    else
                    {
                        // A break closes the previous run and then writes the new ID. A run of one
                        // writes only ", l". A run of two writes ", first, l". A longer run writes
                        // "-first, l". Example: [1,2,4] gives "1, 2, 4".
                        if (Math.Abs(firstNumb - secondNumb) < 2)
                        {
                            if (secondNumb == firstNumb)
                            {
                                all_grp_id += ", " + l.ToString();
                            }
                            else
                                all_grp_id += ", " + firstNumb.ToString() + ", " + l.ToString();
                        }
                        else
                            all_grp_id += "-" + firstNumb.ToString() + ", " + l.ToString();
                        // The new ID starts a fresh run, since it has just been written.
                        firstNumb = l;
                        secondNumb = l;
                    }

                }
            }
            return all_grp_id;
        }

        /// <summary>
        /// Shared text formats for all report cells: bold 11 pt for headings and identity cells, 10
        /// pt for check messages, 8 pt for table data, a yellow-highlighted 8 pt variant used by
        /// Validate when a row's bounds differ from its first range, and red bold variants for
        /// reported issues.
        /// </summary>
        Formatting f_table = new Formatting() { Size = 11, Bold = true };
        Formatting f_table_small = new Formatting() { Size = 10, Bold = false };
        Formatting f_table_very_small = new Formatting() { Size = 8, Bold = false };
        Formatting f_table_very_small_highlight = new Formatting() { Size = 8, Highlight = Highlight.yellow, Bold = false };
        Formatting f_table_small_error = new Formatting() { Size = 10, Bold = true, FontColor = System.Drawing.Color.Red };
        Formatting f_table_very_small_error = new Formatting() { Size = 8, Bold = true, FontColor = System.Drawing.Color.Red };

        /// <summary>
        /// Writes the three summary tables of the per-notice branch from fixed indexes 1 to 3 of
        /// the document. Mask/link data goes first, then the common data, then the group elevation
        /// rows.
        /// </summary>
        private void PutDataSummary(DocX document, int startTable, List<GrpInfo> grps, int working_ntc_id, string file)
        {
            var tableGrp = document.Tables[1];
            var tableMasklink = document.Tables[2];
            var tableCommon = document.Tables[3];

            PutMaskLinkData(working_ntc_id, tableMasklink, file);
            PutCommonData(working_ntc_id, tableCommon, file);
            PutGroupsElev(grps, tableGrp);
        }

        /// <summary>
        /// Appends one row to groupElev per distinct (direction, elevation, group min, group max),
        /// with all beams sharing that key listed in the first cell. Directions are handled in
        /// descending order, so "R" rows come before "E" rows. Rows are added after whatever rows
        /// the table already holds.
        /// </summary>
        public void PutGroupsElev(List<GrpInfo> grpInfos, Table groupElev)
        {
            foreach (var direction in grpInfos.Select(r => r.emi_rcp).OrderByDescending(r => r).Distinct())
            {
                // Nested map: elevation text, then group min, then group max, to beam names. It is
                // rebuilt for each direction, so rows never mix "E" and "R" groups.
                Dictionary<string, Dictionary<double, Dictionary<double, List<string>>>> beamsByElev = new Dictionary<string, Dictionary<double, Dictionary<double, List<string>>>>();

                foreach (var beam in grpInfos.Where(r => r.emi_rcp.Equals(direction)).Select(r => r.beam_name).OrderByDescending(r => r).Distinct())
                {
                    foreach (var elev in grpInfos.Where(r => r.emi_rcp.Equals(direction) && r.beam_name.Equals(beam)).Select(r => r.elev).Distinct().ToList())
                    {
                        foreach (var e in grpInfos.Where(r => r.emi_rcp.Equals(direction) && r.beam_name.Equals(beam) && r.elev == elev).Select(r => new { r.grp_min, r.grp_max }).Distinct().ToList())
                        {
                            double grp_min = e.grp_min;
                            double grp_max = e.grp_max;

                            // A missing elevation is keyed as "empty", and that word is written in
                            // the elevation cell.
                            string sEl = !elev.HasValue ? "empty" : elev.ToString();

                            if (!beamsByElev.ContainsKey(sEl))
                            {
                                beamsByElev.Add(sEl, new Dictionary<double, Dictionary<double, List<string>>>());
                            }
                            if (!beamsByElev[sEl].ContainsKey(grp_min))
                            {
                                beamsByElev[sEl].Add(grp_min, new Dictionary<double, List<string>>());
                            }
                            if (!beamsByElev[sEl][grp_min].ContainsKey(grp_max))
                            {
                                beamsByElev[sEl][grp_min].Add(grp_max, new List<string>());
                            }
                            // Each beam is added at most once per key, because the beam, elevation
                            // and bound loops each iterate distinct values.
                            beamsByElev[sEl][grp_min][grp_max].Add(beam);
                        }
                    }
                }

                foreach (var elev in beamsByElev)
                {
                    foreach (var freqs in elev.Value)
                    {
                        foreach (var freqf in freqs.Value)
                        {
                            // InsertRow appends at the end, so Rows.Last() is the new row. Cells 0
                            // to 4 take beams (sorted ascending), direction, min, max and
                            // elevation, so the table needs at least five columns.
                            groupElev.InsertRow();

                            groupElev.Rows.Last().Cells[0].Paragraphs[0].InsertText(string.Join(", ", freqf.Value.OrderBy(x => x)), false, f_table_very_small);
                            groupElev.Rows.Last().Cells[0].Paragraphs[0].Alignment = Alignment.center;
                            groupElev.Rows.Last().Cells[1].Paragraphs[0].InsertText(direction, false, f_table_very_small);
                            groupElev.Rows.Last().Cells[1].Paragraphs[0].Alignment = Alignment.center;
                            groupElev.Rows.Last().Cells[2].Paragraphs[0].InsertText(freqs.Key.ToString(), false, f_table_very_small);
                            groupElev.Rows.Last().Cells[2].Paragraphs[0].Alignment = Alignment.center;
                            groupElev.Rows.Last().Cells[3].Paragraphs[0].InsertText(freqf.Key.ToString(), false, f_table_very_small);
                            groupElev.Rows.Last().Cells[3].Paragraphs[0].Alignment = Alignment.center;
                            groupElev.Rows.Last().Cells[4].Paragraphs[0].InsertText(elev.Key, false, f_table_very_small);
                            groupElev.Rows.Last().Cells[4].Paragraphs[0].Alignment = Alignment.center;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Appends one row per mask of the notice to maskLink, showing the mask's direction arrow,
        /// its frequency bounds scaled by 1000 and the orbits linked to it. Up masks are looked up
        /// in mask_lnk2; "is" and down masks are looked up in mask_lnk1.
        /// </summary>
        private void PutMaskLinkData(int working_ntc_id, Table maskLink, string file)
        {
            var masks_tables = DB.QueryFile_IENumerableWrapper(DB.GetTableForGivenNtcID, file, out bool success, new object[] { "mask_info", working_ntc_id });
            List<MaskInfo> maskInfos = new List<MaskInfo>();

            if (masks_tables != null)
                foreach (var mask in masks_tables)
                {
                    try
                    {
                        // A row whose fields cannot be read as the expected types throws inside
                        // the try and is skipped by the empty catch, so it gets no report row.
                        int mask_id = mask.Field<int>("mask_id");

                        // f_mask "S" maps to the "is" arrow, "E" to the up arrow, and any other
                        // value to the down arrow. Frequencies are multiplied by 1000, so 10.7 is
                        // shown as 10700.
                        maskInfos.Add(new MaskInfo
                        {
                            mask_id = mask_id,
                            direction = mask.Field<string>("f_mask") == "S" ? DirSymbols["is"] : mask.Field<string>("f_mask") == "E" ? DirSymbols["up"] : DirSymbols["down"],
                            freq_min = mask.Field<double>("freq_min") * 1000,
                            freq_max = mask.Field<double>("freq_max") * 1000,
                            orbitIDs = new List<int>()
                        });
                    }
                    catch { }
                }

            // Both link tables are read once for all masks. The success flags of these two queries
            // are not checked; a null result reads as "N/A".
            var maskLink1 = DB.QueryFile_IENumerableWrapper(DB.GetTableForGivenNtcID, file, out success, new object[] { "mask_lnk1", working_ntc_id });
            var maskLink2 = DB.QueryFile_IENumerableWrapper(DB.GetTableForGivenNtcID, file, out success, new object[] { "mask_lnk2", working_ntc_id });

            foreach (var mask in maskInfos.OrderBy(r => r.mask_id))
            {
                IEnumerable<DataRow> tables = null;
                string orbits = "";

                // The direction groups here match the mapping above: the "is" and down arrows use
                // mask_lnk1, and the up arrow uses mask_lnk2.
                if (mask.direction == DirSymbols["is"] || mask.direction == DirSymbols["down"])
                {
                    if (maskLink1 == null || !maskLink1.Any())
                    {
                        orbits = "N/A";
                    }
                    else
                    {
                        tables = maskLink1.Where(r => r.Field<int>("mask_id") == mask.mask_id).ToList();
                    }
                }

                if (mask.direction == DirSymbols["up"])
                {
                    if (maskLink2 == null || !maskLink2.Any())
                    {
                        orbits = "N/A";
                    }
                    else
                    {
                        tables = maskLink2.Where(r => r.Field<int>("mask_id") == mask.mask_id).ToList();
                    }
                }

                // No link rows for this mask, or no link table at all, gives "N/A".
                if (tables == null || !tables.Any())
                {
                    orbits = "N/A";
                }
                else
                {
                    // Distinct orbit IDs keep the order of the link rows, not numeric order.
                    var ids = tables.Select(r => (int)r.Field<short>("orb_id")).Distinct().ToList();

                    // An empty list, or -1 as the first distinct orbit ID, means the mask applies
                    // to all orbits. Only the first distinct ID is compared with -1.
                    if (!ids.Any() || ids[0] == -1)
                    {
                        orbits = "All";
                    }
                    else
                    {
                        // Groups orbits by their satellite-ID text, so orbits sharing the same
                        // satellites print on one line. Example: orbits 1 and 2, both with
                        // satellites 1, 2 and 3, give "1, 2 (sat IDs: 1 - 3)".
                        var orbitsWSatid = new Dictionary<string, List<int>>();

                        foreach (var id in ids.OrderBy(r => r))
                        {
                            List<int> satids = new List<int>();
                            foreach (var t in tables.Where(r => r.Field<short>("orb_id") == id))
                            {
                                // Null or -1 satellite IDs are left out. If none remain, the orbit
                                // is grouped under "All".
                                if (!t.IsNull("sat_orb_id") && t.Field<short>("sat_orb_id") != -1)
                                    satids.Add(t.Field<short>("sat_orb_id"));
                            }

                            satids = satids.OrderBy(r => r).Distinct().ToList();

                            var strids = "All";
                            if (satids.Any())
                                strids = CombineNumbers(satids);

                            if (!orbitsWSatid.ContainsKey(strids))
                            {
                                orbitsWSatid.Add(strids, new List<int>() { id });
                            }
                            else
                                orbitsWSatid[strids].Add(id);
                        }

                        foreach (var item in orbitsWSatid)
                        {
                            // Each satellite group becomes one line ending with a newline,
                            // including the last line.
                            orbits = orbits + CombineNumbers(item.Value) + " (sat IDs: " + item.Key + ")" + Environment.NewLine;
                        }
                    }
                }

                // The new row is appended, and cells 0 to 4 take ID, direction, min, max and orbit
                // text.
                maskLink.InsertRow();
                maskLink.Rows.Last().Cells[0].Paragraphs[0].InsertText(mask.mask_id.ToString(), false, f_table_very_small);
                maskLink.Rows.Last().Cells[0].Paragraphs[0].Alignment = Alignment.center;
                maskLink.Rows.Last().Cells[1].Paragraphs[0].InsertText(mask.direction, false, f_table_very_small);
                maskLink.Rows.Last().Cells[1].Paragraphs[0].Alignment = Alignment.center;
                maskLink.Rows.Last().Cells[2].Paragraphs[0].InsertText(mask.freq_min.ToString(), false, f_table_very_small);
                maskLink.Rows.Last().Cells[2].Paragraphs[0].Alignment = Alignment.center;
                maskLink.Rows.Last().Cells[3].Paragraphs[0].InsertText(mask.freq_max.ToString(), false, f_table_very_small);
                maskLink.Rows.Last().Cells[3].Paragraphs[0].Alignment = Alignment.center;
                maskLink.Rows.Last().Cells[4].Paragraphs[0].InsertText(orbits, false, f_table_very_small);
                maskLink.Rows.Last().Cells[4].Paragraphs[0].Alignment = Alignment.center;
            }
        }
        /// <summary>
        /// Fills fixed cells of the common-data table: rows 2 and 8 from non_geo, row 5 from the
        /// orbits, and rows 12 to 21 from sat_oper latitude bands. A failed query shows a message
        /// and returns at that point, so the cells for that query and all later ones stay as the
        /// document had them.
        /// </summary>
        private void PutCommonData(int working_ntc_id, Table common, string file)
        {
            string AEP69_4 = "Not defined";
            string X_angle = "Not defined";
            string xDen = "Not defined";
            string avgDist = "Not defined";
            string nbrSatTd = "Not defined";

            var xZone = DB.QueryFile_IENumerableWrapper(DB.GetTableForGivenNtcID, file, out bool success, new object[] { "non_geo", working_ntc_id });
            // On a failed non_geo read nothing is written at all, not even the "Not defined"
            // defaults.
            if (!success)
            {
                System.Windows.Forms.MessageBox.Show($"Error reading non_geo table. Problem with the working database.", "Error");
                return;
            }

            if (xZone != null && xZone.Any())
            {
                // A null flag stays "", so it falls into "Invalid method submitted" like any value
                // other than Y or N. Values are trimmed and upper-cased before the comparison.
                string fxzone = "";
                if (!xZone.First().IsNull("f_x_zone"))
                    fxzone = xZone.First().Field<string>("f_x_zone").ToUpper().Trim();

                if (fxzone.Equals("Y"))
                {
                    AEP69_4 = "Y - topocentric angle (earth based)";
                }
                else if (fxzone.Equals("N"))
                {
                    AEP69_4 = "N - satellite based angle";
                }
                else
                {
                    AEP69_4 = "Invalid method submitted";
                }

                if (!xZone.First().IsNull("x_zone"))
                {
                    X_angle = xZone.First().Field<float>("x_zone").ToString();
                }

                if (!xZone.First().IsNull("nbr_sat_td"))
                {
                    nbrSatTd = xZone.First().Field<short>("nbr_sat_td").ToString();
                }

                if (!xZone.First().IsNull("avg_dist"))
                {
                    avgDist = xZone.First().Field<float>("avg_dist").ToString();
                }

                if (!xZone.First().IsNull("density"))
                {
                    xDen = xZone.First().Field<double>("density").ToString();
                }
            }

            // Row 2 takes the method and angle, and row 8 takes density, average distance and the
            // tracked-satellite count. Any value not read stays "Not defined".
            common.Rows[2].Cells[0].Paragraphs[0].InsertText(AEP69_4, false, f_table_very_small);
            common.Rows[2].Cells[0].Paragraphs[0].Alignment = Alignment.center;
            common.Rows[2].Cells[1].Paragraphs[0].InsertText(X_angle, false, f_table_very_small);
            common.Rows[2].Cells[1].Paragraphs[0].Alignment = Alignment.center;
            common.Rows[8].Cells[0].Paragraphs[0].InsertText(xDen, false, f_table_very_small);
            common.Rows[8].Cells[0].Paragraphs[0].Alignment = Alignment.center;
            common.Rows[8].Cells[1].Paragraphs[0].InsertText(avgDist, false, f_table_very_small);
            common.Rows[8].Cells[1].Paragraphs[0].Alignment = Alignment.center;
            common.Rows[8].Cells[2].Paragraphs[0].InsertText(nbrSatTd, false, f_table_very_small);
            common.Rows[8].Cells[2].Paragraphs[0].Alignment = Alignment.center;

            var orbits = DB.QueryFile_IENumerableWrapper(DB.GetOrbits, file, out success, new object[] { working_ntc_id });
            if (!success)
            {
                System.Windows.Forms.MessageBox.Show($"Error reading Orbit table. Problem with the working database.", "Error");
                return;
            }

            // HashSets keep each status text once. Example: one orbit flagged Y and one flagged N
            // give "Keeping" and "No keeping", joined with "/" below.
            var stationKeepStats = new HashSet<string>();
            var precessionStats = new HashSet<string>();

            var inclinationAngles = new List<Tuple<float?, double?, double?>>();
            if (orbits != null && orbits.Any())
            {
                // Distinct on Tuple compares by value, so orbits with identical inclination,
                // apogee and perigee appear once. The cell shows each as
                // apogee/perigee/inclination, with a value that is not given left blank.
                inclinationAngles = orbits.Select(r => new Tuple<float?, double?, double?>(r.Field<float?>("inclin_ang"), r.Field<double?>("apog"), r.Field<double?>("perig"))).Distinct().ToList();

                // A station-keeping or precession flag that is null, or not Y or N after
                // upper-casing, is counted as "Not defined". These flags are upper-cased but not
                // trimmed here, unlike KeepText and PrecessText.
                foreach (var orbit in orbits)
                {
                    if (orbit.IsNull("f_stn_keep") || (!orbit.Field<string>("f_stn_keep").ToUpper().Equals("Y") && !orbit.Field<string>("f_stn_keep").ToUpper().Equals("N")))
                        stationKeepStats.Add("Not defined");
                    else if (orbit.Field<string>("f_stn_keep").ToUpper().Equals("Y"))
                        stationKeepStats.Add("Keeping");
                    else if (orbit.Field<string>("f_stn_keep").ToUpper().Equals("N"))
                        stationKeepStats.Add("No keeping");

                    if (orbit.IsNull("f_precess") || (!orbit.Field<string>("f_precess").ToUpper().Equals("Y") && !orbit.Field<string>("f_precess").ToUpper().Equals("N")))
                        precessionStats.Add("Not defined");
                    else if (orbit.Field<string>("f_precess").ToUpper().Equals("Y"))
                        precessionStats.Add("Specific");
                    else if (orbit.Field<string>("f_precess").ToUpper().Equals("N"))
                        precessionStats.Add("Default");
                }
            }

            var inclinations = new List<string>();
            if (!inclinationAngles.Any())
            {
                inclinations.Add("Not defined");
            }
            else
            {
                foreach (var angle in inclinationAngles)
                {
                    // Each distinct orbit shape prints as apogee/perigee/inclination. Example:
                    // inclination 53, apogee 550 and perigee 540 give "550/540/53".
                    inclinations.Add($"{angle.Item2}/{angle.Item3}/{angle.Item1}");
                }
            }

            // Guarantees every row 5 cell gets text even when no orbit rows exist.
            if (!stationKeepStats.Any())
                stationKeepStats.Add("Not defined");
            if (!precessionStats.Any())
                precessionStats.Add("Not defined");

            common.Rows[5].Cells[0].Paragraphs[0].InsertText(string.Join("\n", inclinations), false, f_table_very_small);
            common.Rows[5].Cells[0].Paragraphs[0].Alignment = Alignment.center;
            common.Rows[5].Cells[1].Paragraphs[0].InsertText(string.Join("/", stationKeepStats), false, f_table_very_small);
            common.Rows[5].Cells[1].Paragraphs[0].Alignment = Alignment.center;
            common.Rows[5].Cells[2].Paragraphs[0].InsertText(string.Join("/", precessionStats), false, f_table_very_small);
            common.Rows[5].Cells[2].Paragraphs[0].Alignment = Alignment.center;

            // A failed sat_oper read returns before rows 12 to 21 are touched.
            var opers = DB.QueryFile_IENumerableWrapper(DB.GetTableForGivenNtcID, file, out success, new object[] { "sat_oper", working_ntc_id });

            if (!success)
            {
                System.Windows.Forms.MessageBox.Show($"Error reading sat_oper table. Problem with the working database.", "Error");
                return;
            }

            var oper = new List<Tuple<float?, float?, int?>>();
            if (opers != null && opers.Any())
            {
                foreach (var op in opers)
                {

                    // Each band is (lat_fr, lat_to, nbr_op_sat). nbr_op_sat is read as short and
                    // widened to int?.
                    var opx = new Tuple<float?, float?, int?>( 
                        op.Field<float?>("lat_fr"), 
                        op.Field<float?>("lat_to"), 
                        (int?)op.Field<short?>("nbr_op_sat"));

                    oper.Add(opx);
                }

                // Bands are sorted by their upper latitude; a value that is not given is left blank.
                oper.Sort((x, y) => Nullable.Compare(x.Item2, y.Item2));
            }

            // The document reserves rows 12 to 21, ten rows, for latitude bands. Bands past the
            // tenth are not shown.
            int firstRow = 12;
            int lastRow = firstRow + 9;


            // With no bands, "Not defined" goes into row 12 and the method returns before the
            // removal loop, so the spare rows 13 to 21 stay in the table.
            if (!oper.Any())
            {
                common.Rows[firstRow].Cells[0].Paragraphs[0].InsertText("Not defined", false, f_table_very_small);
                common.Rows[firstRow].Cells[0].Paragraphs[0].Alignment = Alignment.center;
                common.Rows[firstRow].Cells[1].Paragraphs[0].InsertText("Not defined", false, f_table_very_small);
                common.Rows[firstRow].Cells[1].Paragraphs[0].Alignment = Alignment.center;
                common.Rows[firstRow].Cells[2].Paragraphs[0].InsertText("Not defined", false, f_table_very_small);
                common.Rows[firstRow].Cells[2].Paragraphs[0].Alignment = Alignment.center;
                return;
            }

            foreach (var op in oper)
            {
                common.Rows[firstRow].Cells[0].Paragraphs[0].InsertText(op.Item1.ToString(), false, f_table_very_small);
                common.Rows[firstRow].Cells[0].Paragraphs[0].Alignment = Alignment.center;
                common.Rows[firstRow].Cells[1].Paragraphs[0].InsertText(op.Item2.ToString(), false, f_table_very_small);
                common.Rows[firstRow].Cells[1].Paragraphs[0].Alignment = Alignment.center;
                common.Rows[firstRow].Cells[2].Paragraphs[0].InsertText(op.Item3.ToString(), false, f_table_very_small);
                common.Rows[firstRow].Cells[2].Paragraphs[0].Alignment = Alignment.center;
                firstRow++;

                // After the tenth band firstRow is 22, which is past lastRow, so the loop stops.
                if (firstRow > lastRow)
                    break;
            }

            // Removes the unused band rows from the bottom up, so the indexes still to be removed
            // do not shift. Example: 3 bands leave firstRow at 15, so rows 21 down to 15 are
            // removed and rows 12 to 14 stay.
            for (int i = lastRow; i > firstRow - 1; i--)
            {
                common.Rows[i].Remove();
            }
        }

        /// <summary>
        /// Produces the report in order: read the notice, build groups and report rows, fill
        /// identity, ranges and per-group tables, run either the per-notice checks or the
        /// per-scenario checks, write the summary, save, and optionally open the file. A missing
        /// notice or an empty group list returns before the document is loaded, so docFile is left
        /// unchanged.
        /// </summary>
        public void Validate(int working_ntc_id, bool only97B, bool open, string database, string docFile, bool isV10 = false)
        {
            // The null-conditional makes a failed or empty query read as "not found".
            var notice = DB.QueryFile_IENumerableWrapper(DB.GetSpecificNonGEO, database, out bool success, new object[] { working_ntc_id })
                ?.FirstOrDefault();

            if (notice == null)
            {
                System.Windows.Forms.MessageBox.Show("Notice id is not found.");
                return;
            }

            // An empty list, whether from a database error or from no group having an applicable
            // limit, ends the run without producing a report.
            var groups = CreateApplicableLimits(database, working_ntc_id, only97B);
            if (!groups.Any())
                return;

            var rangeInfos = CreateApplicableRange(groups);

            // The document at docFile is edited in place and saved back to the same path at the
            // end.
            var doc = DocX.Load(docFile);
            // Replaces the placeholder text in the first paragraph of the odd-page header with the
            // notice description.
            doc.Headers.odd.Paragraphs[0].ReplaceText("XXXNETXXX", notice.Field<string>("Description"), false, RegexOptions.None, null, null, MatchFormattingOptions.SubsetMatch, true);
            // Example: adm "ABC" with ntwk_org "XYZ" gives "ABC/XYZ"; a null ntwk_org gives just
            // "ABC".
            string admntwk = notice.IsNull("ntwk_org") ? notice.Field<string>("adm") : notice.Field<string>("adm") + "/" + notice.Field<string>("ntwk_org");
            // The notice ID is followed by the target notice ID in parentheses, or by empty
            // parentheses when there is none, e.g. "1234 ()".
            string art2_id = string.Format("{0} ({1})", working_ntc_id, (!notice.IsNull("tgt_ntc_id")) ? notice.Field<int>("tgt_ntc_id").ToString() : "");

            // Fixed document layout: table 0 holds notice identity, table 4 holds the merged range
            // rows and table 5 holds the per-group date and limit rows. Tables 1 to 3 and 6 onward
            // are filled by the branch methods below.
            var table1 = doc.Tables[0];
            var table2 = doc.Tables[4];
            var table3 = doc.Tables[5];

            table1.Rows[0].Cells[1].Paragraphs[0].InsertText(admntwk, false, f_table);
            table1.Rows[1].Cells[1].Paragraphs[0].InsertText(notice.Field<string>("sat_name"), false, f_table);
            table1.Rows[2].Cells[1].Paragraphs[0].InsertText(art2_id, false, f_table);
            table1.Rows[2].Cells[4].Paragraphs[0].InsertText(notice.Field<string>("ntf_rsn"), false, f_table);

            // Row 0 of table 4 is the header. Each pass fills row iter and then appends an empty
            // row, so the table needs at least one empty row below the header before the loop
            // starts.
            int iter = 1;

            foreach (var ri in rangeInfos)
            {
                string limstr = "";
                foreach (var limit in ri.limits)
                {
                    // One line per limit, such as "<reference>↑, Ref BW: 40 kHz". Lines are joined
                    // with newlines and no leading separator.
                    string currentLimit = $"{limit.rr_reference}{DirSymbols[limit.direction]}, Ref BW: {limit.rf_band_wdth} kHz";
                    limstr = limstr + (String.IsNullOrEmpty(limstr) ? "" : "\n") + currentLimit;
                }


                table2.Rows[iter].Cells[0].Paragraphs[0].InsertText(ri.beam_name, false, f_table_very_small);
                table2.Rows[iter].Cells[0].Paragraphs[0].Alignment = Alignment.center;
                table2.Rows[iter].Cells[1].Paragraphs[0].InsertText(ri.emi_rcp, false, f_table_very_small);
                table2.Rows[iter].Cells[1].Paragraphs[0].Alignment = Alignment.center;

                // The frequency cells are highlighted when the row's group bounds differ from its
                // first sorted sub-range. Example: a group of 10.7-12.75 whose first range is
                // 10.7-11.7 differs in max, so the cells are highlighted.
                if (ri.freq_min != ri.ranges.ranges[0].min || ri.freq_max != ri.ranges.ranges[0].max)
                {
                    table2.Rows[iter].Cells[2].Paragraphs[0].InsertText($"{ri.freq_min} - {ri.freq_max}", false, f_table_very_small_highlight);
                    table2.Rows[iter].Cells[2].Paragraphs[0].Alignment = Alignment.center;
                    table2.Rows[iter].Cells[3].Paragraphs[0].InsertText(ri.all_ranges, false, f_table_very_small_highlight);
                    table2.Rows[iter].Cells[3].Paragraphs[0].Alignment = Alignment.center;
                }
                else
                {
                    table2.Rows[iter].Cells[2].Paragraphs[0].InsertText($"{ri.freq_min} - {ri.freq_max}", false, f_table_very_small);
                    table2.Rows[iter].Cells[2].Paragraphs[0].Alignment = Alignment.center;
                    table2.Rows[iter].Cells[3].Paragraphs[0].InsertText(ri.all_ranges, false, f_table_very_small);
                    table2.Rows[iter].Cells[3].Paragraphs[0].Alignment = Alignment.center;
                }
                table2.Rows[iter].Cells[4].Paragraphs[0].InsertText(ri.all_grp_id, false, f_table_very_small);
                table2.Rows[iter].Cells[4].Paragraphs[0].Alignment = Alignment.center;
                table2.Rows[iter].Cells[5].Paragraphs[0].InsertText(limstr, false, f_table_very_small);
                table2.Rows[iter].Cells[5].Paragraphs[0].Alignment = Alignment.left;
                iter++;
                table2.InsertRow();
            }
            // After the loop, row iter is the empty row appended by the last pass. With no rows to
            // write it is the document's own empty row.
            table2.Rows[iter].Remove(); // remove the last empty row

            // Widths are set on the header row only.
            table2.Rows[0].Cells[0].Width = 150;
            table2.Rows[0].Cells[1].Width = 100;
            table2.Rows[0].Cells[2].Width = 200;
            table2.Rows[0].Cells[3].Width = 200;
            table2.Rows[0].Cells[4].Width = 350;
            table2.Rows[0].Cells[5].Width = 1000;

            iter = 1;

            // Each entry holds date text, range text and limit text, plus the group IDs sharing
            // all three. Groups with identical texts are merged into one table 5 row.
            var table_3_values = new List<Tuple<string, string, string, List<int>>>();
            foreach (var group in groups)
            {
                string limstr = "";
                foreach (var limit in group.limits)
                {
                    // Unlike table 4, each limit line here also shows the merged limit span in
                    // MHz.
                    string currentLimit = $"{limit.rr_reference}{DirSymbols[limit.direction]} [{limit.lim_freq_min} - {limit.lim_freq_max} MHz], Ref BW: {limit.rf_band_wdth} kHz";
                    limstr = limstr + (String.IsNullOrEmpty(limstr) ? "" : "\n") + currentLimit;
                }

                // cell 1
                string dateStr = group.date.ToShortDateString();
                //cell 2
                string rangesStr = group.Freqs.AllRangesBreak;
                //cell 3 limstr

                var tuple = table_3_values.FirstOrDefault(r => r.Item1 == dateStr && r.Item2 == rangesStr && r.Item3 == limstr);
                // Matching is on exact text, so two dates with the same short-date string merge
                // even if their times differ.
                if (tuple != null)
                {
                    tuple.Item4.Add(group.grp_id);
                }
                else
                    table_3_values.Add(Tuple.Create(dateStr, rangesStr, limstr, new List<int>() { group.grp_id }));
            }

            foreach (var v in table_3_values)
            {
                // NumerateGrpIDs sorts v.Item4 in place before formatting the IDs.
                table3.Rows[iter].Cells[0].Paragraphs[0].InsertText(NumerateGrpIDs(v.Item4), false, f_table_very_small);
                table3.Rows[iter].Cells[0].Paragraphs[0].Alignment = Alignment.center;
                table3.Rows[iter].Cells[1].Paragraphs[0].InsertText(v.Item1, false, f_table_very_small);
                table3.Rows[iter].Cells[1].Paragraphs[0].Alignment = Alignment.center;
                table3.Rows[iter].Cells[2].Paragraphs[0].InsertText(v.Item2, false, f_table_very_small);
                table3.Rows[iter].Cells[2].Paragraphs[0].Alignment = Alignment.center;
                table3.Rows[iter].Cells[3].Paragraphs[0].InsertText(v.Item3, false, f_table_very_small);
                table3.Rows[iter].Cells[3].Paragraphs[0].Alignment = Alignment.left;

                iter++;
                table3.InsertRow();
            }

            // Removes the trailing empty row left by the last pass, as with table 4.
            table3.Rows[iter].Remove(); // remove the last empty row

            table3.Rows[0].Cells[0].Width = 150;
            table3.Rows[0].Cells[1].Width = 150;
            table3.Rows[0].Cells[2].Width = 150;
            table3.Rows[0].Cells[3].Width = 1500;

            // Each branch writes the check tables first and the summary last. PutDataSummaryV10
            // inserts cloned tables after table 3, so running it last keeps the fixed table
            // indexes used by the checks pointing at the document's original tables.
            if (isV10)
            {
                ValidateMinElevV10(doc, database, working_ntc_id);
                ValidateMethodV10(doc, database, working_ntc_id);
                ValidatePopulationV10(doc, database, working_ntc_id, groups);
                ValidateOperV10(doc, database, working_ntc_id);
                ValidateOrbitV10(doc, database, working_ntc_id);
                ValidateMaskLinkV10(doc, database, working_ntc_id);
                ValidateCoverageV10(doc, database, working_ntc_id);
                ValidateOverlapV10(doc, database, working_ntc_id);
                PutDataSummaryV10(doc, groups, working_ntc_id, database);
            }
            else
            {
                ValidateGroups(doc, database, working_ntc_id, groups);
                ValidateMethod(doc, database, working_ntc_id);
                ValidatePopulation(doc, database, working_ntc_id, groups);
                ValidateOper(doc, database, working_ntc_id);
                ValidateOrbit(doc, database, working_ntc_id);
                PutDataSummary(doc, 1, groups, working_ntc_id, database);
            }

            // Saves over docFile and releases the document before any attempt to open the file.
            doc.Save();
            doc.Dispose();

            if (open)
            {
                // The saved document path is used as the process file name, so Process.Start opens
                // that file.
                Process proc = new Process
                {
                    StartInfo =
                    {
                        FileName = docFile,
                        Arguments = ""
                    }
                };

                proc.Start();
            }
        }

        /// <summary>
        /// Reports in row 1 of table 6 which applicable groups lack a minimum elevation angle.
        /// Groups dropped by CreateApplicableLimits are not reported even if their elevation is
        /// null.
        /// </summary>
        public void ValidateGroups(DocX doc, string file, int ntc_id, List<GrpInfo> grpInfos)
        {
            Table table4 = doc.Tables[6];

            var grpIdsTables = DB.QueryFile_IENumerableWrapper(DB.GetGroupsElev, file, out bool success, new object[] { ntc_id });
            List<int> grpsWithoutElev = new List<int>();

            foreach (var grp in grpIdsTables.Where(row => row.IsNull("elev_min")))
            {
                // Limits the report to groups that are in grpInfos, i.e. groups with at least one
                // applicable limit.
                if (grpInfos.Where(row => row.grp_id == grp.Field<int>("grp_id")).Any())
                    grpsWithoutElev.Add(grp.Field<int>("grp_id"));
            }

            if (grpsWithoutElev.Any())
            {
                // The IDs are shown in compact form, e.g. "1-3, 7".
                string groupWithoutElev = NumerateGrpIDs(grpsWithoutElev);

                table4.Rows[1].Cells[0].Paragraphs[0].InsertText(groupWithoutElev, false, f_table);
                table4.Rows[1].Cells[0].Paragraphs[0].Alignment = Alignment.center;

                table4.Rows[1].Cells[1].Paragraphs[0].InsertText("Elevation angle missing", false, f_table_small);
                table4.Rows[1].Cells[1].Paragraphs[0].Alignment = Alignment.center;
            }
            else
            {

                table4.Rows[1].Cells[0].Paragraphs[0].InsertText("-", false, f_table);
                table4.Rows[1].Cells[0].Paragraphs[0].Alignment = Alignment.center;

                table4.Rows[1].Cells[1].Paragraphs[0].InsertText("Elevation angle is defined for all groups.", false, f_table_small);
                table4.Rows[1].Cells[1].Paragraphs[0].Alignment = Alignment.center;
            }
        }

        /// <summary>
        /// Writes exclusion-zone findings into table 7. Each finding fills row `row`, advances it
        /// and appends a spare row. With no findings, row 0 gets the valid text. With more than one
        /// finding, the last spare row is removed.
        /// </summary>
        public void ValidateMethod(DocX doc, string file, int ntc_id)
        {
            Table table5 = doc.Tables[7];
            int row = 0;

            var nongeoTables = DB.QueryFile_IENumerableWrapper(DB.GetTableForGivenNtcID, file, out bool success, new object[] { "non_geo", ntc_id });
            if (!success)
            {
                System.Windows.Forms.MessageBox.Show($"Error reading non_geo table. Problem with the working database. {ntc_id}", "Error");
                return;
            }

            // With no non_geo row nothing is written, and the table stays as the document had it.
            if (nongeoTables == null || nongeoTables.Count() == 0)
            {
                System.Windows.Forms.MessageBox.Show($@"Fatal Error. No record is present in Non_geo table for the selected Notice ID. Please, run SpaceCap to see the data is complete. {ntc_id}", "Error");
                return;
            }

            string fxzone = "";
            if (!nongeoTables.First().IsNull("f_x_zone"))
                fxzone = nongeoTables.First().Field<string>("f_x_zone").ToUpper();

            // The flag is upper-cased but not trimmed here. Null becomes "", which fails the
            // check.
            if (!fxzone.Equals("Y") && !fxzone.Equals("N"))
            {
                table5.Rows[row].Cells[0].Paragraphs[0].InsertText("Invalid exclusion zone method or no exclusion zone method is indicated. Flag should indicate the type of zone: if the exclusion zone angle is the angle alpha [Y] or the angle X [N]. If other exclusion zone method is used, please indicate [Y] for exclusion zone method and 0 for exclusion zone angle.", false, f_table_small);

                table5.Rows[row++].Cells[0].Paragraphs[0].Alignment = Alignment.left;
                table5.InsertRow();
            }

            if (nongeoTables.First().IsNull("x_zone"))
            {
                table5.Rows[row].Cells[0].Paragraphs[0].InsertText("No exclusion angle is provided.", false, f_table_small);
                table5.Rows[row++].Cells[0].Paragraphs[0].Alignment = Alignment.left;

                table5.InsertRow();
            }

            if (row == 0)
            {
                table5.Rows[0].Cells[0].Paragraphs[0].InsertText("Exclusion zone method and angle are valid.", false, f_table_small);
                table5.Rows[0].Cells[0].Paragraphs[0].Alignment = Alignment.left;
                return;
            }
            else if (row > 1)
            {
                table5.Rows[row].Remove();
            }
        }

        /// <summary>
        /// Writes earth-station population findings into table 8, using the same finding-row
        /// pattern as ValidateMethod. The check applies only when some applicable group has an "up"
        /// limit.
        /// </summary>
        public void ValidatePopulation(DocX doc, string file, int ntc_id, List<GrpInfo> grpInfos)
        {
            Table table6 = doc.Tables[8];
            int row = 0;

            var nongeoTables = DB.QueryFile_IENumerableWrapper(DB.GetTableForGivenNtcID, file, out bool success, new object[] { "non_geo", ntc_id });
            if (!success)
            {
                System.Windows.Forms.MessageBox.Show($"Error reading non_geo table. Problem with the working database. {ntc_id}", "Error");
                return;
            }

            // Runs before the empty-table check, so a notice without uplink limits gets "Not
            // applicable" even when non_geo has no row.
            if (!grpInfos.Any(g => g.limits.Any(r => r.direction.Equals("up"))))
            {
                table6.Rows[0].Cells[0].Paragraphs[0].InsertText("Not applicable - the notice has no uplink (Earth-to-space) limits.", false, f_table_small);
                table6.Rows[0].Cells[0].Paragraphs[0].Alignment = Alignment.left;
                return;
            }

            if (nongeoTables == null || nongeoTables.Count() == 0)
            {
                System.Windows.Forms.MessageBox.Show($@"Fatal Error. No record is present in Non_geo table for the selected Notice ID. Please, run SpaceCap to see the data is complete. {ntc_id}", "Error");
                return;
            }

            if (nongeoTables.First().IsNull("nbr_sat_td"))
            {
                table6.Rows[row].Cells[0].Paragraphs[0].InsertText("Maximum number of co-frequency tracked non-geostationary satellites receiving simultaneously - nbr_sat_td (A.4.b.7.a) is not provided.", false, f_table_small);
                table6.Rows[row++].Cells[0].Paragraphs[0].Alignment = Alignment.left;
                table6.InsertRow();
            }

            // A missing distance or density stays 0 for the estimate below, after its own finding
            // has been written.
            float f_avg_dist = 0;
            double f_density = 0;
            if (!nongeoTables.First().IsNull("avg_dist"))
            {
                f_avg_dist = nongeoTables.First().Field<float>("avg_dist");
            }
            else
            {
                table6.Rows[row].Cells[0].Paragraphs[0].InsertText("Average distance is not provided.", false, f_table_small);
                table6.Rows[row++].Cells[0].Paragraphs[0].Alignment = Alignment.left;
                table6.InsertRow();
            }

            if (nongeoTables.First().IsNull("density"))
            {
                table6.Rows[row].Cells[0].Paragraphs[0].InsertText("Density is not provided.", false, f_table_small);
                table6.Rows[row++].Cells[0].Paragraphs[0].Alignment = Alignment.left;
                table6.InsertRow();
            }
            else
            {
                f_density = nongeoTables.First().Field<double>("density");
            }

            // formula Sat = Ae*density = pi*d² *density -> formula (1.1)
            var Ae = (f_avg_dist * f_avg_dist) * f_density;
            // Average distance cancels out, so the estimate is π·10E5·density, i.e. earth stations
            // in a circle of radius 1000 km. Example: density 0.001 gives about 3141, which is
            // above 1000 and is reported.
            var iSat = (int)((Math.PI * 10E5) / (f_avg_dist * f_avg_dist) * Ae);
            
            if (iSat > 1000)
            {
                table6.Rows[row].Cells[0].Paragraphs[0].InsertText($"The number of earth stations transmitting at the same time on the same frequency appears to be too high. In example area of the circle with R=1000km the number is {iSat}. You may wish to review the figure.", false, f_table_small);

                table6.Rows[row++].Cells[0].Paragraphs[0].Alignment = Alignment.left;
                table6.InsertRow();
            }

            if (row == 0)
            {
                table6.Rows[0].Cells[0].Paragraphs[0].InsertText("Population of earth stations parameters are valid.", false, f_table_small);
                table6.Rows[0].Cells[0].Paragraphs[0].Alignment = Alignment.left;
                return;
            }
            else if (row > 1)
            {
                table6.Rows[row].Remove();
            }
        }

        /// <summary>
        /// Checks the sat_oper latitude bands in table 9 in a fixed order: missing fields, then
        /// reversed bands, overlaps, coverage of the ends and gaps between bands. A missing-field
        /// finding skips all range checks. The first range error is written into the current row
        /// and ends the method without appending another row.
        /// </summary>
        public void ValidateOper(DocX doc, string file, int ntc_id)
        {
            Table table7 = doc.Tables[9];
            int row = 0;

            var opers = DB.QueryFile_IENumerableWrapper(DB.GetTableForGivenNtcID, file, out bool success, new object[] { "sat_oper", ntc_id });

            if (!success)
            {
                MessageBox.Show($"Error reading sat_oper table. Problem with the working database. {ntc_id}", "Error");
                return;
            }

            // With no bands one message is written in row 0 and the method returns.
            if (opers == null || !opers.Any())
            {
                table7.Rows[row].Cells[0].Paragraphs[0].InsertText("No operational latitudes are provided. Operational latitude should include whole latitude range.", false, f_table_small);
                table7.Rows[row].Cells[0].Paragraphs[0].Alignment = Alignment.left;
                return;
            }

            var minMaxes = new List<Tuple<float, float>>();
            bool nullableElement = false;
            // Each missing-field check reports once for all bands, not once per band.
            if (opers.Where(r => r.IsNull("nbr_op_sat")).Any())
            {
                table7.Rows[row].Cells[0].Paragraphs[0].InsertText("No number of satellites are given for one or more latitude ranges.", false, f_table_small);
                table7.Rows[row++].Cells[0].Paragraphs[0].Alignment = Alignment.left;
                table7.InsertRow();
                nullableElement = true;
            }
            
            if (opers.Where(r => r.IsNull("lat_fr")).Any())
            {
                table7.Rows[row].Cells[0].Paragraphs[0].InsertText("Starting point 'lat_fr' is not given for one or more latitude ranges.", false, f_table_small);
                table7.Rows[row++].Cells[0].Paragraphs[0].Alignment = Alignment.left;
                table7.InsertRow();
                nullableElement = true;
            }

            if (opers.Where(r => r.IsNull("lat_to")).Any())
            {
                table7.Rows[row].Cells[0].Paragraphs[0].InsertText("End point 'lat_to' is not given for one or more latitude ranges.", false, f_table_small);
                table7.Rows[row++].Cells[0].Paragraphs[0].Alignment = Alignment.left;
                table7.InsertRow();
                nullableElement = true;
            }

            if (!nullableElement)
            {
                foreach (var oper in opers)
                {
                    Tuple<float, float> minMax = new Tuple<float, float>(oper.Field<float>("lat_fr"), oper.Field<float>("lat_to"));

                    // lat_fr must not exceed lat_to. Example: (30, -30) is reported and checking
                    // stops.
                    if (minMax.Item1 > minMax.Item2)
                    {
                        table7.Rows[row].Cells[0].Paragraphs[0].InsertText("Latitude ranges should be given in ascending order.", false, f_table_small);
                        table7.Rows[row].Cells[0].Paragraphs[0].Alignment = Alignment.left;

                        return;
                    }

                    foreach (var ll in minMaxes)
                    {
                        // The first two tests are one overlap test written both ways, and the
                        // third catches identical bands, including zero-width ones. Example:
                        // [-90,0] and [0,90] only touch and pass, while [-90,10] and [0,90]
                        // overlap.
                        if ((ll.Item2 > minMax.Item1 && ll.Item1 < minMax.Item2) ||
                            (minMax.Item2 > ll.Item1 && minMax.Item1 < ll.Item2) ||
                            (minMax.Item1.Equals(ll.Item1) && minMax.Item2.Equals(ll.Item2)))
                        {
                            table7.Rows[row].Cells[0].Paragraphs[0].InsertText("Overlapping latitude ranges found. Latitude ranges should not overlap.", false, f_table_small);
                            table7.Rows[row].Cells[0].Paragraphs[0].Alignment = Alignment.left;
                            return;
                        }
                    }
                    minMaxes.Add(minMax);
                }

                // Sorting by upper bound orders the bands so that the end checks and the neighbour
                // check below can work.
                minMaxes.Sort((x, y) => x.Item2.CompareTo(y.Item2));
                // The lowest band must start at or below -90 and the highest must end at or above
                // 90. Example: a first band of [-80,90] leaves a gap.
                if (minMaxes[0].Item1 > -90 || minMaxes[minMaxes.Count() - 1].Item2 < 90)
                {
                    table7.Rows[row].Cells[0].Paragraphs[0].InsertText("White spaces found in latitude range -90 to 90. Table should cover whole latitude range.", false, f_table_small);
                    table7.Rows[row].Cells[0].Paragraphs[0].Alignment = Alignment.left;

                    return;
                }
                // Each band must start no later than the previous one ends. Example: [-90,0]
                // followed by [10,90] leaves a gap from 0 to 10.
                for (int i = 0; i < minMaxes.Count() - 1; i++)
                {
                    if (minMaxes[i].Item2 < minMaxes[i + 1].Item1)
                    {
                        table7.Rows[row].Cells[0].Paragraphs[0].InsertText("White spaces found in latitude range -90 to 90. Table should cover whole latitude range.", false, f_table_small);
                        table7.Rows[row].Cells[0].Paragraphs[0].Alignment = Alignment.left;

                        return;
                    }
                }
            }

            // Reached only when no range error returned early. The spare-row handling matches the
            // other checks.
            if (row == 0)
            {
                table7.Rows[0].Cells[0].Paragraphs[0].InsertText("Operational latitude ranges are valid.", false, f_table_small);
                table7.Rows[0].Cells[0].Paragraphs[0].Alignment = Alignment.left;
                return;
            }
            else if (row > 1)
            {
                table7.Rows[row].Remove();
            }
        }

        /// <summary>
        /// Lists orbit and phase findings in table 8. Missing basic fields are checked per orbit
        /// first, then flags and dependent values, then phase-angle counts. When a table is empty
        /// its finding is written and it is replaced by an empty sequence, so the loops that follow
        /// run zero times.
        /// </summary>
        public void ValidateOrbit(DocX doc, string file, int ntc_id)
        {
            Table table8 = doc.Tables[10];
            int row = 0;

            var orbits = DB.QueryFile_IENumerableWrapper(DB.GetOrbits, file, out bool success, new object[] { ntc_id });

            if (!success)
            {
                MessageBox.Show($"Error reading Orbit table. Problem with the working database. {ntc_id}", "Error");
                return;
            }

            if (orbits == null || orbits.Count() == 0)
            {
                table8.Rows[row].Cells[0].Paragraphs[0].InsertText("No records are present in Orbit table.", false, f_table_small);
                table8.Rows[row++].Cells[0].Paragraphs[0].Alignment = Alignment.left;
                table8.InsertRow();
                // Swapping in an empty sequence keeps the foreach loops below from running on a
                // null result.
                orbits = Enumerable.Empty<DataRow>();
            }

            foreach (var orbit in orbits)
            {
                if (orbit.IsNull("inclin_ang"))
                {
                    table8.Rows[row].Cells[0].Paragraphs[0].InsertText($"Orbit ID: {orbit.Field<short>("orb_id")} - inclination angle is not given", false, f_table_small);
                    table8.Rows[row++].Cells[0].Paragraphs[0].Alignment = Alignment.left;
                    table8.InsertRow();
                }

                if (orbit.IsNull("apog"))
                {
                    table8.Rows[row].Cells[0].Paragraphs[0].InsertText($"Orbit ID: {orbit.Field<short>("orb_id")} - Apogee is not defined", false, f_table_small);
                    table8.Rows[row++].Cells[0].Paragraphs[0].Alignment = Alignment.left;
                    table8.InsertRow();
                }

                if (orbit.IsNull("perig"))
                {
                    table8.Rows[row].Cells[0].Paragraphs[0].InsertText($"Orbit ID: {orbit.Field<short>("orb_id")} - Perigee is not defined", false, f_table_small);
                    table8.Rows[row++].Cells[0].Paragraphs[0].Alignment = Alignment.left;
                    table8.InsertRow();
                }

                if (orbit.IsNull("nbr_sat_pl"))
                {
                    table8.Rows[row].Cells[0].Paragraphs[0].InsertText($"Orbit ID: {orbit.Field<short>("orb_id")} - Number of satellites in plane", false, f_table_small);
                    table8.Rows[row++].Cells[0].Paragraphs[0].Alignment = Alignment.left;
                    table8.InsertRow();
                }
            }

            var phases = DB.QueryFile_IENumerableWrapper(DB.GetTableForGivenNtcID, file, out success, new object[] { "phase", ntc_id });

            if (!success)
            {
                MessageBox.Show($"Error reading Phase table. Problem with the working database. {ntc_id}", "Error");
                return;
            }

            if (phases == null || phases.Count() == 0)
            {
                table8.Rows[row].Cells[0].Paragraphs[0].InsertText("No records are present in Phase table.", false, f_table_small);
                table8.Rows[row++].Cells[0].Paragraphs[0].Alignment = Alignment.left;
                table8.InsertRow();
                phases = Enumerable.Empty<DataRow>();
            }

            // Second pass over the same orbits, so every basic-field finding is listed before any
            // flag-related finding.
            foreach (var orbit in orbits)
            {
                if (orbit.IsNull("f_stn_keep") || (!orbit.Field<string>("f_stn_keep").ToUpper().Equals("Y") && !orbit.Field<string>("f_stn_keep").ToUpper().Equals("N")))

                {
                    table8.Rows[row].Cells[0].Paragraphs[0].InsertText($"Orbit ID: {orbit.Field<short>("orb_id")} - f_stn_keep (station keeping flag, A.4.b.6.c) is not given or not equal to Y or N", false, f_table_small);
                    table8.Rows[row++].Cells[0].Paragraphs[0].Alignment = Alignment.left;
                    table8.InsertRow();
                }

                // The altitude is treated as given only when both op_ht and op_ht_exp are present.
                if (orbit.IsNull("op_ht") || orbit.IsNull("op_ht_exp"))
                {
                    table8.Rows[row].Cells[0].Paragraphs[0].InsertText($"Orbit ID: {orbit.Field<short>("orb_id")} - op_ht or op_ht_exp (minimum transmitting altitude, A.4.b.4.f) is not given", false, f_table_small);
                    table8.Rows[row++].Cells[0].Paragraphs[0].Alignment = Alignment.left;
                    table8.InsertRow();
                }

                // Station keeping flagged Y needs all four repeat-period parts (days, hours,
                // minutes, seconds).
                if (!orbit.IsNull("f_stn_keep") && orbit.Field<string>("f_stn_keep").ToUpper().Equals("Y"))
                {
                    if (orbit.IsNull("rpt_prd_dd") || orbit.IsNull("rpt_prd_hh") || orbit.IsNull("rpt_prd_mm") || orbit.IsNull("rpt_prd_ss"))
                    {
                        table8.Rows[row].Cells[0].Paragraphs[0].InsertText($"Orbit ID: {orbit.Field<short>("orb_id")} - Station keeping (A.4.b.6.c) is used but station keep period value is not fully defined.", false, f_table_small);
                        table8.Rows[row++].Cells[0].Paragraphs[0].Alignment = Alignment.left;
                        table8.InsertRow();
                    }
                }

                if (orbit.IsNull("f_precess") || (!orbit.Field<string>("f_precess").ToUpper().Equals("Y") && !orbit.Field<string>("f_precess").ToUpper().Equals("N")))
                {
                    table8.Rows[row].Cells[0].Paragraphs[0].InsertText($"Orbit ID: {orbit.Field<short>("orb_id")} - f_precess (precession flag, A.4.b.6.e) is not given or not equal to Y or N", false, f_table_small);
                    table8.Rows[row++].Cells[0].Paragraphs[0].Alignment = Alignment.left;
                    table8.InsertRow();
                }

                // Precession flagged Y needs a precession value.
                if (!orbit.IsNull("f_precess") && orbit.Field<string>("f_precess").ToUpper().Equals("Y") && orbit.IsNull("precession"))
                {
                    table8.Rows[row].Cells[0].Paragraphs[0].InsertText($"Orbit ID: {orbit.Field<short>("orb_id")} - Precession is used (A.4.b.6.e) but precession value is not defined.", false, f_table_small);
                    table8.Rows[row++].Cells[0].Paragraphs[0].Alignment = Alignment.left;
                    table8.InsertRow();
                }

                if (orbit.IsNull("perig_arg"))
                {
                    table8.Rows[row].Cells[0].Paragraphs[0].InsertText($"Orbit ID: {orbit.Field<short>("orb_id")} - perig_arg (argument of perigee, A.4.B.5.c) is not given. Should be 0 as default value", false, f_table_small);
                    table8.Rows[row++].Cells[0].Paragraphs[0].Alignment = Alignment.left;
                    table8.InsertRow();
                }

                if (orbit.IsNull("long_asc"))
                {
                    table8.Rows[row].Cells[0].Paragraphs[0].InsertText($"Orbit ID: {orbit.Field<short>("orb_id")} - longitude of ascending node (long_asc, A.4.B.6.g) is not given.", false, f_table_small);
                    table8.Rows[row++].Cells[0].Paragraphs[0].Alignment = Alignment.left;
                    table8.InsertRow();
                }
            }

            foreach (var orbit in orbits)
            {
                short orb_id = orbit.Field<short>("orb_id");
                // A missing nbr_sat_pl, already reported above, is counted as 0.
                int nbr_sat_pl = orbit.IsNull("nbr_sat_pl") ? 0 : orbit.Field<short>("nbr_sat_pl");

                // Counts the phase rows for this orbit that have a phase angle. Fewer than
                // nbr_sat_pl is reported. Example: 10 satellites in the plane with 8 phase angles
                // is reported, while extra phase rows are not.
                if (phases.Where(r => r.Field<short>("orb_id").Equals(orb_id) && !r.IsNull("phase_ang")).Count() < nbr_sat_pl)
                {
                    table8.Rows[row].Cells[0].Paragraphs[0].InsertText($"Orbit ID: {orbit.Field<short>("orb_id")} - Phase table does not contain phase angles for all the satellites in the plane.", false, f_table_small);
                    table8.Rows[row++].Cells[0].Paragraphs[0].Alignment = Alignment.left;
                    table8.InsertRow();
                }
            }

            if (row == 0)
            {
                table8.Rows[0].Cells[0].Paragraphs[0].InsertText("Orbit parameters are valid.", false, f_table_small);
                table8.Rows[0].Cells[0].Paragraphs[0].Alignment = Alignment.left;
                return;
            }
            else if (row > 1)
            {
                table8.Rows[row].Remove();
            }
        }

      
        #region SpaceCap V10 introduction

        /// <summary>
        /// Writes the summary tables for the scenario branch: mask assignments per scenario into
        /// table 2, scenario frequency ranges into table 1, and one common-data block per scenario
        /// cloned from table 3.
        /// </summary>
        private void PutDataSummaryV10(DocX document, List<GrpInfo> grps, int working_ntc_id, string file)
        {
            var scenarios = Epfd.LoadScenarios(file, working_ntc_id);

            var tableGrp = document.Tables[1];       // Scenario frequency ranges
            var tableMasklink = document.Tables[2];  // Masks and links
            var tableCommon = document.Tables[3];    // Common data (one block per scenario)

            PutMaskLinkDataV10(working_ntc_id, scenarios, tableMasklink, file);
            PutScenarioFreqRangesV10(scenarios, tableGrp);

            // The template holds a single (empty) common data block; additional
            // blocks are cloned from it, one per scenario.
            System.Collections.Generic.List<Table> blocks = new System.Collections.Generic.List<Table> { tableCommon };
            // Each clone is placed after the previous block with an empty paragraph between them,
            // so the blocks appear in scenario order.
            Table prev = tableCommon;
            // Copies are made before any block is filled, so every clone starts as the document's
            // empty block.
            for (int i = 1; i < scenarios.Count; i++)
            {
                prev.InsertParagraphAfterSelf("");
                Table clone = prev.InsertTableAfterSelf(tableCommon);
                blocks.Add(clone);
                prev = clone;
            }

            // blocks[i] belongs to scenarios[i]. Each block gets a bold heading kept with the next
            // paragraph, so a heading does not sit alone at the bottom of a page.
            for (int i = 0; i < scenarios.Count; i++)
            {
                var heading = blocks[i].InsertParagraphBeforeSelf($"Scenario {scenarios[i].ScenarioId} - {scenarios[i].ScenarioName}", false, f_table);
                heading.SpacingBefore(18);
                heading.SpacingAfter(4);
                heading.KeepWithNext(true);
                PutCommonDataV10(working_ntc_id, scenarios[i], blocks[i], file);
            }

            // With no scenarios there is no heading, and the single block is filled with the
            // defaults and data from all orbits.
            if (scenarios.Count == 0)
                PutCommonDataV10(working_ntc_id, null, tableCommon, file);
        }

        /// <summary>
        /// For each scenario, its down ranges are appended first, then its up ranges, in scenario
        /// order.
        /// </summary>
        private void PutScenarioFreqRangesV10(List<ScenarioEdit> scenarios, Table tbl)
        {
            foreach (var s in scenarios)
            {
                foreach (var fr in s.DownFreqRanges)
                    AddFreqRow(tbl, s.ScenarioId, "down", fr.FreqMin, fr.FreqMax);
                foreach (var fr in s.UpFreqRanges)
                    AddFreqRow(tbl, s.ScenarioId, "up", fr.FreqMin, fr.FreqMax);
            }
        }

        /// <summary>
        /// Appends one row holding scenario ID, direction word, min and max, so the table needs at
        /// least four columns.
        /// </summary>
        private void AddFreqRow(Table tbl, short scenId, string dir, double min, double max)
        {
            tbl.InsertRow();
            var cells = tbl.Rows.Last().Cells;
            cells[0].Paragraphs[0].InsertText(scenId.ToString(), false, f_table_very_small); cells[0].Paragraphs[0].Alignment = Alignment.center;
            cells[1].Paragraphs[0].InsertText(dir, false, f_table_very_small); cells[1].Paragraphs[0].Alignment = Alignment.center;
            cells[2].Paragraphs[0].InsertText(min.ToString(), false, f_table_very_small); cells[2].Paragraphs[0].Alignment = Alignment.center;
            cells[3].Paragraphs[0].InsertText(max.ToString(), false, f_table_very_small); cells[3].Paragraphs[0].Alignment = Alignment.center;
        }

        /// <summary>
        /// Appends one mask row to maskLink listing, for every scenario, which orbits use that
        /// mask. Assignments are queried once per scenario and direction and cached, so each mask
        /// only filters lists already in memory.
        /// </summary>
        private void PutMaskLinkDataV10(int ntc, List<ScenarioEdit> scenarios, Table maskLink, string file)
        {
            var maskTables = DB.QueryFile_IENumerableWrapper(DB.GetScenarioMasksInfo, file, out bool success,
                                new object[] { ntc });

            List<MaskInfo> masks = new List<MaskInfo>();
            if (maskTables != null)
                foreach (var m in maskTables)
                {
                    try
                    {
                        int mask_id = m.Field<int>("mask_id");
                        // f_mask is trimmed here. Null or any value other than "S" or "E" maps to
                        // the down arrow.
                        string fmask = m.IsNull("f_mask") ? "" : m.Field<string>("f_mask").Trim();
                        masks.Add(new MaskInfo
                        {
                            mask_id = mask_id,
                            direction = fmask == "S" ? DirSymbols["is"] : fmask == "E" ? DirSymbols["up"] : DirSymbols["down"],
                            freq_min = m.Field<double>("freq_min") * 1000,
                            freq_max = m.Field<double>("freq_max") * 1000,
                            orbitIDs = new List<int>()
                        });
                    }
                    catch { }
                }

            var assignedDown = new Dictionary<short, List<DataRow>>();
            var assignedUp = new Dictionary<short, List<DataRow>>();
            foreach (var s in scenarios)
            {
                // A null query result becomes an empty list, so the lookup for each scenario below
                // always finds a list. A repeated ScenarioId overwrites the earlier entry.
                assignedDown[s.ScenarioId] = DB.QueryFile_IENumerableWrapper(DB.GetScenarioAssignedMasksDown, file, out success,
                                new object[] { ntc, s.ScenarioId })?.ToList() ?? new List<DataRow>();
                assignedUp[s.ScenarioId] = DB.QueryFile_IENumerableWrapper(DB.GetScenarioAssignedMasksUp, file, out success,
                                new object[] { ntc, s.ScenarioId })?.ToList() ?? new List<DataRow>();
            }

            foreach (var mask in masks.OrderBy(r => r.mask_id))
            {
                List<string> scenarioTexts = new List<string>();
                foreach (var s in scenarios)
                {
                    // Up masks are looked up in the up assignments; "is" and down masks are looked
                    // up in the down assignments.
                    var assigned = (mask.direction == DirSymbols["up"] ? assignedUp : assignedDown)[s.ScenarioId]
                                    .Where(r => r.GetIntField("mask_id") == mask.mask_id).ToList();
                    scenarioTexts.Add($"Scenario {s.ScenarioId}: {DescribeAssignment(assigned)}");
                }

                // One line per scenario, e.g. "Scenario 1: All" followed by "Scenario 2: Not
                // used".
                var orbits = string.Join(Environment.NewLine, scenarioTexts);

                maskLink.InsertRow();
                var cells = maskLink.Rows.Last().Cells;
                cells[0].Paragraphs[0].InsertText(mask.mask_id.ToString(), false, f_table_very_small); cells[0].Paragraphs[0].Alignment = Alignment.center;
                cells[1].Paragraphs[0].InsertText(mask.direction, false, f_table_very_small); cells[1].Paragraphs[0].Alignment = Alignment.center;
                cells[2].Paragraphs[0].InsertText(mask.freq_min.ToString(), false, f_table_very_small); cells[2].Paragraphs[0].Alignment = Alignment.center;
                cells[3].Paragraphs[0].InsertText(mask.freq_max.ToString(), false, f_table_very_small); cells[3].Paragraphs[0].Alignment = Alignment.center;
                cells[4].Paragraphs[0].InsertText(orbits, false, f_table_very_small); cells[4].Paragraphs[0].Alignment = Alignment.left;
            }
        }

        /// <summary>
        /// Human readable assignment of one mask for one scenario: which orbits use it.
        /// </summary>
        private string DescribeAssignment(List<DataRow> assigned)
        {
            // No assignment rows for this scenario means the mask is not used in it.
            if (!assigned.Any()) return "Not used";

            // A null orb_id is treated as -1. Any -1 among the IDs, not only the first, means all
            // orbits.
            var ids = assigned.Select(r => r.IsNull("orb_id") ? -1 : r.GetIntField("orb_id")).Distinct().ToList();
            if (!ids.Any() || ids.Contains(-1)) return "All";

            // Orbits with the same satellite-ID text share one entry. Example output: "orbits 1, 2
            // (sats: 1 - 3); orbits 4 (sats: All)".
            var orbitsWSatid = new Dictionary<string, List<int>>();
            foreach (var id in ids.OrderBy(r => r))
            {
                List<int> satids = new List<int>();
                foreach (var t in assigned.Where(r => !r.IsNull("orb_id") && r.GetIntField("orb_id") == id))
                    if (!t.IsNull("sat_orb_id") && t.GetIntField("sat_orb_id") != -1)
                        satids.Add(t.GetIntField("sat_orb_id"));
                satids = satids.OrderBy(r => r).Distinct().ToList();
                string strids = satids.Any() ? CombineNumbers(satids) : "All";
                if (!orbitsWSatid.ContainsKey(strids)) orbitsWSatid.Add(strids, new List<int> { id });
                else orbitsWSatid[strids].Add(id);
            }

            return string.Join("; ", orbitsWSatid.Select(d => "orbits " + CombineNumbers(d.Value) + " (sats: " + d.Key + ")"));
        }

        /// <summary>
        /// Fills one scenario's common-data block. Row 2 takes min elevation, method and angle; row
        /// 8 takes density, distance and tracked satellites; row 5 describes the orbits linked to
        /// the scenario; rows 12 to 21 take its latitude bands. A null scenario leaves everything
        /// "Not defined" except row 5, which then uses all orbits.
        /// </summary>
        private void PutCommonDataV10(int ntc, ScenarioEdit s, Table common, string file)
        {
            string minElev = "Not defined";
            string AEP69_4 = "Not defined";
            string X_angle = "Not defined";
            string density = "Not defined";
            string avgDist = "Not defined";
            string nbrSatTd = "Not defined";

            if (s != null)
            {
                // MinElev appears only in this block. The per-notice block has no elevation cell
                // in row 2.
                if (s.MinElev.HasValue) minElev = s.MinElev.Value.ToString();

                //V10: only the footprint cross-section angle ('Y') is allowed
                if (string.IsNullOrWhiteSpace(s.FXZone)) AEP69_4 = "Not defined";
                else if (s.FXZone.Trim().ToUpper() == "Y") AEP69_4 = "Y - topocentric angle (earth based)";
                else AEP69_4 = $"Invalid ('{s.FXZone.Trim()}') - only 'Y' is accepted in SNS v10";

                if (s.XZone.HasValue) X_angle = s.XZone.Value.ToString();
                if (s.NbrSatTd.HasValue) nbrSatTd = s.NbrSatTd.Value.ToString();
                if (s.AvgDist.HasValue) avgDist = s.AvgDist.Value.ToString();
                if (s.Density.HasValue) density = s.Density.Value.ToString();
            }

            common.Rows[2].Cells[0].Paragraphs[0].InsertText(minElev, false, f_table_very_small);
            common.Rows[2].Cells[0].Paragraphs[0].Alignment = Alignment.center;
            common.Rows[2].Cells[1].Paragraphs[0].InsertText(AEP69_4, false, f_table_very_small);
            common.Rows[2].Cells[1].Paragraphs[0].Alignment = Alignment.center;
            common.Rows[2].Cells[2].Paragraphs[0].InsertText(X_angle, false, f_table_very_small);
            common.Rows[2].Cells[2].Paragraphs[0].Alignment = Alignment.center;
            common.Rows[8].Cells[0].Paragraphs[0].InsertText(density, false, f_table_very_small);
            common.Rows[8].Cells[0].Paragraphs[0].Alignment = Alignment.center;
            common.Rows[8].Cells[1].Paragraphs[0].InsertText(avgDist, false, f_table_very_small);
            common.Rows[8].Cells[1].Paragraphs[0].Alignment = Alignment.center;
            common.Rows[8].Cells[2].Paragraphs[0].InsertText(nbrSatTd, false, f_table_very_small);
            common.Rows[8].Cells[2].Paragraphs[0].Alignment = Alignment.center;

            // A failed orbit query is not reported; it leaves row 5 as "Not defined".
            var orbits = DB.QueryFile_IENumerableWrapper(DB.GetOrbits, file, out bool success, new object[] { ntc });

            var stationKeepStats = new HashSet<string>();
            var precessionStats = new HashSet<string>();
            var inclinationAngles = new List<Tuple<float?, double?, double?>>();

            if (success && orbits != null && orbits.Any())
            {
                // Orbits are limited to those linked through the scenario's assigned masks. A null
                // scenario, a link with orb_id null or -1, or no linked orbit at all falls back to
                // every orbit.
                bool haveOrbitDefaults = (s == null);
                var linkedOrbIds = new HashSet<int>();
                if (s != null)
                {
                    // Both the down and up assignment queries are scanned, so an orbit linked in
                    // either direction is included.
                    foreach (var q in new System.Func<object[], string>[] { DB.GetScenarioAssignedMasksDown, DB.GetScenarioAssignedMasksUp })
                    {
                        var assigned = DB.QueryFile_IENumerableWrapper(q, file, out bool qok,
                                            new object[] { ntc, s.ScenarioId })?.ToList() ?? new List<DataRow>();
                        foreach (var a in assigned)
                        {
                            int oid = a.IsNull("orb_id") ? -1 : a.GetIntField("orb_id");
                            if (oid == -1) haveOrbitDefaults = true;     // orb_id = -1 → all orbits
                            else linkedOrbIds.Add(oid);
                        }
                    }
                    if (linkedOrbIds.Count == 0) haveOrbitDefaults = true;
                }

                // The apogee and perigee columns used here are apog_km and perig_km, not the apog
                // and perig read by PutCommonData.
                var orbitsForScenario = haveOrbitDefaults ? orbits.ToList() : orbits.Where(r => linkedOrbIds.Contains(r.GetIntField("orb_id"))).ToList();
                inclinationAngles = orbitsForScenario.Select(r => new Tuple<float?, double?, double?>(r.Field<float?>("inclin_ang"), r.Field<double?>("apog_km"), r.Field<double?>("perig_km"))).Distinct().ToList();

                foreach (var orbit in orbitsForScenario)
                {
                    stationKeepStats.Add(KeepText(orbit));
                    precessionStats.Add(PrecessText(orbit));
                }
            }

            var inclinations = new List<string>();
            if (!inclinationAngles.Any()) inclinations.Add("Not defined");
            else foreach (var angle in inclinationAngles)
                    inclinations.Add($"{angle.Item2}/{angle.Item3}/{angle.Item1}");

            if (!stationKeepStats.Any()) stationKeepStats.Add("Not defined");
            if (!precessionStats.Any()) precessionStats.Add("Not defined");

            common.Rows[5].Cells[0].Paragraphs[0].InsertText(string.Join("\n", inclinations), false, f_table_very_small);
            common.Rows[5].Cells[0].Paragraphs[0].Alignment = Alignment.center;
            common.Rows[5].Cells[1].Paragraphs[0].InsertText(string.Join("/", stationKeepStats), false, f_table_very_small);
            common.Rows[5].Cells[1].Paragraphs[0].Alignment = Alignment.center;
            common.Rows[5].Cells[2].Paragraphs[0].InsertText(string.Join("/", precessionStats), false, f_table_very_small);
            common.Rows[5].Cells[2].Paragraphs[0].Alignment = Alignment.center;

            // ---- NCO description (per scenario) ----
            var opers = new List<Tuple<double, double, int>>();
            if (s != null)
            {
                foreach (var op in s.NcoRanges)
                    opers.Add(new Tuple<double, double, int>(op.LatFr, op.LatTo, op.NbrOpSat));
            }

            // Bands are sorted by their upper latitude, as in PutCommonData.
            opers.Sort((x, y) => x.Item2.CompareTo(y.Item2));

            int firstRow = 12;
            int lastRow = firstRow + 9;

            // With no bands each of the three cells in row 12 gets "Not defined" and the method
            // returns, so the spare rows 13 to 21 stay.
            if (!opers.Any())
            {
                for (int i2 = 0; i2 < 3; i2++)
                {
                    common.Rows[firstRow].Cells[i2].Paragraphs[0].InsertText("Not defined", false, f_table_very_small);
                    common.Rows[firstRow].Cells[i2].Paragraphs[0].Alignment = Alignment.center;
                }
                return;
            }
            else
                foreach (var op in opers)
                {
                    common.Rows[firstRow].Cells[0].Paragraphs[0].InsertText(op.Item1.ToString(), false, f_table_very_small);
                    common.Rows[firstRow].Cells[0].Paragraphs[0].Alignment = Alignment.center;
                    common.Rows[firstRow].Cells[1].Paragraphs[0].InsertText(op.Item2.ToString(), false, f_table_very_small);
                    common.Rows[firstRow].Cells[1].Paragraphs[0].Alignment = Alignment.center;
                    common.Rows[firstRow].Cells[2].Paragraphs[0].InsertText(op.Item3.ToString(), false, f_table_very_small);
                    common.Rows[firstRow].Cells[2].Paragraphs[0].Alignment = Alignment.center;
                    firstRow++;
                    if (firstRow > lastRow) break;
                }

            // Same bottom-up removal of unused band rows as in PutCommonData.
            for (int i = lastRow; i > firstRow - 1; i--)
                common.Rows[i].Remove();
        }

        /// <summary>
        /// Trims and upper-cases the flag: "Y" gives "Keeping", "N" gives "No keeping", and null or
        /// anything else gives "Not defined".
        /// </summary>
        private static string KeepText(System.Data.DataRow orbit)
        {
            if (orbit.IsNull("f_stn_keep")) return "Not defined";
            string f = orbit.GetString("f_stn_keep").ToUpper().Trim();
            return f == "Y" ? "Keeping" : f == "N" ? "No keeping" : "Not defined";
        }

        /// <summary>
        /// Same mapping for the precession flag: "Y" gives "Specific", "N" gives "Default",
        /// anything else gives "Not defined".
        /// </summary>
        private static string PrecessText(System.Data.DataRow orbit)
        {
            if (orbit.IsNull("f_precess")) return "Not defined";
            string f = orbit.GetString("f_precess").ToUpper().Trim();
            return f == "Y" ? "Specific" : f == "N" ? "Default" : "Not defined";
        }

        /// <summary>
        /// Lists the orbit findings from Epfd.ValidateOrbitsV10Status in table 10, one row each.
        /// Warnings get a "Warning: " prefix, but every row uses the red error format.
        /// </summary>
        public void ValidateOrbitV10(DocX doc, string file, int ntc_id)
        {
            Table table8 = doc.Tables[10];
            var result = Epfd.ValidateOrbitsV10Status(file, ntc_id);
            int row = 0;

            if (result.Items.Count == 0)
            {
                table8.Rows[0].Cells[0].Paragraphs[0].InsertText("Orbit parameters are valid.", false, f_table_small);
                table8.Rows[0].Cells[0].Paragraphs[0].Alignment = Alignment.left;
                return;
            }

            foreach (var it in result.Items)
            {
                string text = (it.Severity == "Warning" ? "Warning: " : "") + it.Message;
                AddOrbitIssue(table8, ref row, text);
            }

            // Removes the spare row appended after the last finding when there are two or more
            // findings.
            if (row > 1)
                table8.Rows[row].Remove();
        }

        /// <summary>
        /// Writes into row i, advances the caller's counter through ref, and appends the next spare
        /// row.
        /// </summary>
        private void AddOrbitIssue(Table t, ref int i, string text)
        {
            t.Rows[i].Cells[0].Paragraphs[0].InsertText(text, false, f_table_small_error);
            t.Rows[i++].Cells[0].Paragraphs[0].Alignment = Alignment.left;
            t.InsertRow();
        }

        /// <summary>
        /// Latitude-band checks per scenario, written into table 9.
        /// </summary>
        public void ValidateOperV10(DocX doc, string file, int ntc_id)
        {
            FillScenarioCheckTable(doc.Tables[9], file, ntc_id, Epfd.ValidateScenarioNco,
                                   "Operational latitude ranges are valid.");
        }

        /// <summary>
        /// Lists in table 11 one row per limit returned by Epfd.ValidateScenarioLimitCoverageFull,
        /// showing which scenarios cover it. Rows are appended after the rows the table already
        /// holds.
        /// </summary>
        public void ValidateCoverageV10(DocX doc, string file, int ntc_id)
        {
            Table tbl = doc.Tables[11];
            var limits = Epfd.ValidateScenarioLimitCoverageFull(file, ntc_id);

            if (limits.Count == 0)
            {
                tbl.InsertRow();
                var cellsEmpty = tbl.Rows.Last().Cells;
                cellsEmpty[0].Paragraphs[0].InsertText("-", false, f_table_very_small); cellsEmpty[0].Paragraphs[0].Alignment = Alignment.center;
                cellsEmpty[1].Paragraphs[0].InsertText("No applicable group-derived limits to cover.", false, f_table_very_small); cellsEmpty[1].Paragraphs[0].Alignment = Alignment.left;
                cellsEmpty[2].Paragraphs[0].InsertText("-", false, f_table_very_small); cellsEmpty[2].Paragraphs[0].Alignment = Alignment.center;
                cellsEmpty[3].Paragraphs[0].InsertText("-", false, f_table_very_small); cellsEmpty[3].Paragraphs[0].Alignment = Alignment.center;
                return;
            }

            foreach (var l in limits)
            {
                // A direction not in DirSymbols is shown as its raw value.
                string dir = DirSymbols.ContainsKey(l.Direction) ? DirSymbols[l.Direction] : l.Direction;
                string status;
                Formatting fmt;
                // Status precedence: a band with no applicable limit comes first, then covered
                // (the covering scenario IDs in ascending order), then "NOT COVERED". Every status
                // except covered uses the red format.
                if (l.IsExtraBand) { status = $"NO APPLICABLE LIMIT (scenario {l.ScenarioId})"; fmt = f_table_very_small_error; }
                else if (l.Covered) { status = "Scenario " + string.Join(", ", l.CoveredBy.OrderBy(r => r)); fmt = f_table_very_small; }
                else { status = "NOT COVERED"; fmt = f_table_very_small_error; }

                tbl.InsertRow();
                var cells = tbl.Rows.Last().Cells;
                cells[0].Paragraphs[0].InsertText(dir, false, f_table_very_small); cells[0].Paragraphs[0].Alignment = Alignment.center;
                cells[1].Paragraphs[0].InsertText($"{l.Min} - {l.Max}", false, f_table_very_small); cells[1].Paragraphs[0].Alignment = Alignment.center;
                cells[2].Paragraphs[0].InsertText(string.IsNullOrWhiteSpace(l.RrReference) ? "-" : l.RrReference, false, f_table_very_small); cells[2].Paragraphs[0].Alignment = Alignment.center;
                cells[3].Paragraphs[0].InsertText(status, false, fmt); cells[3].Paragraphs[0].Alignment = Alignment.center;
            }
        }

        /// <summary>
        /// Lists in table 12 the scenarios whose frequency/direction ranges overlap, one row per
        /// failing scenario ordered by scenario ID. Rows 0 and 1 are guaranteed first, so row 1 can
        /// always be written.
        /// </summary>
        public void ValidateOverlapV10(DocX doc, string file, int ntc_id)
        {
            Table tbl = doc.Tables[12];
            var issues = Epfd.ValidateScenarioFreqOverlap(file, ntc_id);

            while (tbl.RowCount < 2) tbl.InsertRow();

            // An empty result means there are no scenarios, which is reported differently from
            // scenarios that all pass.
            if (issues.Count == 0)
            {
                SetOverlapRow(tbl, 1, "-", "No scenarios are present.", isIssue: false);
                return;
            }

            if (!issues.Values.Any(c => !c.Ok))
            {
                SetOverlapRow(tbl, 1, "-", "No scenario frequency/direction overlap was found.", isIssue: false);
                return;
            }

            //one row per scenario that has an overlapping receive range
            int iter = 1;
            // The first failing scenario uses row 1. Each later one appends a row, which is the
            // row at index iter when the table held only the header and row 1.
            foreach (var kvp in issues.Where(c => !c.Value.Ok).OrderBy(c => c.Key))
            {
                if (iter > 1)
                    tbl.InsertRow();

                //only the overlapping receive ranges themselves (Error / Fatal),
                //not the generic scenario header/status lines
                string msg = string.Join(Environment.NewLine,
                                         kvp.Value.Items.Where(it => it.Severity == "Error" || it.Severity == "Fatal")
                                            .Select(it => it.Message));
                // Only Error and Fatal items are joined into the message; other severities are
                // left out.
                SetOverlapRow(tbl, iter, kvp.Key.ToString(), msg, isIssue: true);
                iter++;
            }
        }

        /// <summary>
        /// Column 0 takes the scenario ID in bold, and column 1 takes the message, red when isIssue
        /// is true.
        /// </summary>
        private void SetOverlapRow(Table tbl, int row, string scenario, string message, bool isIssue = false)
        {
            tbl.Rows[row].Cells[0].Paragraphs[0].InsertText(scenario, false, f_table);
            tbl.Rows[row].Cells[0].Paragraphs[0].Alignment = Alignment.center;
            tbl.Rows[row].Cells[1].Paragraphs[0].InsertText(message, false, isIssue ? f_table_small_error : f_table_small);
            tbl.Rows[row].Cells[1].Paragraphs[0].Alignment = Alignment.left;
        }

        /// <summary>
        /// Exclusion-zone method checks per scenario, written into table 7.
        /// </summary>
        public void ValidateMethodV10(DocX doc, string file, int ntc_id)
        {
            FillScenarioCheckTable(doc.Tables[7], file, ntc_id, Epfd.ValidateScenarioMethod,
                                   "Exclusion zone method and angle are valid.");
        }

        /// <summary>
        /// Population checks per scenario, written into table 8. The grpInfos argument is not read.
        /// </summary>
        public void ValidatePopulationV10(DocX doc, string file, int ntc_id, List<GrpInfo> grpInfos)
        {
            FillScenarioCheckTable(doc.Tables[8], file, ntc_id, Epfd.ValidateScenarioPopulation,
                                   "Population of earth stations parameters are valid.");
        }

        /// <summary>
        /// Runs check on every scenario and writes one row per scenario, starting at row 1. A
        /// scenario with any item, including only warnings, is shown in red with its messages on
        /// separate lines; one with no items gets okText. Scenarios are reloaded from the database
        /// on every call.
        /// </summary>
        private void FillScenarioCheckTable(Table tbl, string file, int ntc, System.Func<ScenarioEdit, Epfd.ScenarioCheck> check, string okText)
        {
            var scenarios = Epfd.LoadScenarios(file, ntc);

            while (tbl.RowCount < 2) tbl.InsertRow();

            // With no scenarios, row 1 says so and no check is run.
            if (scenarios.Count == 0)
            {
                SetScenarioRow(tbl, 1, "-", "No scenarios are present.", isIssue: false);
                return;
            }

            int iter = 1;
            foreach (var s in scenarios)
            {
                var c = check(s);
                // Any item counts as an issue, so a scenario with only warnings is also shown in
                // the error format.
                bool isIssue = c.Items.Count > 0;
                string msg = isIssue
                    ? string.Join(Environment.NewLine, c.Items.Select(it => (it.Severity == "Warning" ? "Warning: " : "") + it.Message))
                    : okText;

                // Row 1 already exists, so only later scenarios append a row before being written.
                if (iter > 1)
                    tbl.InsertRow();

                SetScenarioRow(tbl, iter, s.ScenarioId.ToString(), msg, isIssue);
                iter++;
            }
        }

        /// <summary>
        /// Same cell layout as SetOverlapRow: scenario ID in bold in column 0, and the message in
        /// column 1, red when isIssue is true.
        /// </summary>
        private void SetScenarioRow(Table tbl, int row, string scenario, string message, bool isIssue = false)
        {
            tbl.Rows[row].Cells[0].Paragraphs[0].InsertText(scenario, false, f_table);
            tbl.Rows[row].Cells[0].Paragraphs[0].Alignment = Alignment.center;
            tbl.Rows[row].Cells[1].Paragraphs[0].InsertText(message, false, isIssue ? f_table_small_error : f_table_small);
            tbl.Rows[row].Cells[1].Paragraphs[0].Alignment = Alignment.left;
        }

        /// <summary>
        /// The lambda captures file and ntc_id so the three-argument mask check fits the
        /// one-argument delegate FillScenarioCheckTable expects.
        /// </summary>
        public void ValidateMaskLinkV10(DocX doc, string file, int ntc_id)
        {
            FillScenarioCheckTable(doc.Tables[13], file, ntc_id,
                s => Epfd.ValidateScenarioMaskStatus(file, ntc_id, s),
                "Mask links are valid.");
        }

        /// <summary>
        /// Frequency-record and minimum-elevation checks per scenario, written into table 6.
        /// </summary>
        public void ValidateMinElevV10(DocX doc, string file, int ntc_id)
        {
            FillScenarioCheckTable(doc.Tables[6], file, ntc_id, Epfd.ValidateScenarioFreqElev,
                                   "Frequency records and minimum elevation angle are valid.");
        }

        #endregion SpaceCap V10 introduction

        /// <summary>
        /// Compacts numbers like NumerateGrpIDs but uses " - " for runs of three or more and ", "
        /// between parts. Example: [1,2,3,5,7,8] gives "1 - 3", then "5" when 7 breaks the run,
        /// then "7, 8" at the end, for "1 - 3, 5, 7, 8". An empty list gives "".
        /// </summary>
        private static string CombineNumbers(List<int> numbers)
        {
            // Sorts the caller's list in place.
            numbers.Sort();
            List<string> parts = new List<string>();
            // The value -3 marks that the run's start or end is not yet set.
            int start = -3;
            int end = -3;

            foreach (int n in numbers)
            {
                if (start == -3)
                {
                    // The first number opens a run with no end yet.
                    start = n;
                }
                else if (end == -3 && n > start + 1)
                {
                    // A single open number followed by a non-consecutive one is written alone, and
                    // the new number opens the next run.
                    parts.Add(start.ToString());
                    start = n;
                    end = -3;
                }
                else if (end != -3 && n > end + 1)
                {
                    // A run of three or more is written with " - " and a run of two as "a, b".
                    // Example: 5,6 gives "5, 6", while 1,2,3 gives "1 - 3".
                    if (end > start + 1)
                        parts.Add(start.ToString() + " - " + end.ToString());
                    else
                        parts.Add(start.ToString() + ", " + end.ToString());
                    start = n;
                    end = -3;
                }
                else
                {
                    // A consecutive number, or a repeat of the last value, only moves the run's
                    // end.
                    end = n;
                }
            }

            // The last run is still open after the loop and is written here the same way.
            if (start != -3)
            {
                if (end == -3)
                    parts.Add(start.ToString());
                else if (end > start + 1)
                    parts.Add(start.ToString() + " - " + end.ToString());
                else
                    parts.Add(start.ToString() + ", " + end.ToString());
            }

            // Joins the parts with ", ", e.g. "1 - 3", "5" and "7, 8" become "1 - 3, 5, 7, 8".
            return string.Join(", ", parts);
        }
    }
}
