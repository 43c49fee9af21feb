/*
 * Picks the default install folder for the current edition. It uses the ApplicationPath value
 * stored under the edition's Program key in HKLM when one exists, and otherwise uses the edition
 * folder under PROGRAMFILES.
 */
using System;
using Microsoft.Win32;
using taldario.PDFCreator.Setup.Shared;
using SystemInterface.IO;
using PathSafe = SystemInterface.IO.PathSafe;

namespace taldario.PDFCreator.Setup.GUI
{
    public class DefaultInstallPathProvider : IDefaultInstallPathProvider
    {
        private readonly IEditionProperties _editionProperties;

        public DefaultInstallPathProvider(IEditionProperties editionProperties)
        {
            _editionProperties = editionProperties;
        }

        public string GetPath()
        {
            try
            {
                // OpenSubKey returns null for a missing key, and the null-conditional chain turns
                // that or a missing value into null, which selects the PROGRAMFILES fallback.
                using (var key = Registry.LocalMachine.OpenSubKey($"SOFTWARE\\taldario\\{_editionProperties.InstallFolderName}\\Program"))
                {
                    var applicationPath = key?.GetValue("ApplicationPath")?.ToString();
                    return string.IsNullOrEmpty(applicationPath)
                        ? PathSafe.Combine(Environment.GetEnvironmentVariable("PROGRAMFILES"), _editionProperties.InstallFolderName)
                        : applicationPath;
                }
            }
            catch (Exception)
            {
                // Any exception while reading the registry or building the path falls back to this
                // fixed path with the edition folder appended.
                return @"C:\Program Files\" + _editionProperties.InstallFolderName;
            }
        }
    }
}
