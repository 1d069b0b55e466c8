using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dbax32wrapper.Tests
{
    /// <summary>Runs Dbax32wrapper.exe on a task file, as EPFDPrepare does, on databases made from the shipped schemas.</summary>
    internal static class Wrapper
    {
        public static string Exe => Metadata("WrapperExe");

        private static string Metadata(string key) => typeof(Wrapper).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == key).Value;

        /// <summary>A new database file made from the named schema files (srs, results, masks).</summary>
        public static string NewDb(params string[] schemas)
        {
            string file = Path.Combine(Path.GetTempPath(), "wrap_" + Guid.NewGuid().ToString("N") + ".mdb");
            foreach (string schema in schemas)
                Exec(file, File.ReadAllText(Path.Combine(Metadata("SchemaDir"), schema + ".sql")));
            return file;
        }

        /// <summary>Runs SQL on a database directly (test set-up and checks), returning the first value.</summary>
        public static object Exec(string file, string sql)
        {
            using (var conn = new SqliteConnection("Data Source=" + file + ";Pooling=False"))
            {
                conn.Open();
                using (var cmd = new SqliteCommand(sql, conn)) return cmd.ExecuteScalar();
            }
        }

        /// <summary>Writes the task, runs the wrapper on it and returns the JSON reply (null when none is written).</summary>
        public static JObject Run(JObject task)
        {
            string outFile = Path.GetTempFileName();
            task["OutFile"] = outFile;
            string taskFile = Path.GetTempFileName();
            File.WriteAllText(taskFile, task.ToString(Formatting.None));
            Start(taskFile);
            return File.Exists(outFile) ? JObject.Parse(File.ReadAllText(outFile)) : null;
        }

        /// <summary>Starts the wrapper with the given arguments and returns what it printed.</summary>
        public static string Start(params string[] args)
        {
            var psi = new ProcessStartInfo(Exe, string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardInput = true,
                WorkingDirectory = Path.GetDirectoryName(Exe)
            };
            using (Process p = Process.Start(psi))
            {
                p.StandardInput.Close();
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output;
            }
        }
    }
}
