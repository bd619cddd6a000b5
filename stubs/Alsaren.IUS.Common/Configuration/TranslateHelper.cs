// Stand-in for the Alsaren.IUS.Common translation helpers: languages added from JSON resources, a current language, Translate(key).
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text.Json;

namespace Alsaren.IUS.Common.Configuration
{
    /// <summary>
    /// Translation state of one item.
    /// </summary>
    public enum TranslateState
    {
        NotTranslated,
        Translated
    }

    /// <summary>
    /// One key and its text in a language resource.
    /// </summary>
    public class LanguageItem
    {
        public LanguageItem()
        {
        }

        public LanguageItem(string key, string value, TranslateState state)
        {
            Key = key;
            Value = value;
            State = state;
        }

        public string Key { get; set; }

        public string Value { get; set; }

        public TranslateState State { get; set; }
    }

    /// <summary>
    /// Holds the language resources and translates keys into the current language.
    /// </summary>
    public static class TranslateHelper
    {
        private static readonly ConcurrentDictionary<string, Dictionary<string, string>> _languages = new ConcurrentDictionary<string, Dictionary<string, string>>();

        public static string CurrentLanguage { get; set; }

        /// <summary>
        /// Adds (or extends) a language from a JSON array of LanguageItem.
        /// </summary>
        public static void AddLanguageResource(string languageKey, string languageResource)
        {
            var items = JsonSerializer.Deserialize<List<LanguageItem>>(languageResource, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
            var language = _languages.GetOrAdd(languageKey, _ => new Dictionary<string, string>());
            lock (language)
            {
                foreach (var item in items)
                {
                    language[item.Key] = item.Value;
                }
            }
        }

        /// <summary>
        /// The current language's text of the key, or the key itself when there is none.
        /// </summary>
        public static string Translate(string key)
        {
            if (CurrentLanguage != null && _languages.TryGetValue(CurrentLanguage, out var language))
            {
                lock (language)
                {
                    if (language.TryGetValue(key, out var value))
                    {
                        return value;
                    }
                }
            }

            return key;
        }
    }
}
