/*
 * Deletes all rows for each given notice/scenario pair from five scenario tables, then writes the
 * JSON result through DbaxEpfdParam.WriteResult. Any exception ends all further deletes and keeps
 * those already run.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Data.OleDb;
using System.Data;


namespace Dbax32wrapper
{
    public class DbaxScenarioDelete
    {
        public int ntc_id { get; set; }
        public Int16 scen_id { get; set; }


        /// <summary>
        /// Returns the error text, empty on success; an empty list deletes nothing and reports
        /// success.
        /// </summary>
        public static string JDeleteScenario(string dbFile, string jsonFile, List<DbaxScenarioDelete> items)
        {
            string errorMessage = string.Empty;
            JsonQueryOut retval = new JsonQueryOut();

            // These fixed names are interpolated into the SQL; only the key values are passed as
            // parameters.
            string[] tableNames = { "epfd_param", "epfd_freq", "sat_oper", "mask_lnk1", "mask_lnk2" };

            using (OleDbConnection conn = new OleDbConnection("Provider=Microsoft.JET.OLEDB.4.0; Data Source=" + dbFile))
            {
                try
                {
                    conn.Open();
                    // A duplicate item repeats deletes that then match no rows.
                    foreach (var item in items)
                    {
                        foreach (string tableName in tableNames)
                        {
                            using (OleDbCommand command = new OleDbCommand($"DELETE FROM {tableName} WHERE ntc_id=? AND scen_id=?", conn))
                            {
                                command.Parameters.Add("@ntc_id", OleDbType.Integer).Value = item.ntc_id;
                                command.Parameters.Add("@scen_id", OleDbType.SmallInt).Value = item.scen_id;
                                command.ExecuteNonQuery();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    errorMessage = "Error deleting scenario - " + ex.Message + ".";
                }

                if (conn.State != ConnectionState.Closed)
                {
                    conn.Close();
                }
            }
            // WriteResult takes errorMessage by ref, so the returned text can differ from what the
            // catch set.
            DbaxEpfdParam.WriteResult(jsonFile, retval, ref errorMessage);
            return errorMessage;
        }
    }

}
