/*
 * On first run, stores a language code derived from the system language; every run then
 * initializes Localization from the saved code, and the object survives scene loads.
 */
using UnityEngine;

public class LanguageBootstrapper : MonoBehaviour {
    void Awake() {
        if (!PlayerPrefs.HasKey("language")) {
            string detected = DetectDefaultLang();
            PlayerPrefs.SetString("language", detected);
            PlayerPrefs.Save();
        }
        Localization.Init(PlayerPrefs.GetString("language", "cn"));
        DontDestroyOnLoad(gameObject);
    }

    string DetectDefaultLang() {
        // Traditional Chinese maps to zh, and any language not listed falls back to en.
        switch (Application.systemLanguage) {
            case SystemLanguage.ChineseSimplified:   return "cn";
            case SystemLanguage.ChineseTraditional:  return "zh";
            case SystemLanguage.Japanese:            return "jp";
            case SystemLanguage.English:             return "en";
            default:                                 return "en";
        }
    }
}
