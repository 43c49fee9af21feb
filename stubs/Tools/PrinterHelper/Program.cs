// Stand-in for PDFCreator's PrinterHelper.exe (installs the virtual printers): records the printers in the registry.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;

namespace PrinterHelper
{
    /// <summary>
    /// Usage: PrinterHelper installprinter|updateprinter|repairprinter|addprinter [-name=X] [-portapplication=path]
    /// [-server] [-packageaware] [-log=file]. A printer is the key Printers\&lt;name&gt; with Name, Port=pdfcmon,
    /// Driver and PortApplication (Name keeps the case: Mono's registry lower-cases key names).
    /// Exit code 0 = done, 1 = failed, 2 = wrong arguments.
    /// </summary>
    public static class Program
    {
        private const string PrintersKey = @"SYSTEM\CurrentControlSet\Control\Print\Printers";
        private const string Port = "pdfcmon";
        private const string Driver = "PDFCreator";
        private static readonly List<string> Log = new List<string>();

        public static int Main(string[] args)
        {
            var verb = args.FirstOrDefault()?.ToLowerInvariant();
            var options = args.Skip(1).Select(a => a.TrimStart('-', '/').Split(new[] { '=' }, 2))
                .GroupBy(o => o[0].ToLowerInvariant())
                .ToDictionary(g => g.Key, g => g.Last().Length > 1 ? g.Last()[1] : "");
            options.TryGetValue("log", out var logFile);

            Write($"PrinterHelper {string.Join(" ", args)}");
            int exitCode;
            try
            {
                exitCode = Run(verb, options);
            }
            catch (Exception ex)
            {
                Write("Error: " + ex.Message);
                exitCode = 1;
            }
            Write($"Exit code {exitCode}");

            var text = string.Join(Environment.NewLine, Log) + Environment.NewLine;
            if (string.IsNullOrEmpty(logFile))
                Console.Write(text);
            else
                File.AppendAllText(logFile, text);
            return exitCode;
        }

        private static int Run(string verb, Dictionary<string, string> options)
        {
            options.TryGetValue("portapplication", out var portApplication);
            var name = options.TryGetValue("name", out var n) && n != "" ? n : "PDFCreator";
            if (options.ContainsKey("server"))
                Write("Server mode" + (options.ContainsKey("packageaware") ? ", package-aware driver" : ""));

            using (var printers = Registry.LocalMachine.CreateSubKey(PrintersKey))
            {
                var existing = printers.GetSubKeyNames().Where(p => IsPdfCreatorPrinter(printers, p)).ToList();
                switch (verb)
                {
                    case "installprinter":
                    case "repairprinter":
                        if (string.IsNullOrEmpty(portApplication))
                            return Usage("-portapplication is required");
                        WritePrinter(printers, name, portApplication);
                        return 0;

                    case "updateprinter":
                        if (string.IsNullOrEmpty(portApplication))
                            return Usage("-portapplication is required");
                        if (existing.Count == 0)
                        {
                            Write("No PDFCreator printer to update");
                            return 1;
                        }
                        foreach (var key in existing)
                            using (var printer = printers.OpenSubKey(key))
                                WritePrinter(printers, printer?.GetValue("Name") as string ?? key, portApplication);
                        return 0;

                    case "addprinter":
                        if (printers.GetSubKeyNames().Contains(name, StringComparer.OrdinalIgnoreCase))
                        {
                            Write($"Printer '{name}' already exists");
                            return 1;
                        }
                        if (string.IsNullOrEmpty(portApplication) && existing.Count > 0)
                            using (var first = printers.OpenSubKey(existing[0]))
                                portApplication = first?.GetValue("PortApplication") as string;
                        WritePrinter(printers, name, portApplication);
                        return 0;

                    default:
                        return Usage($"unknown command '{verb}'");
                }
            }
        }

        private static bool IsPdfCreatorPrinter(RegistryKey printers, string name)
        {
            using (var printer = printers.OpenSubKey(name))
                return string.Equals(printer?.GetValue("Port") as string, Port, StringComparison.OrdinalIgnoreCase);
        }

        private static void WritePrinter(RegistryKey printers, string name, string portApplication)
        {
            using (var printer = printers.CreateSubKey(name))
            {
                printer.SetValue("Name", name);
                printer.SetValue("Port", Port);
                printer.SetValue("Driver", Driver);
                if (!string.IsNullOrEmpty(portApplication))
                    printer.SetValue("PortApplication", portApplication);
            }
            Write($"Printer '{name}': port {Port}, driver {Driver}, port application '{portApplication}'");
        }

        private static int Usage(string problem)
        {
            Write("Wrong arguments: " + problem);
            return 2;
        }

        private static void Write(string line)
        {
            Log.Add($"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {line}");
        }
    }
}
