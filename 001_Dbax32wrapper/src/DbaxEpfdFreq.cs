/*
 * Replaces the epfd_freq rows of each notice/scenario pair found in the input, then inserts the
 * given rows. The error text is handed to DbaxEpfdParam.WriteResult for the JSON result. Every
 * delete runs before any insert, so several items sharing one pair do not erase each other's newly
 * inserted rows.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Data.OleDb;
using System.Data;


namespace Dbax32wrapper
{
    public class DbaxEpfdFreq
    {
        public int ntc_id { get; set; }
        public Int16 scen_id { get; set; }
        public Int16 seq_no { get; set; }
        public string emi_rcp { get; set; }
        public double freq_min { get; set; }
        public double freq_max { get; set; }

        /// <summary>
        /// Returns the error text. Any exception stops both phases, and deletes and inserts already
        /// done remain, since no transaction is used.
        /// </summary>
        public static string JWriteFreq(string dbFile, string jsonFile, List<DbaxEpfdFreq> items)
        {
            string errorMessage = string.Empty;
            JsonQueryOut retval = new JsonQueryOut();

            using (OleDbConnection conn = new OleDbConnection("Provider=Microsoft.JET.OLEDB.4.0; Data Source=" + dbFile))
            {
                try
                {
                    conn.Open();
                    // get ntc_id and scen_id pairs and delete any existing records for each pair
                    var pairs = new HashSet<string>();
                    foreach (var item in items)
                    {
                        // The '|' separator keeps keys distinct: ntc_id 1 with scen_id 23 gives
                        // 1|23, while 12 with 3 gives 12|3. HashSet.Add returns false for a
                        // repeat, so items (5,1), (5,1), (5,2) trigger only two deletes.
                        string pairKey = $"{item.ntc_id}|{item.scen_id}";
                        if (pairs.Add(pairKey))
                        {
                            using (OleDbCommand command = new OleDbCommand("DELETE FROM epfd_freq WHERE ntc_id=? AND scen_id=?", conn))
                            {
                                command.Parameters.Add("@ntc_id", OleDbType.Integer).Value = item.ntc_id;
                                command.Parameters.Add("@scen_id", OleDbType.SmallInt).Value = item.scen_id;
                                command.ExecuteNonQuery();
                            }
                        }
                    }


                    // Each item becomes one row; the parameters are positional and must follow the
                    // column order in the query.
                    foreach (var item in items)
                    {
                        // insert record 
                        string query = @"INSERT INTO epfd_freq (ntc_id, scen_id, seq_no, emi_rcp, freq_min, freq_max)
                              VALUES (?, ?, ?, ?, ?, ?)";

                        using (OleDbCommand command = new OleDbCommand(query, conn))
                        {
                            command.Parameters.Add("@ntc_id", OleDbType.Integer).Value = item.ntc_id;
                            command.Parameters.Add("@scen_id", OleDbType.SmallInt).Value = item.scen_id;
                            command.Parameters.Add("@seq_no", OleDbType.SmallInt).Value = item.seq_no;
                            // A null emi_rcp is passed as DBNull so that the column is stored as
                            // NULL.
                            command.Parameters.Add("@emi_rcp", OleDbType.VarChar).Value = item.emi_rcp ?? (object)DBNull.Value;
                            command.Parameters.Add("@freq_min", OleDbType.Double).Value = item.freq_min;
                            command.Parameters.Add("@freq_max", OleDbType.Double).Value = item.freq_max;
                            command.ExecuteNonQuery();
                        }
                    }
                }
                catch (Exception ex)
                {
                    errorMessage = "Error writing epfd_freq - " + ex.Message + ".";
                }

                if (conn.State != ConnectionState.Closed)
                {
                    conn.Close();
                }
            }
            // WriteResult receives errorMessage by ref, so it can change the text that is
            // returned.
            DbaxEpfdParam.WriteResult(jsonFile, retval, ref errorMessage);
            return errorMessage;
        }
    }
}
