// Stand-in for the phone's launcher: starts the app on this machine and lets a person drive it from
// standard input, one command a line, printing the screen after each.
using System;
using System.IO;

namespace SaisieFrais.Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string properties = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), "saisiefrais", "properties.json");
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--properties" && i + 1 < args.Length) properties = args[++i];
                else { Console.Error.WriteLine("usage: Host [--properties PATH]"); return 2; }
            }
            // The handler only prints; as with any .NET process, an unhandled exception still ends
            // the whole host right after, so a crash off the UI thread stops the session.
            AppDomain.CurrentDomain.UnhandledException += (_, e) =>
                Console.WriteLine("APP CRASH (off the UI thread; a phone would close the app): " + e.ExceptionObject);
            Console.OutputEncoding = System.Text.Encoding.UTF8;
            Phone phone;
            try { phone = new Phone(properties); }
            catch (Exception e)
            {
                Console.WriteLine("the app failed to start: " + e);
                return 1;
            }
            Console.WriteLine($"phone on; app started (properties: {phone.PropertiesPath}); commands: type tap pick date time check row refresh swipe menu back ok cancel photo camera file screen quit");
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                Console.WriteLine("> " + line);
                Console.Write(phone.Run(line).TrimEnd() + Environment.NewLine);
                if (line.Split(' ')[0].ToLowerInvariant() == "quit") return 0;
            }
            Console.WriteLine("> quit (end of input)");
            Console.WriteLine(phone.Run("quit"));
            return 0;
        }
    }
}
