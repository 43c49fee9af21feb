/*
 * Supplies the setup's translatable texts and its list of languages. TranslationHelper builds the
 * language list once from the .mo catalogues in the languages folder, with English first and the
 * rest sorted by native name. FindBestLanguage matches an ISO code against that list and falls
 * back to English. BuildTranslationSource turns a chosen language into a MoTranslationSource, or
 * into null for English, so the built-in default texts stay in use. ActivationTranslation maps
 * license errors to its own texts.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using taldario.LicenseValidator.Interface.Data;
using Translatable;

namespace taldario.PDFCreator.Setup.Shared.Translations
{
    /// <summary>Texts of the licence activation (base of the start and offline activation screens' translations).</summary>
    public class ActivationTranslation : ITranslatable
    {
        public string LicenseIsValid { get; private set; } = "The license is valid.";
        public string InvalidLicenseKeySyntax { get; private set; } = "The license key is not valid. A license key has six blocks of five letters or digits.";
        public string RetrySavingActivation { get; private set; } = "The activation could not be saved. Please try again.";
        public string NoServerConnection { get; private set; } = "The license server could not be reached. Please check your internet connection and proxy settings.";
        public string InvalidLicenseKey { get; private set; } = "The license key is invalid.";
        public string LicenseKeyBlocked { get; private set; } = "The license key has been blocked.";
        public string NoActivation { get; private set; } = "The license has not been activated.";

        /// <summary>
        /// Any LicenseError without its own case here gets the NoActivation text.
        /// </summary>
        internal string GetErrorText(LicenseError error)
        {
            switch (error)
            {
                case LicenseError.NoServerConnection: return NoServerConnection;
                case LicenseError.InvalidKey: return InvalidLicenseKey;
                case LicenseError.Blocked: return LicenseKeyBlocked;
                default: return NoActivation;
            }
        }
    }

    public class Language
    {
        public Language(string iso2, string commonName)
        {
            Iso2 = iso2;
            CommonName = commonName;
        }

        public string Iso2 { get; }
        public string CommonName { get; }

        public override string ToString() => CommonName;
    }

    public interface ITranslationHelper
    {
        IEnumerable<Language> GetAvailableLanguages();
        ITranslationSource BuildTranslationSource(Language language);
        Language FindBestLanguage(string languageIso2);
    }

    /// <summary>
    /// English is built in (the defaults of the translation classes); other languages are gettext
    /// catalogues "languages/&lt;iso2&gt;.mo" beside the exe.
    /// </summary>
    public class TranslationHelper : ITranslationHelper
    {
        private static readonly Language English = new Language("en", "English");
        private readonly string _languageFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "languages");
        /// <summary>
        /// Filled on the first GetAvailableLanguages call and never rebuilt, so a catalogue added
        /// later in the run is not listed.
        /// </summary>
        private List<Language> _languages;

        public IEnumerable<Language> GetAvailableLanguages()
        {
            if (_languages != null)
                return _languages;

            _languages = new List<Language> { English };
            // A missing languages folder leaves English as the only language.
            if (Directory.Exists(_languageFolder))
            {
                // The file name without its extension is taken as the ISO code, so "de.mo" gives
                // "de". An "en.mo" is skipped because English is already first, and the remaining
                // languages are sorted by their native name.
                _languages.AddRange(Directory.GetFiles(_languageFolder, "*.mo")
                    .Select(Path.GetFileNameWithoutExtension)
                    .Where(iso2 => !iso2.Equals(English.Iso2, StringComparison.OrdinalIgnoreCase))
                    .Select(iso2 => new Language(iso2, GetCommonName(iso2)))
                    .OrderBy(l => l.CommonName));
            }

            return _languages;
        }

        /// <summary>Null for English (the built-in texts), else the language's catalogue.</summary>
        public ITranslationSource BuildTranslationSource(Language language)
        {
            // A null language is treated like English, so callers get the built-in texts in both
            // cases.
            if (language == null || language.Iso2.Equals(English.Iso2, StringComparison.OrdinalIgnoreCase))
                return null;

            var moFile = Path.Combine(_languageFolder, language.Iso2 + ".mo");
            // A catalogue removed after the list was built also gives null, not an exception.
            return File.Exists(moFile) ? new MoTranslationSource(moFile) : null;
        }

        public Language FindBestLanguage(string languageIso2)
        {
            // Matching ignores case, so "DE" finds "de". A null code is compared as an empty
            // string, which matches no language and so gives English.
            return GetAvailableLanguages().FirstOrDefault(l => l.Iso2.Equals(languageIso2 ?? "", StringComparison.OrdinalIgnoreCase))
                   ?? English;
        }

        private static string GetCommonName(string iso2)
        {
            try
            {
                // NativeName is the language's name in that language, for example "Deutsch" for
                // "de".
                return CultureInfo.GetCultureInfo(iso2).NativeName;
            }
            catch (CultureNotFoundException)
            {
                // An unknown code is shown under the code itself, so "xx.mo" is listed as "xx".
                return iso2;
            }
        }
    }

    public interface ITranslationUpdater : ITranslationFactory
    {
        void UpdateTranslationSource(ITranslationSource translationSource);
    }

    /// <summary>The one translation factory of the setup; changing its source re-translates every screen.</summary>
    public class TranslationUpdater : TranslationFactory, ITranslationUpdater
    {
    }
}
