// Stand-in for the I2 Localization runtime: the SetLanguage component that switches the current language.
using UnityEngine;

namespace I2.Loc
{
    public class SetLanguage : MonoBehaviour
    {
        public string _Language = "";

        public void ApplyLanguage()
        {
            if (LocalizationManager.HasLanguage(_Language)) LocalizationManager.CurrentLanguage = _Language;
        }
    }
}
