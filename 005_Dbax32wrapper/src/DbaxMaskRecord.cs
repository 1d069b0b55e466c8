/*
 * Inserts mask rows into three Access tables over one Jet OLE DB connection and records success or
 * the error in a JSON result file. Each record's Type field selects the target table (mask_info,
 * mask_lnk1 or mask_lnk2) and decides which of its properties are bound. Records are inserted in
 * list order with no transaction, so the first failure stops the loop and leaves earlier rows in
 * place.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.IO;

namespace Dbax32wrapper
{
    /// <summary>
    /// A union of the columns for all three tables. Fields the chosen Type does not bind are
    /// ignored; for example, freq_min and f_mask play no part in the link tables.
    /// </summary>
    public class DbaxMaskRecord
    {
        public int ntc_id { get; set; }
        public int grp_id { get; set; }
        public int mask_id { get; set; }
        public double freq_min { get; set; }
        public double freq_max { get; set; }
        public string f_mask { get; set; }
        public string f_mask_type { get; set; }
        public short seq_no { get; set; }
        public short seq_e_as { get; set; }
        public short orb_id { get; set; }
        /// <summary>
        /// Nullable so a missing value can be stored as database NULL in both link tables.
        /// </summary>
        public short? sat_orb_id { get; set; }
        /// <summary>
        /// Unlike the other members, Type is a public field rather than a property. Newtonsoft.Json
        /// binds public fields as well as properties by default.
        /// </summary>
        public MaskRecordType Type;

        public static string JWriteMaskTables(string dbFile, string jsonFile, List<DbaxMaskRecord> maskRecs)
        {
            var message = string.Empty;
            var jsonReturnBack = new JsonQueryOut();
            // Set before each insert so the error message names the table of the failing record.
            // For example, if a Lnk2 record throws, the message reads "(table mask_lnk2)". If Open
            // itself fails, the name is still empty.
            var tableName = "";
            using (var sqlConn = new OleDbConnection("Provider=Microsoft.JET.OLEDB.4.0; Data Source=" + dbFile))
            {
                try
                {
                    sqlConn.Open();

                    foreach(var maskRec in maskRecs)
                    {
                        // Each record gets a new adapter that only holds InsertCommand. The
                        // command runs on the shared open connection.
                        var adapter = new OleDbDataAdapter();
                        string sqlInsert;
                        switch (maskRec.Type)
                        {
                            case MaskRecordType.Info:
                                tableName = "mask_info";
                             sqlInsert = @"INSERT INTO mask_info (ntc_id, mask_id, freq_min, freq_max, f_mask, f_mask_type)
                                                      VALUES (?, ?, ?, ?, ?, ?)";
                                // Parameters are positional in OLE DB, so the order of P1 to P6
                                // must match the column list. The names carry no meaning.
                                adapter.InsertCommand = new OleDbCommand(sqlInsert, sqlConn);
                                adapter.InsertCommand.Parameters.Add("@P1", OleDbType.Integer).Value = maskRec.ntc_id;
                                adapter.InsertCommand.Parameters.Add("@P2", OleDbType.Integer).Value = maskRec.mask_id;
                                adapter.InsertCommand.Parameters.Add("@P3", OleDbType.Double).Value = maskRec.freq_min;
                                adapter.InsertCommand.Parameters.Add("@P4", OleDbType.Double).Value = maskRec.freq_max;
                                adapter.InsertCommand.Parameters.Add("@P5", OleDbType.VarChar).Value = maskRec.f_mask;
                                adapter.InsertCommand.Parameters.Add("@P6", OleDbType.VarChar).Value = maskRec.f_mask_type;
                                break;
                            case MaskRecordType.Lnk1:
                                tableName = "mask_lnk1";
                                sqlInsert = @"INSERT INTO mask_lnk1 
                                  (grp_id, seq_no, ntc_id, orb_id, sat_orb_id, mask_id)
                                  VALUES (?, ?, ?, ?, ?, ?)";
                                adapter.InsertCommand = new OleDbCommand(sqlInsert, sqlConn);
                                adapter.InsertCommand.Parameters.Add("@P1", OleDbType.Integer).Value = maskRec.grp_id;
                                // seq_no, orb_id and sat_orb_id are bound as SmallInt to match
                                // their short type, while the ids stay Integer.
                                adapter.InsertCommand.Parameters.Add("@P2", OleDbType.SmallInt).Value = maskRec.seq_no;
                                adapter.InsertCommand.Parameters.Add("@P3", OleDbType.Integer).Value = maskRec.ntc_id;
                                adapter.InsertCommand.Parameters.Add("@P4", OleDbType.SmallInt).Value = maskRec.orb_id;
                                if (!maskRec.sat_orb_id.HasValue)
                                    adapter.InsertCommand.Parameters.Add("@P5", OleDbType.SmallInt).Value = DBNull.Value;
                                else
                                    adapter.InsertCommand.Parameters.Add("@P5", OleDbType.SmallInt).Value = maskRec.sat_orb_id;
                                adapter.InsertCommand.Parameters.Add("@P6", OleDbType.Integer).Value = maskRec.mask_id;
                                break;
                            case MaskRecordType.Lnk2:
                                // mask_lnk2 has an extra seq_e_as column after seq_no. This shifts
                                // ntc_id to P4 and every later parameter up by one compared with
                                // mask_lnk1.
                                tableName = "mask_lnk2";
                                sqlInsert = @"INSERT INTO mask_lnk2 (grp_id, seq_no, seq_e_as, ntc_id, orb_id, sat_orb_id, mask_id)
                                                   VALUES (?, ?, ?, ?, ?, ?, ?)";
                                adapter.InsertCommand = new OleDbCommand(sqlInsert, sqlConn);
                                adapter.InsertCommand.Parameters.Add("@P1", OleDbType.Integer).Value = maskRec.grp_id;
                                adapter.InsertCommand.Parameters.Add("@P2", OleDbType.SmallInt).Value = maskRec.seq_no;
                                adapter.InsertCommand.Parameters.Add("@P3", OleDbType.SmallInt).Value = maskRec.seq_e_as;
                                adapter.InsertCommand.Parameters.Add("@P4", OleDbType.Integer).Value = maskRec.ntc_id;
                                adapter.InsertCommand.Parameters.Add("@P5", OleDbType.SmallInt).Value = maskRec.orb_id;
                                if (!maskRec.sat_orb_id.HasValue)
                                    adapter.InsertCommand.Parameters.Add("@P6", OleDbType.SmallInt).Value = DBNull.Value;
                                else
                                    adapter.InsertCommand.Parameters.Add("@P6", OleDbType.SmallInt).Value = maskRec.sat_orb_id;
                                adapter.InsertCommand.Parameters.Add("@P7", OleDbType.Integer).Value = maskRec.mask_id;
                                break;
                        }
                        // A Type outside the three cases leaves InsertCommand null, so this call
                        // throws. The catch then reports it under the last table name that was
                        // set.
                        adapter.InsertCommand.ExecuteNonQuery();
                    }
                        
                    
                }
                catch (Exception e)
                {
                    // Only the first failure is reported, because the exception ends the loop.
                    message = $"Error inserting mask records (table {tableName}) - {e.Message}.";
                }

                if (sqlConn.State != ConnectionState.Closed) sqlConn.Close();
            }


            try
            {
                using (StreamWriter outputFile = new StreamWriter(jsonFile, false))
                {
                    // Success is false whenever message holds a database error.
                    jsonReturnBack.Success = string.IsNullOrEmpty(message);
                    jsonReturnBack.Message = message;
                    string jsonString = JsonConvert.SerializeObject(jsonReturnBack, Newtonsoft.Json.Formatting.None);
                    outputFile.Write(jsonString);
                }
            }
            catch (Exception)
            {
                // This text replaces any database error in the returned string.
                message = "Error writing Json file";
            }
            return message;
        }
    }

}
