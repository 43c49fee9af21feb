// Stand-in for Windows' msiexec.exe: "/x{ProductCode}" (optionally with /qn and PROPERTY=value) removes the product's Uninstall entry.
using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;

namespace MsiExec
{
    public static class Program
    {
        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        private const int Success = 0;
        private const int InvalidCommandLine = 1639;
        private const int UnknownProduct = 1605;
        private const int InstallFailure = 1603;

        public static int Main(string[] args)
        {
            var exitCode = Run(args, out var message);
            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} msiexec {string.Join(" ", args)}: {message} (exit code {exitCode}){Environment.NewLine}";
            try
            {
                File.AppendAllText(Path.Combine(Path.GetTempPath(), "msiexec.log"), line);
            }
            catch (IOException)
            {
                Console.Error.Write(line);
            }
            return exitCode;
        }

        private static int Run(string[] args, out string message)
        {
            // Only /x is handled here, and any other command line gives 1639, whereas Windows'
            // msiexec also installs, repairs and administers packages.
            var productCode = FindUninstallTarget(args);
            if (productCode == null)
            {
                message = "only uninstall (/x{ProductCode}) is supported";
                return InvalidCommandLine;
            }

            if (Guid.TryParse(productCode, out var guid))
                productCode = guid.ToString("B").ToUpperInvariant();

            var properties = args.Where(a => a.Contains("=") && !a.StartsWith("/") && !a.StartsWith("-"));
            try
            {
                using (var uninstall = Registry.LocalMachine.OpenSubKey(UninstallKey, true))
                {
                    if (uninstall == null || !uninstall.GetSubKeyNames().Contains(productCode, StringComparer.OrdinalIgnoreCase))
                    {
                        message = $"product {productCode} is not installed";
                        return UnknownProduct;
                    }

                    // Uninstalling here only deletes the Uninstall key, and PROPERTY=value
                    // arguments are merely listed in the log line, whereas Windows' msiexec runs
                    // the package's removal with those properties.
                    uninstall.DeleteSubKeyTree(productCode);
                }
            }
            catch (Exception ex)
            {
                message = $"removing {productCode} failed: {ex.Message}";
                return InstallFailure;
            }

            message = $"removed {productCode}; properties: {string.Join(" ", properties)}";
            return Success;
        }

        /// <summary>The product code after /x, in the same or in the next argument.</summary>
        private static string FindUninstallTarget(string[] args)
        {
            var i = Array.FindIndex(args, a => a.Length > 1 && (a[0] == '/' || a[0] == '-') && char.ToLowerInvariant(a[1]) == 'x');
            if (i < 0)
                return null;
            return args[i].Length > 2 ? args[i].Substring(2) : args.ElementAtOrDefault(i + 1);
        }
    }
}
