/*
 * Writes a list of assignments into a Jet database file and reports the outcome as JSON. For each
 * assignment, JWritePredefinedAssignments inserts one row each into grp, freq, srv_cls and
 * e_as_stn, in that order, over one open connection. It stops the whole loop at the first failed
 * insert. No transaction wraps the inserts, so rows written before a failure remain. The error
 * text is empty on success; it is serialized with a success flag into the output file and also
 * returned to the caller.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Data;
using System.IO;

namespace Dbax32wrapper
{
    /// <summary>
    /// Class for creating pre-defined satellite assignment
    /// </summary>
    public class DbaxAssignment
    {
        /// <summary>
        /// Each property feeds one or more of the four inserts. grp_id goes into every table.
        /// ntc_id, beam_name, emi_rcp, d_prot_eff, freq_min, freq_max and bdwdth are written to
        /// both grp and freq.
        /// </summary>
        public int grp_id { get; set; }
        public int ntc_id { get; set; }
        public string beam_name { get; set; }
        public string emi_rcp { get; set; }
        public Int32 seq_no { get; set; }
        public DateTime d_prot_eff { get; set; }
        public string fdg_reg { get; set; }
        public string freq_sym { get; set; }
        public double freq_mhz { get; set; }
        public double freq_assgn { get; set; }
        public double freq_min { get; set; }
        public double freq_max { get; set; }
        public Int32 bdwdth { get; set; }
        public DateTime d_rcv { get; set; }
        public string stn_cls { get; set; }
        public string nat_srv { get; set; }
        public int e_as_id { get; set; }
        public string stn_name { get; set; }
        public string stn_type { get; set; }

        /// <summary>
        /// Returns the error text, which is empty only when every insert and the JSON write
        /// succeeded. An empty list just opens and closes the connection and writes a success
        /// result. dbFile is concatenated into the connection string as the data source.
        /// </summary>
        public static string JWritePredefinedAssignments(string dbFile, string jsonFile,   
            List<DbaxAssignment> assgns)
        {
            // errorMessage is the single status carrier: each catch overwrites it, and whether it
            // is empty later decides Success.
            string errorMessage = string.Empty;
            JsonQueryOut retval = new JsonQueryOut();
            // One connection serves every insert for every assignment; the using disposes it when
            // the block exits.
            using (OleDbConnection conn = new OleDbConnection("Provider=Microsoft.JET.OLEDB.4.0; Data Source=" + dbFile))
           {
                try
                {
                    conn.Open();
                    // Each assignment passes through the four inserts in sequence. A break from
                    // any inner catch leaves this foreach, so later assignments are not written at
                    // all.
                    foreach (var assgn in assgns)
                    {
                        // inset into grp table
                        // create an insert command and associate it with the data adapter
                        try
                        {
                            using (OleDbDataAdapter da = new OleDbDataAdapter())
                            {
                                // OLE DB binds ? placeholders by position, not by the parameter
                                // names. The Parameters.Add calls below must therefore stay in the
                                // same order as the column list.
                                string insertCmd = @"INSERT INTO grp (grp_id, ntc_id, beam_name, emi_rcp, d_rcv, d_prot_eff, fdg_reg, freq_min, freq_max, bdwdth) 
                                               VALUES     (?     , ?     , ?        , ?      , ?    , ?         , ?      , ?       , ?       , ?)";
                                da.InsertCommand = new OleDbCommand(insertCmd, conn);
                                da.InsertCommand.Parameters.Add("@grp_id", OleDbType.Integer).Value = assgn.grp_id;
                                da.InsertCommand.Parameters.Add("@ntc_id", OleDbType.Integer).Value = assgn.ntc_id;
                                da.InsertCommand.Parameters.Add("@beam_name", OleDbType.VarChar).Value = assgn.beam_name;
                                da.InsertCommand.Parameters.Add("@emi_rcp", OleDbType.VarChar).Value = assgn.emi_rcp;
                                da.InsertCommand.Parameters.Add("@d_rcv", OleDbType.Date).Value = assgn.d_rcv;
                                da.InsertCommand.Parameters.Add("@d_prot_eff", OleDbType.Date).Value = assgn.d_prot_eff;
                                // A null or empty fdg_reg is stored as database NULL rather than
                                // as an empty string.
                                if (string.IsNullOrEmpty(assgn.fdg_reg))
                                {
                                    da.InsertCommand.Parameters.Add("@fdg_reg", OleDbType.VarChar).Value = DBNull.Value;
                                }
                                else
                                {
                                    da.InsertCommand.Parameters.Add("@fdg_reg", OleDbType.VarChar).Value = assgn.fdg_reg;
                                }
                                da.InsertCommand.Parameters.Add("@freq_min", OleDbType.Double).Value = assgn.freq_min;
                                da.InsertCommand.Parameters.Add("@freq_max", OleDbType.Double).Value = assgn.freq_max;
                                da.InsertCommand.Parameters.Add("@bdwdth", OleDbType.Integer).Value = assgn.bdwdth;
                                da.InsertCommand.ExecuteNonQuery();
                            }
                        }
                        catch (Exception ex)
                        {
                            // The break ends the loop over all assignments. The grp rows already
                            // written for this assignment and all earlier ones stay in the
                            // database.
                            errorMessage = "Error inserting group record - " + ex.Message + ".";
                            break;
                        }

                        // insert into freq table
                        try
                        {
                            using (OleDbDataAdapter da = new OleDbDataAdapter())
                            {
                                // Unlike grp, this row has no d_rcv and adds freq_sym, freq_mhz
                                // and freq_assgn. It also fixes seq_no at 1 and fdg_reg at NULL,
                                // whatever the assignment holds.
                                string insertCmd = @"INSERT INTO freq(grp_id, ntc_id, beam_name, emi_rcp, seq_no, d_prot_eff, fdg_reg, freq_sym, freq_mhz, freq_assgn, freq_min, freq_max, bdwdth) 
                                                    VALUES(?,    ?,    ?,       ?,     ?,    ?,        ?,     ?,      ?,      ?,       ?,      ?,    ?)";
                                da.InsertCommand = new OleDbCommand(insertCmd, conn);
                                da.InsertCommand.Parameters.Add("@grp_id", OleDbType.Integer).Value = assgn.grp_id;
                                da.InsertCommand.Parameters.Add("@ntc_id", OleDbType.Integer).Value = assgn.ntc_id;
                                da.InsertCommand.Parameters.Add("@beam_name", OleDbType.VarChar).Value = assgn.beam_name;
                                da.InsertCommand.Parameters.Add("@emi_rcp", OleDbType.VarChar).Value = assgn.emi_rcp;
                                da.InsertCommand.Parameters.Add("@seq_no", OleDbType.Integer).Value = 1;
                                da.InsertCommand.Parameters.Add("@d_prot_eff", OleDbType.Date).Value = assgn.d_prot_eff;
                                da.InsertCommand.Parameters.Add("@fdg_reg", OleDbType.VarChar).Value = DBNull.Value;
                                da.InsertCommand.Parameters.Add("@freq_sym", OleDbType.VarChar).Value = assgn.freq_sym;
                                da.InsertCommand.Parameters.Add("@freq_mhz", OleDbType.Double).Value = assgn.freq_mhz;
                                da.InsertCommand.Parameters.Add("@freq_assgn", OleDbType.Double).Value = assgn.freq_assgn;
                                da.InsertCommand.Parameters.Add("@freq_min", OleDbType.Double).Value = assgn.freq_min;
                                da.InsertCommand.Parameters.Add("@freq_max", OleDbType.Double).Value = assgn.freq_max;
                                da.InsertCommand.Parameters.Add("@bdwdth", OleDbType.Integer).Value = assgn.bdwdth;
                                da.InsertCommand.ExecuteNonQuery();
                            }
                        }
                        catch (Exception ex)
                        {
                            // Reaching here leaves a grp row for this assignment with no matching
                            // freq row, because the loop exits.
                            errorMessage = "Error inserting freq table record - " + ex.Message + ".";
                            break;
                        }

                        // insert into srv_cls table
                        try
                        {
                            using (OleDbDataAdapter da = new OleDbDataAdapter())
                            {
                                // The class row is linked to its group only through grp_id and the
                                // constant seq_no 1 used in freq.
                                string insertCmd = @"INSERT INTO srv_cls (grp_id, seq_no, stn_cls, nat_srv) 
                                                       VALUES (?,    ?,    ?,     ?)";
                                da.InsertCommand = new OleDbCommand(insertCmd, conn);
                                da.InsertCommand.Parameters.Add("@grp_id", OleDbType.Integer).Value = assgn.grp_id;
                                da.InsertCommand.Parameters.Add("@seq_no", OleDbType.Integer).Value = 1;
                                da.InsertCommand.Parameters.Add("@stn_cls", OleDbType.VarChar).Value = assgn.stn_cls;
                                da.InsertCommand.Parameters.Add("@nat_srv", OleDbType.VarChar).Value = assgn.nat_srv;
                                da.InsertCommand.ExecuteNonQuery();
                            }
                        }
                        catch (Exception ex)
                        {
                            // Same early exit as the earlier catches: grp and freq rows for this
                            // assignment remain.
                            errorMessage = "Error inserting class table record - " + ex.Message + ".";
                            break;
                        }

                        // insert into e_as_stn table
                        try
                        {
                            using (OleDbDataAdapter da = new OleDbDataAdapter())
                            {
                                // The earth-station row uses the same grp_id and seq_no 1 link as
                                // srv_cls, with e_as_id, stn_name and stn_type taken from the
                                // assignment.
                                string insertCmd = @"INSERT INTO e_as_stn (grp_id, seq_no, e_as_id, stn_name, stn_type)
                                                        VALUES (?,    ?,    ?,     ?,      ?)";
                                da.InsertCommand = new OleDbCommand(insertCmd, conn);
                                da.InsertCommand.Parameters.Add("@grp_id", OleDbType.Integer).Value = assgn.grp_id;
                                da.InsertCommand.Parameters.Add("@seq_no", OleDbType.Integer).Value = 1;
                                da.InsertCommand.Parameters.Add("@e_as_id", OleDbType.Integer).Value = assgn.e_as_id;
                                da.InsertCommand.Parameters.Add("@stn_name", OleDbType.VarChar).Value = assgn.stn_name;
                                da.InsertCommand.Parameters.Add("@stn_type", OleDbType.VarChar).Value = assgn.stn_type;
                                da.InsertCommand.ExecuteNonQuery();
                            }
                        }
                        catch (Exception ex)
                        {
                            // Reaching here leaves the first three tables filled for this
                            // assignment, with no earth-station row.
                            errorMessage = "Error inserting associated earth station record - " + ex.Message + ".";
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Reached only for failures outside the per-table try blocks, such as
                    // conn.Open throwing.
                    errorMessage = "Error inserting records - " + ex.Message + ".";
                }

                // Runs both on success and after any caught error, before the using disposes the
                // connection.
                if (conn.State != ConnectionState.Closed)
                {
                    conn.Close();
                }
            }
            // write result
            try
            {
                // Passing false overwrites an existing result file instead of appending to it.
                using (StreamWriter output = new StreamWriter(jsonFile, false))
                {
                    // Success is true only when no step recorded an error text.
                    retval.Success = string.IsNullOrEmpty(errorMessage);
                    retval.Message = errorMessage;
                    var serializedResult = JsonConvert.SerializeObject(retval, Formatting.None);
                    output.Write(serializedResult);
                }
            }
            catch (Exception ex)
            {
                // A failed JSON write replaces any earlier database error text, so the caller sees
                // only this message.
                errorMessage = "Error writing Json file";
            }
            return errorMessage;
        }
    }
}
