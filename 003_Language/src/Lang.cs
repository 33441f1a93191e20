/*
 * Translates keys by looking them up as JSON paths in per-language JSON files embedded in the
 * assembly. The constructor parses the requested language once, plus English as a fallback. Term
 * tries the current language, then English, and finally returns the key itself.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Reflection;

namespace Language
{
    public class Lang
    {
        private string CurLang { get; set; }
        private JObject Terms { get; set; }
        private JObject EngTerms { get; set; }

        /// <summary>
        /// Construction fails if the resource is absent, since StreamReader rejects a null stream.
        /// </summary>
        public Lang(string langCode)
        {
            CurLang = langCode;
            Terms = LoadLanguage(langCode);

            // If the language is not English, load the English language as fallback
            if (langCode != "en")
                EngTerms = LoadLanguage("en");
            else
                EngTerms = Terms;
        }

        // Sugar syntax
        public string Term(string term)
        {
            // SelectToken throws on a malformed path or a multi-match path, which also falls back
            // to English.
            try
            {
                var result = Terms.SelectToken(term);
                return (result != null) ? result.ToString() : EngTerm(term);
            }
            catch
            {
                return EngTerm(term);
            }
        }

        // Sugar syntax
        public string EngTerm(string term)
        {
            var result = EngTerms.SelectToken(term);
            // A key missing from English comes back unchanged, e.g. "menu.open" yields
            // "menu.open".
            return (result != null) ? result.ToString() : term;
        }

        // Load language from embedded resource
        private JObject LoadLanguage(string langCode)
        {
            return JObject.Parse(GetResourceFileData(langCode + ".json"));
        }

        // Get a resourc
        private string GetResourceFileData(string fileName)
        {
            string res, resourcePath;
            Assembly assembly = Assembly.GetExecutingAssembly();

            // Code "fr" resolves to resource "Language.Langs.fr.json".
            resourcePath = "Language.Langs." + fileName;
            using (Stream stream = assembly.GetManifestResourceStream(resourcePath))
            using (StreamReader reader = new StreamReader(stream))
            {
                res = reader.ReadToEnd();
            }
            return res;
        }
    }
}
