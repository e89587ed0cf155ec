/*
 * Runs the start menu buttons: new game, load, settings, quit and two scene jumps. Every scene
 * change goes through FadeAndLoadScene, which fades a black image chosen by the language stored in
 * PlayerPrefs up to fadeTargetAlpha, holds, then loads. While darkening, the image blocks clicks.
 * CloseAllPanels hides the load and settings panels before any button opens one, and Escape closes
 * both.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class StartHubMenu : MonoBehaviour
{
    [Header("Panels")]
    public GameObject loadPanel;
    public GameObject settingPre;
    private GameObject settingsPanel;
    [Header("Scene")]
    public string newGameScene = "Scene1-1";
    public string fallbackSceneIfNoSave = "Scene1-1";
    public float fadeDuration = 0.6f;
    [Range(0f, 1f)]
    public float fadeTargetAlpha = 1f; 
    [Header("Fade Language")]
    public string languagePrefsKey = "Language";
    [Header("Fade")]
    public Image fadeImage;          // 中文：黑屏 Image
    public Image fadeImageEnglish;   // 英文：黑屏 Image
    public Image fadeImageJapanese;  // 日文：黑屏 Image
    [Header("Managers (Optional)")]
    public SaveLoadManager saveLoad;
    [Header("System")]
    public bool lockTo60Fps = true;


    void Awake()
    {
        if (lockTo60Fps)
        {
            Application.targetFrameRate = 60;
            QualitySettings.vSyncCount = 1;
            QualitySettings.antiAliasing = 2;
        }
        // Looked up only when not assigned in the Inspector. Btn_OpenLoad looks again in case the
        // manager appears later.
        if (!saveLoad) saveLoad = FindObjectOfType<SaveLoadManager>();

        // 初始化三张图都透明 & 不挡点击
        InitFadeImage(fadeImage);
        InitFadeImage(fadeImageEnglish);
        InitFadeImage(fadeImageJapanese);

        if (settingPre != null)
        {
            // Expects settingPre to have a Canvas/Panel child. The panel starts hidden.
            settingsPanel = settingPre.transform.Find("Canvas/Panel").gameObject;
            settingsPanel.SetActive(false);
        }
    }
    

    void Update()
    {
        // 可选：ESC 关闭所有二级面板
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            CloseAllPanels();
        }
    }

// —— 给按钮 OnClick 用的公共方法 —— //

    public void Btn_NewGame()
    {
        CloseAllPanels();
        StartCoroutine(FadeAndLoadScene(newGameScene));
    }
    
    public void Btn_OpenLoad()
    {
        // This also hides loadPanel, which is shown again below when it serves as the save panel.
        CloseAllPanels(); // 先关闭其他二级面板

        // 确保拿到 SaveLoadManager
        if (saveLoad == null)
            saveLoad = FindObjectOfType<SaveLoadManager>();

        if (saveLoad == null)
        {
            Debug.LogWarning("No SaveLoadManager");
            return;
        }

        // 依赖 SaveLoadManager 的“savePanel”来控制显示
        if (saveLoad.savePanel == null)
            saveLoad.savePanel = loadPanel; // 也可在 Inspector 指定

        if (saveLoad.savePanel == null)
        {
            Debug.LogWarning("No 'save Panel' in this scene.");
            return;
        }
        // savePanel is loadPanel only when the manager had none of its own. The panel is shown
        // before OnClickLoad and loadtext run.
        saveLoad.savePanel.SetActive(true);
        saveLoad.OnClickLoad();
        saveLoad.loadtext();

    }

    public void Btn_OpenSettings()
    {
        CloseAllPanels();
        // CloseAllPanels has just hidden the settings panel, so this toggle always opens it.
        ToggleSettingsPanel();
    }

    public void Btn_Quit()
    {
        Application.Quit(); // 仅在打包后生效；编辑器需停止 Play
    }

    /// 关闭所有子面板（给各面板 Back / EscBack 用）
    public void Btn_ClosePanels()
    {
        CloseAllPanels();
    }

    // 可选：Gallery 预留
    public void Btn_Gallery_NotReady()
    {
        Debug.Log("[StartHubMenu] Gallery 尚未实现。");
    }

    // —— 内部工具 —— //
    private void CloseAllPanels()
    {
        if (loadPanel) loadPanel.SetActive(false);
        if (settingsPanel) settingsPanel.SetActive(false);
    }
    
    private IEnumerator FadeAndLoadScene(string targetScene)
    {

        // 淡入到黑屏（用按钮点击时的目标透明度）
        yield return FadeTo(fadeTargetAlpha);

        SceneManager.LoadScene(targetScene);
    }

    private IEnumerator FadeTo(float alpha)
    {
        Image img = GetLanguageFadeImage();
        // With no image for the language, both the fade and the hold are skipped, and the scene
        // loads at once.
        if (!img) yield break;

        // 先把三张都清零（防止残留）
        foreach (var im in new[] { fadeImage, fadeImageEnglish, fadeImageJapanese })
        {
            if (!im) continue;
            var col0 = im.color;
            col0.a = 0f;
            im.color = col0;
            im.raycastTarget = false; // 淡入前不挡点击
        }

        // 只启用当前语言那张
        img.gameObject.SetActive(true);
        img.raycastTarget = true; // 淡入过程/黑屏时挡点击，防连点

        float t = 0f;
        float duration = fadeDuration;
        Color c = img.color;
        // The start is 0 after the clearing above, so this fades from 0 to the target over
        // fadeDuration (0.6 s by default).
        float startA = c.a;

        while (t < duration)
        {
            t += Time.deltaTime;
            c.a = Mathf.Lerp(startA, alpha, t / duration);
            img.color = c;
            yield return null;
        }

        c.a = alpha;
        img.color = c;

        // The screen holds dark for 1.7 s, so with the default fade about 2.3 s pass from the click
        // to the scene load.
        yield return new WaitForSeconds(1.7f);
    }
    
    public void ToggleSettingsPanel()
    {
        // Uses activeSelf, so the panel's own flag decides the toggle, whatever state its parents
        // are in.
        if (settingsPanel != null)
        {
            bool isActive = settingsPanel.activeSelf;
            settingsPanel.SetActive(!isActive);
        }
    }

    /// <summary>
    /// Clearing alpha and raycastTarget means a hidden fade image neither shows nor catches clicks.
    /// Its GameObject's active state is left as it is.
    /// </summary>
    private void InitFadeImage(Image img)
    {
        if (!img) return;
        var col = img.color;
        col.a = 0f;
        img.color = col;
        img.raycastTarget = false;
    }

    private Image GetLanguageFadeImage()
    {
        // The stored code is trimmed and lower-cased, so " EN " selects English, and "cn" is
        // treated like "zh".
        string lang = PlayerPrefs.GetString("language", "zh").Trim().ToLowerInvariant();

        switch (lang)
        {
            case "en":
                return fadeImageEnglish ? fadeImageEnglish : fadeImage; // 没赋值就回退中文
            case "jp":
                return fadeImageJapanese ? fadeImageJapanese : fadeImage; // 没赋值就回退中文
            case "zh":
            case "cn":
                return fadeImage;
            // Any other code, such as "fr", gets the English image with no fallback. If that image
            // is unassigned, FadeTo returns at once.
            default:
                return fadeImageEnglish;
        }
    }
    
    public void JumpToScene36()
    {
        // Both jumps use the same fade and hold as a new game before loading their named scene.
        StartCoroutine(FadeAndLoadScene("yuluoIF-36"));
    }
    
    public void JumpTobattle()
    {
        StartCoroutine(FadeAndLoadScene("yuluoIF-3battle"));
    }

}
