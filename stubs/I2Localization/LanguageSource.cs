// Stand-in for the I2 Localization runtime: a language source, filled from the terms file.
// Terms file format: {"languages":[{"name":"English","code":"en"},...],"terms":{"TERM":["English text","French text",...]}};
// a term's list follows the language order, and a language missing from it falls back to the first language's text.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace I2.Loc
{
    public class LanguageData
    {
        public string Name, Code;
    }

    public class LanguageSource : MonoBehaviour
    {
        public List<LanguageData> mLanguages = new List<LanguageData>();
        readonly Dictionary<string, List<string>> terms = new Dictionary<string, List<string>>();

        // A source with no languages of its own holds what the shipped terms file holds.
        internal void EnsureLoaded()
        {
            if (mLanguages.Count == 0 && File.Exists(LocalizationManager.TermsFile)) Import_JSON(File.ReadAllText(LocalizationManager.TermsFile));
        }

        public void Import_JSON(string json)
        {
            JObject root = JObject.Parse(json);
            mLanguages.Clear();
            terms.Clear();
            foreach (JToken l in (JArray)root["languages"])
                mLanguages.Add(new LanguageData { Name = (string)l["name"], Code = (string)l["code"] });
            foreach (JProperty t in ((JObject)root["terms"]).Properties())
                terms[t.Name] = t.Value.ToObject<List<string>>();
        }

        public int GetLanguageIndex(string language)
        {
            for (int i = 0; i < mLanguages.Count; i++) if (mLanguages[i].Name == language) return i;
            return -1;
        }

        public bool TryGetTranslation(string term, string language, out string translation)
        {
            translation = null;
            List<string> texts;
            int i = GetLanguageIndex(language);
            if (term == null || i < 0 || !terms.TryGetValue(term, out texts) || texts.Count == 0) return false;
            translation = i < texts.Count && !string.IsNullOrEmpty(texts[i]) ? texts[i] : texts[0];
            return true;
        }
    }
}
