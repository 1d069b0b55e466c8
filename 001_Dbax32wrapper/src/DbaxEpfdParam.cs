/*
 * Replaces epfd_param rows keyed by ntc_id and scen_id in a Jet database: for each item the row
 * for that pair is deleted and a new one is inserted from the item's values, all over one
 * connection. Nullable members without a value are written as database NULL. WriteResult then
 * writes the JSON status file, and JWriteParam returns the message, which is empty when every step
 * succeeded.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.IO;
using Newtonsoft.Json;

namespace Dbax32wrapper
{
    public class DbaxEpfdParam
    {
        public int ntc_id { get; set; }
        public short scen_id { get; set; }
        public string scen_name { get; set; }

        // these values could be null
        public int? nbr_sat_td { get; set; }
        public double? density { get; set; }
        public float? avg_dist { get; set; }
        public string f_x_zone { get; set; }
        public float? x_zone { get; set; }
        public float? elev_min { get; set; }
         
        /// <summary>
        /// Because each item deletes then inserts, a key pair that appears twice in items ends with
        /// the last item's values. The loop is one try with no transaction, so an error stops the
        /// remaining items, and a failing insert leaves that pair's old row already deleted.
        /// </summary>
        public static string JWriteParam(string dbFile, string jsonFile, List<DbaxEpfdParam> items)
        {
            string message = string.Empty;
            JsonQueryOut outStream = new JsonQueryOut();
            using (OleDbConnection DB = new OleDbConnection(@"Provider=Microsoft.JET.OLEDB.4.0; Data Source=" + dbFile))
            {
                try
                {
                    DB.Open();
                    foreach(DbaxEpfdParam item in items)
                    {
                        // Delete any matching record
                        using (OleDbCommand command = new OleDbCommand("DELETE FROM epfd_param WHERE ntc_id=? AND scen_id=?", DB))
                        {
                            command.Parameters.Add("@ntc_id", OleDbType.Integer).Value = item.ntc_id;
                            command.Parameters.Add("@scen_id", OleDbType.SmallInt).Value = item.scen_id;
                            command.ExecuteNonQuery();
                        }
                        // Insert the new data
                        using (OleDbCommand command = new OleDbCommand(@"INSERT INTO epfd_param (ntc_id, scen_id, scen_name, nbr_sat_td, density, avg_dist, f_x_zone, x_zone, elev_min)
                              VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?)", DB))
                        {
                            // Parameters are positional and must follow the column order of the
                            // INSERT; the @ names play no part in matching.
                            command.Parameters.Add("@ntc_id", OleDbType.Integer).Value = item.ntc_id;
                            command.Parameters.Add("@scen_id", OleDbType.SmallInt).Value = item.scen_id;
                            command.Parameters.Add("@scen_name", OleDbType.VarChar).Value = item.scen_name ?? (object)DBNull.Value;
                            // A nullable with a value is boxed as its underlying type, so
                            // nbr_sat_td = 5 is sent as int 5; with no value it is sent as
                            // DBNull.Value.
                            command.Parameters.Add("@nbr_sat_td", OleDbType.Integer).Value = (item.nbr_sat_td == null) ? (object)DBNull.Value : (item.nbr_sat_td);
                            command.Parameters.Add("@density", OleDbType.Double).Value = (item.density == null) ? (object)DBNull.Value : (item.density);
                            command.Parameters.Add("@avg_dist", OleDbType.Single).Value = (item.avg_dist == null) ? (object)DBNull.Value : (item.avg_dist);
                            command.Parameters.Add("@f_x_zone", OleDbType.VarChar).Value = item.f_x_zone ?? (object)DBNull.Value;
                            command.Parameters.Add("@x_zone", OleDbType.Single).Value = (item.x_zone == null) ? (object)DBNull.Value : (item.x_zone);
                            command.Parameters.Add("@elev_min", OleDbType.Single).Value = (item.elev_min == null) ? (object)DBNull.Value : (item.elev_min);
                            command.ExecuteNonQuery();
                        }
                    }
                }
                catch (Exception e) { message = "Error writing epfd_param - " + e.Message + "."; }

                if (DB.State != ConnectionState.Closed) { DB.Close(); }
            }

            WriteResult(jsonFile, outStream, ref message);
            return message;
        }

        /// <summary>
        /// Overwrites jsonFile with Success and Message, where Success is true only when message is
        /// empty. message is passed by ref so that a failure writing the file replaces it with a
        /// fixed error text, which the caller then returns.
        /// </summary>
        internal static void WriteResult(string jsonFile, JsonQueryOut outStream, ref string message)
        {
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
        }
    }
}
