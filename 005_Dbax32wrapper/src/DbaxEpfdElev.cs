/*
 * Sets elev_min on each grp row named by grp_id in an Access file, one parameterized UPDATE per
 * list entry over a single open connection, then writes the outcome to a JSON status file. The
 * first failing update leaves the loop, so entries after it are not attempted, while those before
 * it stay written because no transaction is used.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.IO;
using Newtonsoft.Json;

namespace Dbax32wrapper
{

    public class DbaxEpfdElev
    {
       
        public float elev_min { get; set; }
        public int grp_id { get; set; }

        public static string JWriteElev(string dbFile, string jsonFile, List<DbaxEpfdElev> elevs)
        {
            string errorMessage = string.Empty;
            JsonQueryOut result = new JsonQueryOut();
            string connectString = "Provider=Microsoft.JET.OLEDB.4.0; Data Source=" + dbFile;
            using (OleDbConnection conn = new OleDbConnection(connectString))
            {
                try
                {
                    conn.Open();
                    // An empty list opens the connection, updates nothing and reports success; a
                    // null list throws inside the try and becomes the error message.
                    foreach (DbaxEpfdElev e in elevs)
                    {
                        using (OleDbDataAdapter adapter = new OleDbDataAdapter())
                        {
                            adapter.UpdateCommand = new OleDbCommand("UPDATE grp SET elev_min=? WHERE grp_id=?", conn);
                            // Parameters bind by position: elev_min first, grp_id second, matching
                            // the order of the ? markers.
                            adapter.UpdateCommand.Parameters.Add("@elev_min", OleDbType.Single).Value = e.elev_min;
                            adapter.UpdateCommand.Parameters.Add("@grp_id", OleDbType.Integer).Value = e.grp_id;
                            adapter.UpdateCommand.ExecuteNonQuery();
                        }
                    }
                }
                catch (Exception ex)
                {
                    errorMessage = "Error updating grp table - " + ex.Message + ".";
                }

                if (conn.State != System.Data.ConnectionState.Closed) conn.Close();
            }

            try
            {
                using (StreamWriter sw = new StreamWriter(jsonFile, false))
                {
                    // Success is true exactly when no error text was captured.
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
