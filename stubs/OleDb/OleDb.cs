// Stand-in for the Jet OLE DB provider behind System.Data.OleDb, which is not here: an .mdb file is
// an SQLite database, reached through Microsoft.Data.Sqlite. It holds only the members the suite
// calls and the Jet dialect its SQL uses (positional ?, Select @@Identity, DELETE * FROM,
// [MS Access;DATABASE=path].table); column values come back typed by their declared column type.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace System.Data.OleDb
{
    public enum OleDbType { SmallInt, Integer, Single, Double, Date, VarChar, Variant }

    public sealed class OleDbParameter
    {
        public string ParameterName { get; set; }
        public OleDbType OleDbType { get; set; }
        public object Value { get; set; }
    }

    public sealed class OleDbParameterCollection : List<OleDbParameter>
    {
        public OleDbParameter Add(string parameterName, OleDbType oleDbType)
        {
            var p = new OleDbParameter { ParameterName = parameterName, OleDbType = oleDbType };
            Add(p);
            return p;
        }
    }

    public sealed class OleDbConnection : IDisposable
    {
        private readonly string dataSource;
        internal SqliteConnection Inner;

        /// <summary>Takes "Provider=...; Data Source=path"; only the data source is used.</summary>
        public OleDbConnection(string connectionString)
        {
            foreach (string part in connectionString.Split(';'))
            {
                int eq = part.IndexOf('=');
                if (eq > 0 && part.Substring(0, eq).Trim().Equals("Data Source", StringComparison.OrdinalIgnoreCase))
                    dataSource = part.Substring(eq + 1).Trim();
            }
        }

        public ConnectionState State => Inner == null ? ConnectionState.Closed : Inner.State;

        /// <summary>
        /// A missing file raises InvalidOperationException here, whereas the OleDb provider reports
        /// it as an OleDbException.
        /// </summary>
        public void Open()
        {
            // Jet never creates a missing database file.
            if (string.IsNullOrEmpty(dataSource) || !File.Exists(dataSource))
                throw new InvalidOperationException("Could not find file '" + dataSource + "'.");
            Inner = new SqliteConnection(new SqliteConnectionStringBuilder
            {
                DataSource = dataSource,
                Mode = SqliteOpenMode.ReadWrite,
                Pooling = false
            }.ToString());
            Inner.Open();
        }

        public void Close()
        {
            Inner?.Dispose();
            Inner = null;
        }

        public void Dispose() => Close();
    }

    public sealed class OleDbCommand : IDisposable
    {
        private static readonly Regex External = new Regex(@"\[\s*MS Access\s*;\s*DATABASE\s*=\s*([^\]]*)\]\s*\.", RegexOptions.IgnoreCase);
        private static readonly Regex DeleteStar = new Regex(@"\bDELETE\s+\*\s+FROM\b", RegexOptions.IgnoreCase);
        private static readonly Regex InsertSelect = new Regex(@"^\s*INSERT\s+INTO\s+([\w.\[\]]+)\s+(SELECT\b.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex Identity = new Regex(@"^\s*SELECT\s+@@IDENTITY\s*;?\s*$", RegexOptions.IgnoreCase);

        public OleDbCommand(string cmdText, OleDbConnection connection)
        {
            CommandText = cmdText;
            Connection = connection;
        }

        public string CommandText { get; set; }
        public OleDbConnection Connection { get; set; }
        public OleDbParameterCollection Parameters { get; } = new OleDbParameterCollection();

        public int ExecuteNonQuery() => Run(c => c.ExecuteNonQuery());

        public object ExecuteScalar()
        {
            // Jet answers @@Identity with the Int32 AutoNumber of the connection's last insert.
            if (Identity.IsMatch(CommandText))
                return Run(c => { c.CommandText = "SELECT last_insert_rowid()"; return (object)Convert.ToInt32(c.ExecuteScalar()); });
            return Run(c => c.ExecuteScalar());
        }

        /// <summary>Fills table with the rows of this command, typed by their declared column types.</summary>
        internal int Fill(DataTable table) => Run(c =>
        {
            int count = 0;
            using (SqliteDataReader r = c.ExecuteReader())
            {
                var columns = new DataColumn[r.FieldCount];
                for (int i = 0; i < r.FieldCount; i++)
                {
                    string name = r.GetName(i);
                    for (int n = 1; Array.Exists(columns, col => col != null && string.Equals(col.ColumnName, name, StringComparison.OrdinalIgnoreCase)); n++)
                        name = r.GetName(i) + n;
                    columns[i] = table.Columns.Contains(name) ? table.Columns[name] : table.Columns.Add(name, ClrType(r.GetDataTypeName(i)));
                }
                while (r.Read())
                {
                    DataRow row = table.NewRow();
                    for (int i = 0; i < r.FieldCount; i++)
                        row[columns[i]] = r.IsDBNull(i) ? DBNull.Value : Convert.ChangeType(r.GetValue(i), columns[i].DataType, CultureInfo.InvariantCulture);
                    table.Rows.Add(row);
                    count++;
                }
            }
            return count;
        });

        /// <summary>The .NET type Jet gives a column of the declared type (an expression has none).</summary>
        private static Type ClrType(string declared)
        {
            string t = (declared ?? "").ToUpperInvariant();
            if (t.Contains("SMALLINT") || t.Contains("SHORT")) return typeof(short);
            if (t.Contains("INT") || t.Contains("LONG") || t.Contains("COUNTER")) return typeof(int);
            if (t.Contains("SINGLE")) return typeof(float);
            if (t.Contains("DOUBLE") || t.Contains("FLOAT") || t.Contains("REAL") || t.Contains("NUMERIC")) return typeof(double);
            if (t.Contains("DATE") || t.Contains("TIME")) return typeof(DateTime);
            if (t.Contains("BIT") || t.Contains("BOOL")) return typeof(bool);
            if (t.Contains("BLOB") || t.Contains("BINARY")) return typeof(object);
            return typeof(string);
        }

        private T Run<T>(Func<SqliteCommand, T> body)
        {
            SqliteConnection conn = Connection?.Inner ?? throw new InvalidOperationException("The connection is not open.");
            var attached = new List<string>();
            try
            {
                string sql = DeleteStar.Replace(CommandText, "DELETE FROM");
                sql = External.Replace(sql, m =>
                {
                    string path = m.Groups[1].Value.Trim();
                    if (!File.Exists(path)) throw new InvalidOperationException("Could not find file '" + path + "'.");
                    string alias = "ext" + attached.Count;
                    using (var attach = new SqliteCommand("ATTACH DATABASE $path AS " + alias, conn))
                    {
                        attach.Parameters.AddWithValue("$path", path);
                        attach.ExecuteNonQuery();
                    }
                    attached.Add(alias);
                    return alias + ".";
                });
                // Jet matches the columns of INSERT INTO t SELECT ... (no target list) by name.
                Match insert = InsertSelect.Match(sql);
                if (insert.Success && Parameters.Count == 0)
                    using (var probe = new SqliteCommand("SELECT * FROM (" + insert.Groups[2].Value + ") LIMIT 0", conn))
                    using (SqliteDataReader r = probe.ExecuteReader())
                    {
                        var names = new List<string>();
                        for (int i = 0; i < r.FieldCount; i++) names.Add("[" + r.GetName(i) + "]");
                        sql = "INSERT INTO " + insert.Groups[1].Value + " (" + string.Join(", ", names) + ") " + insert.Groups[2].Value;
                    }
                using (var cmd = new SqliteCommand(NumberPlaceholders(sql), conn))
                {
                    // Only each parameter's Value is bound, by its position in Parameters.
                    // OleDbType and ParameterName play no part here, whereas OleDb converts the
                    // value to the OleDbType it declares.
                    for (int i = 0; i < Parameters.Count; i++)
                        cmd.Parameters.AddWithValue("?" + (i + 1), Parameters[i].Value ?? DBNull.Value);
                    return body(cmd);
                }
            }
            finally
            {
                foreach (string alias in attached)
                    using (var detach = new SqliteCommand("DETACH DATABASE " + alias, conn)) detach.ExecuteNonQuery();
            }
        }

        /// <summary>Jet binds bare ? by position: number them ?1, ?2, ... outside quoted text.</summary>
        private static string NumberPlaceholders(string sql)
        {
            var sb = new StringBuilder(sql.Length + 8);
            char quote = '\0';
            int n = 0;
            foreach (char ch in sql)
            {
                if (quote != '\0') { if (ch == quote) quote = '\0'; }
                else if (ch == '\'' || ch == '"') quote = ch;
                else if (ch == '[') quote = ']';
                else if (ch == '?') { sb.Append('?').Append(++n); continue; }
                sb.Append(ch);
            }
            return sb.ToString();
        }

        public void Dispose() { }
    }

    public sealed class OleDbDataAdapter : IDisposable
    {
        public OleDbDataAdapter() { }
        public OleDbDataAdapter(string selectCommandText, OleDbConnection selectConnection)
        {
            SelectCommand = new OleDbCommand(selectCommandText, selectConnection);
        }

        public OleDbCommand SelectCommand { get; set; }
        public OleDbCommand InsertCommand { get; set; }
        public OleDbCommand UpdateCommand { get; set; }

        /// <summary>
        /// The connection must already be open, or Run throws. A DataAdapter in System.Data instead
        /// opens a closed connection for the fill and closes it again afterwards.
        /// </summary>
        public int Fill(DataTable dataTable) => SelectCommand.Fill(dataTable);

        public void Dispose() { }
    }
}
