/*
 * Rewrites apogee, perigee and operating height for each orbit row keyed by ntc_id and orb_id in
 * an Access file, forcing the matching _exp columns to 0, then writes a JsonQueryOut status file.
 * The try sits inside the loop, so one failing entry does not stop the remaining ones from being
 * attempted.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.IO;
using Newtonsoft.Json;

namespace Dbax32wrapper
{
    public class DbaxEpfdOrbit
    {
        public double op_ht { get; set; }
        public double apog { get; set; }
        public double perig { get; set; }
        public int ntc_id { get; set; }
        public int orb_id { get; set; }
        public static string JWriteOrbitAltitude(string dbFile, string jsonFile, List<DbaxEpfdOrbit> orbits)
        {
            string errorMessage = string.Empty;
            JsonQueryOut result = new JsonQueryOut();
            string connectString = "Provider=Microsoft.JET.OLEDB.4.0; Data Source=" + dbFile;
            using (OleDbConnection conn = new OleDbConnection(connectString))
            {
                foreach (DbaxEpfdOrbit orbit in orbits)
                {
                try
                {
                    // The connection is opened on the first pass and reused afterwards; if opening
                    // fails, the next iteration tries again.
                    if (conn.State != System.Data.ConnectionState.Open) conn.Open();
                    using (OleDbDataAdapter adapter = new OleDbDataAdapter())
                    {
                        // apog_exp, perig_exp and op_ht_exp are literals in the SQL and take no
                        // parameter, leaving five ? markers bound in the order of the Add calls
                        // below.
                        adapter.UpdateCommand = new OleDbCommand("UPDATE orbit " +
                            "SET apog = ?, apog_exp=0, perig = ?, perig_exp=0, op_ht=?, op_ht_exp=0 " +
                            "WHERE ntc_id=? AND orb_id=?", conn);
                       
                        adapter.UpdateCommand.Parameters.Add("@apog", OleDbType.Double).Value = orbit.apog;
                        adapter.UpdateCommand.Parameters.Add("@perig", OleDbType.Double).Value = orbit.perig;
                        adapter.UpdateCommand.Parameters.Add("@op_ht", OleDbType.Double).Value = orbit.op_ht;
                         adapter.UpdateCommand.Parameters.Add("@ntc_id", OleDbType.Integer).Value = orbit.ntc_id;
                        adapter.UpdateCommand.Parameters.Add("@orb_id", OleDbType.Integer).Value = orbit.orb_id;

                        adapter.UpdateCommand.ExecuteNonQuery();

                    }                    
                }
                catch (Exception ex)
                {
                    // Each failure overwrites errorMessage, so with several failures only the last
                    // one's text is reported, while Success is still false.
                    errorMessage = "Error updating orbit table - " + ex.Message + ".";
                }
                }
                // An empty list never opens the connection, and the status reports success.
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
