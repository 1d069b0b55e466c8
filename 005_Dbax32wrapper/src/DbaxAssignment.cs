/*
 * Copies a list of predefined assignments into an Access database through the Jet OLE DB provider
 * and reports the outcome in a JSON file. For every assignment, four rows go out in a fixed order
 * on one open connection: grp, then freq, then srv_cls, then e_as_stn. The first failing insert
 * stops the whole loop, and because no transaction is opened, rows already written stay in the
 * database. The error text, or an empty string, is both written to the JSON file and returned to
 * the caller.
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
    /// One flat record carrying the columns of all four tables. Property names match the columns
    /// they feed, but the binding is written by hand, so a new column needs both a property and a
    /// matching parameter in the right statement.
    /// </summary>
    public class DbaxAssignment
    {
        public int grp_id { get; set; }
        public int ntc_id { get; set; }
        public string beam_name { get; set; }
        public string emi_rcp { get; set; }
        public int seq_no { get; set; }
        public DateTime d_prot_eff { get; set; }
        public string fdg_reg { get; set; }
        public string freq_sym { get; set; }
        public double freq_mhz { get; set; }
        public double freq_assgn { get; set; }
        public double freq_min { get; set; }
        public double freq_max { get; set; }
        public int bdwdth { get; set; }
        /// <summary>
        /// d_rcv is written only to the grp row.
        /// </summary>
        public DateTime d_rcv { get; set; }
        public string stn_cls { get; set; }
        public string nat_srv { get; set; }
        public int e_as_id { get; set; }
        public string stn_name { get; set; }
        public string stn_type { get; set; }

        /// <summary>
        /// Returns an empty string on success or an error message, and that same text decides
        /// Success in the JSON file. dbFile is appended directly to the connection string. jsonFile
        /// is overwritten on every call, even after a database failure.
        /// </summary>
        public static string JWritePredefinedAssignments(string dbFile, string jsonFile, List<DbaxAssignment> assgns)
        {
            var message = string.Empty;
            var jsonReturnBack = new JsonQueryOut();
            // The using block disposes the connection on every exit path. The explicit Close
            // further down ends it before the JSON step.
            using (var sqlConn = new OleDbConnection("Provider=Microsoft.JET.OLEDB.4.0; Data Source=" + dbFile))
            {
                try
                {
                    // An Open failure, such as a missing file or no 32-bit Jet provider, lands in
                    // the outer catch and skips every insert.
                    sqlConn.Open();
                    foreach (var assgn in assgns)
                    {
                        //Group
                        try
                        {
                            // OLE DB binds ? placeholders by position, not by name. The
                            // Parameters.Add calls must follow the column order in the statement,
                            // and the @ names are only labels.
                            using (var adapter = new OleDbDataAdapter())
                            {
                                var sqlInsert = @"INSERT INTO grp (grp_id, ntc_id, beam_name, emi_rcp, d_rcv, d_prot_eff, fdg_reg, freq_min, freq_max, bdwdth) 
                                               VALUES     (?     , ?     , ?        , ?      , ?    , ?         , ?      , ?       , ?       , ?)";

                                adapter.InsertCommand = new OleDbCommand(sqlInsert, sqlConn);
                                adapter.InsertCommand.Parameters.Add("@grp_id", OleDbType.Integer).Value = assgn.grp_id;
                                adapter.InsertCommand.Parameters.Add("@ntc_id", OleDbType.Integer).Value = assgn.ntc_id;
                                adapter.InsertCommand.Parameters.Add("@beam_name", OleDbType.VarChar).Value = assgn.beam_name;
                                adapter.InsertCommand.Parameters.Add("@emi_rcp", OleDbType.VarChar).Value = assgn.emi_rcp;
                                adapter.InsertCommand.Parameters.Add("@d_rcv", OleDbType.Date).Value = assgn.d_rcv;
                                adapter.InsertCommand.Parameters.Add("@d_prot_eff", OleDbType.Date).Value = assgn.d_prot_eff;
                                // An empty or null fdg_reg is stored as database NULL rather than
                                // as an empty string. In the freq row below, the same column is
                                // always NULL.
                                if (string.IsNullOrEmpty(assgn.fdg_reg))
                                    adapter.InsertCommand.Parameters.Add("@fdg_reg", OleDbType.VarChar).Value = DBNull.Value;
                                else
                                    adapter.InsertCommand.Parameters.Add("@fdg_reg", OleDbType.VarChar).Value = assgn.fdg_reg;
                                adapter.InsertCommand.Parameters.Add("@freq_min", OleDbType.Double).Value = assgn.freq_min;
                                adapter.InsertCommand.Parameters.Add("@freq_max", OleDbType.Double).Value = assgn.freq_max;
                                adapter.InsertCommand.Parameters.Add("@bdwdth", OleDbType.Integer).Value = assgn.bdwdth;
                                adapter.InsertCommand.ExecuteNonQuery();
                            }
                        } catch (Exception e)
                        {
                            // break leaves the foreach. When a grp row fails, none of its child
                            // rows are written, and neither is any later assignment.
                            message = $"Error inserting group record - {e.Message}.";
                            break;
                        }

                        //Frequency
                        try
                        {
                            using (var adapter = new OleDbDataAdapter())
                            {
                                var sqlInsert = @"INSERT INTO freq(grp_id, ntc_id, beam_name, emi_rcp, seq_no, d_prot_eff, fdg_reg, freq_sym, freq_mhz, freq_assgn, freq_min, freq_max, bdwdth) 
                                                    VALUES(?,    ?,    ?,       ?,     ?,    ?,        ?,     ?,      ?,      ?,       ?,      ?,    ?)";

                                adapter.InsertCommand = new OleDbCommand(sqlInsert, sqlConn);
                                adapter.InsertCommand.Parameters.Add("@grp_id", OleDbType.Integer).Value = assgn.grp_id;
                                adapter.InsertCommand.Parameters.Add("@ntc_id", OleDbType.Integer).Value = assgn.ntc_id;
                                adapter.InsertCommand.Parameters.Add("@beam_name", OleDbType.VarChar).Value = assgn.beam_name;
                                adapter.InsertCommand.Parameters.Add("@emi_rcp", OleDbType.VarChar).Value = assgn.emi_rcp;
                                // seq_no is written as the constant 1 for the freq, srv_cls and
                                // e_as_stn rows rather than taken from the assignment, so each
                                // group gets exactly one child row per table.
                                adapter.InsertCommand.Parameters.Add("@seq_no", OleDbType.Integer).Value = 1;
                                adapter.InsertCommand.Parameters.Add("@d_prot_eff", OleDbType.Date).Value = assgn.d_prot_eff;
                                adapter.InsertCommand.Parameters.Add("@fdg_reg", OleDbType.VarChar).Value = DBNull.Value;
                                adapter.InsertCommand.Parameters.Add("@freq_sym", OleDbType.VarChar).Value = assgn.freq_sym;
                                adapter.InsertCommand.Parameters.Add("@freq_mhz", OleDbType.Double).Value = assgn.freq_mhz;
                                adapter.InsertCommand.Parameters.Add("@freq_assgn", OleDbType.Double).Value = assgn.freq_assgn;
                                adapter.InsertCommand.Parameters.Add("@freq_min", OleDbType.Double).Value = assgn.freq_min;
                                adapter.InsertCommand.Parameters.Add("@freq_max", OleDbType.Double).Value = assgn.freq_max;
                                adapter.InsertCommand.Parameters.Add("@bdwdth", OleDbType.Integer).Value = assgn.bdwdth;
                                adapter.InsertCommand.ExecuteNonQuery();
                            }
                        }
                        catch (Exception e)
                        {
                            // A failure here leaves this assignment's grp row in place without a
                            // freq row, because earlier inserts are not rolled back.
                            message = $"Error inserting freq table record - {e.Message}.";
                            break;
                        }

                        //Satellite class
                        try
                        {
                            using (var adapter = new OleDbDataAdapter())
                            {
                                var sqlInsert = @"INSERT INTO srv_cls (grp_id, seq_no, stn_cls, nat_srv) 
                                                       VALUES (?,    ?,    ?,     ?)";

                                adapter.InsertCommand = new OleDbCommand(sqlInsert, sqlConn);
                                // srv_cls and e_as_stn rows are keyed by grp_id plus seq_no only,
                                // with no ntc_id column.
                                adapter.InsertCommand.Parameters.Add("@grp_id", OleDbType.Integer).Value = assgn.grp_id;
                                adapter.InsertCommand.Parameters.Add("@seq_no", OleDbType.Integer).Value = 1;
                                adapter.InsertCommand.Parameters.Add("@stn_cls", OleDbType.VarChar).Value = assgn.stn_cls;
                                adapter.InsertCommand.Parameters.Add("@nat_srv", OleDbType.VarChar).Value = assgn.nat_srv;
                                adapter.InsertCommand.ExecuteNonQuery();
                            }
                        }
                        catch (Exception e)
                        {
                            message = $"Error inserting class table record - {e.Message}.";
                            break;
                        }

                        //Associated earth station
                        try
                        {
                            using (var adapter = new OleDbDataAdapter())
                            {
                                var sqlInsert = @"INSERT INTO e_as_stn (grp_id, seq_no, e_as_id, stn_name, stn_type)
                                                        VALUES (?,    ?,    ?,     ?,      ?)";

                                adapter.InsertCommand = new OleDbCommand(sqlInsert, sqlConn);
                                adapter.InsertCommand.Parameters.Add("@grp_id", OleDbType.Integer).Value = assgn.grp_id;
                                adapter.InsertCommand.Parameters.Add("@seq_no", OleDbType.Integer).Value = 1;
                                adapter.InsertCommand.Parameters.Add("@e_as_id", OleDbType.Integer).Value = assgn.e_as_id;
                                adapter.InsertCommand.Parameters.Add("@stn_name", OleDbType.VarChar).Value = assgn.stn_name;
                                adapter.InsertCommand.Parameters.Add("@stn_type", OleDbType.VarChar).Value = assgn.stn_type;
                                adapter.InsertCommand.ExecuteNonQuery();
                            }
                        }
                        catch (Exception e)
                        {
                            // This is the last of the four inserts. Getting past this block means
                            // the assignment is fully written and the loop moves on.
                            message = $"Error inserting associated earth station record - {e.Message}.";
                            break;
                        }
                    }
                }
                catch (Exception exe)
                {
                    // Reached only by exceptions thrown outside the per-table catches, chiefly a
                    // failed Open. The inner catches break out of the loop instead of rethrowing.
                    message = $"Error inserting records - {exe.Message}.";
                }

                if (sqlConn.State != ConnectionState.Closed) sqlConn.Close();
            }


            try
            {
                using (StreamWriter outputFile = new StreamWriter(jsonFile, false))
                {
                    // Success depends solely on message being empty, so any caught database error
                    // yields false, with the error text beside it.
                    jsonReturnBack.Success = string.IsNullOrEmpty(message);
                    jsonReturnBack.Message = message;
                    string jsonString = JsonConvert.SerializeObject(jsonReturnBack, Newtonsoft.Json.Formatting.None);
                    outputFile.Write(jsonString);
                }
            }
            catch (Exception)
            {
                // A failure writing the JSON replaces any database error in the return value. The
                // caller then sees only this text, and the JSON file may be missing or partial.
                message = "Error writing Json file";
            }
            return message;
        }
    }
}
