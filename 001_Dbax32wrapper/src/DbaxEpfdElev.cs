/*
 * Sets elev_min on each listed group's row in the grp table of a Jet database, using one
 * connection for all of them, then writes a JSON status file with Success and Message and returns
 * that message.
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
            string message = string.Empty;
            JsonQueryOut outStream = new JsonQueryOut();
            using (OleDbConnection DB = new OleDbConnection(@"Provider=Microsoft.JET.OLEDB.4.0; Data Source=" + dbFile))
            {
                try
                {
                    DB.Open();
                    // All items share one try, so the first failing update stops the rest; rows
                    // already updated stay changed, since no transaction is used. An empty list
                    // runs no update and reports success.
                    foreach(DbaxEpfdElev item in elevs)
                    {
                        using (OleDbDataAdapter oleDA = new OleDbDataAdapter())
                        {
                            // Parameters bind by position: elev_min fills the first ?, grp_id the
                            // second.
                            oleDA.UpdateCommand = new OleDbCommand("UPDATE grp SET elev_min=? WHERE grp_id=?", DB);
                            oleDA.UpdateCommand.Parameters.Add("@elev_min", OleDbType.Single).Value = item.elev_min;
                            oleDA.UpdateCommand.Parameters.Add("@grp_id", OleDbType.Integer).Value= item.grp_id;
                            oleDA.UpdateCommand.ExecuteNonQuery();
                        }
                    }
                }
                catch (Exception e) { message = "Error updating grp table - " + e.Message + "."; }

                if (DB.State != ConnectionState.Closed) { DB.Close(); }
            }

            try
            {
                using (var out_file = new StreamWriter(jsonFile, false))
                {
                    outStream.Success = string.IsNullOrEmpty(message);
                    outStream.Message = message;
                    string json = JsonConvert.SerializeObject(outStream, Formatting.None);
                    out_file.Write(json);
                }
            }
            catch (Exception) { message = @"Error writing Json file"; }
            return message;
        }
    }
}
