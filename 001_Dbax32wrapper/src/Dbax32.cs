/*
 * Runs SQL against a Jet 4.0 database file through OLE DB, either returning rows to the caller or,
 * for the JQueryFile methods, writing a JSON status file with Success and Message. The methods
 * that take a file path open their own connection from it and close it before returning. The
 * methods that take a Func build the SQL by calling it with the params array, so the query text is
 * wholly up to the caller. The JQueryFile methods catch database errors into a message, write the
 * status file afterwards, and return that same message, which is empty on success.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.IO;

using Newtonsoft.Json;

namespace Dbax32wrapper
{
    internal class Dbax32
    {
        /// <summary>
        /// Uses a connection the caller owns: DataAdapter.Fill opens it if it is closed and closes
        /// it again afterwards, and leaves an open connection open. Exceptions from func or Fill
        /// reach the caller.
        /// </summary>
        public static IEnumerable<DataRow> QueryDB_IENumerable(Func<object[], string> func, OleDbConnection DB, params object[] arg)
        {
            DataTable dt = new DataTable();
            using (OleDbDataAdapter dataAdapter = new OleDbDataAdapter(func(arg), DB))
            {
                dataAdapter.Fill(dt);
            }
            return dt.AsEnumerable();
        }

        public static string JQueryFile_IENumerable(string strSql, string FileName, string jsonFile)
        {
            JsonQueryOut outStream = new JsonQueryOut();
            DataSet ds = new DataSet();
            DataTable dt = null;
            string message = string.Empty;
            using (OleDbConnection DB = new OleDbConnection(@"Provider=Microsoft.JET.OLEDB.4.0; Data Source=" + FileName))
            {
                try {
                    DB.Open(); 
                    dt = new DataTable();
                    // The table joins the DataSet so that WriteXml below writes the query result
                    // with its schema; if Open fails, no table is added.
                    ds.Tables.Add(dt);
                    using (OleDbDataAdapter dataAdapter = new OleDbDataAdapter(strSql, DB)) { dataAdapter.Fill(dt); }
                }
                catch (Exception e) { message = e.Message; }
                // Close on a connection that never opened does nothing, so this line is safe to
                // reach after a failed Open.
                DB.Close();
            }
            try {
                // The XML copy is written before the JSON file, so a failure writing it leaves no
                // JSON file that says Success.
                ds.WriteXml(jsonFile + ".xml", XmlWriteMode.WriteSchema);
                using (var out_file = new StreamWriter(jsonFile, false))
                {
                    // Success depends only on the database step: an empty message means nothing
                    // was caught there. The rows are not in the JSON; they are only in the .xml
                    // file.
                    outStream.Success = string.IsNullOrEmpty(message);
                    outStream.Message = message;
                    string json = JsonConvert.SerializeObject(outStream, Formatting.None);
                    out_file.Write(json);
                }
        }
            catch (Exception) { message = @"Error writing Json file"; }
            // A failure writing either file replaces the database message with this fixed text, so
            // the original error is not returned.
            return message;
        }

        /// <summary>
        /// Runs SQL that returns no rows; the affected-row count is discarded, so a statement that
        /// matches nothing still reports Success true.
        /// </summary>
        public static string JQueryFile_NonQueryNoParam(string strSql, string FileName, string jsonFile)
        {
            string message = string.Empty;
            JsonQueryOut outStream = new JsonQueryOut();
            using (OleDbConnection DB = new OleDbConnection(@"Provider=Microsoft.JET.OLEDB.4.0; Data Source=" + FileName))
            {
                try
                {
                    DB.Open();
                    OleDbCommand myOleDbCommand = new OleDbCommand(strSql, DB);
                    myOleDbCommand.ExecuteNonQuery();
                }
                catch (Exception e) { message = e.Message; }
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

        /// <summary>
        /// Same steps as JQueryFile_NonQueryNoParam; strSql runs exactly as given, with no
        /// parameters bound.
        /// </summary>
        public static string JQueryFile_NonQueryParam(string strSql, string FileName, string jsonFile)
        {
            string message = string.Empty;
            JsonQueryOut outStream = new JsonQueryOut();
            using (OleDbConnection DB = new OleDbConnection(@"Provider=Microsoft.JET.OLEDB.4.0; Data Source=" + FileName))
            {
                try
                {
                    DB.Open();
                    OleDbCommand myOleDbCommand = new OleDbCommand(strSql, DB);
                    myOleDbCommand.ExecuteNonQuery();
                }
                catch (Exception e) { message = e.Message; }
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

        /// <summary>
        /// Errors are caught here: on failure rows stays null and message holds the exception text,
        /// so callers must check one of them before enumerating.
        /// </summary>
        public static IEnumerable<DataRow> QueryFile_IENumerable(Func<object[], string> func, string FileName, out string message, params object[] arg)
        {
            IEnumerable<DataRow> rows = null;
            message = string.Empty;
            using (OleDbConnection DB = new OleDbConnection(@"Provider=Microsoft.JET.OLEDB.4.0; Data Source=" + FileName))
            {
                try
                {
                    DB.Open();
                    DataTable dt = new DataTable();
                    using (OleDbDataAdapter dataAdapter = new OleDbDataAdapter(func(arg), DB)) { dataAdapter.Fill(dt); }
                    // The DataTable is disconnected from the database, so these rows stay readable
                    // after the connection closes.
                    rows = dt.AsEnumerable();
                }
                catch (Exception e) { message = e.Message; }
                DB.Close();
            }
            return rows;
        }
        /// <summary>
        /// Any open, SQL or fill error is thrown to the caller; the using block still disposes the
        /// connection.
        /// </summary>
        public static DataTable QueryFile_DataTable(Func<object[], string> func, string FileName, params object[] arg)
        {
            DataTable dt = new DataTable();
            using (OleDbConnection DB = new OleDbConnection(@"Provider=Microsoft.JET.OLEDB.4.0; Data Source=" + FileName))
            {
                DB.Open();
                using (OleDbDataAdapter dataAdapter = new OleDbDataAdapter(func(arg), DB)) { dataAdapter.Fill(dt); }
                DB.Close();
            }
            return dt;
        }
        /// <summary>
        /// Fills the caller's table instead of returning a new one, so rows are added to whatever
        /// dtemp already holds; errors reach the caller.
        /// </summary>
        public static void QueryFile_DataSet(Func<object[], string> func, string FileName, DataTable dtemp, params object[] arg)
        {
            using (OleDbConnection DB = new OleDbConnection(@"Provider=Microsoft.JET.OLEDB.4.0; Data Source=" + FileName))
            {
                DB.Open();
                using (OleDbDataAdapter dataAdapter = new OleDbDataAdapter(func(arg), DB)) { dataAdapter.Fill(dtemp); }
                DB.Close();
            }
        }
    }
}
