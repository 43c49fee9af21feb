/*
 * Turns licence activation results into a displayable status and supplies licence checkers for the
 * current edition. LicenseStatusHelper maps an Option of Activation or LicenseError onto a
 * LicenseStatus, taking the text from the translation. LicenseCheckerBuilder creates online and
 * offline checkers bound to the edition's LicenseProduct. EmptyLicenseCheckerBuilder stands in for
 * editions that have none.
 */
using Optional;
using taldario.LicenseValidator.Interface;
using taldario.LicenseValidator.Interface.Data;
using taldario.PDFCreator.Setup.Shared.Translations;

namespace taldario.PDFCreator.Setup.Shared.Helper
{
    public enum ActivationMethod
    {
        None,
        Online,
        Offline
    }

    public class HyperLink
    {
        public HyperLink(string url, string text)
        {
            Url = url;
            Text = text;
        }

        public string Url { get; }
        public string Text { get; }
    }

    public class LicenseStatus
    {
        public LicenseStatus(bool licenseIsValid, string statusString, ActivationMethod method, HyperLink hyperLink = null)
        {
            LicenseIsValid = licenseIsValid;
            StatusString = statusString;
            ActivationMethod = method;
            HyperLink = hyperLink;
        }

        public bool LicenseIsValid { get; }
        public string StatusString { get; }
        public ActivationMethod ActivationMethod { get; }
        public HyperLink HyperLink { get; }
        /// <summary>
        /// The only settable member. DetermineLicenseStatus fills it only for a valid activation;
        /// for an error it stays null.
        /// </summary>
        public string LicenseKey { get; set; }
    }

    public interface ILicenseStatusHelper
    {
        LicenseStatus DetermineLicenseStatus(Option<Activation, LicenseError> activation, ActivationTranslation translation);
    }

    public class LicenseStatusHelper : ILicenseStatusHelper
    {
        public LicenseStatus DetermineLicenseStatus(Option<Activation, LicenseError> activation, ActivationTranslation translation)
        {
            // A successful value is always reported as Online, with no hyperlink. An error gets
            // ActivationMethod.None and the translated error text.
            return activation.Match(
                a => new LicenseStatus(true, translation.LicenseIsValid, ActivationMethod.Online) { LicenseKey = a.Key },
                error => new LicenseStatus(false, translation.GetErrorText(error), ActivationMethod.None));
        }
    }

    public interface ILicenseCheckerBuilder
    {
        ILicenseChecker GetLicenseChecker(ProxySettings proxySettings);
        IOfflineActivator GetOfflineActivator();
    }

    /// <summary>Checkers for the edition's licence product, online through the given proxy.</summary>
    public class LicenseCheckerBuilder : ILicenseCheckerBuilder
    {
        private readonly IEditionProperties _editionProperties;

        public LicenseCheckerBuilder(IEditionProperties editionProperties)
        {
            _editionProperties = editionProperties;
        }

        public ILicenseChecker GetLicenseChecker(ProxySettings proxySettings)
        {
            // A null proxySettings is allowed and gives a checker with no proxy values. Each call
            // builds a new checker.
            return new LicenseChecker(_editionProperties.LicenseProduct, proxySettings?.ProxyAddress,
                proxySettings?.ProxyUsername, proxySettings?.ProxyPassword);
        }

        public IOfflineActivator GetOfflineActivator()
        {
            // For Free and Custom, LicenseProduct is null, which gives the same product-less
            // activator as EmptyLicenseCheckerBuilder.
            return new OfflineActivator(_editionProperties.LicenseProduct);
        }
    }

    /// <summary>
    /// For editions without a licence: callers skip the check when they see this type. Its checkers
    /// belong to no product and accept nothing.
    /// </summary>
    public class EmptyLicenseCheckerBuilder : ILicenseCheckerBuilder
    {
        public ILicenseChecker GetLicenseChecker(ProxySettings proxySettings)
        {
            return new LicenseChecker(null, null, null, null);
        }

        public IOfflineActivator GetOfflineActivator()
        {
            return new OfflineActivator(null);
        }
    }
}
