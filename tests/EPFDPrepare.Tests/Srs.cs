using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Data.Sqlite;

namespace EPFDPrepare.Tests
{
    /// <summary>Databases made from the shipped schema files, direct SQL on them for set-up and checks, and the mask root element.</summary>
    internal static class Srs
    {
        private static string Schema(string name) =>
            typeof(Srs).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "SchemaDirs").Value
                .Split(';').Select(dir => Path.Combine(dir, name + ".sql")).First(File.Exists);

        /// <summary>A new database file made from the named schema files, in order.</summary>
        public static string NewDb(params string[] schemas)
        {
            string file = Path.Combine(Path.GetTempPath(), "epfdprep_" + Guid.NewGuid().ToString("N") + ".mdb");
            Exec(file, string.Concat(schemas.Select(s => File.ReadAllText(Schema(s)) + "\n")));
            return file;
        }

        /// <summary>The root element of a mask file, as the MaskUtils library names it.</summary>
        public static readonly string MaskRoot = (string)typeof(MaskUtils.Helper).Assembly.GetType("MaskUtils.MaskStrings").GetMethod("RootElement").Invoke(null, null);

        public static string V9() => NewDb("srs", "srs_common", "srs_v9");
        public static string V10() => NewDb("srs", "srs_common", "srs_v10");

        /// <summary>Runs SQL on the database directly, returning the first value.</summary>
        public static object Exec(string file, string sql)
        {
            using (var conn = new SqliteConnection("Data Source=" + file + ";Pooling=False"))
            {
                conn.Open();
                using (var cmd = new SqliteCommand(sql, conn)) return cmd.ExecuteScalar();
            }
        }
    }
}
