// Stand-in for the I2 Localization runtime: sources, the current language (kept in PlayerPrefs as I2 does) and term lookup.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        // The shipped terms file (src/Data/I2Languages.json, copied beside the game); read by a source that holds no terms of its own.
        public static string TermsFile = Path.Combine(AppContext.BaseDirectory, "Data", "I2Languages.json");
        const string LanguagePref = "I2 Language";
        public static readonly List<LanguageSource> Sources = new List<LanguageSource>();
        // Set by the game once the bundled language source has replaced the built-in one.
        public static bool postIntroSourceLoaded;
        public static event Action OnLocalizeEvent;
        static string current;

        public static string CurrentLanguage
        {
            get
            {
                if (current == null)
                {
                    string saved = PlayerPrefs.GetString(LanguagePref, "");
                    List<string> all = GetAllLanguages(true);
                    current = HasLanguage(saved) ? saved : all.Count > 0 ? all[0] : "";
                }
                return current;
            }
            set
            {
                if (!HasLanguage(value) || value == current) return;
                current = value;
                PlayerPrefs.SetString(LanguagePref, value);
                LocalizeAll();
            }
        }

        public static string CurrentLanguageCode
        {
            get
            {
                string lang = CurrentLanguage;
                foreach (LanguageSource s in AllSources())
                    foreach (LanguageData d in s.mLanguages) if (d.Name == lang) return d.Code;
                return "";
            }
        }

        public static List<string> GetAllLanguages(bool skipDisabled = true)
        {
            List<string> names = new List<string>();
            foreach (LanguageSource s in AllSources())
                foreach (LanguageData d in s.mLanguages) if (!names.Contains(d.Name)) names.Add(d.Name);
            return names;
        }

        public static bool HasLanguage(string language) { return !string.IsNullOrEmpty(language) && GetAllLanguages(true).Contains(language); }

        // The translation of term in the current language from the first source that has it, or null.
        public static string GetTranslation(string term)
        {
            string t;
            return TryGetTranslation(term, out t) ? t : null;
        }

        public static bool TryGetTranslation(string term, out string translation)
        {
            foreach (LanguageSource s in AllSources())
                if (s.TryGetTranslation(term, CurrentLanguage, out translation)) return true;
            translation = null;
            return false;
        }

        public static void AddSource(LanguageSource source) { if (!Sources.Contains(source)) Sources.Add(source); }
        public static void RemoveSource(LanguageSource source) { Sources.Remove(source); }

        public static void UpdateSources()
        {
            foreach (LanguageSource s in AllSources()) s.EnsureLoaded();
            if (current != null && !HasLanguage(current)) current = null;
            LocalizeAll();
        }

        public static void LocalizeAll() { if (OnLocalizeEvent != null) OnLocalizeEvent(); }

        // With no source added yet, the built-in one (I2's "I2Languages") is made from the terms file.
        static List<LanguageSource> AllSources()
        {
            if (Sources.Count == 0)
            {
                GameObject go = new GameObject("I2Languages");
                UnityEngine.Object.DontDestroyOnLoad(go);
                Sources.Add(go.AddComponent<LanguageSource>());
            }
            foreach (LanguageSource s in Sources) s.EnsureLoaded();
            return Sources;
        }
    }
}
