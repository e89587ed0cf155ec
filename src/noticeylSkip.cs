/*
 * Shows a notice that leaves on any key or after autoSkipTime seconds, going to the start menu or,
 * once cleared, to the last saved menu.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class NoticeylSkip : MonoBehaviour
{
    [SerializeField] private float autoSkipTime = 5f;
    private float timer = 0f;
    private bool hasSkipped = false;
    public GameObject settingPre;
    private GameObject settingPanel;

    void Start()
    {
        if (settingPre != null)
        {
            settingPanel = settingPre.transform.Find("Canvas/Panel")?.gameObject;
            settingPanel.SetActive(false);
        }
    }

    void Update()
    {
        // hasSkipped keeps later frames from loading the scene again before the switch happens.
        if(hasSkipped) return;
        if(Input.anyKeyDown)
        {
            GoNext();
            return;
        }
        timer += Time.deltaTime;
        if (timer >= autoSkipTime)
        {
            GoNext();
        }
    }

    private void GoNext()
    {
        hasSkipped = true;
        bool cleared = PlayerPrefs.GetInt("YLIF_Cleared", 0) == 1;
        // A cleared flag of 1 selects the stored menu, with "endYLif" as the default. Any other
        // value sends the player to "startYLif".
        string target = cleared
            ? PlayerPrefs.GetString("YLIF_LastMenu", "endYLif")
            : "startYLif";
        SceneManager.LoadScene(target); 
    }
}
