/*
 * Inserts one sat_oper row per item, storing ntc_id, lat_fr, lat_to and nbr_op_sat, into a Jet
 * database over one connection. It then writes a JSON status file and returns the message, which
 * is empty on success.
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

        /// <summary>
        /// Rows are only inserted, never replaced, so calling this twice with the same items adds
        /// them again unless a table key rejects them. An error stops the remaining items, and rows
        /// already inserted stay.
        /// </summary>
        public static string JWriteSatOper(string dbFile, string jsonFile, List<DbaxEpfdSatOper> oper)
        {
            string message = string.Empty;
            JsonQueryOut outStream = new JsonQueryOut();
            using (OleDbConnection DB = new OleDbConnection(@"Provider=Microsoft.JET.OLEDB.4.0; Data Source=" + dbFile))
            {
                try
                {
                    DB.Open();
                    foreach (DbaxEpfdSatOper op in oper)
                    {
                        using (OleDbDataAdapter oleDA = new OleDbDataAdapter())
                        {
                            // Values bind by position in the column order ntc_id, lat_fr, lat_to,
                            // nbr_op_sat.
                            oleDA.InsertCommand = new OleDbCommand("INSERT INTO sat_oper (ntc_id, lat_fr, lat_to, nbr_op_sat) VALUES (?, ?, ?, ?)", DB);
                            oleDA.InsertCommand.Parameters.Add("@ntc_id", OleDbType.Integer).Value = op.ntc_id;
                            oleDA.InsertCommand.Parameters.Add("@lat_fr", OleDbType.Single).Value = op.lat_fr;
                            oleDA.InsertCommand.Parameters.Add("@lat_to", OleDbType.Single).Value = op.lat_to;
                            oleDA.InsertCommand.Parameters.Add("@nbr_op_sat", OleDbType.Integer).Value = op.nbr_op_sat;
                            oleDA.InsertCommand.ExecuteNonQuery();
                        }
                    }
                }
                catch (Exception e) { message = "Error updating sat_oper table - " + e.Message + "."; }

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
