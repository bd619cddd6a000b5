/*
 * Keeps translation tables per language key, added from a file or from a dictionary, and
 * translates a key in the language chosen by SetCurrentLanguage.
 */
using System.Collections.Generic;

namespace FISLib.Translator
{
    /// <summary>
    /// 翻译服务
    /// </summary>
    public interface ITranslatorService : IService
    {
        void AddTranslateResourceByFilePath(string languageKey, string filePath);

        void AddTranslateResource(string languageKey, Dictionary<string, string> resource);

        void SetCurrentLanguage(string languageKey);

        string Translate(string key);
    }
}
