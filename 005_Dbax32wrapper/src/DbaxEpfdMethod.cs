/*
 * Updates f_x_zone and x_zone on the non_geo row matching ntc_id in an Access file and reports the
 * result as a JsonQueryOut written to jsonFile. Errors from opening or updating are caught and
 * turned into message text instead of propagating, so the caller learns the outcome from the
 * returned string or the status file.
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

        /// <summary>
        /// A null m throws when its fields are read inside the try and is reported as an update
        /// error.
        /// </summary>
        public static string JWriteMethod(string dbFile, string jsonFile, DbaxEpfdMethod m)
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
                        adapter.UpdateCommand = new OleDbCommand("UPDATE non_geo SET f_x_zone = ?, x_zone=? WHERE ntc_id=?", conn);
                        // The ?? maps a null string to DBNull.Value so the column is set to NULL;
                        // casting to object lets both sides of ?? share one type.
                        adapter.UpdateCommand.Parameters.Add("@f_x_zone", OleDbType.VarChar).Value = (object)m.f_x_zone ?? DBNull.Value;
                        adapter.UpdateCommand.Parameters.Add("@x_zone", OleDbType.Single).Value = m.x_zone;
                        adapter.UpdateCommand.Parameters.Add("@ntc_id", OleDbType.Integer).Value = m.ntc_id;
                        adapter.UpdateCommand.ExecuteNonQuery();
                    }
                }
                catch (Exception ex)
                {
                    errorMessage = "Error updating method values - " + ex.Message + ".";
                }
                // Closing here covers both the normal and the error path; the using block would
                // also dispose the connection on exit.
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
