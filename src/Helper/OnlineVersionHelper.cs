using NLog;
using taldario.DataStorage;
using taldario.DataStorage.Storage;
using taldario.PDFCreator.Setup.Shared;
using taldario.PDFCreator.Setup.Shared.Helper;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace taldario.PDFCreator.Setup.GUI.Helper
{
    /// <summary>
    /// Provides the online version for PDFCreator.
    /// Uses information from in an update-info.txt file, referenced in the UpdateInformationUrl.
    /// <para>
    /// The information has to be Url encoded with Section Headings corresponding to all Applications/Installers in this edition of PDFCreator.
    /// </para>
    /// <para>
    /// Example:
    /// UpdateInformationUrl = http://some.website/update-info.txt
    /// update info file content:
    ///
    /// [PDFCreator-Page]
    /// Version = 1.2.3.4
    /// DownloadUrl = http://some.website/download/pdfcreator
    ///
    /// [PDFCreator-Page]           ==> Section Heading
    /// Version = 1.2.3.4           ==> Version stored in the file
    /// DownloadUrl = http://some.website/download/pdfcreator   ==> Link to download installer/Application
    /// </para>
    /// </summary>
    public class OnlineVersionHelper : IOnlineVersionHelper
    {
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private readonly IEditionProperties _editionProperties;
        private readonly ICurrentVersionHelper _currentVersionHelper;
        private readonly IDownloader _downloader;
        private readonly IReleaseInfoParser _releaseInfoParser;
        /// <summary>
        /// Guards only the creation of _loadingOnlineVersionTask. The await happens outside it, so
        /// waiting callers do not block each other while the download runs.
        /// </summary>
        private readonly SemaphoreSlim _loadingOnlineVersionSemaphore = new SemaphoreSlim(1);
        /// <summary>
        /// Stays null until the first call. After that it holds the one load whose result,
        /// including the zero-version fallback, is returned for the lifetime of this instance.
        /// </summary>
        private Task<IPdfCreatorOnlineVersion> _loadingOnlineVersionTask;

        public OnlineVersionHelper(IEditionProperties editionProperties, ICurrentVersionHelper versionHelper, IDownloader downloader, IReleaseInfoParser releaseInfoParser)
        {
            _editionProperties = editionProperties;
            _currentVersionHelper = versionHelper;
            _downloader = downloader;
            _releaseInfoParser = releaseInfoParser;
        }

        public async Task<IPdfCreatorOnlineVersion> LoadOnlineVersionAsync()
        {
            await _loadingOnlineVersionSemaphore.WaitAsync();

            try
            {
                if (_loadingOnlineVersionTask == null)
                {
                    // Creating the task while holding the semaphore ensures a second caller sees
                    // it and does not start another download.
                    _loadingOnlineVersionTask = LoadOnlineVersionAsyncInternal();
                }
            }
            finally
            {
                _loadingOnlineVersionSemaphore.Release();
            }

            return await _loadingOnlineVersionTask;
        }

        private async Task<IPdfCreatorOnlineVersion> LoadOnlineVersionAsyncInternal()
        {
            _logger.Debug("Get online Version");

            PdfCreatorOnlineVersion onlineVersion = new PdfCreatorOnlineVersion(new Version(0, 0, 0, 0), "", "", new List<ReleaseInfo>());

            var updateInfoUrl = _editionProperties.UpdateInfoUrl;
            var sectionName = _editionProperties.UpdateInfoUrlSectionname;

            try
            {
                // The INI reader takes a Stream, so the downloaded text is wrapped in one; a
                // download failure is thrown here and handled by the catch below.
                using (var stream = CreateStreamFromString(await RetrieveFileFromUrl(updateInfoUrl)))
                {
                    _logger.Debug("Loading update-info.txt");
                    var data = Data.CreateDataStorage();
                    var iniStorage = new IniStorage("");
                    iniStorage.ReadData(stream, data);

                    // Keys are addressed as section name, backslash, key, so for a section X this
                    // reads X\Version.
                    var onlineVersionString = data.GetValue(sectionName + "\\Version");
                    // A missing or malformed value makes the Version constructor throw, which
                    // lands in the catch and produces the zero version.
                    var onlineVersionValue = new Version(onlineVersionString);

                    var downloadUrl = data.GetValue(sectionName + "\\DownloadUrl");
                    var fileHash = data.GetValue(sectionName + "\\FileHash");

                    _logger.Info("Online Version: " + onlineVersionValue);

                    var newVersions = new List<ReleaseInfo>();
                    var currentVersion = _currentVersionHelper.GetApplicationVersion();
                    if (currentVersion.CompareTo(onlineVersionValue) < 0)
                    {
                        var changelogString = await RetrieveFileFromUrl(_editionProperties.ChangeLogUrl);
                        var newChangelogs = _releaseInfoParser.Parse(changelogString);

                        newVersions = newChangelogs.FindAll(release => release.Version > currentVersion);
                    }

                    onlineVersion = new PdfCreatorOnlineVersion(onlineVersionValue, downloadUrl, fileHash, newVersions);
                }
            }
            catch (Exception ex)
            {
                _logger.Warn(ex.Message);

                onlineVersion = new PdfCreatorOnlineVersion(new Version(0, 0, 0, 0), "", "", new List<ReleaseInfo>());
            }
            return onlineVersion;
        }

        private Stream CreateStreamFromString(string s)
        {
            var stream = new MemoryStream();
            // The writer is flushed but not disposed, because disposing a StreamWriter also closes
            // the MemoryStream being returned.
            var writer = new StreamWriter(stream);
            writer.Write(s);
            writer.Flush();
            // Rewinds so the INI reader starts at the first character instead of at the end of the
            // written data.
            stream.Position = 0;
            return stream;
        }

        /// <summary>
        /// Logs a download error and rethrows it wrapped with the URL, so the caller's catch
        /// produces the fallback result.
        /// </summary>
        private async Task<string> RetrieveFileFromUrl(string url)
        {
            try
            {
                return await _downloader.DownloadStringAsync(url);
            }
            catch (Exception e)
            {
                var msg = "Error while downloading change log from " + url;
                _logger.Info(e, msg);
                throw new Exception(msg, e);
            }
        }
    }
}
