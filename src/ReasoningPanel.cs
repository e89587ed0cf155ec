/*
 * A three-choice question panel. A wrong choice shows that choice's mark and disables its button.
 * The right choice locks every button, flashes the success mark and then loads gotoScene or hides
 * the options panel. Awake wires the buttons once, and OnEnable resets the state each time the
 * panel opens.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// 推理依据 panel 逻辑：点击三个按钮，答对播放 flash 动画并显示结果图，答错仅显示错标记。
/// </summary>
public class ReasoningPanel : MonoBehaviour
{
    [Header("面板与按钮（按第1、2、3个顺序填）")]
    public GameObject optionsPanel;
    public Button[] answerButtons = new Button[3];

    [Range(0, 2)] public int correctIndex = 0;

    [Header("结果图片")]
    public GameObject[] wrongMarks = new GameObject[3];
    public GameObject successMark;

    [Min(1)] public int flashCount = 2;
    [Min(0.01f)] public float flashInterval = 0.15f;

    [Header("答对后跳转（与 OptionAction 的 Goto Scene 相同）")]
    public string gotoScene;

    bool solved;

    void Awake()
    {
        for (int i = 0; i < answerButtons.Length; i++)
        {
            if (answerButtons[i] == null) continue;
            // A per-iteration copy is needed because a lambda capturing i would see its final
            // value, 3.
            int clickedIndex = i;
            answerButtons[i].onClick.AddListener(() => Select(clickedIndex));
        }
    }

    /// <summary>
    /// Re-enabling the panel clears marks and restores buttons, so the question can be answered
    /// again.
    /// </summary>
    void OnEnable()
    {
        solved = false;
        foreach (var b in answerButtons)
            if (b != null) b.interactable = true;
        foreach (var m in wrongMarks)
            if (m != null) m.SetActive(false);
        if (successMark != null) successMark.SetActive(false);
    }

    /// <summary>
    /// Out-of-range indexes and clicks after solving are ignored.
    /// </summary>
    public void Select(int index)
    {
        if (solved || index < 0 || index >= answerButtons.Length)
            return;

        if (index != correctIndex)
        {
            if (index < wrongMarks.Length && wrongMarks[index] != null)
                wrongMarks[index].SetActive(true);
            if (answerButtons[index] != null)
                answerButtons[index].interactable = false;
            return;
        }

        solved = true;
        foreach (var b in answerButtons)
            if (b != null) b.interactable = false;

        StartCoroutine(ShowSuccessAndGo());
    }

    IEnumerator ShowSuccessAndGo()
    {
        if (successMark != null)
        {
            // 共显示 flashCount 次，前几次各亮、灭 flashInterval
            for (int i = 1; i < flashCount; i++)
            {
                successMark.SetActive(true);
                yield return new WaitForSecondsRealtime(flashInterval);
                successMark.SetActive(false);
                yield return new WaitForSecondsRealtime(flashInterval);
            }
            successMark.SetActive(true);
            yield return new WaitForSecondsRealtime(1.5f);
        }
        else
        {
            yield return new WaitForSecondsRealtime(1f);
        }

        // The scene takes priority. Without one, the options panel is closed instead.
        if (!string.IsNullOrWhiteSpace(gotoScene))
        {
            SceneManager.LoadScene(gotoScene.Trim());
        }
        else if (optionsPanel != null)
        {
            optionsPanel.SetActive(false);
        }
        else
        {
            Debug.LogWarning("ReasoningPanel: 未填写 Goto Scene，也未指定 Options Panel。");
        }
    }
}
