/*
 * Writes one set of distribution values (satellite count, average distance, density) into the
 * non_geo row matching ntc_id of an Access file through the Jet OLE DB provider, then records the
 * outcome as a JsonQueryOut in a status file. The database step and the status write sit in
 * separate try blocks, so a failed update still produces a status file with Success false and the
 * exception text.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.IO;
using Newtonsoft.Json;

namespace Dbax32wrapper
{

    public class DbaxEpfdDistrib
    {
        public int nbr_sat_td { get; set; }
        public double avg_dist { get; set; }
        public double density { get; set; }
        public int ntc_id { get; set; }

        public static string JWriteDistrib(string dbFile, string jsonFile, DbaxEpfdDistrib d)
        {           
            string errorMessage = string.Empty;
            JsonQueryOut result = new JsonQueryOut();
            string connectString = "Provider=Microsoft.JET.OLEDB.4.0; Data Source=" + dbFile;
            using (OleDbConnection conn = new OleDbConnection(connectString))
            {
                try
                {
                    conn.Open();
                    using (OleDbDataAdapter adapter = new OleDbDataAdapter())
                    {

                        // OLE DB binds the ? markers by position, not by the @ names, so the four
                        // Add calls must stay in the SET-then-WHERE order of the SQL.
                        adapter.UpdateCommand = new OleDbCommand("UPDATE non_geo " +
                          "SET nbr_sat_td = ?, avg_dist = ?, density=? WHERE ntc_id=?", conn);
                        adapter.UpdateCommand.Parameters.Add("@nbr_sat_td", OleDbType.Integer).Value = d.nbr_sat_td;
                        adapter.UpdateCommand.Parameters.Add("@avg_dist", OleDbType.Double).Value = d.avg_dist;
                        adapter.UpdateCommand.Parameters.Add("@density", OleDbType.Double).Value = d.density;
                         adapter.UpdateCommand.Parameters.Add("@ntc_id", OleDbType.Integer).Value = d.ntc_id;
                       
                        adapter.UpdateCommand.ExecuteNonQuery();
                    }
                }
                catch (Exception ex)
                {
                    // An ntc_id that matches no row raises no exception here; it affects zero rows
                    // and is reported as success.
                    errorMessage = "Error updating non_geo table - " + ex.Message + ".";
                }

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
                // Only here do the returned string and the file differ: a failed status write
                // replaces any database error text in the return value.
                errorMessage = "Error writing Json file";
            }
            return errorMessage;
        }
    }
}
