/*
 * Checks that TranslatorService keeps one resource per language code, filled from an in-memory
 * dictionary or from a JSON file, and that Translate looks keys up in the language chosen by
 * SetCurrentLanguage. The second test registers a collecting log engine to see that a missing file
 * is reported as an error and leaves the resource added earlier for that language untouched.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Alsaren.IUS.Common.Log;
using FISIMPL;
using Xunit;

namespace FIS.Tests
{
    public class TranslatorServiceTests
    {
        [Fact]
        public void TranslatesKeysOfTheCurrentLanguageFromDictionaryAndFile()
        {
            var service = new TranslatorService();
            service.AddTranslateResource("zh-CN", new Dictionary<string, string> { ["Hello"] = "你好", ["Bye"] = "再见" });
            var file = Path.GetTempFileName();
            // The file holds a JSON array of Key/Value/State entries and gives only Hello, so
            // fr-FR differs from zh-CN in both content and source.
            File.WriteAllText(file, "[{\"Key\":\"Hello\",\"Value\":\"Bonjour\",\"State\":1}]");
            service.AddTranslateResourceByFilePath("fr-FR", file);

            service.SetCurrentLanguage("zh-CN");
            Assert.Equal("你好", service.Translate("Hello"));
            Assert.Equal("再见", service.Translate("Bye"));

            service.SetCurrentLanguage("fr-FR");
            Assert.Equal("Bonjour", service.Translate("Hello"));
            File.Delete(file);
        }

        [Fact]
        public void MissingFileIsLoggedAndChangesNothing()
        {
            var log = new TestLogEngine();
            Logger.RegisterEngine(log);
            var service = new TranslatorService();
            service.AddTranslateResource("de-DE", new Dictionary<string, string> { ["Hello"] = "Hallo" });

            service.AddTranslateResourceByFilePath("de-DE", "/no/such/language.json");
            service.SetCurrentLanguage("de-DE");

            Assert.Equal("Hallo", service.Translate("Hello"));
            // The test log engine writes each line as level then message, so the error line must
            // start with Error and name the missing path.
            Assert.Contains(log.Lines, l => l.StartsWith("Error") && l.Contains("/no/such/language.json"));
            log.Dispose();
        }
    }
}
