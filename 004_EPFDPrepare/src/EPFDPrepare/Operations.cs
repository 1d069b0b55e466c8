using System.Globalization;
using System.Linq;

namespace EPFDPrepare
{
    public static partial class Operations
    {
        // The tables of an SRS database whose rows belong to a notice through ntc_id.
        private static readonly string[] NoticeTables =
        {
            "com_el", "notice", "non_geo", "e_stn", "e_ant", "grp", "freq", "orbit", "phase",
            "sat_oper", "epfd_param", "epfd_freq", "mask_info", "mask_lnk1", "mask_lnk2", "mask_lnk3",
            "epfd_mask_tmp",
        };

        /// <summary>
        /// Gives notice oldNtcId of the SRS database file the id oldNtcId + increase in every
        /// table that holds rows of it and, when newSatName is given, that satellite name in com_el
        /// and non_geo. Returns the number of tables whose ntc_id was changed; a table that is
        /// missing or has no row of the notice is skipped.
        /// </summary>
        public static int ChangeNotice(WaitViewModel pvm, string file, int oldNtcId, int increase, string newSatName)
        {
            int newNtcId = oldNtcId + increase;
            int updated = 0;
            foreach (string table in NoticeTables)
            {
                pvm.ChangeStatus($"Changing ntc_id in {table}");
                var rows = DB.QueryFile_IENumerableWrapper(a => string.Format(CultureInfo.InvariantCulture,
                    "SELECT ntc_id FROM {0} WHERE ntc_id = {1}", table, a[0]), file, out _, oldNtcId);
                if (rows == null || !rows.Any())
                    continue;
                if (DB.ExecuteNonQueryNoParamWrapper(string.Format(CultureInfo.InvariantCulture,
                    "UPDATE {0} SET ntc_id = {1} WHERE ntc_id = {2}", table, newNtcId, oldNtcId), file))
                    updated++;
            }
            if (!string.IsNullOrEmpty(newSatName))
            {
                pvm.ChangeStatus("Changing sat_name");
                // Quotes are doubled, as the statement takes no parameters.
                foreach (string table in new[] { "com_el", "non_geo" })
                    DB.ExecuteNonQueryNoParamWrapper(string.Format(CultureInfo.InvariantCulture,
                        "UPDATE {0} SET sat_name = '{1}' WHERE ntc_id = {2}", table, newSatName.Replace("'", "''"), newNtcId), file);
            }
            return updated;
        }
    }
}
