using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.IO;
using Newtonsoft.Json;

namespace Dbax32wrapper
{
    /// <summary>
    /// Static helpers that run SQL against Access files through the Jet 4.0 OLE DB provider. That
    /// provider is only available to 32-bit processes.
    /// </summary>
    class Dbax32
    {
        /// <summary>Method to query a database and return an IEnumerable data rows for reading SQL query</summary>
        public static IEnumerable<DataRow> QueryDB_IENumerable(Func<object[], string> func, OleDbConnection DB, params object[] arg)
        {
            // All rows are loaded into this table before returning, so only the iteration is
            // deferred, not the database read.
            DataTable dt = new DataTable();
        
            // The delegate builds the final SQL text from arg. Nothing is bound as a parameter.
            string directQ = func(arg);
            // The caller owns DB. Fill opens a closed connection and leaves it in the state it
            // found it. Exceptions from func or Fill reach the caller.
            using (OleDbDataAdapter adapter = new OleDbDataAdapter(directQ, DB))
            { adapter.Fill(dt); }       

            //always return IEumerable to lazy process data.
            return dt.AsEnumerable();
        }

        /// <summary> Method to query a database with a SQL query,
        /// write the status to a Json file and the rows read to an xml file beside it.</summary>
        /// <returns>Error message if anything wrong in the finding. An empty string meaning everything OK</returns>
        public static string JQueryFile_IENumerable(string strSql, string FileName, string jsonFile)
        {
            // Rows go to jsonFile + ".xml" and status goes to jsonFile. For example, "out.json"
            // also produces "out.json.xml".
            JsonQueryOut result = new JsonQueryOut();
            DataSet ds1 = new DataSet();
            // Stays null if Open fails. The dataset then has no tables and the XML is still
            // written.
            DataTable dt = null;
            string errorMessage = string.Empty;
            string connectString = "Provider=Microsoft.JET.OLEDB.4.0; Data Source=" + FileName;
            using (OleDbConnection conn = new OleDbConnection(connectString))
            {
                try
                {
                    conn.Open();
                    dt = new DataTable();
                    // The table is added to ds1 before Fill, so whatever Fill loaded before a
                    // failure is still written out.
                    ds1.Tables.Add(dt);
                    using (OleDbDataAdapter adapter = new OleDbDataAdapter(strSql, conn))
                    {
                        adapter.Fill(dt);
                    }
                }
                catch (Exception ex)
                {
                    // Only the message is kept. The XML and JSON below are written whether or not
                    // the query failed.
                    errorMessage = ex.Message;
                }
                conn.Close();
            }

            try
            {
                // WriteSchema keeps column types, so readers can rebuild the table. This file is
                // written before the JSON status.
                ds1.WriteXml(jsonFile + ".xml", XmlWriteMode.WriteSchema);
                using (StreamWriter sw = new StreamWriter(jsonFile, false))
                {
                    // Success is true exactly when no error message was captured.
                    result.Success = string.IsNullOrEmpty(errorMessage);
                    result.Message = errorMessage;
                    string jsonStr = JsonConvert.SerializeObject(result, Formatting.None);
                    sw.Write(jsonStr);
                }
            }
            catch (Exception e)
            {
                // This replaces any query error in the return value. In this case the status file
                // may be missing or incomplete.
                errorMessage = "Error writing Json file";
            }
            return errorMessage;
        }

        /// <summary>Method to execute a SQL command on a database and write the status to the json file.
        /// There is <b>NO</b> parameter in th SQL string. A direct write-access to the database
        /// is necessary to this method </summary>
        /// <param name="strSql">SQL string with complete SQL parameter</param>
        /// <param name="FileName">Connection to DPA file database</param>
        /// <param name="jsonFile">Output file</param>
        /// <returns> An empty string meaning everything OK. Update error message if anything wrong in the finding.</returns>
        public static string JQueryFile_NonQueryNoParam(string strSql, string FileName, string jsonFile)
        {
            // strSql is executed verbatim. The number of affected rows is not checked, so zero
            // rows still counts as success.
            string errorMessage = string.Empty;
            JsonQueryOut result = new JsonQueryOut();
            string connectString = "Provider=Microsoft.JET.OLEDB.4.0; Data Source=" + FileName;
            using (OleDbConnection conn = new OleDbConnection(connectString))
            {
                try
                {
                    conn.Open();
                    OleDbCommand cmd = new OleDbCommand(strSql, conn);
                    cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    errorMessage = ex.Message;
                }
                // Close runs only if Open got far enough to change the state.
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
                // The returned text no longer carries the database error once the status write
                // fails.
                errorMessage = "Error writing Json file";
            }

            return errorMessage;
        }

        /// <summary>Method to execute a SQL command on a database and write the status to the json file.
        /// There <b>IS</b> parameter in th SQL string. A direct write-access to the database
        /// is necessary to this method </summary>
        /// <param name="strSql">SQL string with complete SQL parameter</param>
        /// <param name="FileName">Connection to DPA file database</param>
        /// <param name="jsonFile">Output file</param>
        /// <returns>Empty error string at Correct processing or 
        /// an updated error message if anything wrong in the finding.</returns>
        public static string JQueryFile_NonQueryParam(string strSql, string FileName, string jsonFile)
        {
            // Same steps as JQueryFile_NonQueryNoParam. No parameters are attached to cmd, so any
            // values must already be inside strSql.
            string errorMessage = string.Empty;
            JsonQueryOut result = new JsonQueryOut();
            string connectString = "Provider=Microsoft.JET.OLEDB.4.0; Data Source=" + FileName;
            using (OleDbConnection conn = new OleDbConnection(connectString))
            {
                try
                {
                    conn.Open();
                    OleDbCommand cmd = new OleDbCommand(strSql, conn);
                    cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    errorMessage = ex.Message;
                }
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

        /// <summary>Method to query a database and passed out message string to indicate if it has an error or not.
        /// This method is designed for query-orientated method.
        /// There is no writable attempt to the backend ACCESS database for all this functions.</summary>
        /// <param name="func">Delegate to attach the SQL query string</param>
        /// <param name="FileName">Database file including the filename and extension.e.g.' "c:\\dpa\\test\\user.mdb"'</param>
        /// <param name="message">Error message on returns. Empty when everything OK.</param> 
        /// <param name="arg">Arguments passed to the delegate</param> 
        /// <returns>Data rows read. NULL at error cases</returns>
        public static IEnumerable<DataRow> QueryFile_IENumerable(Func<object[], string> func, string FileName, out string message, params object[] arg)
        {
            // Stays null on any failure, so callers must check for null or a non-empty message
            // before iterating.
            IEnumerable<DataRow> dr = null;

            message = string.Empty;
            string connectString = "Provider=Microsoft.JET.OLEDB.4.0; Data Source=" + FileName;
            using (OleDbConnection conn = new OleDbConnection(connectString))
            {
                try
                {
                    conn.Open();
                    DataTable dt = new DataTable();

                    string directQ = func(arg);
                    using (OleDbDataAdapter adapter = new OleDbDataAdapter(directQ, conn))
                    { adapter.Fill(dt); }

                    //always return IEumerable to lazy process data.
                    dr = dt.AsEnumerable();

                }
                catch (Exception ex)
                {
                    // Any failure in Open, func or Fill ends up here. The exception is not thrown
                    // to the caller.
                    message = ex.Message;
                }
                conn.Close();
            }
            return dr;
        }
        
        /// <summary>Given a database query delegate and argument,
        /// return a fully loaded data table whose schema is compatible with the query specified. </summary>
        /// <param name="func">Delegate to attach the SQL query string</param>
        /// <param name="FileName">Databasefile. NOT a Json file</param>
        /// <param name="arg"></param>
        /// <returns>Fully read data table</returns>
        public static DataTable QueryFile_DataTable(Func<object[], string> func, string FileName, params object[] arg)
        {
            // Unlike QueryFile_IENumerable, this has no catch. Open, func and Fill errors reach
            // the caller, and the using block still disposes the connection.
            DataTable dt = new DataTable();

            string connectString = "Provider=Microsoft.JET.OLEDB.4.0; Data Source=" + FileName;
            using (OleDbConnection conn = new OleDbConnection(connectString))
            {
                conn.Open();
                string directQ = func(arg);
                using (OleDbDataAdapter adapter = new OleDbDataAdapter(directQ, conn))
                { adapter.Fill(dt); }
                conn.Close();
            }

            return dt;
        }

        /// <summary>Given a database query delegate, argument, and output table,
        /// fill the output table with the rows of the query specified. </summary>
        /// <param name="func">Delegate to attach the SQL query string</param>
        /// <param name="FileName">Databasefile. NOT a Json file</param>
        /// <param name="dtemp">Data table to be filled</param>
        /// <param name="arg"></param>
        public static void QueryFile_DataSet(Func<object[], string> func, string FileName, DataTable dtemp, params object[] arg)
        {
            // Rows are appended to the caller's dtemp, and existing rows are kept. If dtemp has a
            // primary key, Fill refreshes rows with matching keys instead of duplicating them.
            // Missing columns are added.
            string connectString = "Provider=Microsoft.JET.OLEDB.4.0; Data Source=" + FileName;
            using (OleDbConnection conn = new OleDbConnection(connectString))
            {
                conn.Open();
                string directQ = func(arg);
                OleDbDataAdapter adapter = new OleDbDataAdapter(directQ, conn);
                adapter.Fill(dtemp);

                conn.Close();
            }
        }
    }
}
