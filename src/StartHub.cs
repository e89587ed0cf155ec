/*
 * Handles the start hub's interactive objects for the object it sits on, which carries a
 * Rigidbody2D with gravity turned off. Trigger callbacks record the tagged object being touched in
 * currentItem and currentItemTag, and clear the left and right movement flags at walls. Each
 * frame, Update reads that item, shows a localized prompt and reacts to the bound key: it opens
 * the world save panel, toggles settings through exploreStart, fades to black before loading the
 * first scene, or quits.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using TMPro;
using UnityEngine.UI;

public class StartHub : MonoBehaviour
{
    public Transform backgroundParent;

    public float jumpForce = 1f;
    public float jumpDuration = 0.1f;
    public bool canMoveLeft = true;
    public bool canMoveRight = true;
    public bool canswitch = false;
    public bool caninside = false;
    public bool onback = false;
    public bool inside = false;
    public string sceneName ;
    public string eventsceneName;
   
    public TextMeshProUGUI interactionText;
    public TextMeshProUGUI hintText;
    public GameObject worldSavePanel;

    private Rigidbody2D rb;
    private GameObject currentItem;
    private string currentItemTag;
    
    public string defaultSceneName = "Scene1-1";
     public float fadeDuration = 1f;
   private exploreStart exploreManagerRef;
   private SaveLoadManager saveLoad;
   private Coroutine fadeRoutine; // 进入淡出只开一次
   public Image fadeImage;               // 黑色全屏遮罩 Image（UI）

    void Start()
    {
        rb = GetComponent<Rigidbody2D>();
        rb.gravityScale = 0f; // 禁用重力
        interactionText.gameObject.SetActive(false);
        if (worldSavePanel)
            worldSavePanel.SetActive(false);
        // Update uses both references on key presses, so the scene needs an exploreStart and a
        // SaveLoadManager when this Start runs.
        exploreManagerRef = FindObjectOfType<exploreStart>();
        saveLoad = FindObjectOfType<SaveLoadManager>();

        // 设置 60 FPS
        Application.targetFrameRate = 60;
        // With vSyncCount at 1, Unity paces frames to the display refresh on most platforms and
        // ignores targetFrameRate.
        QualitySettings.vSyncCount = 1;
        QualitySettings.antiAliasing = 2;
    }

    void Update()
    {
        // 提示条件
        var openDoorKey = SettingsManager.instance != null ? SettingsManager.instance.GetKey("OpenDoor") : KeyCode.F;
        // F and left mouse are used for the key checks only when no SettingsManager exists; the
        // prompt then keeps the text it has.
        var pickUpKey = SettingsManager.instance != null ? SettingsManager.instance.GetKey("PickUp") : KeyCode.Mouse0;

        // Only one item is tracked at a time. Its tag picks the prompt and the key that acts on
        // it: PickUp for phone and setting, OpenDoor for start and exitdoor.
        if (currentItem != null)
        {

            if (currentItemTag == "phone")
            {
                interactionText.gameObject.SetActive(true);
                if (SettingsManager.instance != null)
                    interactionText.text = SettingsManager.instance.FormatHint(Localization.T("ui.load_world"), SettingsManager.instance.GetKey("PickUp"));

                // 按下读取档案
                if (Input.GetKeyDown(pickUpKey))
                {
                    saveLoad.loadtext();
                    worldSavePanel.SetActive(true);
                }

            }
           else if (currentItemTag == "setting")
            {
                interactionText.gameObject.SetActive(true);
                if (SettingsManager.instance != null)
                    interactionText.text = SettingsManager.instance.FormatHint(Localization.T("ui.load_worldsetting"), SettingsManager.instance.GetKey("PickUp"));

                // 按下打开设置
                if (Input.GetKeyDown(pickUpKey))
                {
                    exploreManagerRef.ToggleSettingsPanel();
                }
            }
            else if (currentItemTag == "start")
            {
                interactionText.gameObject.SetActive(true);
                if (SettingsManager.instance != null)
                    interactionText.text = SettingsManager.instance.FormatHint(Localization.T("ui.enter_world"), SettingsManager.instance.GetKey("OpenDoor"));

                // 按下进入
                if (Input.GetKeyDown(openDoorKey) && fadeRoutine == null)
                {
                    fadeRoutine = StartCoroutine(FadeAndLoad());
                }
            }
            else if (currentItemTag == "exitdoor")
            {
                interactionText.gameObject.SetActive(true);
                if (SettingsManager.instance != null)
                    interactionText.text = SettingsManager.instance.FormatHint(Localization.T("ui.exit_world"), SettingsManager.instance.GetKey("OpenDoor"));

                // 按下退出
                if (Input.GetKeyDown(openDoorKey))
                {
                    quitgame();
                }
            }
        }
        // Runs whether or not an item is current, and only closes the panel when it is open.
        if (Input.GetKeyDown(KeyCode.Escape) && worldSavePanel && worldSavePanel.activeSelf)
        {
            worldSavePanel.SetActive(false);
        }
        // anyKeyDown also counts mouse buttons, so the hint hides on the first key or click.
        if (Input.anyKeyDown)
        {
            hintText.gameObject.SetActive(false);
        }
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.gameObject.CompareTag("rightwall"))
        {
            canMoveRight = false;
        }

        if (collision.gameObject.CompareTag("leftwall"))
        {
            canMoveLeft = false;
        }
        // The exit door also blocks moving right and replaces whatever item was current.
        if (collision.gameObject.CompareTag("exitdoor"))
        {
            canMoveRight = false; // 禁止右移
            currentItem = collision.gameObject;
            currentItemTag = collision.gameObject.tag;
        }

        // 如果碰撞的物体是 setting / start / phone，则显示交互提示
        if (collision.gameObject.CompareTag("phone") 
            || collision.gameObject.CompareTag("setting") 
            || collision.gameObject.CompareTag("start"))
        {
            // Entering a newer item replaces the current one. Leaving any of these tags clears it,
            // even when the object left is not the one that was current.
            currentItem = collision.gameObject;
            currentItemTag = collision.gameObject.tag;
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.gameObject.CompareTag("rightwall"))
        {
            canMoveRight = true;
        }

        if (collision.gameObject.CompareTag("leftwall"))
        {
            canMoveLeft = true;
        }
        if (collision.gameObject.CompareTag("exitdoor"))
        {
            canMoveRight = true; // 允许右移
            // The empty tag matches no branch in Update, so no prompt or key action follows until
            // another item is entered.
            interactionText.gameObject.SetActive(false);
            currentItem = null;
            currentItemTag = "";
        }

        if (collision.gameObject.CompareTag("phone") 
            || collision.gameObject.CompareTag("setting") 
            || collision.gameObject.CompareTag("start"))
        {
            interactionText.gameObject.SetActive(false);
            currentItem = null;
            currentItemTag = "";
        }
    }

    void OnTriggerStay2D(Collider2D collision)
    {
    }
    
    public void JumpToScene3_3()
    {
        StartCoroutine(FadeAndLoadScene("Scene3-11"));
    }

    /// <summary>
    /// Raises fadeImage's alpha from 0 over fadeDuration seconds while keeping its RGB, then loads
    /// the scene. Lerp clamps, so the last frame reaches exactly 1; fadeDuration 1 at 60 FPS takes
    /// about 60 frames. With fadeDuration 0 the loop is skipped and the scene loads without
    /// touching the image.
    /// </summary>
    private IEnumerator FadeAndLoadScene(string targetScene)
    {
        float t = 0;
        Color c = fadeImage.color;

        // 淡入到黑屏
        while (t < fadeDuration)
        {
            t += Time.deltaTime;
            c.a = Mathf.Lerp(0, 1, t / fadeDuration);
            fadeImage.color = c;
            yield return null;
        }

        SceneManager.LoadScene(targetScene);
    }

    /// <summary>
    /// The same fade as FadeAndLoadScene, but it always loads defaultSceneName.
    /// </summary>
    private IEnumerator FadeAndLoad()
    {
        float t = 0;
        Color c = fadeImage.color;

        // 淡入到黑屏（透明度从0→1）
        while (t < fadeDuration)
        {
            t += Time.deltaTime;
            c.a = Mathf.Lerp(0f, 1f, t / fadeDuration);
            fadeImage.color = c;
            yield return null;
        }

        SceneManager.LoadScene(defaultSceneName);
    }
    

    /// <summary>
    /// Fades only to 0.8 alpha and loads nothing, so the screen stays dimmed at the end.
    /// </summary>
    private IEnumerator FadeOutIn()
    {
        float t = 0;
        Color c = fadeImage.color;

        while (t < fadeDuration)
        {
            t += Time.deltaTime;
            c.a = Mathf.Lerp(0f, 0.8f, t / fadeDuration);  // 淡入黑屏
            fadeImage.color = c;
            yield return null;
        }
    }
    

    private void quitgame()
    {
        Application.Quit(); // 退出游戏（在编辑器没效果）
    }
}
