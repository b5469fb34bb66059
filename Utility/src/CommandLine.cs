using System;
using System.Collections.Generic;

namespace Utility
{
    /// <summary>Names of the server program's command-line options.</summary>
    public static class Constants
    {
        /// <summary>-file PATH: the project database is the XML file at PATH.</summary>
        public const string ARG_CSV = "-file";
        /// <summary>-database NAME: the project database is the SQL Server database NAME.</summary>
        public const string ARG_CONNECTIONSTRING = "-database";
        /// <summary>-server NAME: the SQL Server instance that holds -database.</summary>
        public const string ARG_BINARY = "-server";
        /// <summary>-connection STRING: the XPO connection string of the project database.</summary>
        public const string ARG_ONETOUSE_PERSISTED = "-connection";
        /// <summary>The SQL Server instance used when -server is not given.</summary>
        public const string ARG_HISTORIAN = "(localdb)\\v11.0";
    }

    /// <summary>The options of a command line: "-name value" pairs, and flags without a value.</summary>
    public class CommandArgs
    {
        public Dictionary<string, string> ArgPairs { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public List<string> Params { get; } = new List<string>();
    }

    public static class CommandLine
    {
        /// <summary>
        /// Reads "-name value" pairs; a "-name" followed by another option or by nothing is a flag
        /// with an empty value, and words that follow no option are parameters. The first entry
        /// of Environment.GetCommandLineArgs() (the program) is skipped when it names a file.
        /// </summary>
        public static CommandArgs Parse(string[] args)
        {
            var result = new CommandArgs();
            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i];
                if (i == 0 && !arg.StartsWith("-") && System.IO.File.Exists(arg))
                    continue;
                if (arg.StartsWith("-") && arg.Length > 1)
                {
                    bool hasValue = i + 1 < args.Length && !args[i + 1].StartsWith("-");
                    result.ArgPairs[arg] = hasValue ? args[++i] : string.Empty;
                }
                else
                {
                    result.Params.Add(arg);
                }
            }
            return result;
        }
    }
}
