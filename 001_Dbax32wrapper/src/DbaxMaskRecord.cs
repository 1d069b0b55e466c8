/*
 * Inserts mask records into mask_info, mask_lnk1 or mask_lnk2 according to each record's Type,
 * then writes a JSON success/message result. Each record of a listed Type produces one insert over
 * a single shared connection. Lnk1 and Lnk2 link a mask through grp_id and seq_no. Lnk1Scen and
 * Lnk2Scen write to the same two tables keyed by ntc_id and scen_id. The first failing insert
 * aborts the remaining records, and the error text names the table being written.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Data;
using System.IO;

namespace Dbax32wrapper
{


    public class DbaxMaskRecord
    {
        public int ntc_id { get; set; }
        public int grp_id { get; set; }
        public int mask_id { get; set; }
        /// <summary>
        /// freq_min, freq_max, f_mask and f_mask_type are read only by Info records.
        /// </summary>
        public double freq_min { get; set; }
        public double freq_max { get; set; }
        public string f_mask { get; set; }
        public string f_mask_type { get; set; }

        /// <summary>
        /// seq_no is used by all four link kinds, seq_e_as only by Lnk2, and orb_id by every link
        /// kind.
        /// </summary>
        public Int16 seq_no { get; set; }
        public Int16 seq_e_as { get; set; }
        public Int16 orb_id { get; set; }
        /// <summary>
        /// Nullable; when it has no value, each link insert writes NULL for sat_orb_id.
        /// </summary>
        public Int16? sat_orb_id { get; set; }
        /// <summary>
        /// Selects the target table and column set in JWriteMaskTables. It is a public field rather
        /// than a property.
        /// </summary>
        public MaskRecordType Type;

        /// <summary>
        /// scen_id is read by Lnk1Scen and Lnk2Scen, and e_as_id only by Lnk2Scen.
        /// </summary>
        public Int16 scen_id { get; set; }
        public int e_as_id { get; set; }


        /// <summary>
        /// Returns the error text, which is empty only when every insert and the JSON write
        /// succeeded. Records are inserted in list order, and any already inserted stay after a
        /// failure.
        /// </summary>
        public static string JWriteMaskTables(string dbFile, string jsonFile,  
            List<DbaxMaskRecord> maskRecs)
        {
            string errorMessage = string.Empty;
            JsonQueryOut retval = new JsonQueryOut();
            // tableName is set before each command is built, so the catch names the table of the
            // failing record. It stays empty if the failure happens before the first record, for
            // example in conn.Open.
            string tableName = "";
            using (OleDbConnection conn = new OleDbConnection("Provider=Microsoft.JET.OLEDB.4.0; Data Source=" + dbFile))
            {
                try
                {
                    conn.Open();
                    foreach (DbaxMaskRecord maskRec in maskRecs)
                    {
                        //  create an insert command for each mask record and associate it with the data adapter
                        OleDbDataAdapter da = new OleDbDataAdapter();
                        string insertCmd;
                        // Each case builds a different column list; the parameter order in each
                        // case must match its own VALUES list.
                        switch (maskRec.Type)
                        {
                            case MaskRecordType.Info:
                                tableName = "mask_info";
                                insertCmd = @"INSERT INTO mask_info (ntc_id, mask_id, freq_min, freq_max, f_mask, f_mask_type)
                                                      VALUES (?, ?, ?, ?, ?, ?)";
                                da.InsertCommand = new OleDbCommand(insertCmd, conn);
                                // The @P names are labels only; OLE DB fills the ? placeholders by
                                // position.
                                da.InsertCommand.Parameters.Add("@P1", OleDbType.Integer).Value = maskRec.ntc_id;
                                da.InsertCommand.Parameters.Add("@P2", OleDbType.Integer).Value = maskRec.mask_id;
                                da.InsertCommand.Parameters.Add("@P3", OleDbType.Double).Value = maskRec.freq_min;
                                da.InsertCommand.Parameters.Add("@P4", OleDbType.Double).Value = maskRec.freq_max;
                                da.InsertCommand.Parameters.Add("@P5", OleDbType.VarChar).Value = maskRec.f_mask;
                                da.InsertCommand.Parameters.Add("@P6", OleDbType.VarChar).Value = maskRec.f_mask_type;
                                break;
                            case MaskRecordType.Lnk1:
                                tableName = "mask_lnk1";
                                insertCmd = @"INSERT INTO mask_lnk1 
                                  (grp_id, seq_no, ntc_id, orb_id, sat_orb_id, mask_id)
                                  VALUES (?, ?, ?, ?, ?, ?)";
                                da.InsertCommand = new OleDbCommand(insertCmd, conn);
                                da.InsertCommand.Parameters.Add("@P1", OleDbType.Integer).Value = maskRec.grp_id;
                                da.InsertCommand.Parameters.Add("@P2", OleDbType.SmallInt).Value = maskRec.seq_no;
                                da.InsertCommand.Parameters.Add("@P3", OleDbType.Integer).Value = maskRec.ntc_id;
                                da.InsertCommand.Parameters.Add("@P4", OleDbType.SmallInt).Value = maskRec.orb_id;
                                // Maps a missing sat_orb_id to database NULL; otherwise the Int16
                                // value is bound as SmallInt.
                                if (!maskRec.sat_orb_id.HasValue)
                                {
                                    da.InsertCommand.Parameters.Add("@P5", OleDbType.SmallInt).Value = DBNull.Value;
                                }
                                else
                                {
                                    da.InsertCommand.Parameters.Add("@P5", OleDbType.SmallInt).Value = maskRec.sat_orb_id;
                                }
                                da.InsertCommand.Parameters.Add("@P6", OleDbType.Integer).Value = maskRec.mask_id;
                                break;
                            case MaskRecordType.Lnk2:
                                tableName = "mask_lnk2";
                                // Adds seq_e_as between seq_no and ntc_id compared with mask_lnk1,
                                // so this case has seven parameters.
                                insertCmd = @"INSERT INTO mask_lnk2 (grp_id, seq_no, seq_e_as, ntc_id, orb_id, sat_orb_id, mask_id)
                                                   VALUES (?, ?, ?, ?, ?, ?, ?)";
                                da.InsertCommand = new OleDbCommand(insertCmd, conn);
                                da.InsertCommand.Parameters.Add("@P1", OleDbType.Integer).Value = maskRec.grp_id;
                                da.InsertCommand.Parameters.Add("@P2", OleDbType.SmallInt).Value = maskRec.seq_no;
                                da.InsertCommand.Parameters.Add("@P3", OleDbType.SmallInt).Value = maskRec.seq_e_as;
                                da.InsertCommand.Parameters.Add("@P4", OleDbType.Integer).Value = maskRec.ntc_id;
                                da.InsertCommand.Parameters.Add("@P5", OleDbType.SmallInt).Value = maskRec.orb_id;
                                if (!maskRec.sat_orb_id.HasValue)
                                {
                                    da.InsertCommand.Parameters.Add("@P6", OleDbType.SmallInt).Value = DBNull.Value;
                                }
                                else
                                {
                                    da.InsertCommand.Parameters.Add("@P6", OleDbType.SmallInt).Value = maskRec.sat_orb_id;
                                }
                                da.InsertCommand.Parameters.Add("@P7", OleDbType.Integer).Value = maskRec.mask_id;
                                break;
                            case MaskRecordType.Lnk1Scen:
                                tableName = "mask_lnk1";
                                // Writes to mask_lnk1 like the Lnk1 case but supplies ntc_id and
                                // scen_id instead of grp_id, so the two kinds fill different key
                                // columns of the same table.
                                insertCmd = @"INSERT INTO mask_lnk1 (ntc_id, scen_id, seq_no, orb_id, sat_orb_id, mask_id)
                                                   VALUES (?, ?, ?, ?, ?, ?)";
                                da.InsertCommand = new OleDbCommand(insertCmd, conn);
                                da.InsertCommand.Parameters.Add("@P1", OleDbType.Integer).Value = maskRec.ntc_id;
                                da.InsertCommand.Parameters.Add("@P2", OleDbType.SmallInt).Value = maskRec.scen_id;
                                da.InsertCommand.Parameters.Add("@P3", OleDbType.SmallInt).Value = maskRec.seq_no;
                                da.InsertCommand.Parameters.Add("@P4", OleDbType.SmallInt).Value = maskRec.orb_id;
                                if (!maskRec.sat_orb_id.HasValue)
                                {
                                    da.InsertCommand.Parameters.Add("@P5", OleDbType.Integer).Value = DBNull.Value;
                                }
                                else
                                {
                                    // Here sat_orb_id is widened to int and bound as Integer,
                                    // whereas Lnk1 and Lnk2 bind it as SmallInt.
                                    da.InsertCommand.Parameters.Add("@P5", OleDbType.Integer).Value = (int)maskRec.sat_orb_id.Value;
                                }
                                da.InsertCommand.Parameters.Add("@P6", OleDbType.Integer).Value = maskRec.mask_id;
                                break;
                            case MaskRecordType.Lnk2Scen:
                                tableName = "mask_lnk2";
                                // Uses e_as_id in place of the grp_id and seq_e_as columns written
                                // by the Lnk2 case.
                                insertCmd = @"INSERT INTO mask_lnk2 (ntc_id, scen_id, seq_no, e_as_id, orb_id, sat_orb_id, mask_id)
                                                   VALUES (?, ?, ?, ?, ?, ?, ?)";
                                da.InsertCommand = new OleDbCommand(insertCmd, conn);
                                da.InsertCommand.Parameters.Add("@P1", OleDbType.Integer).Value = maskRec.ntc_id;
                                da.InsertCommand.Parameters.Add("@P2", OleDbType.SmallInt).Value = maskRec.scen_id;
                                da.InsertCommand.Parameters.Add("@P3", OleDbType.SmallInt).Value = maskRec.seq_no;
                                da.InsertCommand.Parameters.Add("@P4", OleDbType.Integer).Value = maskRec.e_as_id;
                                da.InsertCommand.Parameters.Add("@P5", OleDbType.SmallInt).Value = maskRec.orb_id;
                                if (!maskRec.sat_orb_id.HasValue)
                                {
                                    da.InsertCommand.Parameters.Add("@P6", OleDbType.Integer).Value = DBNull.Value;
                                }
                                else
                                {
                                    da.InsertCommand.Parameters.Add("@P6", OleDbType.Integer).Value = (int)maskRec.sat_orb_id.Value;
                                }
                                da.InsertCommand.Parameters.Add("@P7", OleDbType.Integer).Value = maskRec.mask_id;
                                break;
                        }
                        // Executes the one command the switch built for this record.
                        da.InsertCommand.ExecuteNonQuery();
                    }
                }
                catch (Exception ex)
                {
                    // One catch covers all records, so the first failure skips every record after
                    // it.
                    errorMessage = "Error inserting mask records (table " + tableName + ") - " + ex.Message + ".";
                }

                if (conn.State != ConnectionState.Closed)
                {
                    conn.Close();
                }
            }
            // write result
            try
            {
                // Passing false overwrites an existing result file; Success is true only when
                // errorMessage is empty.
                using (StreamWriter output = new StreamWriter(jsonFile, false))
                {
                    retval.Success = string.IsNullOrEmpty(errorMessage);
                    retval.Message = errorMessage;
                    var serializedResult = JsonConvert.SerializeObject(retval, Formatting.None);
                    output.Write(serializedResult);
                }
            }
            catch (Exception ex)
            {
                // A failed JSON write replaces any earlier database error text in the returned
                // string.
                errorMessage = "Error writing Json file";
            }
            return errorMessage;
        }        
    }

}
