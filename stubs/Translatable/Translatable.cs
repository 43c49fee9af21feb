// Stand-in for the Translatable library: translation classes filled from gettext catalogues (NGettext).
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using NGettext;

namespace Translatable
{
    /// <summary>Marker for classes whose string properties (English defaults) are translated.</summary>
    public interface ITranslatable
    {
    }

    public interface ITranslationSource
    {
        string GetTranslation(string text);
    }

    public interface ITranslationFactory
    {
        event EventHandler TranslationChanged;
        T CreateTranslation<T>() where T : ITranslatable, new();
        T UpdateOrCreateTranslation<T>(T translation) where T : ITranslatable, new();
    }

    /// <summary>A compiled gettext catalogue (.mo); untranslated texts come back unchanged.</summary>
    public class MoTranslationSource : ITranslationSource
    {
        private readonly Catalog _catalog;

        public MoTranslationSource(string moFilePath)
        {
            using (var stream = File.OpenRead(moFilePath))
                _catalog = new Catalog(stream, CultureInfo.InvariantCulture);
        }

        public string GetTranslation(string text)
        {
            var translation = _catalog.GetStringDefault(text, text);
            return string.IsNullOrEmpty(translation) ? text : translation;
        }
    }

    public class TranslationFactory : ITranslationFactory
    {
        private ITranslationSource _source;

        public event EventHandler TranslationChanged;

        /// <summary>Sets the catalogue for all later translations; null = the built-in English.</summary>
        public void UpdateTranslationSource(ITranslationSource source)
        {
            _source = source;
            TranslationChanged?.Invoke(this, EventArgs.Empty);
        }

        public T CreateTranslation<T>() where T : ITranslatable, new()
        {
            var translation = new T();
            var source = _source;
            if (source == null)
                return translation;

            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var type = typeof(T); type != null && type != typeof(object); type = type.BaseType)
            {
                foreach (var property in type.GetProperties(flags))
                {
                    var setter = property.GetSetMethod(true);
                    if (property.PropertyType != typeof(string) || setter == null || property.GetIndexParameters().Length > 0)
                        continue;

                    if (property.GetValue(translation) is string english && english.Length > 0)
                        setter.Invoke(translation, new object[] { source.GetTranslation(english) });
                }
            }

            return translation;
        }

        /// <summary>A fresh translation from the current source (the old object keeps its texts).</summary>
        public T UpdateOrCreateTranslation<T>(T translation) where T : ITranslatable, new()
        {
            return CreateTranslation<T>();
        }
    }
}
