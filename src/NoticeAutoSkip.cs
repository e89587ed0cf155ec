/*
 * Leaves a notice screen on the first key press or after autoSkipTime seconds, whichever comes
 * first. It picks the next scene from PlayerPrefs: the prologue on first launch, then startS when
 * GameMode is 1 and start otherwise.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class NoticeAutoSkip : MonoBehaviour
{
    [SerializeField] private float autoSkipTime = 5f;
    private float timer;
    /// <summary>
    /// Set at the start of GoNext, and Update returns early once it is true, so only one scene load
    /// is requested.
    /// </summary>
    private bool hasSkipped = false;

    private const string PREF_GAMEMODE = "GameMode";
    private const string PREF_FIRST = "HasSeenPrologue";  // 首开游戏

    public GameObject settingPre;
    private GameObject settingPanel;

    void Start()
    {
        // 获取退出面板物体,一开始隐藏
        if (settingPre != null)
        {
            // Looks up the child at Canvas/Panel under settingPre and hides it while the notice
            // runs.
            settingPanel = settingPre.transform.Find("Canvas/Panel").gameObject;
            settingPanel.SetActive(false);
        }
    }
    void Update()
    {
        if (hasSkipped) return;

        // 任意输入
        if (Input.anyKeyDown)
        {
            GoNext();
            return;
        }

        // 5s后自动进入
        timer += Time.deltaTime;
        // The countdown uses scaled time, so it halts while Time.timeScale is 0.
        if (timer >= autoSkipTime)
        {
            GoNext();
        }
    }

    private void GoNext()
    {
        hasSkipped = true;


        // 游戏第一次要放开头剧情，然后存第一次存好了下次就不走这个场景了
        if (PlayerPrefs.GetInt(PREF_FIRST, 0) != 1)
        {
            // The flag is written before the load, so the prologue is shown only once even if the
            // player quits it partway.
            PlayerPrefs.SetInt(PREF_FIRST, 1);
            PlayerPrefs.Save();
            SceneManager.LoadScene("prologue");
        }
        else
        {
            // 游玩过游戏了，进入获取存档，跳转开始选单
            if (PlayerPrefs.GetInt(PREF_GAMEMODE, 0) == 1)
            {
                SceneManager.LoadScene("startS");   // 房子模式
                return;
            }

            // 默认进入经典
            SceneManager.LoadScene("start");           // 基础版
        }
    }
}
