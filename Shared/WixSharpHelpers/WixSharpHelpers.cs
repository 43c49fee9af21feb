/*
 * Checks the machine for installed products and printers. MsiHelper asks Windows Installer,
 * through WixSharp's AppSearch, for the products that share an upgrade code and derives the
 * product code, name and version from them. InnoSetupHelper looks for an Inno Setup uninstall key
 * under HKLM in both the native and the WOW6432Node path. PrinterHelper scans the spooler's
 * printer keys for printers on the pdfcmon port.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using NLog;
using SystemInterface.Microsoft.Win32;
using WixSharp.CommonTasks;

namespace WixSharpHelpers
{
    public interface IMsiHelper
    {
        string[] GetRelatedProducts(Guid upgradeCode);
        string GetProductCodeFromUpgradeCode(Guid upgradeCode);
        string GetProductName(string productCode);
        string GetInstalledProductName(string productCode, bool withVersion);
        bool IsProductInstalled(Guid upgradeCode);
        bool IsVersionInstalled(Guid upgradeCode, Version version);
        Version GetInstalledVersion(Guid upgradeCode);
    }

    /// <summary>Windows Installer queries by upgrade code (product codes as "{GUID}" upper case).</summary>
    public class MsiHelper : IMsiHelper
    {
        public string[] GetRelatedProducts(Guid upgradeCode)
        {
            // The "B" format gives the GUID in braces, which is then upper-cased. A null result
            // from AppSearch becomes an empty array, so every caller here can enumerate the result
            // without a null check.
            return AppSearch.GetRelatedProducts(upgradeCode.ToString("B").ToUpperInvariant()) ?? new string[0];
        }

        /// <summary>The related product with the highest version; null if none is installed.</summary>
        public string GetProductCodeFromUpgradeCode(Guid upgradeCode)
        {
            // Sorts the product codes by version, highest first; when no product is related,
            // FirstOrDefault returns null.
            return GetRelatedProducts(upgradeCode).OrderByDescending(AppSearch.GetProductVersion).FirstOrDefault();
        }

        public string GetProductName(string productCode)
        {
            return AppSearch.GetProductName(productCode);
        }

        public string GetInstalledProductName(string productCode, bool withVersion)
        {
            var name = GetProductName(productCode);
            // Example: the name "PDFCreator" with version 5.3.0 gives "PDFCreator 5.3.0".
            return withVersion ? name + " " + AppSearch.GetProductVersion(productCode) : name;
        }

        public bool IsProductInstalled(Guid upgradeCode)
        {
            return GetRelatedProducts(upgradeCode).Any(AppSearch.IsProductInstalled);
        }

        /// <summary>A related product has exactly this version (missing parts count as 0: 5.3 = 5.3.0.0).</summary>
        public bool IsVersionInstalled(Guid upgradeCode, Version version)
        {
            // Both sides are normalized, so a product version 5.3.0 (whose Revision is -1) equals
            // a requested 5.3.0.0.
            return GetRelatedProducts(upgradeCode).Any(code => Normalize(AppSearch.GetProductVersion(code)) == Normalize(version));
        }

        /// <summary>The highest installed version of a related product; null if none.</summary>
        public Version GetInstalledVersion(Guid upgradeCode)
        {
            // Null versions are dropped first. Max over an empty sequence of a reference type
            // returns null, which is how the method returns null when nothing is installed.
            return GetRelatedProducts(upgradeCode).Select(AppSearch.GetProductVersion).Where(v => v != null).Max();
        }

        private static Version Normalize(Version v)
        {
            // Version reports an unset Build or Revision as -1, and Math.Max lifts it to 0. For
            // example, new Version(5, 3) becomes 5.3.0.0.
            return v == null ? null : new Version(v.Major, v.Minor, Math.Max(v.Build, 0), Math.Max(v.Revision, 0));
        }
    }

    public interface IInnoSetupHelper
    {
        bool IsProductInstalled(string innoSetupGuid);
    }

    /// <summary>Finds an old Inno Setup installation by its Uninstall entry "{guid}_is1" (also the 32-bit view).</summary>
    public class InnoSetupHelper : IInnoSetupHelper
    {
        private static readonly string[] UninstallKeys =
        {
            @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\",
            @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\"
        };

        private readonly IRegistry _registry;

        public InnoSetupHelper(IRegistry registry)
        {
            _registry = registry;
        }

        public bool IsProductInstalled(string innoSetupGuid)
        {
            // A null or empty guid returns false before any key is opened; otherwise the lookup
            // would be for a bare "_is1" key.
            if (string.IsNullOrEmpty(innoSetupGuid))
                return false;

            using (var hklm = _registry.LocalMachine)
            {
                foreach (var uninstallKey in UninstallKeys)
                {
                    // The key only has to exist: the first hit in either path returns true at
                    // once.
                    using (var key = hklm.OpenSubKey(uninstallKey + innoSetupGuid + "_is1"))
                    {
                        if (key != null)
                            return true;
                    }
                }
            }

            return false;
        }
    }

    public interface IPrinterHelper
    {
        List<string> GetPdfCreatorPrinters();
    }

    public class PrinterHelper : IPrinterHelper
    {
        private const string PrintersKey = @"SYSTEM\CurrentControlSet\Control\Print\Printers";
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>The printers whose port is the PDFCreator port monitor "pdfcmon".</summary>
        public List<string> GetPdfCreatorPrinters()
        {
            var printers = new List<string>();
            try
            {
                using (var printersKey = Registry.LocalMachine.OpenSubKey(PrintersKey))
                {
                    if (printersKey == null)
                        return printers;

                    foreach (var name in printersKey.GetSubKeyNames())
                    {
                        using (var printer = printersKey.OpenSubKey(name))
                        {
                            // printer?. covers a subkey that was removed between listing and
                            // opening. A Port value that is missing or not a string counts as no
                            // match.
                            if (string.Equals(printer?.GetValue("Port") as string, "pdfcmon", StringComparison.OrdinalIgnoreCase))
                                printers.Add(printer.GetValue("Name") as string ?? name);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any registry failure ends the scan, and the printers found so far are still
                // returned.
                Logger.Warn(ex, "Could not read the printers");
            }

            return printers;
        }
    }
}
