/*
 * Writes f_x_zone and x_zone into the non_geo row for one ntc_id in a Jet database, then records
 * the result in a JSON status file and returns the message, which is empty on success.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.IO;
using Newtonsoft.Json;

namespace Dbax32wrapper
{
    public class DbaxEpfdMethod
    {
        public string f_x_zone { get; set; }
        public float x_zone { get; set; }
        public int ntc_id { get; set; }

        public static string JWriteMethod(string dbFile, string jsonFile, DbaxEpfdMethod m)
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
                        oleDA.UpdateCommand = new OleDbCommand("UPDATE non_geo SET f_x_zone = ?, x_zone=? WHERE ntc_id=?", DB);
                        // A null f_x_zone is sent as DBNull.Value so the column is set to NULL.
                        // OLE DB parameters are positional, so this must stay the first Add.
                        oleDA.UpdateCommand.Parameters.Add("@f_x_zone", OleDbType.VarChar).Value = (object)m.f_x_zone ?? DBNull.Value;
                        oleDA.UpdateCommand.Parameters.Add("@x_zone", OleDbType.Single).Value = m.x_zone;
                        oleDA.UpdateCommand.Parameters.Add("@ntc_id", OleDbType.Integer).Value= m.ntc_id;
                        // If no row matches ntc_id the update changes nothing and no error is
                        // raised, so Success stays true.
                        oleDA.UpdateCommand.ExecuteNonQuery();
                    }
                }
                catch (Exception e) { message = "Error updating method values - " + e.Message + "."; }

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
