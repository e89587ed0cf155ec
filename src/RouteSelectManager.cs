/*
 * Builds the route selection screen from saved progress. Start first runs AffectionPatch, which
 * may raise stored affection. It then reads each route's affection and, for each button, checks it
 * against the memory state from RouteStateSetter. A button opens its scene only if affection is at
 * least 40 and the memory state matches the route. Otherwise a click shows a localized lock hint.
 * Hovering shows a hint, lights the heart on unlocked routes, and clears both on exit.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using TMPro;

public class RouteSelectManager : MonoBehaviour
{
    public Button yuluoButton;
    public Button xingxiaButton;
    public Button yeyiButton;

    public GameObject yuluoHeart;
    public GameObject xingxiaHeart;
    public GameObject yeyiHeart;

    public TMP_Text hintText;

    /// <summary>
    /// Used as the unlock threshold and as the floor AffectionPatch raises completed routes to.
    /// </summary>
    const int RequiredAffection = 40;
    /// <summary>
    /// These values match the integer values of RouteStateSetter.XXMemoryState, ForgetXX 0 and
    /// RememberXX 1.
    /// </summary>
    const int STATE_FORGET_XX = 0;
    const int STATE_REMEMBER_XX = 1;

    void Start()
    {
        // Runs before the affection reads, so patched values count on this visit.
        AffectionPatch();

        int yuluoAffection = PlayerPrefs.GetInt("yuluoAffection", 0);
        int xingxiaAffection = PlayerPrefs.GetInt("xingxiaAffection", 0);
        int yeyiAffection = PlayerPrefs.GetInt("yeyiAffection", 0);

        Debug.Log("[RouteSelect] XXMemoryState = " + RouteStateSetter.GetState());

        SetupButton(yuluoButton, yuluoHeart, yuluoAffection, "yuluo-1",
                    "进入雨落线", "好感度不足", STATE_FORGET_XX);

        SetupButton(xingxiaButton, xingxiaHeart, xingxiaAffection, "xingxia-1",
                    "进入星夏线", "好感度不足", STATE_REMEMBER_XX);

        SetupButton(yeyiButton, yeyiHeart, yeyiAffection, "yeyi-1",
                    "进入夜翊线", "好感度不足", STATE_FORGET_XX);

        ClearHint();
    }

    void SetupButton(
        Button btn,
        GameObject heartEffect,
        int affection,
        string sceneName,
        string enterKey,
        string lockedKey,
        int requiredMemoryState)
    {
        if (btn == null)
        {
            Debug.LogError("[RouteSelect] Button is null.");
            return;
        }

        // For example, 39 stays locked and 40 unlocks.
        bool affectionUnlocked = affection >= RequiredAffection;

        int currentMemoryState = RouteStateSetter.GetState();
        bool memoryUnlocked = (currentMemoryState == requiredMemoryState);

        bool unlocked = affectionUnlocked && memoryUnlocked;

        string finalLockedKey = lockedKey;

        // A memory mismatch replaces lockedKey with a memory-specific key. The passed lockedKey is
        // shown only when memory matches but affection is short.
        if (!memoryUnlocked)
        {
            if (requiredMemoryState == STATE_REMEMBER_XX)
            {
                finalLockedKey = "route.lock.xingxia";
            }
            else
            {
                finalLockedKey = "route.lock.promise";
            }
        }

        Debug.Log(
            $"[RouteSelect] Button: {btn.name}, " +
            $"Affection: {affection}, " +
            $"AffectionUnlocked: {affectionUnlocked}, " +
            $"CurrentMemoryState: {currentMemoryState}, " +
            $"RequiredMemoryState: {requiredMemoryState}, " +
            $"MemoryUnlocked: {memoryUnlocked}, " +
            $"Unlocked: {unlocked}, " +
            $"Scene: {sceneName}"
        );

        if (heartEffect != null)
        {
            heartEffect.SetActive(false);
        }

        // Locked buttons stay clickable so a click can show why the route is closed.
        btn.interactable = true;
        // Old handlers are removed before new ones are added, so running setup again does not
        // stack loads or hints.
        btn.onClick.RemoveAllListeners();

        if (unlocked)
        {
            btn.onClick.AddListener(() =>
            {
                Debug.Log("[RouteSelect] Load scene: " + sceneName);
                SceneManager.LoadScene(sceneName);
            });
        }
        else
        {
            btn.onClick.AddListener(() =>
            {
                Debug.Log("[RouteSelect] " + btn.name + " locked.");
                SetHint(finalLockedKey);
            });
        }

        EventTrigger trigger = btn.GetComponent<EventTrigger>();

        if (trigger == null)
        {
            trigger = btn.gameObject.AddComponent<EventTrigger>();
        }

        // Existing entries are cleared for the same reason, including any set up on the prefab.
        trigger.triggers.Clear();

        AddEvent(trigger, EventTriggerType.PointerEnter, () =>
        {
            // unlocked and finalLockedKey are captured at setup. Changes to PlayerPrefs afterwards
            // do not show until setup runs again.
            SetHint(unlocked ? enterKey : finalLockedKey);

            if (unlocked && heartEffect != null)
            {
                heartEffect.SetActive(true);
            }
        });

        AddEvent(trigger, EventTriggerType.PointerExit, () =>
        {
            ClearHint();

            if (heartEffect != null)
            {
                heartEffect.SetActive(false);
            }
        });
    }

    void SetHint(string key)
    {
        if (hintText == null)
        {
            Debug.LogWarning("[RouteSelect] hintText 没有绑定。");
            return;
        }

        hintText.text = Localization.T(key);

        Debug.Log("[RouteSelect] Hint Key: " + key + ", Text: " + hintText.text);
    }

    void ClearHint()
    {
        if (hintText != null)
        {
            hintText.text = "";
        }
    }

    void AddEvent(EventTrigger trigger, EventTriggerType type, UnityEngine.Events.UnityAction action)
    {
        EventTrigger.Entry entry = new EventTrigger.Entry();
        entry.eventID = type;
        // Turns the parameterless action into EventTrigger's callback form, which takes event
        // data. That data is ignored.
        entry.callback.AddListener((data) => action.Invoke());
        trigger.triggers.Add(entry);
    }

    /// <summary>
    /// For each route, if every listed scene flag is 1, affection is raised to at least
    /// RequiredAffection with Max and never lowered. For example, 25 becomes 40 and 55 stays 55. If
    /// any flag is missing, that route is left as it is.
    /// </summary>
    void AffectionPatch()
    {
        bool yeyiReady =
            PlayerPrefs.GetInt("affectionAddedForScene1-7", 0) == 1 &&
            PlayerPrefs.GetInt("affectionAddedForScene2-5-2", 0) == 1 &&
            PlayerPrefs.GetInt("affectionAddedForScene4-2-1", 0) == 1 &&
            PlayerPrefs.GetInt("affectionAddedForScene5-5-1", 0) == 1;

        if (yeyiReady)
        {
            PlayerPrefs.SetInt(
                "yeyiAffection",
                Mathf.Max(PlayerPrefs.GetInt("yeyiAffection", 0), RequiredAffection)
            );
        }

        bool yuluoReady =
            PlayerPrefs.GetInt("affectionAddedForScene2-9-1", 0) == 1 &&
            PlayerPrefs.GetInt("affectionAddedForScene3-5", 0) == 1 &&
            PlayerPrefs.GetInt("affectionAddedForScene4-2-2", 0) == 1 &&
            PlayerPrefs.GetInt("affectionAddedForScene5-7-2", 0) == 1;

        if (yuluoReady)
        {
            PlayerPrefs.SetInt(
                "yuluoAffection",
                Mathf.Max(PlayerPrefs.GetInt("yuluoAffection", 0), RequiredAffection)
            );
        }

        bool xingxiaReady =
            PlayerPrefs.GetInt("affectionAddedForScene2-5-1", 0) == 1 &&
            PlayerPrefs.GetInt("affectionAddedForScene5-5-2", 0) == 1 &&
            PlayerPrefs.GetInt("affectionAddedForScene5-7-1", 0) == 1;

        if (xingxiaReady)
        {
            PlayerPrefs.SetInt(
                "xingxiaAffection",
                Mathf.Max(PlayerPrefs.GetInt("xingxiaAffection", 0), RequiredAffection)
            );
        }

        // Saves the raised values right away, not just in memory.
        PlayerPrefs.Save();

        Debug.Log(
            $"[AffectionPatch] Yuluo={PlayerPrefs.GetInt("yuluoAffection", 0)}, " +
            $"Xingxia={PlayerPrefs.GetInt("xingxiaAffection", 0)}, " +
            $"Yeyi={PlayerPrefs.GetInt("yeyiAffection", 0)}"
        );
    }
}
