/*
 * Inserts one sat_oper row per list entry (ntc_id, latitude range, operating satellite count) into
 * an Access file over one connection, then writes a JsonQueryOut status file. Nothing here checks
 * for existing rows, so running the same list twice adds the rows again unless the table itself
 * rejects them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.IO;
using Newtonsoft.Json;

namespace Dbax32wrapper
{

    public class DbaxEpfdSatOper
    {
        public int nbr_op_sat { get; set; }
        public float lat_fr { get; set; }
        public float lat_to { get; set; }
        public int ntc_id { get; set; }

        public static string JWriteSatOper(string dbFile, string jsonFile, List<DbaxEpfdSatOper> oper)
        {
            string errorMessage = string.Empty;
            JsonQueryOut result = new JsonQueryOut();
            string connectString = "Provider=Microsoft.JET.OLEDB.4.0; Data Source=" + dbFile;
            using (OleDbConnection conn = new OleDbConnection(connectString))
            {
                try
                {
                    conn.Open();
                    // The first failed insert ends the loop through the catch; earlier inserts
                    // remain, as no transaction wraps them.
                    foreach (DbaxEpfdSatOper f in oper)
                    {
                        using (OleDbDataAdapter adapter = new OleDbDataAdapter())
                        {

                            // Only the adapter's InsertCommand is used, and it is executed
                            // directly; the adapter never fills or updates a table.
                            adapter.InsertCommand = new OleDbCommand("INSERT INTO sat_oper (ntc_id, lat_fr, lat_to, nbr_op_sat) VALUES (?, ?, ?, ?)", conn);
                            adapter.InsertCommand.Parameters.Add("@ntc_id", OleDbType.Integer).Value = f.ntc_id;
                            adapter.InsertCommand.Parameters.Add("@lat_fr", OleDbType.Single).Value = f.lat_fr;
                            adapter.InsertCommand.Parameters.Add("@lat_to", OleDbType.Single).Value = f.lat_to;
                            adapter.InsertCommand.Parameters.Add("@nbr_op_sat", OleDbType.Integer).Value = f.nbr_op_sat;
                            adapter.InsertCommand.ExecuteNonQuery();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The returned text is this prefix plus the exception message and a trailing
                    // period.
                    errorMessage = "Error updating sat_oper table - " + ex.Message + ".";
                }

                // An insert failure jumps past the loop, leaving the connection open until this
                // line closes it.
                if (conn.State != System.Data.ConnectionState.Closed) conn.Close();
            }

            try
            {
                using (StreamWriter sw = new StreamWriter(jsonFile, false))
                {
                    result.Success = string.IsNullOrEmpty(errorMessage);
                    result.Message = errorMessage;
                    string jsonStr = JsonConvert.SerializeObject(result, Formatting.None);
                    sw.Write(jsonStr);
                }
            }
            catch (Exception e)
            {
                errorMessage = "Error writing Json file";
            }
            return errorMessage;
        }
    }
}
