/*
 * Reports a setup run to a statistics endpoint. InstallCheckProperties holds the per-run results
 * and SetupRuntimeProperties holds the machine facts and proxy, each already flattened into
 * name/value pairs. InstallCheckHelper.RunInstallCheck joins both sets plus the major version into
 * one query string. It hands the URL to WebRequestSender, which performs a GET and logs failures
 * instead of throwing. Nothing is sent when the InstallCheckUrl setting is missing, and the
 * response is not used.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using NLog;
using taldario.PDFCreator.Setup.Shared.Interfaces;
using taldario.PDFCreator.Setup.Shared.Utilities.WindowsApi;

namespace taldario.PDFCreator.Setup.Shared.Helper
{
    /// <summary>Sends the install statistics: one GET to the appSetting InstallCheckUrl with all properties as query parameters.</summary>
    public class InstallCheckHelper
    {
        /// <summary>
        /// Sent as its enum name through ToString, so renaming a member changes what the statistics
        /// receive.
        /// </summary>
        public enum ExitReason
        {
            Normal,
            TerminalServerModeNeedsToBeApplied,
            NotCompatibileForMultiSession,
            CheckCompatibilityProblems
        }

        /// <summary>
        /// Also sent by name, for example "NoProblems".
        /// </summary>
        public enum ExitStatus
        {
            UnKnown,
            NoProblems,
            Recoverable,
            UnknownFailure
        }

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly SetupRuntimeProperties _runtimeProperties;
        private readonly WebRequestSender _sender;
        /// <summary>
        /// Sent as the majorVersion parameter, after all the other parameters.
        /// </summary>
        private readonly int _majorVersion;

        public InstallCheckHelper(SetupRuntimeProperties runtimeProperties, WebRequestSender sender, int majorVersion)
        {
            _runtimeProperties = runtimeProperties;
            _sender = sender;
            _majorVersion = majorVersion;
        }

        public void RunInstallCheck(InstallCheckProperties installCheckProperties)
        {
            var baseUrl = EditionProperties.Setting("InstallCheckUrl");
            if (string.IsNullOrWhiteSpace(baseUrl))
            {
                Logger.Warn("No InstallCheckUrl configured, the install statistics are not sent");
                return;
            }

            // Concat keeps duplicates, so a key present in both dictionaries would appear twice in
            // the query. The two key sets built in this file do not overlap.
            var parameters = installCheckProperties.Parameters
                .Concat(_runtimeProperties.Parameters)
                .Concat(new[] { new KeyValuePair<string, string>("majorVersion", _majorVersion.ToString()) });
            // Values are percent-encoded and null becomes empty, so a null version gives
            // "version=". Keys are not encoded, which works for the fixed ASCII names used here.
            var query = string.Join("&", parameters.Select(p => p.Key + "=" + Uri.EscapeDataString(p.Value ?? "")));
            // A base URL that already has a query, such as ".../check?src=setup", gets "&" so the
            // parameters are appended instead of starting a second "?".
            var url = baseUrl + (baseUrl.Contains("?") ? "&" : "?") + query;

            Logger.Info("Sending install statistics");
            // The response body is ignored. WebRequestSender logs errors and returns null instead
            // of throwing, so the setup continues.
            _sender.Get(url, _runtimeProperties.ProxyAddress, _runtimeProperties.ProxyUserName, _runtimeProperties.ProxyPassword);
        }
    }

    /// <summary>What the statistics report says about this setup run (query parameter name, value).</summary>
    public class InstallCheckProperties
    {
        public InstallCheckProperties(string productId, Version version, string language, string key1, string key2,
            string campaign, bool isUpdate, bool installPdfArchitect, bool pdfArchitectSecondChance,
            bool showDevelopmentVersion, bool openAdvancedSettings, InstallCheckHelper.ExitStatus exitStatus,
            int lastCompletedStep, int secondsToComplete, int numberOfPdfTransfer,
            InstallCheckHelper.ExitReason exitReason, string installId)
        {
            // Booleans go through Flag as "1" or "0", enums are sent by name, and numbers go
            // through ToString.
            Parameters = new Dictionary<string, string>
            {
                ["productId"] = productId,
                ["version"] = version?.ToString(),
                ["language"] = language,
                ["key1"] = key1,
                ["key2"] = key2,
                ["campaign"] = campaign,
                ["isUpdate"] = Flag(isUpdate),
                ["installPdfArchitect"] = Flag(installPdfArchitect),
                ["pdfArchitectSecondChance"] = Flag(pdfArchitectSecondChance),
                ["showDevelopmentVersion"] = Flag(showDevelopmentVersion),
                ["openAdvancedSettings"] = Flag(openAdvancedSettings),
                ["exitStatus"] = exitStatus.ToString(),
                ["lastCompletedStep"] = lastCompletedStep.ToString(),
                ["secondsToComplete"] = secondsToComplete.ToString(),
                ["numberOfPdfTransfer"] = numberOfPdfTransfer.ToString(),
                ["exitReason"] = exitReason.ToString(),
                ["installId"] = installId
            };
        }

        public IReadOnlyDictionary<string, string> Parameters { get; }

        /// <summary>
        /// Internal so that SetupRuntimeProperties encodes its booleans the same way.
        /// </summary>
        internal static string Flag(bool value) => value ? "1" : "0";
    }

    /// <summary>The machine and the setup's run time facts for the statistics, plus the proxy to send them through.</summary>
    public class SetupRuntimeProperties
    {
        public SetupRuntimeProperties(string proxyAddress, string proxyUserName, string proxyPassword,
            bool pdfArchitectLatestInstalled, Version installedPdfArchitectVersion, string selectedSetupComponents,
            SetupMode setupMode, Architecture architecture, TerminalServerMode terminalServerMode,
            IMachineInfoHelper machineInfoHelper, Kernel32 kernel32)
        {
            ProxyAddress = proxyAddress;
            ProxyUserName = proxyUserName;
            ProxyPassword = proxyPassword;
            Parameters = new Dictionary<string, string>
            {
                ["pdfArchitectLatestInstalled"] = InstallCheckProperties.Flag(pdfArchitectLatestInstalled),
                ["pdfArchitectVersion"] = (installedPdfArchitectVersion ?? machineInfoHelper?.GetInstalledPdfArchitectVersion())?.ToString() ?? "",
                ["components"] = selectedSetupComponents,
                ["setupMode"] = setupMode.ToString(),
                ["architecture"] = architecture.ToString(),
                ["terminalServerMode"] = terminalServerMode.ToString(),
                ["osVersion"] = GetOsVersion(kernel32)
            };
        }

        public string ProxyAddress { get; }
        public string ProxyUserName { get; }
        public string ProxyPassword { get; }
        public IReadOnlyDictionary<string, string> Parameters { get; }

        private static string GetOsVersion(Kernel32 kernel32)
        {
            try
            {
                // Any exception from this call is caught, so the OS version can never stop the
                // constructor.
                var info = kernel32.GetVersionEx();
                // For example, major 10, minor 0 and build 19045 give "10.0.19045".
                return $"{info.dwMajorVersion}.{info.dwMinorVersion}.{info.dwBuildNumber}";
            }
            catch (Exception)
            {
                // No Windows API (e.g. under Mono): the statistics say so instead of failing.
                return "Unknown";
            }
        }
    }

    /// <summary>Plain HTTP GET, through a proxy when an address is given; errors are logged, never thrown.</summary>
    public class WebRequestSender
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>The response body, null on any error.</summary>
        public string Get(string url, string proxyAddress = null, string proxyUsername = null, string proxyPassword = null)
        {
            try
            {
                var request = WebRequest.CreateHttp(url);
                // Fifteen seconds, in milliseconds, for GetResponse. A timeout surfaces as a
                // WebException and is logged like any other error.
                request.Timeout = 15000;
                // Without an address the request keeps the default WebRequest proxy. Credentials
                // are set only together with an explicit proxy and a non-empty user name.
                if (!string.IsNullOrWhiteSpace(proxyAddress))
                {
                    request.Proxy = new WebProxy(proxyAddress);
                    if (!string.IsNullOrEmpty(proxyUsername))
                        request.Proxy.Credentials = new NetworkCredential(proxyUsername, proxyPassword);
                }

                using (var response = request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                // Only the part before "?" is logged, so query values such as installId are not
                // written to the log.
                Logger.Warn("Request to " + url.Split('?')[0] + " failed: " + ex.Message);
                return null;
            }
        }
    }
}
