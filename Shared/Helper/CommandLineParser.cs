/*
 * Parses setup command-line switches into a case-insensitive table that callers query by name. The
 * file also holds small shared types for the setup mode, proxy settings and a version-formatting
 * contract.
 */
using System;
using System.Collections.Generic;

namespace taldario.PDFCreator.Setup.Shared.Helper
{
    public enum SetupMode
    {
        Interactive,
        Silent,
        VerySilent
    }

    public class ProxySettings
    {
        public string ProxyAddress { get; set; }
        public string ProxyUsername { get; set; }
        public string ProxyPassword { get; set; }
    }

    public interface ICurrentVersionHelper
    {
        Version GetApplicationVersion();
        string FormatWithTwoDigits();
        string FormatWithThreeDigits();
        string FormatWithBuildNumber();
    }

    /// <summary>
    /// Inno Setup style arguments: "/Name" or "/Name=Value" (also "-Name"), names case-insensitive,
    /// surrounding quotes of a value removed. Other arguments are ignored; a later duplicate wins.
    /// </summary>
    public class CommandLineParser
    {
        /// <summary>
        /// A switch without an "=" part maps to null. This lets HasArgument and
        /// HasArgumentWithValue tell "/SILENT" apart from "/DIR=x".
        /// </summary>
        private readonly Dictionary<string, string> _arguments = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public CommandLineParser(string[] args)
        {
            foreach (var arg in args ?? new string[0])
            {
                if (string.IsNullOrEmpty(arg) || (arg[0] != '/' && arg[0] != '-'))
                    continue;

                var separator = arg.IndexOf('=');
                // The leading "/" or "-" is dropped, and the name ends before the first "=". So
                // "/Dir = C:\x" gives the name "Dir" and the value "C:\x"; any later "=" signs
                // stay in the value.
                var name = (separator < 0 ? arg.Substring(1) : arg.Substring(1, separator - 1)).Trim();
                // A bare "/" or "/=x" has no name and is skipped.
                if (name.Length == 0)
                    continue;

                string value = null;
                if (separator >= 0)
                {
                    value = arg.Substring(separator + 1).Trim();
                    // Only one enclosing pair of quotes is removed: "/DIR="C:\a b"" gives C:\a b,
                    // while a single unmatched quote is kept.
                    if (value.Length >= 2 && value[0] == '"' && value[value.Length - 1] == '"')
                        value = value.Substring(1, value.Length - 2);
                }

                _arguments[name] = value;
            }
        }

        public bool HasArgument(string name)
        {
            return _arguments.ContainsKey(name);
        }

        public bool HasArgumentWithValue(string name)
        {
            // An empty value such as "/DIR=" counts as absent here, even though HasArgument
            // returns true for it.
            return !string.IsNullOrEmpty(GetArgument(name));
        }

        /// <summary>The value of the argument; null when it is absent or has no value.</summary>
        public string GetArgument(string name)
        {
            return _arguments.TryGetValue(name, out var value) ? value : null;
        }
    }
}
