/*
 * Holds distribution values for one ntc_id and writes them into the matching non_geo row of a Jet
 * database, then records the outcome in a JSON status file. JWriteDistrib returns the same message
 * it writes: empty on success, otherwise the error text.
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


        /// <summary>
        /// Success means only that no exception was thrown; the row count from ExecuteNonQuery is
        /// ignored, so an ntc_id with no non_geo row still gives Success true.
        /// </summary>
        public static string JWriteDistrib(string dbFile, string jsonFile, DbaxEpfdDistrib d)
        {
            string message = string.Empty;
            JsonQueryOut outStream = new JsonQueryOut();
            using (OleDbConnection DB = new OleDbConnection(@"Provider=Microsoft.JET.OLEDB.4.0; Data Source=" + dbFile))
            {
                try
                {
                    DB.Open();
                    using (OleDbDataAdapter oleDA = new OleDbDataAdapter())
                    {
                        // The adapter only holds the command, which is run directly. OLE DB binds
                        // ? placeholders by position, not by the @ names, so the four Add calls
                        // must keep the placeholder order: three SET values, then ntc_id.
                        oleDA.UpdateCommand = new OleDbCommand("UPDATE non_geo SET nbr_sat_td = ?, avg_dist = ?, density=? WHERE ntc_id=?", DB);
                        oleDA.UpdateCommand.Parameters.Add("@nbr_sat_td", OleDbType.Integer).Value = d.nbr_sat_td;
                        oleDA.UpdateCommand.Parameters.Add("@avg_dist", OleDbType.Double).Value = d.avg_dist; ;
                        oleDA.UpdateCommand.Parameters.Add("@density", OleDbType.Double).Value = d.density; ;
                        oleDA.UpdateCommand.Parameters.Add("@ntc_id", OleDbType.Integer).Value = d.ntc_id;
                        oleDA.UpdateCommand.ExecuteNonQuery();
                    }
                }
                catch (Exception e) { message = "Error updating non_geo table - " + e.Message + "."; }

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
