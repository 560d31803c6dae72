// Stand-in for the I2 Localization runtime: the Localize component that shows its term's translation in the Text beside it.
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

namespace I2.Loc
{
    public class Localize : MonoBehaviour
    {
        public enum TermModification { DontModify, ToUpper, ToLower, ToUpperFirst, ToTitle }

        public string mTerm = "";
        public TermModification PrimaryTermModifier = TermModification.DontModify;

        public string Term { get { return mTerm; } set { SetTerm(value); } }

        public void SetTerm(string primary)
        {
            mTerm = primary;
            OnLocalize();
        }

        void OnEnable() { LocalizationManager.OnLocalizeEvent += OnLocalizeAll; OnLocalize(); }
        void OnDisable() { LocalizationManager.OnLocalizeEvent -= OnLocalizeAll; }
        void OnLocalizeAll() { OnLocalize(); }

        // Shows the term's translation, modified, in the Text of this object; a term with no translation leaves the text as it is.
        public void OnLocalize()
        {
            string translation = LocalizationManager.GetTranslation(mTerm);
            Text target = GetComponent<Text>();
            if (translation == null || target == null) return;
            target.text = Modify(PrimaryTermModifier, translation);
        }

        internal static string Modify(TermModification m, string s)
        {
            switch (m)
            {
                case TermModification.ToUpper: return s.ToUpper();
                case TermModification.ToLower: return s.ToLower();
                case TermModification.ToUpperFirst: return s.Length == 0 ? s : char.ToUpper(s[0]) + s.Substring(1);
                case TermModification.ToTitle: return CultureInfo.CurrentCulture.TextInfo.ToTitleCase(s.ToLower());
                default: return s;
            }
        }
    }
}
