/*
 * Read-only result of the online version check: version, download URL, file hash and release list,
 * with a null release list replaced by an empty one.
 */
using System;
using System.Collections.Generic;

namespace taldario.PDFCreator.Setup.GUI.Helper
{
    public class PdfCreatorOnlineVersion : IPdfCreatorOnlineVersion
    {
        public PdfCreatorOnlineVersion(Version version, string downloadUrl, string fileHash, List<ReleaseInfo> versionInfos)
        {
            Version = version;
            DownloadUrl = downloadUrl;
            FileHash = fileHash;
            ReleaseInfos = versionInfos ?? new List<ReleaseInfo>();
        }

        public Version Version { get; }
        public string DownloadUrl { get; }
        public string FileHash { get; }
        public List<ReleaseInfo> ReleaseInfos { get; }
    }
}
