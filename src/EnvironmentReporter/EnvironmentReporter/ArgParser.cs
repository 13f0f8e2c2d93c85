using System;
using System.Collections.Generic;

namespace EnvironmentReporter
{
    /// <summary>
    ///     Parses command line arguments passed to program.
    /// </summary>
    internal class ArgParser
    {
        /// <summary>
        ///     Serial port name saved after call to <see cref="Parse" />.
        /// </summary>
        public static string Portname = "";

        /// <summary>
        ///     Room name saved after call to <see cref="Parse" />.
        /// </summary>
        public static string Room = "";

        /// <summary>
        ///     Parses the argument list in <paramref name="pArgs" /> and sets appropriate variables.
        /// </summary>
        public static bool Parse(string[] pArgs)
        {
            List<string> args = new List<string>(pArgs);

            // Every flag must be followed by a value, so an empty or odd-length list is rejected
            // before any lookup.
            if (args.Count % 2 != 0 || args.Count == 0)
                // Too few args or not a multiple of 2
                return false;

            // Port name
            int idx = args.IndexOf("-port");
            // IndexOf finds the first occurrence, so with a duplicated flag the first value wins.
            // The bound check keeps a flag in last place from reading past the list.
            if (idx > -1 && idx < args.Count - 1) // Exists and has value
            {
                Portname = args[idx + 1].Trim().ToUpper();
            }

            // Room name
            idx = args.IndexOf("-room");
            if (idx > -1 && idx < args.Count - 1) // Exists and has value
            {
                Room = args[idx + 1].Trim();
            }

            // Both values are required. They live in statics, so a value from an earlier call
            // survives a call that omits that flag.
            return Portname.Length > 0 && Room.Length > 0;
        }

        /// <summary>
        ///     Prints help to console.
        /// </summary>
        public static void PrintHelp()
        {
            Console.WriteLine();
            Console.WriteLine("Usage: EnvironmentReporter.exe -port <portname> -room <roomnr>");
            Console.WriteLine();
        }
    }
}
