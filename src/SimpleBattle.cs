/*
 * Runs a timed click battle on a UI canvas: maids appear as buttons at random spots inside
 * spawnArea, each click moves enemy health toward the win value, and each maid that times out
 * resets the combo and pushes health back. Update drives the clock, maid lifetimes and spawning,
 * while HitMaid and UseSkill apply damage and call Win when the goal is reached. liveMaids, which
 * maps each maid button to its remaining seconds, is the shared state, and the playing, ended and
 * IsPaused flags gate every action. StartBattle resets everything; Win saves a best time to
 * PlayerPrefs and may load another scene.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SimpleBattle : MonoBehaviour
{
    [Header("女仆生成")]
    [Min(0.1f)] public float spawnInterval = 0.8f;
    [Min(0.1f)] public float maidLifetime = 1.5f;
    [Min(1)] public int maxOnScreen = 5;
    public RectTransform spawnArea;
    public Sprite[] maidSprites;
    public Vector2 maidSize = new Vector2(130f, 160f);
    [Min(0f)] public float edgePadding = 12f;

    [Header("血量与伤害")]
    [Min(1)] public int maxHealth = 100;
    public Slider enemyHealthBar;
    public TMP_Text healthText;
    [Min(1)] public int hitDamage = 5;
    [Min(0)] public int missedHeal = 2;

    [Header("连击与全屏技能")]
    [Min(1)] public int hitsForSkill = 20;
    public TMP_Text comboText;
    public Button skillButton;
    [Min(0)] public int skillBonusDamage;

    [Header("设置菜单暂停")]
    public GameObject settingPanel;

    [Header("命中视觉效果（可选）")]
    public Sprite hitEffectSprite;
    public Vector2 hitEffectSize = new Vector2(180f, 180f);
    [Min(0.01f)] public float hitEffectDuration = 0.22f;

    [Header("Combo 表现")]
    public Color comboNormalColor = Color.white;
    public Color comboHighColor = new Color(1f, 0.75f, 0.25f);
    public Color comboReadyColor = new Color(1f, 0.4f, 0.75f);
    [Min(1)] public int highComboThreshold = 10;
    [Min(1f)] public float comboPunchScale = 1.35f;
    [Min(0.1f)] public float comboReturnSpeed = 6f;

    [Header("竞速计时 / 本机记录")]
    public TMP_Text timerText;
    public string recordId = "";
    public TMP_Text resultText;
    public bool showBestTimeOnHUD = false;

    [Header("开战提示（可选）")]
    public TMP_Text instructionText;
    [Min(0f)] public float instructionDuration = 2.5f;
    public string victorySceneName = "";

    [Header("结束战斗")]
    public GameObject victoryPanel;
    /// <summary>
    /// Seconds after victory during which input cannot continue; counted in unscaled time and
    /// frozen while paused.
    /// </summary>
    const float victoryInputLockSeconds = 1f;
    public bool startAutomatically = true;
    /// <summary>
    /// When set, health starts at 0 and hits fill it up to maxHealth instead of draining it from
    /// maxHealth to 0; misses then lower it instead of raising it.
    /// </summary>
    public bool reverseProgress;
    public bool waitForInputToContinue = true;

    Coroutine introCoroutine;
    Coroutine continueCoroutine;
    float spawnTimer;
    /// <summary>
    /// A maid is on screen exactly while its button is a key here.
    /// </summary>
    readonly Dictionary<Button, float> liveMaids = new Dictionary<Button, float>();
    readonly List<Button> expiredMaids = new List<Button>();
    /// <summary>
    /// Reused scratch list for snapshots of the liveMaids keys, so the dictionary can change while
    /// the copy is iterated, without allocating each frame.
    /// </summary>
    readonly List<Button> allMaids = new List<Button>();
    int health;
    int combo;
    float bestSeconds = -1f;
    float comboScale = 1f;
    Vector3 comboOriginalScale = Vector3.one;
    bool skillReady;
    bool playing;
    bool ended;
    float elapsedSeconds;
    int missedCount;
    int maxComboAchieved;
    bool isNewRecord;

    /// <summary>
    /// Results of the last battle; they keep their values after Win until StartBattle resets them.
    /// </summary>
    public float ClearTimeSeconds => elapsedSeconds;
    public int MissedCount => missedCount;
    public int MaxComboAchieved => maxComboAchieved;
    public bool IsNewRecord => isNewRecord;
    public bool BattleEnded => ended;
    public string ClearTimeText => FormatTime(elapsedSeconds);
    /// <summary>
    /// A blank recordId falls back to the active scene name, so each scene keeps its own best time
    /// unless several share one id.
    /// </summary>
    string BestTimeKey => "SimpleBattle.BestTimeMs." + (string.IsNullOrWhiteSpace(recordId) ? SceneManager.GetActiveScene().name : recordId);
    /// <summary>
    /// The game counts as paused whenever the settings panel is active; timers, clicks and the
    /// skill all check this.
    /// </summary>
    bool IsPaused => settingPanel != null && settingPanel.activeInHierarchy;

    void Start()
    {
        // vSync is turned off so that targetFrameRate takes effect.
        QualitySettings.vSyncCount = 0;
        Application.targetFrameRate = 60;

        // Captured before any punch scaling, so the animation always scales relative to the
        // layout's own scale.
        if (comboText != null) comboOriginalScale = comboText.rectTransform.localScale;
        if (skillButton != null)
            skillButton.onClick.AddListener(UseSkill);
        if (victoryPanel != null)
            victoryPanel.SetActive(false);
        if (instructionText != null)
            instructionText.gameObject.SetActive(false);

        LoadBestTime();
        UpdateTimerUI();
        
        if (startAutomatically)
        {
            StartBattle();
        }
        else
        {
            UpdateUI();
        }
    }

    /// <summary>
    /// Can be called again to restart: it stops a pending victory continue so an old scene load
    /// cannot fire, removes leftover maids and resets every counter. playing stays false until the
    /// intro text has finished, or becomes true at once when there is no intro.
    /// </summary>
    public void StartBattle()
    {
        // 重新开始当前挑战
        if (continueCoroutine != null)
        {
            StopCoroutine(continueCoroutine);
            continueCoroutine = null;
        }
        ClearAllMaids();
        health = reverseProgress ? 0 : Mathf.Max(1, maxHealth);
        combo = 0;
        comboScale = 1f;
        if (comboText != null) comboText.rectTransform.localScale = comboOriginalScale;
        skillReady = false;
        elapsedSeconds = 0f;
        missedCount = 0;
        maxComboAchieved = 0;
        isNewRecord = false;
        if (introCoroutine != null)
        {
            StopCoroutine(introCoroutine);
            introCoroutine = null;
        }
        if (resultText != null) resultText.text = "";
        LoadBestTime();
        spawnTimer = 0f;
        ended = false;
        playing = false;
        if (victoryPanel != null) victoryPanel.SetActive(false);
        UpdateTimerUI();
        UpdateUI();

        if (instructionText != null && instructionDuration > 0f)
        {
            introCoroutine = StartCoroutine(ShowBattleInstruction());
        }
        else
        {
            if (instructionText != null) instructionText.gameObject.SetActive(false);
            playing = true;
        }
    }

    IEnumerator ShowBattleInstruction()
    {
        // The label's current text is used as the localization key.
        instructionText.text = Localization.T(instructionText.text);
        instructionText.gameObject.SetActive(true);
        float remaining = instructionDuration;
        while (remaining > 0f)
        {
            // Unscaled time keeps the intro running regardless of timeScale, but counting stops
            // while the settings panel is open.
            if (!IsPaused) remaining -= Time.unscaledDeltaTime;
            yield return null;
        }
        if (instructionText != null) instructionText.gameObject.SetActive(false);
        playing = true;
        introCoroutine = null;
    }

    void Update()
    {
        // Combo 文字回弹动画
        if (playing && !ended && !IsPaused && comboText != null)
        {
            comboScale = Mathf.MoveTowards(comboScale, 1f, comboReturnSpeed * Time.deltaTime);
            comboText.rectTransform.localScale = comboOriginalScale * comboScale;
        }

        if (!playing || ended || IsPaused) return;

        // 计时
        elapsedSeconds += Time.deltaTime;
        UpdateTimerUI();

        // 女仆倒计时
        expiredMaids.Clear();
        allMaids.Clear();
        allMaids.AddRange(liveMaids.Keys);
        foreach (var b in allMaids)
        {
            if (liveMaids.ContainsKey(b))
            {
                float left = liveMaids[b] - Time.deltaTime;
                liveMaids[b] = left;
                if (left <= 0f)
                {
                    expiredMaids.Add(b);
                }
            }
        }
        foreach (var b in expiredMaids)
        {
            if (liveMaids.ContainsKey(b))
            {
                RemoveMaid(b);
                combo = 0;
                missedCount++;
                // A miss helps the enemy. Example: health 40 and missedHeal 2 give 42 in normal
                // mode and 38 in reverse mode, clamped to maxHealth or 0.
                health = reverseProgress
                    ? Mathf.Max(0, health - missedHeal)
                    : Mathf.Min(maxHealth, health + missedHeal);
            }
        }
        if (expiredMaids.Count > 0) UpdateUI();

        // 生成女仆
        spawnTimer -= Time.deltaTime;
        // spawnTimer starts at 0, so the first maid appears on the first playing frame; when the
        // screen is full the timer still resets, so the next try waits a whole interval.
        if (spawnTimer <= 0f)
        {
            spawnTimer = Mathf.Max(0.1f, spawnInterval);
            if (liveMaids.Count < Mathf.Max(1, maxOnScreen))
                SpawnMaid();
        }

        // 全屏技能热键 Q
        if (skillReady && Input.GetKeyDown(KeyCode.Q))
            UseSkill();
    }

    // ---------- 女仆生成 / 击破 ----------

    void SpawnMaid()
    {
        // Spawning is skipped when there is no area or sprite, or when the area cannot hold a maid
        // plus padding on both sides.
        if (spawnArea == null || maidSprites == null || maidSprites.Length == 0) return;

        Rect area = spawnArea.rect;
        // Shrinks the allowed centre range by half a maid plus edgePadding per side. Example: an
        // 800-wide rect with a centre pivot spans -400 to 400; width 130 and padding 12 give halfW
        // 77, so x is drawn from -323 to 323. With a bottom-left pivot the draw is 77 to 723, and
        // subtracting the centre of 400 yields the same offsets.
        float halfW = maidSize.x * 0.5f + edgePadding;
        float halfH = maidSize.y * 0.5f + edgePadding;
        float xmin = area.xMin + halfW;
        float xmax = area.xMax - halfW;
        float ymin = area.yMin + halfH;
        float ymax = area.yMax - halfH;
        if (xmin > xmax || ymin > ymax) return;

        GameObject go = new GameObject("Maid", typeof(RectTransform), typeof(Image), typeof(Button));
        go.transform.SetParent(spawnArea, false);
        RectTransform rt = (RectTransform)go.transform;
        rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
        rt.pivot = new Vector2(0.5f, 0.5f);
        rt.sizeDelta = maidSize;

        // 锚点在区域中心，随机位置换算为相对区域中心的偏移
        Vector2 areaCenter = new Vector2(area.xMin + area.width * 0.5f, area.yMin + area.height * 0.5f);
        rt.anchoredPosition = new Vector2(Random.Range(xmin, xmax), Random.Range(ymin, ymax)) - areaCenter;

        Image img = go.GetComponent<Image>();
        img.sprite = maidSprites[Random.Range(0, maidSprites.Length)];
        img.preserveAspect = true;
        img.raycastTarget = true;

        Button b = go.GetComponent<Button>();
        b.transition = Selectable.Transition.None;
        // The lambda captures this button, so the handler knows which maid was hit.
        b.onClick.AddListener(() => HitMaid(b));

        liveMaids.Add(b, Mathf.Max(0.1f, maidLifetime));
        UpdateUI();
    }

    void HitMaid(Button maid)
    {
        // Ignores clicks outside active play, while paused, or on a maid already removed or whose
        // lifetime has run out.
        if (!playing || ended || IsPaused || !liveMaids.ContainsKey(maid)) return;
        if (liveMaids[maid] <= 0f) return;
        // The effect copies the maid's anchors and position, so it is made before the maid is
        // removed.
        SpawnHitEffect(maid);
        RemoveMaid(maid);

        // With the defaults, maxHealth 100 and hitDamage 5 need 20 hits to win when nothing is
        // missed.
        health = reverseProgress
            ? Mathf.Min(maxHealth, health + hitDamage)
            : Mathf.Max(0, health - hitDamage);
        combo++;
        maxComboAchieved = Mathf.Max(maxComboAchieved, combo);
        comboScale = comboPunchScale;
        // Once reached, the skill stays ready until it is used or the battle restarts, even if a
        // later miss resets the combo.
        if (combo >= hitsForSkill) skillReady = true;
        UpdateUI();

        bool won = reverseProgress ? health >= maxHealth : health <= 0;
        if (won) Win();
    }

    /// <summary>
    /// Reached from skillButton and the Q key. It clears every live maid and deals hitDamage per
    /// maid plus skillBonusDamage; 3 maids, hitDamage 5 and a bonus of 10 give 25. With no maids on
    /// screen it does nothing and the charge is kept.
    /// </summary>
    public void UseSkill()
    {
        if (!playing || ended || IsPaused || !skillReady) return;
        if (liveMaids.Count == 0) return;

        int count = liveMaids.Count;
        allMaids.Clear();
        allMaids.AddRange(liveMaids.Keys);
        foreach (var m in allMaids) SpawnHitEffect(m);
        ClearAllMaids();

        int total = count * hitDamage + skillBonusDamage;
        health = reverseProgress
            ? Mathf.Min(maxHealth, health + total)
            : Mathf.Max(0, health - total);
        skillReady = false;
        combo = 0;
        UpdateUI();

        bool won = reverseProgress ? health >= maxHealth : health <= 0;
        if (won) Win();
    }

    void SpawnHitEffect(Button maid)
    {
        if (hitEffectSprite == null || maid == null || spawnArea == null) return;
        GameObject go = new GameObject("MaidHitEffect", typeof(RectTransform), typeof(Image));
        go.transform.SetParent(spawnArea, false);
        RectTransform rt = (RectTransform)go.transform;
        RectTransform origin = maid.transform as RectTransform;
        rt.anchorMin = origin.anchorMin;
        rt.anchorMax = origin.anchorMax;
        rt.pivot = origin.pivot;
        rt.anchoredPosition = origin.anchoredPosition;
        rt.sizeDelta = hitEffectSize;
        Image img = go.GetComponent<Image>();
        img.sprite = hitEffectSprite;
        img.preserveAspect = true;
        img.raycastTarget = false;
        // Last sibling, so it draws above the maids under the same parent.
        go.transform.SetAsLastSibling();
        StartCoroutine(AnimateHitEffect(rt, img));
    }

    /// <summary>
    /// Grows the effect from 0.7 to 1.25 of its size while alpha fades from 1 to 0, then destroys
    /// it; halfway through it is at scale 0.975 and half alpha. Pausing freezes it, and the loop
    /// ends early if the object is destroyed elsewhere.
    /// </summary>
    IEnumerator AnimateHitEffect(RectTransform rt, Image image)
    {
        float elapsed = 0f;
        float duration = Mathf.Max(0.01f, hitEffectDuration);
        while (elapsed < duration && rt != null)
        {
            if (!IsPaused) elapsed += Time.deltaTime;
            float t = Mathf.Clamp01(elapsed / duration);
            rt.localScale = Vector3.one * Mathf.Lerp(0.7f, 1.25f, t);
            Color c = image.color;
            c.a = 1f - t;
            image.color = c;
            yield return null;
        }
        if (rt != null) Destroy(rt.gameObject);
    }

    void RemoveMaid(Button maid)
    {
        liveMaids.Remove(maid);
        if (maid != null)
        {
            // Disabling the button stops further clicks in the frame before Destroy takes effect.
            maid.interactable = false;
            Destroy(maid.gameObject);
        }
    }

    void ClearAllMaids()
    {
        // Iterates a snapshot because RemoveMaid removes entries from liveMaids.
        allMaids.Clear();
        allMaids.AddRange(liveMaids.Keys);
        foreach (var m in allMaids) RemoveMaid(m);
        liveMaids.Clear();
    }

    // ---------- UI ----------

    void UpdateUI()
    {
        if (enemyHealthBar != null) { enemyHealthBar.maxValue = Mathf.Max(1, maxHealth); enemyHealthBar.value = health; }
        if (healthText != null) healthText.text = health + "/" + Mathf.Max(1, maxHealth);
        if (comboText != null)
        {
            comboText.text = skillReady
                ? "♦  " + Localization.T("ui.simplebattle.skill_ready") + "  ♦"
                : "COMBO  " + combo + " / " + hitsForSkill;
            comboText.color = skillReady ? comboReadyColor : (combo >= highComboThreshold ? comboHighColor : comboNormalColor);
        }
        if (skillButton != null)
        {
            skillButton.gameObject.SetActive(skillReady && !ended);
            // Clickable only while there are maids for the skill to hit.
            skillButton.interactable = playing && !ended && liveMaids.Count > 0;
        }
    }

    /// <summary>
    /// Truncates to hundredths; 75.678 s gives 7567, which is 1 minute, 15 seconds and 67
    /// hundredths, shown as 01:15.67.
    /// </summary>
    static string FormatTime(float seconds)
    {
        int total = Mathf.Max(0, Mathf.FloorToInt(seconds * 100f));
        int minutes = total / 6000;
        int secs = (total % 6000) / 100;
        int hundredths = total % 100;
        return string.Format("{0:00}:{1:00}.{2:00}", minutes, secs, hundredths);
    }

    void LoadBestTime()
    {
        // Best times are stored as whole milliseconds, and the default of -1 marks a missing
        // record.
        int ms = PlayerPrefs.GetInt(BestTimeKey, -1);
        bestSeconds = ms >= 0 ? ms / 1000f : -1f;
    }

    void UpdateTimerUI()
    {
        if (timerText == null) return;
        timerText.text = Localization.T("ui.simplebattle.time") + "  " + FormatTime(elapsedSeconds);
        if (showBestTimeOnHUD && bestSeconds >= 0f)
            timerText.text += "\n" + Localization.T("ui.simplebattle.best") + "  " + FormatTime(bestSeconds);
    }

    void Win()
    {
        ended = true;
        playing = false;
        // The first clear always counts as a record; the time is stored rounded to milliseconds
        // and written out at once.
        isNewRecord = bestSeconds < 0f || elapsedSeconds < bestSeconds;
        if (isNewRecord)
        {
            PlayerPrefs.SetInt(BestTimeKey, Mathf.Max(0, Mathf.RoundToInt(elapsedSeconds * 1000f)));
            PlayerPrefs.Save();
            bestSeconds = elapsedSeconds;
        }
        UpdateTimerUI();

        if (resultText != null)
        {
            resultText.text = Localization.T("ui.simplebattle.clear") + "  " + FormatTime(elapsedSeconds)
                + (isNewRecord ? "\n" + Localization.T("ui.simplebattle.new_record") : "\n" + Localization.T("ui.simplebattle.best") + "  " + FormatTime(bestSeconds))
                + "\n" + Localization.T("ui.simplebattle.max_combo") + "  " + maxComboAchieved
                + "\n" + Localization.T("ui.simplebattle.missed") + "  " + missedCount;
        }

        Debug.Log("[SimpleBattle] Clear " + FormatTime(elapsedSeconds) + ", maxCombo=" + maxComboAchieved + ", missed=" + missedCount + ", newRecord=" + isNewRecord);

        // Removes remaining maids so none can be clicked behind the victory panel.
        ClearAllMaids();
        UpdateUI();
        if (victoryPanel != null) victoryPanel.SetActive(true);
        if (!string.IsNullOrEmpty(victorySceneName))
        {
            if (waitForInputToContinue)
            {
                continueCoroutine = StartCoroutine(WaitForVictoryContinue());
            }
            else
            {
                SceneManager.LoadScene(victorySceneName);
            }
        }
    }

    /// <summary>
    /// After the lock time it waits until every key and mouse button is released, so input held
    /// from the final click does not skip the screen, then loads the scene on the next fresh press
    /// made while not paused.
    /// </summary>
    IEnumerator WaitForVictoryContinue()
    {
        float remaining = Mathf.Max(0f, victoryInputLockSeconds);
        while (remaining > 0f)
        {
            if (!IsPaused) remaining -= Time.unscaledDeltaTime;
            yield return null;
        }

        while (Input.anyKey)
        {
            yield return null;
        }

        while (true)
        {
            if (!IsPaused && Input.anyKeyDown)
            {
                SceneManager.LoadScene(victorySceneName);
                yield break;
            }
            yield return null;
        }
    }

    /// <summary>
    /// Pairs with the AddListener in Start, so a button that outlives this component stops calling
    /// UseSkill.
    /// </summary>
    void OnDestroy()
    {
        // 清理技能按钮监听
        if (skillButton != null)
            skillButton.onClick.RemoveListener(UseSkill);
    }
}
