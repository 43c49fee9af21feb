/*
 * Wraps machine-level facts and actions the setup needs. These are named mutex checks, closing
 * running PDFCreator processes, the trial date test, writing registry values the application
 * reads, the installed PDF Architect version and the OS bitness. Each helper sits behind an
 * interface so callers can substitute it. Several of them catch errors and return a fallback value
 * instead of throwing.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Microsoft.Win32;
using NLog;
using taldario.PDFCreator.Setup.Shared.Interfaces;
using IRegistry = SystemInterface.Microsoft.Win32.IRegistry;

namespace taldario.PDFCreator.Setup.Shared.Helper
{
    public interface IMutexHelper
    {
        bool ExistsInOtherThread(string mutexName);
        bool WaitForMutex(string mutexName, TimeSpan timeout);
    }

    /// <summary>Named system mutexes held by other programs.</summary>
    public class MutexHelper : IMutexHelper
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// True means the named mutex exists; it does not tell whether it is currently owned.
        /// </summary>
        public bool ExistsInOtherThread(string mutexName)
        {
            try
            {
                if (!Mutex.TryOpenExisting(mutexName, out var mutex))
                    return false;
                // Only the handle opened here is closed; the mutex itself lives on while its
                // creator holds a handle.
                mutex.Dispose();
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                // A mutex that exists but cannot be opened with the caller's rights throws
                // UnauthorizedAccessException, which still proves it exists.
                return true;
            }
            catch (Exception ex)
            {
                Logger.Warn("Could not check mutex " + mutexName + ": " + ex.Message);
                return false;
            }
        }

        /// <summary>True when the mutex is free (or gone) within the timeout.</summary>
        public bool WaitForMutex(string mutexName, TimeSpan timeout)
        {
            try
            {
                if (!Mutex.TryOpenExisting(mutexName, out var mutex))
                    return true;
                using (mutex)
                {
                    bool acquired;
                    try
                    {
                        // Blocks for up to the timeout until the current owner releases it.
                        acquired = mutex.WaitOne(timeout);
                    }
                    catch (AbandonedMutexException)
                    {
                        // An abandoned mutex passes ownership to this thread, so it counts as
                        // acquired and must be released too.
                        acquired = true;
                    }

                    if (acquired)
                        mutex.ReleaseMutex();
                    return acquired;
                }
            }
            catch (Exception ex)
            {
                Logger.Warn("Could not wait for mutex " + mutexName + ": " + ex.Message);
                // On an error the method still waits the full timeout before returning false.
                // Callers therefore see the same delay as for a mutex that stayed taken.
                Thread.Sleep(timeout);
                return false;
            }
        }
    }

    public interface IPDFCreatorStandbyHelper
    {
        void Shutdown(TimeSpan timeout);
    }

    /// <summary>Ends the running PDFCreator processes (the standby instance keeps files in use).</summary>
    public class PDFCreatorStandbyHelper : IPDFCreatorStandbyHelper
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public void Shutdown(TimeSpan timeout)
        {
            // One deadline is shared by all processes, so the timeout bounds the whole shutdown,
            // not each process. With 10 s, if the first process takes 8 s, the rest get 2 s.
            var deadline = DateTime.Now + timeout;
            foreach (var process in Process.GetProcessesByName("PDFCreator"))
            {
                using (process)
                {
                    try
                    {
                        // Asks for a normal close first; a process that has not exited by the
                        // remaining time is killed.
                        process.CloseMainWindow();
                        var remaining = deadline - DateTime.Now;
                        // Once the deadline has passed the wait is zero, so any later processes
                        // are killed at once. Math.Max keeps the argument from going negative.
                        if (!process.WaitForExit((int)Math.Max(0, remaining.TotalMilliseconds)))
                            process.Kill();
                        Logger.Info("Closed PDFCreator process " + process.Id);
                    }
                    catch (Exception ex)
                    {
                        // A failure on one process, such as access being denied, is logged, and
                        // the loop moves on to the next.
                        Logger.Warn("Could not close PDFCreator: " + ex.Message);
                    }
                }
            }
        }
    }

    public interface ITrialExpirationHelper
    {
        bool HasTrialExpired(DateTime trialExpireDate);
    }

    public class TrialExpirationHelper : ITrialExpirationHelper
    {
        public bool HasTrialExpired(DateTime trialExpireDate)
        {
            // Compares local time including the time of day. With the default DateTime.MaxValue
            // the result is always false.
            return DateTime.Now > trialExpireDate;
        }
    }

    public interface IPDFCreatorRegistryHelper
    {
        void WriteSetupLanguage(string languageIso2);
        void WriteCampaign(string campaign);
        void WriteUuid(string installId);
    }

    /// <summary>
    /// Values under ProjectConstants.WindowsInformation.RegkeyHklmPDFCreator that the application reads
    /// (one key for all editions, so the edition properties are not needed here).
    /// </summary>
    public class PDFCreatorRegistryHelper : IPDFCreatorRegistryHelper
    {
        private readonly IRegistry _registry;

        public PDFCreatorRegistryHelper(IRegistry registry, IEditionProperties editionProperties)
        {
            _registry = registry;
        }

        public void WriteSetupLanguage(string languageIso2) => Write("SetupLanguage", languageIso2);

        public void WriteCampaign(string campaign) => Write("Campaign", campaign);

        public void WriteUuid(string installId) => Write("Uuid", installId);

        private void Write(string valueName, string value)
        {
            // A null value is written as "", and all three values go under the same key.
            _registry.SetValue(ProjectConstants.WindowsInformation.RegkeyHklmPDFCreator, valueName, value ?? "");
        }
    }

    public class MachineInfoHelper : IMachineInfoHelper
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Both the native and the WOW6432Node views are searched, because a 32-bit installer on
        /// 64-bit Windows writes its Uninstall entry under WOW6432Node.
        /// </summary>
        private static readonly string[] UninstallKeys =
        {
            @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall",
            @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall"
        };

        /// <summary>The highest DisplayVersion of the Uninstall entries named "PDF Architect ..."; null if none.</summary>
        public Version GetInstalledPdfArchitectVersion()
        {
            Version highest = null;
            try
            {
                foreach (var uninstallKey in UninstallKeys)
                {
                    using (var uninstall = Registry.LocalMachine.OpenSubKey(uninstallKey))
                    {
                        if (uninstall == null)
                            continue;

                        foreach (var name in uninstall.GetSubKeyNames())
                        {
                            using (var product = uninstall.OpenSubKey(name))
                            {
                                var displayName = product?.GetValue("DisplayName") as string;
                                // Any DisplayName that contains the text, in any letter case,
                                // matches. Entries without a string DisplayName are skipped.
                                if (displayName == null || displayName.IndexOf("PDF Architect", StringComparison.OrdinalIgnoreCase) < 0)
                                    continue;

                                // Missing or unparsable versions are skipped. For example, "9.1.0"
                                // and "9.0.5" leave highest at 9.1.0.
                                if (Version.TryParse(product.GetValue("DisplayVersion") as string, out var version) &&
                                    (highest == null || version > highest))
                                    highest = version;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception ends the whole search, but the highest version found before it is
                // still returned.
                Logger.Warn("Could not read the installed PDF Architect version: " + ex.Message);
            }

            return highest;
        }
    }

    public class ArchitectureHelper : IArchitectureHelper
    {
        public Architecture GetArchitecture()
        {
            try
            {
                // Reports the operating system, not the process, so a 32-bit setup on 64-bit
                // Windows gives X64.
                return Environment.Is64BitOperatingSystem ? Architecture.X64 : Architecture.X86;
            }
            catch (Exception)
            {
                return Architecture.Unknown;
            }
        }
    }
}
