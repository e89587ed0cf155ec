/*
 * Once StartCountdown sets the flag, counts down from countdownTime and refreshes the label every
 * frame. When time runs out, it shows a panel for two seconds, hides it and loads nextSceneName.
 * Start only writes the initial label.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro; // 引入 TextMeshPro 命名空间
using System.Collections;

public class CountdownTimer : MonoBehaviour
{
    /// <summary>
    /// The label rounds up with CeilToInt, so 29.2 seconds left shows as 30.
    /// </summary>
    public float countdownTime = 30f;  // 倒计时时间，单位：秒
    public string nextSceneName;       // 下一个场景名称
    public TMP_Text countdownText;       // 用于显示倒计时的 TextMeshPro 组件

    private bool isCountdownActive = false;  // 控制倒计时是否开始

    public GameObject nextlevelPanel;
    public string countertext1;
    public string countertext2;


    void Start()
    {
        // 初始化显示文本
        countdownText.text = Localization.T(countertext1) + Mathf.CeilToInt(countdownTime).ToString() + Localization.T(countertext2);
    }

    void Update()
    {
        // 只有在倒计时被触发后才开始更新
        if (isCountdownActive)
        {
            // 倒计时递减
            countdownTime -= Time.deltaTime;

            // 更新 Text 显示
            countdownText.text = Localization.T(countertext1) + Mathf.CeilToInt(countdownTime).ToString() + Localization.T(countertext2);

            // 检查倒计时是否归零
            if (countdownTime <= 0)
            {
                // Clearing the flag keeps later frames from starting a second coroutine. A repeat
                // StartCountdown call would start it again on the next frame, because
                // countdownTime stays at or below zero.
                isCountdownActive = false;
                StartCoroutine(ShowPopupAndLoadScene(2f));
            }
        }
    }

    // 外部调用此函数开始倒计时
    public void StartCountdown()
    {
        isCountdownActive = true;
    }

    // 协程：倒计时完成后显示弹窗并等待 2 秒，然后加载下一个场景
    private IEnumerator ShowPopupAndLoadScene(float time)
    {
        // 显示弹窗
        nextlevelPanel.SetActive(true);

        // 等待 2 秒
        yield return new WaitForSeconds(time);

        // 隐藏弹窗
        nextlevelPanel.SetActive(false);

        // 加载下一个场景
        LoadNextScene();
    }

    // 切换到下一个场景
    void LoadNextScene()
    {
        if (!string.IsNullOrEmpty(nextSceneName))
        {
            SceneManager.LoadScene(nextSceneName);
        }
        else
        {
            Debug.LogWarning("请指定有效的下一个场景名称。");
        }
    }
}
