/*
 * Inserts one run definition row into the run_def table of an Access database, reads back the
 * autonumber the insert produced, and writes that id with the outcome to a JSON result file. The
 * id is -1 in the JSON whenever the insert or the read-back fails.
 */
using Newtonsoft.Json;
using System;
using System.Data;
using System.Data.OleDb;
using System.IO;

namespace Dbax32wrapper
{
    /// <summary>
    /// Inputs are public fields, which Newtonsoft.Json fills just as it fills properties.
    /// </summary>
    public class DbaxResultRecord
    {
        //Input
        public string run_type;
        public int ntc_id;
        public string sw_name;
        public string srs_location;
        public string masks_location;
        public string epfd_limits_location;
        public string epfd_runs_location;

        public static string JWriteResultRecord(string dbFile, string jsonFile, DbaxResultRecord resultRecord)
        {
            var message = string.Empty;
            var jsonReturnBack = new JsonQueryOut();
            // -1 means no run was created. It is replaced only after both the insert and the
            // identity query succeed.
            int maxRunId = -1;
            using (var sqlConn = new OleDbConnection("Provider=Microsoft.JET.OLEDB.4.0; Data Source=" + dbFile))
            {
                try
                {
                    sqlConn.Open();

                    var sqlInsert = @"INSERT INTO run_def (run_date_time, ntc_id, run_type, sw_name, srs_location, masks_location, epfd_limits_location, epfd_runs_location) VALUES              (?,             ?,      ?,        ?,       ?,            ?,              ?,                    ?                 ) ";

                    using (var adapter = new OleDbDataAdapter())
                    {
                        /* 
                        AFAIK the only way to add integer autonumber is to issue SQL "INSERT INTO ..." statement instead
                        of using the integrated adapter approach 
                        */

                        adapter.InsertCommand = new OleDbCommand(sqlInsert, sqlConn);
                        // The timestamp is taken here, in local time, rather than supplied by the
                        // caller.
                        adapter.InsertCommand.Parameters.Add("@run_date_time", OleDbType.Date).Value = DateTime.Now;
                        adapter.InsertCommand.Parameters.Add("@ntc_id", OleDbType.Integer).Value = Convert.ToInt32(resultRecord.ntc_id);

                        // Run type labels map to short codes; for example, "9.7B" becomes "97B".
                        // Any other label, including null, matches no case and is stored as an
                        // empty string.
                        var runType = "";
                        switch(resultRecord.run_type)
                        {
                            case "Article 22":
                                runType = "A22";
                                break;
                            case "9.7B":
                                runType = "97B";
                                break;
                            case "9.7A":
                                runType = "97A";
                                break;
                        }

                        adapter.InsertCommand.Parameters.Add("@run_type", OleDbType.Variant).Value = runType;
                        adapter.InsertCommand.Parameters.Add("@sw_name", OleDbType.Variant).Value = resultRecord.sw_name;
                        adapter.InsertCommand.Parameters.Add("@srs_location", OleDbType.Variant).Value = resultRecord.srs_location;
                        adapter.InsertCommand.Parameters.Add("@masks_location", OleDbType.Variant).Value = resultRecord.masks_location;
                        adapter.InsertCommand.Parameters.Add("@epfd_limits_location", OleDbType.Variant).Value = resultRecord.epfd_limits_location;
                        adapter.InsertCommand.Parameters.Add("@epfd_runs_location", OleDbType.Variant).Value = resultRecord.epfd_runs_location;
                        adapter.InsertCommand.ExecuteNonQuery();

                        // Select @@Identity is scoped to the connection, so it must run on this
                        // same open connection before the Close below. It returns the autonumber
                        // from the insert just executed.
                        adapter.InsertCommand.CommandText = "Select @@Identity";
                        // The cast expects the provider to return the id as a boxed int. Any other
                        // type throws, and the failure is reported like an insert failure, leaving
                        // maxRunId at -1.
                        maxRunId = (int)adapter.InsertCommand.ExecuteScalar();
                    }
                }
                catch (Exception e)
                {
                    message = $"Error creating results record - {e.Message}.";
                }

                if (sqlConn.State != ConnectionState.Closed) sqlConn.Close();
            }

            try
            {
                using (StreamWriter outputFile = new StreamWriter(jsonFile, false))
                {
                    jsonReturnBack.Success = string.IsNullOrEmpty(message);
                    jsonReturnBack.Message = message;
                    // RunId is written even on failure, so readers should check Success before
                    // using it.
                    jsonReturnBack.RunId = maxRunId;
                    string jsonString = JsonConvert.SerializeObject(jsonReturnBack, Newtonsoft.Json.Formatting.None);
                    outputFile.Write(jsonString);
                }
            }
            catch (Exception)
            {
                message = "Error writing Json file";
            }
            return message;
        }
    }
}
