/*
 * Replaces the sat_oper rows of each notice/scenario pair found in the input, then inserts one row
 * per item and passes the error text to DbaxEpfdParam.WriteResult. All deletes finish before any
 * insert, so items sharing a pair all survive. One catch covers both phases: a failure stops the
 * remaining work and keeps what was already done.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Data.OleDb;
using System.Data;


namespace Dbax32wrapper
{
    public class DbaxEpfdSatOperScen
    {
        public int ntc_id { get; set; }
        public Int16 scen_id { get; set; }
        public float lat_fr { get; set; }
        public float lat_to { get; set; }
        public int nbr_op_sat { get; set; }

        /// <summary>
        /// Returns the error text, empty on success. An empty list opens the connection, writes
        /// nothing and reports success.
        /// </summary>
        public static string JWriteSatOper(string dbFile, string jsonFile, List<DbaxEpfdSatOperScen> items)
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
                        // The key joins both ids with '|', so 1|23 and 12|3 stay distinct. A
                        // repeated pair is skipped, which means each pair is deleted once.
                        string pairKey = $"{item.ntc_id}|{item.scen_id}";
                        if (pairs.Add(pairKey))
                        {
                            using (OleDbCommand command = new OleDbCommand("DELETE FROM sat_oper WHERE ntc_id=? AND scen_id=?", conn))
                            {
                                command.Parameters.Add("@ntc_id", OleDbType.Integer).Value = item.ntc_id;
                                command.Parameters.Add("@scen_id", OleDbType.SmallInt).Value = item.scen_id;
                                command.ExecuteNonQuery();
                            }
                        }
                    }

                    foreach (var item in items)
                    {
                        // insert new parameters
                        string query = @"INSERT INTO sat_oper (ntc_id, scen_id, lat_fr, lat_to, nbr_op_sat)
                              VALUES (?, ?, ?, ?, ?)";

                        using (OleDbCommand command = new OleDbCommand(query, conn))
                        {
                            command.Parameters.Add("@ntc_id", OleDbType.Integer).Value = item.ntc_id;
                            command.Parameters.Add("@scen_id", OleDbType.SmallInt).Value = item.scen_id;
                            // The latitude bounds are bound as Single, matching the float
                            // properties.
                            command.Parameters.Add("@lat_fr", OleDbType.Single).Value = item.lat_fr;
                            command.Parameters.Add("@lat_to", OleDbType.Single).Value = item.lat_to;
                            command.Parameters.Add("@nbr_op_sat", OleDbType.Integer).Value = item.nbr_op_sat;
                            command.ExecuteNonQuery();
                        }
                    }
                }
                catch (Exception ex)
                {
                    errorMessage = "Error writing sat_oper - " + ex.Message + ".";
                }


                if (conn.State != ConnectionState.Closed)
                {
                    conn.Close();
                }
            }
            // WriteResult gets errorMessage by ref, so the returned text reflects any change it
            // makes.
            DbaxEpfdParam.WriteResult(jsonFile, retval, ref errorMessage);
            return errorMessage;
        }
    }

}
