/*
 * Entry point of a helper process that runs one JSON-described task: the first argument names the
 * task file, which is deserialized into a JsonTask and processed.
 */
using System;
using System.IO;
using System.Globalization;
using Newtonsoft.Json;

namespace Dbax32wrapper
{
    internal class Program
    {
        private static void Main(string[] args)
        {
            // Without arguments it only prints a notice and waits for a key.
            if (args.Length == 0)
            {
                Console.WriteLine("This is a database access wrapper used by 64-bit application to read Microsoft Access database files using 32-bit Microsoft Access drivers. It is not intended to be used as a standalone application.\r\nPress any key to exit.\r\n");
                Console.ReadKey();
                return;
            }

            // check if the file with processing commands exists and process requests if yes
            if (!File.Exists(args[0]))
            {
                Console.WriteLine("Specified file '" + args[0] + "' doesn't exists. Exiting.");
                return;
            }

            string text = File.ReadAllText(args[0]);

            JsonSerializerSettings settings = new JsonSerializerSettings();
            // Invariant culture keeps number and date parsing independent of the machine's
            // regional settings.
            settings.Culture = CultureInfo.InvariantCulture;

            JsonTask jsonTask = (JsonTask)JsonConvert.DeserializeObject(text, typeof(JsonTask), settings);

            jsonTask.Process();
        }
    }
}
