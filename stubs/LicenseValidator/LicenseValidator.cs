// Stand-in for the taldario.LicenseValidator library (licence server and activation): no server exists, so every activation is refused.
using System;
using System.Linq;
using System.Text;
using Optional;
using taldario.LicenseValidator.Interface.Data;
using taldario.LicenseValidator.Interface.Tools;

namespace taldario.LicenseValidator.Interface.Data
{
    public class Activation
    {
        public Activation(string key)
        {
            Key = key;
        }

        public string Key { get; }
    }

    public enum LicenseError
    {
        NoServerConnection,
        InvalidKey,
        Blocked,
        NoActivation
    }
}

namespace taldario.LicenseValidator.Interface.Tools
{
    public enum ValidationResult
    {
        Valid,
        InvalidCharacters,
        WrongLength,
        WrongFormat
    }

    public interface ILicenseKeySyntaxChecker
    {
        string NormalizeLicenseKey(string licenseKey);
        ValidationResult ValidateLicenseKey(string licenseKey);
    }

    /// <summary>Keys are 6 blocks of 5 characters A-Z/0-9 joined by '-'.</summary>
    public class LicenseKeySyntaxChecker : ILicenseKeySyntaxChecker
    {
        private const int BlockLength = 5;
        private const int BlockCount = 6;

        public string NormalizeLicenseKey(string licenseKey)
        {
            var plain = new string((licenseKey ?? "").ToUpperInvariant().Where(c => c != '-' && !char.IsWhiteSpace(c)).ToArray());
            var blocks = Enumerable.Range(0, (plain.Length + BlockLength - 1) / BlockLength)
                .Select(i => plain.Substring(i * BlockLength, Math.Min(BlockLength, plain.Length - i * BlockLength)));
            return string.Join("-", blocks);
        }

        public ValidationResult ValidateLicenseKey(string licenseKey)
        {
            var blocks = (licenseKey ?? "").Split('-');
            if (blocks.Any(b => b.Any(c => !(c >= 'A' && c <= 'Z' || c >= '0' && c <= '9'))))
                return ValidationResult.InvalidCharacters;
            if (blocks.Sum(b => b.Length) != BlockLength * BlockCount)
                return ValidationResult.WrongLength;
            if (blocks.Length != BlockCount || blocks.Any(b => b.Length != BlockLength))
                return ValidationResult.WrongFormat;
            return ValidationResult.Valid;
        }
    }
}

namespace taldario.LicenseValidator.Interface
{
    public interface ILicenseChecker
    {
        Option<Activation, LicenseError> ActivateWithoutSaving(string licenseKey);
        Option<Activation, LicenseError> ActivateWithKey(string licenseKey);
        void SaveActivation(Activation activation);
        Option<string, LicenseError> GetSavedLicenseKey();
    }

    public interface IOfflineActivator
    {
        string BuildOfflineActivationString(string licenseKey);
        Option<Activation, LicenseError> ValidateOfflineActivationString(string offlineActivationString);
        void SaveActivation(Activation activation);
    }

    /// <summary>Online activation: there is no licence server, so nothing is ever activated or saved.</summary>
    public class LicenseChecker : ILicenseChecker
    {
        public LicenseChecker(string product, string proxyAddress, string proxyUsername, string proxyPassword)
        {
        }

        public Option<Activation, LicenseError> ActivateWithoutSaving(string licenseKey) =>
            Option.None<Activation, LicenseError>(LicenseError.NoServerConnection);

        public Option<Activation, LicenseError> ActivateWithKey(string licenseKey) =>
            Option.None<Activation, LicenseError>(LicenseError.NoServerConnection);

        public void SaveActivation(Activation activation)
        {
        }

        public Option<string, LicenseError> GetSavedLicenseKey() =>
            Option.None<string, LicenseError>(LicenseError.NoActivation);
    }

    /// <summary>Offline activation: builds the request string; no answer is ever accepted.</summary>
    public class OfflineActivator : IOfflineActivator
    {
        private readonly string _product;

        public OfflineActivator(string product)
        {
            _product = product;
        }

        public string BuildOfflineActivationString(string licenseKey)
        {
            var key = new LicenseKeySyntaxChecker().NormalizeLicenseKey(licenseKey);
            return Convert.ToBase64String(Encoding.UTF8.GetBytes($"{_product}|{key}|{Environment.MachineName}"));
        }

        public Option<Activation, LicenseError> ValidateOfflineActivationString(string offlineActivationString) =>
            Option.None<Activation, LicenseError>(LicenseError.InvalidKey);

        public void SaveActivation(Activation activation)
        {
        }
    }
}
