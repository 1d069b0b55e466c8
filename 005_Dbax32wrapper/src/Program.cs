/*
 * Entry point that reads a task description from the JSON file named by the first argument and
 * hands it to JsonTask.Process. With no arguments it prints a usage note and waits for a key. If
 * the file is missing, it prints an error and exits.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;

namespace Dbax32wrapper
{
    internal class Program
    {
        static void Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("This is a database access wrapper used by 64-bit application to read Microsoft Access database files using 32-bit Microsoft Access drivers. It is not intended to be used as a standalone application.\r\nPress any key to exit.\r\n");
                Console.ReadKey();
                return;
            }
            if (!File.Exists(args[0]))
            {
                Console.WriteLine($"Specified file '{args[0]}' doesn't exists. Exiting.");
                return;
            }

            // load JSON file
            var text = File.ReadAllText(args[0]);
            // InvariantCulture keeps number and date parsing independent of the machine's regional
            // settings.
            var task = (JsonTask)JsonConvert.DeserializeObject(text, typeof(JsonTask), new JsonSerializerSettings() { Culture = System.Globalization.CultureInfo.InvariantCulture });
            task.Process();
        }
    }
}
