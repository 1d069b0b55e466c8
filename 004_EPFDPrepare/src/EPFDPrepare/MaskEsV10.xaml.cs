/*
 * Lets the user link a mask item either to one earth station of a notice or to the generic TYPICAL
 * choice, through a combo box. The constructor builds the list from the database rows for the
 * given ntcId and preselects the mask's current link. Ok_Click writes the chosen EasId back into
 * the same MaskItemDetailed object the caller passed in, so the caller sees the change once the
 * dialog closes with true.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using ExtensionMethods;

namespace EPFDPrepare
{
    /// <summary>
    /// One combo entry. EasId -1 marks the TYPICAL entry, not a database row.
    /// </summary>
    public class EsV10Item
    {
        public int EasId { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public double? LongDec { get; set; }
        public double? LatDec { get; set; }

        /// <summary>
        /// Coordinates are appended only for type "S" when both values are present. For example,
        /// LatDec 12.5 and LongDec -3 give "  [12.5°N, 3°W]".
        /// </summary>
        public string Display =>
            EasId == -1
                ? "TYPICAL (any typical earth station)"
                : $"e_as_id {EasId}  -  {Name} ({Type}){(Type == "S" && LongDec.HasValue && LatDec.HasValue ? $"  [{Fmt(LatDec.Value, 'N', 'S')}, {Fmt(LongDec.Value, 'E', 'W')}]" : "")}";

        /// <summary>
        /// Prints the magnitude with at most two decimals and takes the hemisphere letter from the
        /// sign, so zero counts as positive.
        /// </summary>
        private static string Fmt(double v, char pos, char neg) =>
            $"{Math.Abs(v):0.##}°{(v >= 0 ? pos : neg)}";
    }

    public partial class MaskEsV10 : Window
    {
        private readonly MaskItemDetailed maskItem;

        public MaskEsV10(int ntcId, string dbFile, MaskItemDetailed item)
        {
            InitializeComponent();
            maskItem = item;

            // The TYPICAL entry always comes first, so items[0] is a valid fallback even when the
            // query returns no rows.
            var items = new ObservableCollection<EsV10Item> { new EsV10Item { EasId = -1, Type = "T" } };
            var rows = DB.QueryFile_IENumerableWrapper(DB.GetEsByNtcIdV10, dbFile, out bool found, ntcId);
            if (found && rows != null)
            {
                foreach (var row in rows.OrderBy(x => x.GetIntField("e_as_id")))
                {
                    // stn_type is trimmed so that the exact "S" test in Display also matches
                    // padded values.
                    items.Add(new EsV10Item
                    {
                        EasId    = row.GetIntField("e_as_id"),
                        Name     = row.GetString("stn_name"),
                        Type     = row.GetString("stn_type")?.Trim(),
                        LongDec  = row.GetDouble("long_dec"),
                        LatDec   = row.GetDouble("lat_dec")
                    });
                }
            }
            combo.ItemsSource = items;

            // A mask with no link (null) maps to -1 and selects TYPICAL. A stored id that is
            // missing from the list also falls back to TYPICAL.
            int current = maskItem.AssociatedEarthStation ?? -1;
            combo.SelectedItem = items.FirstOrDefault(x => x.EasId == current) ?? items[0];
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            // -1 (TYPICAL) passes straight through as -1.
            if (combo.SelectedItem is EsV10Item selected)
                maskItem.AssociatedEarthStation = selected.EasId;
            // Closes the dialog and reports success to the ShowDialog caller.
            DialogResult = true;
        }
    }
}
