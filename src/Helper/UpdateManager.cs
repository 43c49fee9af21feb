/*
 * Compares the online version with the running setup's version. When the online one is newer, it
 * downloads that setup to the temp folder, checks its hash and starts it. Cancellation, a hash
 * mismatch and any exception all return false, and each of them deletes the download if one was
 * begun; only a started update returns true. The hash algorithm, MD5 or SHA-256, is chosen from
 * the digest's length.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using taldario.PDFCreator.Setup.Shared;
using taldario.PDFCreator.Setup.Shared.Helper;

namespace taldario.PDFCreator.Setup.GUI.Helper
{
    /// <summary>
    /// Downloads and starts a newer setup when the update info names one.
    /// </summary>
    public class UpdateManager : IUpdateManager
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly IOnlineVersionHelper _onlineVersionHelper;
        private readonly ICurrentVersionHelper _currentVersionHelper;
        private readonly IDownloader _downloader;
        private readonly IProcessStarter _processStarter;

        public UpdateManager(IOnlineVersionHelper onlineVersionHelper, ICurrentVersionHelper currentVersionHelper,
            IDownloader downloader, IProcessStarter processStarter)
        {
            _onlineVersionHelper = onlineVersionHelper;
            _currentVersionHelper = currentVersionHelper;
            _downloader = downloader;
            _processStarter = processStarter;
        }

        public async Task<bool> CheckAndMaybeInstallUpdate(CancellationToken cancellationToken)
        {
            string targetFile = null;
            try
            {
                var onlineVersion = await _onlineVersionHelper.LoadOnlineVersionAsync();
                var currentVersion = _currentVersionHelper.GetApplicationVersion();

                // An equal or older online version, a missing download URL, or a cancel requested
                // before this point ends the check here, with nothing written to disk.
                if (cancellationToken.IsCancellationRequested || onlineVersion.Version <= currentVersion
                    || string.IsNullOrWhiteSpace(onlineVersion.DownloadUrl))
                    return false;

                Logger.Info($"Newer setup available: {onlineVersion.Version} (this is {currentVersion})");
                // The version goes into the file name, so 5.4.0 gives PDFCreator-Setup-5.4.0.exe
                // in the user's temp folder.
                targetFile = Path.Combine(Path.GetTempPath(), $"PDFCreator-Setup-{onlineVersion.Version}.exe");
                // The progress callback discards updates. The token is passed on so that the
                // download itself can stop early.
                await _downloader.DownloadFileAsync(onlineVersion.DownloadUrl, targetFile, cancellationToken, progress => { });

                // Checked again after the download, because a cancel during it can leave a partial
                // file behind.
                if (cancellationToken.IsCancellationRequested)
                {
                    TryDelete(targetFile);
                    return false;
                }

                if (!HashMatches(targetFile, onlineVersion.FileHash))
                {
                    Logger.Warn("The downloaded update does not match the expected hash");
                    TryDelete(targetFile);
                    return false;
                }

                Logger.Info("Starting the update " + targetFile);
                // Started without the shell, so the new setup runs at this process's elevation;
                // the returned process is not kept.
                _processStarter.StartWithSameElevation(targetFile, "");
                return true;
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "Update check failed");
                // targetFile is set just before the download begins, so a failure during the
                // version lookup has nothing to delete.
                if (targetFile != null)
                    TryDelete(targetFile);
                return false;
            }
        }

        /// <summary>
        /// FileHash is the hex digest from the update info: MD5 (32 digits, as for the release
        /// downloads) or SHA-256 (64 digits). No hash given means no check.
        /// </summary>
        private static bool HashMatches(string file, string expectedHash)
        {
            if (string.IsNullOrWhiteSpace(expectedHash))
                return true;

            expectedHash = expectedHash.Trim();
            // The length decides the algorithm: 64 digits means SHA-256 and anything else MD5, so
            // a digest of any other wrong length simply fails to match.
            using (HashAlgorithm algorithm = expectedHash.Length == 64 ? (HashAlgorithm)SHA256.Create() : MD5.Create())
            using (var stream = File.OpenRead(file))
            {
                // BitConverter gives upper-case pairs joined by dashes, such as "AB-01". Removing
                // the dashes and comparing without regard to case accepts either case in the
                // update info.
                var hash = BitConverter.ToString(algorithm.ComputeHash(stream)).Replace("-", "");
                return string.Equals(hash, expectedHash, StringComparison.OrdinalIgnoreCase);
            }
        }

        private static void TryDelete(string file)
        {
            try
            {
                // File.Delete does not throw for a missing file. Other failures are logged and not
                // rethrown, so a failed cleanup does not change the result.
                File.Delete(file);
            }
            catch (Exception ex)
            {
                Logger.Warn("Could not delete " + file + ": " + ex.Message);
            }
        }
    }
}
