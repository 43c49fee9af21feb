// Stand-in for WixSharp's installer queries (Windows Installer): answered from the Uninstall entries in the registry.
using System;
using System.Linq;
using Microsoft.Win32;

namespace WixSharp.CommonTasks
{
    public static class AppSearch
    {
        internal const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        /// <summary>Product codes ("{GUID}", upper case) whose entry carries this upgrade code.</summary>
        public static string[] GetRelatedProducts(string upgradeCode)
        {
            if (!Guid.TryParse(upgradeCode, out var wanted))
                return new string[0];

            using (var uninstall = Registry.LocalMachine.OpenSubKey(UninstallKey))
            {
                if (uninstall == null)
                    return new string[0];

                return uninstall.GetSubKeyNames().Where(productCode =>
                {
                    using (var product = uninstall.OpenSubKey(productCode))
                        return Guid.TryParse(product?.GetValue("UpgradeCode") as string, out var code) && code == wanted;
                }).Select(NormalizeCode).ToArray();
            }
        }

        public static bool IsProductInstalled(string productCode)
        {
            using (var product = OpenProduct(productCode))
                return product != null;
        }

        public static string GetProductName(string productCode) => ReadProductValue(productCode, "DisplayName");

        public static Version GetProductVersion(string productCode) =>
            Version.TryParse(ReadProductValue(productCode, "DisplayVersion"), out var version) ? version : null;

        /// <summary>Product codes as registry key names: "{GUID}" in upper case.</summary>
        internal static string NormalizeCode(string code) =>
            Guid.TryParse(code, out var guid) ? guid.ToString("B").ToUpperInvariant() : code;

        private static string ReadProductValue(string productCode, string valueName)
        {
            using (var product = OpenProduct(productCode))
                return product?.GetValue(valueName) as string;
        }

        private static RegistryKey OpenProduct(string productCode) =>
            string.IsNullOrEmpty(productCode) ? null : Registry.LocalMachine.OpenSubKey(UninstallKey + "\\" + NormalizeCode(productCode));
    }
}
