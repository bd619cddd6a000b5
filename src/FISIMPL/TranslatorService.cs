/*
 * Feeds translation resources into TranslateHelper, either as text read from a file or as a
 * dictionary serialized to a JSON array of LanguageItem entries. It also exposes language
 * selection and key lookup through TranslateHelper. Every public method logs exceptions instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Alsaren.IUS.Common.Configuration;
using Alsaren.IUS.Common.Log;
using Alsaren.IUS.Common.Utilities;

namespace FISIMPL
{
    internal class TranslatorService: FISLib.Translator.ITranslatorService
    {
        public void AddTranslateResourceByFilePath(string languageKey, string filePath)
        {
            try
            {
                // The missing-file exception is caught by this method's own handler, so callers
                // see only a log entry.
                if (!File.Exists(filePath))
                {
                    throw new FileNotFoundException("The filePath " + filePath + " is missed.");
                }

                string languageResource = File.ReadAllText(filePath);

                TranslateHelper.AddLanguageResource(languageKey, languageResource);
            }
            catch (Exception exc)
            {
                Logger.WriteLineError($"TranslatorService AddTranslateResourceByFilePath Error :{exc}");
            }
        }

        public void AddTranslateResource(string languageKey, Dictionary<string, string> resource)
        {
            try
            {
                var languageResource = SerializeTranslateResource(resource);

                TranslateHelper.AddLanguageResource(languageKey, languageResource);
            }
            catch (Exception exc)
            {
                Logger.WriteLineError($"TranslatorService AddTranslateResource Error :{exc}");
            }
        }

        /// <summary>
        /// Builds a JSON array in which each pair becomes a LanguageItem marked Translated, with
        /// items joined by a comma and CRLF. For two entries the text is an opening bracket line,
        /// item one, a comma line break, item two, then a closing bracket. An empty dictionary
        /// yields the brackets around an empty line, and a null one throws, which
        /// AddTranslateResource catches.
        /// </summary>
        private string SerializeTranslateResource(Dictionary<string, string> resource)
        {
            StringBuilder result = new StringBuilder();
            result.AppendLine("[");
            result.AppendLine(string.Join(",\r\n", resource.Select(x => JsonHelper.SerializerToJsonString(new LanguageItem(x.Key, x.Value, TranslateState.Translated), true))));
            result.Append("]");

            return result.ToString();
        }

        public void SetCurrentLanguage(string languageKey)
        {
            try
            {
                TranslateHelper.CurrentLanguage = languageKey;
            }
            catch (Exception exc)
            {
                Logger.WriteLineError($"TranslatorService SetCurrentLanguage Error :{exc}");
            }
        }

        public string Translate(string key)
        {
            try
            {
                // Returns null if the lookup throws.
                return TranslateHelper.Translate(key);
            }
            catch (Exception exc)
            {
                Logger.WriteLineError($"TranslatorService Translate Error :{exc}");
                return null;
            }
        }
    }
}
