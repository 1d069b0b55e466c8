/*
 * Inserts one run description into the run_def table of an Access database through the Jet OLE DB
 * provider, reads back the new autonumber key, and reports the outcome in a JSON file.
 * JWriteResultRecord maps run_type to a short code and binds the public fields as positional
 * parameters. It then writes a JsonQueryOut holding Success, Message and RunId. The returned text
 * is the error message, so an empty string means both the insert and the JSON write succeeded.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using System.Data.OleDb;
using Newtonsoft.Json.Converters;

namespace Dbax32wrapper
{
    // Json contracts
    public class DbaxResultRecord
    {
        public string run_type;
        public int ntc_id;
        public string sw_name;
        public string srs_location;
        public string masks_location;
        public string epfd_limits_location;
        public string epfd_runs_location;

        // To DB + return id as Json
        public static string JWriteResultRecord(string dbFile, string jsonFile, DbaxResultRecord resultRecord)
        {
            var message = string.Empty;
            var jso = new JsonQueryOut();
            // Stays -1 when the insert or the identity query fails, and that value is what the
            // JSON then reports.
            var runId = -1;

            // write results record to DB
            var conn = new System.Data.OleDb.OleDbConnection("Provider=Microsoft.JET.OLEDB.4.0; Data Source=" + dbFile);
            try
            {
                conn.Open();
                // write to DB
                string texec = "INSERT INTO run_def (run_date_time, ntc_id, run_type, sw_name, srs_location, masks_location, epfd_limits_location, epfd_runs_location) VALUES " +
                                    "             (?,             ?,      ?,        ?,       ?,            ?,              ?,                    ?                 ) ";
                using (OleDbDataAdapter adapter = new OleDbDataAdapter())
                {
                    // prepare the insert query
                    adapter.InsertCommand = new OleDbCommand(texec, conn);
                    // OLE DB parameters bind by position, not by name, so these Add calls must
                    // follow the order of the ? placeholders.
                    adapter.InsertCommand.Parameters.Add("@run_date_time", OleDbType.Date).Value = DateTime.Now;
                    adapter.InsertCommand.Parameters.Add("@ntc_id", OleDbType.Integer).Value = Convert.ToInt32(resultRecord.ntc_id);
                    string run_type = "";
                    // Maps display names to stored codes, so "9.7B" becomes "97B". Any other
                    // value, including null, is stored as an empty string.
                    switch (resultRecord.run_type)
                    {
                        case "Article 22":
                            run_type = "A22";
                            break;
                        case "9.7B":
                            run_type = "97B";
                            break;
                        case "9.7A":
                            run_type = "97A";
                            break;
                        default:
                            break;
                    }
                    adapter.InsertCommand.Parameters.Add("@run_type", OleDbType.Variant).Value = run_type;
                    adapter.InsertCommand.Parameters.Add("@sw_name", OleDbType.Variant).Value = resultRecord.sw_name;
                    adapter.InsertCommand.Parameters.Add("@srs_location", OleDbType.Variant).Value = resultRecord.srs_location;
                    adapter.InsertCommand.Parameters.Add("@masks_location", OleDbType.Variant).Value = resultRecord.masks_location;
                    adapter.InsertCommand.Parameters.Add("@epfd_limits_location", OleDbType.Variant).Value = resultRecord.epfd_limits_location;
                    adapter.InsertCommand.Parameters.Add("@epfd_runs_location", OleDbType.Variant).Value = resultRecord.epfd_runs_location;

                    // execute the insert
                    adapter.InsertCommand.ExecuteNonQuery();
                    // get the run id value
                    adapter.InsertCommand.CommandText = "Select @@Identity";
                    // @@Identity is read on the same open connection right after the insert, so it
                    // returns the key generated for this row.
                    runId = (int)adapter.InsertCommand.ExecuteScalar();
                }
            }
            catch (Exception e)
            {
                message = "Error creating results record - " + e.Message + ".";
            }
            // Runs whether or not the insert failed. If Open itself failed, the state is Closed
            // and nothing happens here.
            if (conn.State != System.Data.ConnectionState.Closed) conn.Close();

            //write Json
            try
            {
                using (StreamWriter writer = new StreamWriter(jsonFile, false))
                {
                    jso.Success = string.IsNullOrEmpty(message);
                    jso.Message = message;
                    jso.RunId = runId;

                    var json = JsonConvert.SerializeObject(jso, Newtonsoft.Json.Formatting.None );
                    writer.Write(json);
                }
            }
            catch (Exception)
            {
                // Replaces any database error text, and the JSON file may not have been written.
                message = "Error writing Json file";
            }

            return message;
        }
    }
}
