/*
 * Updates apogee, perigee and operating height for each listed orbit, matched on ntc_id and
 * orb_id, in the orbit table of a Jet database. The two public methods differ only in the UPDATE
 * text they pass to WriteAltitude: one sets apog, perig and op_ht and zeroes their _exp columns,
 * the other sets the _km columns. WriteAltitude runs the statement once per orbit over a single
 * connection, then writes the JSON status file.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.IO;
using Newtonsoft.Json;

namespace Dbax32wrapper
{
    public class DbaxEpfdOrbit
    {
        public double op_ht { get; set; }
        public double apog { get; set; }
        public double perig { get; set; }
        public int ntc_id { get; set; }
        public int orb_id { get; set; }

        /// <summary>
        /// Writes orbital altitudes in REF data (eg ECO-9-100-000.json)
        /// </summary>
        /// <param name="dbFile"></param>
        /// <param name="jsonFile"></param>
        /// <param name="orbits"></param>
        /// <returns></returns>
        public static string JWriteOrbitAltitude(string dbFile, string jsonFile, List<DbaxEpfdOrbit> orbits)
        {
            // The _exp columns are set to a literal 0, so only five ? placeholders remain,
            // matching the five parameters WriteAltitude binds.
            return WriteAltitude(dbFile, jsonFile, orbits, 
                "UPDATE orbit SET apog = ?, apog_exp=0, perig = ?, perig_exp=0, op_ht=?, op_ht_exp=0 WHERE ntc_id=? AND orb_id=?");
        }

        /// <summary>
        /// Writes orbital altitudes in V1.0 xml datafiles (eg "eco_9_100_000.xml")
        /// Writes the altitudes as doubles (vs singles).
        /// Returns an empty string if no error writing otherwise returns an error message
        /// </summary>
        public static string JWriteOrbitAltitudeV10(string dbFile, string jsonFile, List<DbaxEpfdOrbit> orbits)
        {
            return WriteAltitude(dbFile, jsonFile, orbits,
                "UPDATE orbit SET apog_km = ?, perig_km = ?, op_ht_km = ? WHERE ntc_id=? AND orb_id=?");
        }

        /// <summary>
        /// sql must have exactly five ? placeholders in the order apog, perig, op_ht, ntc_id,
        /// orb_id, because OLE DB binds by position and ignores the @ names.
        /// </summary>
        private static string WriteAltitude(string dbFile, string jsonFile, List<DbaxEpfdOrbit> orbits, string sql)
        {
            string message = string.Empty;
            JsonQueryOut outStream = new JsonQueryOut();
            using (OleDbConnection DB = new OleDbConnection(@"Provider=Microsoft.JET.OLEDB.4.0; Data Source=" + dbFile))
            {
                foreach (DbaxEpfdOrbit orbit in orbits)
                {
                    // Each orbit has its own try, so one failing orbit does not stop the rest.
                    // message is overwritten on each failure, so only the last error is returned,
                    // and Success is false if any orbit failed.
                    try
                    {
                        // Opened in the try, so an open failure is reported like an update error.
                        if (DB.State != ConnectionState.Open) { DB.Open(); }
                        using (OleDbDataAdapter oleDA = new OleDbDataAdapter())
                        {
                            oleDA.UpdateCommand = new OleDbCommand(sql, DB);
                            oleDA.UpdateCommand.Parameters.Add("@apog", OleDbType.Double).Value = orbit.apog;
                            oleDA.UpdateCommand.Parameters.Add("@perig", OleDbType.Double).Value = orbit.perig;
                            oleDA.UpdateCommand.Parameters.Add("@op_ht", OleDbType.Double).Value = orbit.op_ht;
                            oleDA.UpdateCommand.Parameters.Add("@ntc_id", OleDbType.Integer).Value = orbit.ntc_id;
                            oleDA.UpdateCommand.Parameters.Add("@orb_id", OleDbType.Integer).Value = orbit.orb_id;
                            oleDA.UpdateCommand.ExecuteNonQuery();
                        }
                    }
                    catch (Exception e) { message = "Error updating orbit table - " + e.Message + "."; }
                }

                // With an empty list the connection never opens, and this check then skips Close.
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
