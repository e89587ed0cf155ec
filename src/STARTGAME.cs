/*
 * Drives the start menu: Continue is enabled only when an autosave JSON file exists, the save
 * manager prefab is spawned from Resources, and the player can start a fresh run or load the
 * autosave. Loading copies the saved dialog index and three affection values into PlayerPrefs,
 * then opens the saved scene. A missing, unreadable or empty save falls back to a new game.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class STARTGAME : MonoBehaviour
{
    [Header("Basic Settings")]
    [SerializeField] private string firstSceneName = "scene1-1";
    [SerializeField] private bool autoEnterWhenNoSave = false;

    [Header("UI")] 
    [SerializeField] private Button continueButton;
    private string autoSavePath;

    void Awake()
    {
        // Awake runs before Start, so the path is ready for the file check in Start and for
        // LoadGame.
        autoSavePath = System.IO.Path.Combine(Application.persistentDataPath, "autosave.json");
    }

    void Start()
    {
        bool saveExists = System.IO.File.Exists(autoSavePath);
        if (continueButton) continueButton.interactable = saveExists;

        // 自动加载 SaveLoadManager 预制体
        GameObject saveManagerPrefab = Resources.Load<GameObject>("Prefabs/SaveLoadManager");
        if (saveManagerPrefab != null)
        {
            Instantiate(saveManagerPrefab);
            Debug.Log("SaveLoadManager prefab instantiated in START scene.");
        }

        if (!saveExists && autoEnterWhenNoSave)
        {
            StartNewGame();
        }
    }

    public void StartNewGame()
    {
        // DeleteAll wipes every PlayerPrefs key, not only story progress, before the dialog index
        // is reset to 0.
        PlayerPrefs.DeleteAll();
        PlayerPrefs.SetInt("dialogIndex", 0);
        PlayerPrefs.Save();
        SceneManager.LoadScene(firstSceneName);
    }
    
    public void LoadGame()
    {
        if (!System.IO.File.Exists(autoSavePath))
        {
            Debug.LogWarning("[STARTGAME] No autosave found. Entering first scene.");
            StartNewGame();
            return;
        }
        StartCoroutine(LoadAndSwitchScene());
    }
    
    private IEnumerator LoadAndSwitchScene()
    {
        GameData data = null;
        try
        {
            string json = System.IO.File.ReadAllText(autoSavePath);
            if (!string.IsNullOrEmpty(json))
            {
                data = JsonUtility.FromJson<GameData>(json);
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError("[STARTGAME] Failed to read autosave: " + e.Message);
            StartNewGame();
            yield break;
        }

        // data stays null when the file is empty or JsonUtility yields nothing, so both cases end
        // up on this new-game path.
        if (data == null)
        {
            Debug.LogWarning("[STARTGAME] Autosave file invalid. Starting new game.");
            StartNewGame();
            yield break;
        }

        // 应用数据
        PlayerPrefs.SetInt("dialogIndex", data.diaIndex);
        PlayerPrefs.SetInt("xingxiaAffection", data.xingxiaAffection);
        PlayerPrefs.SetInt("yuluoAffection", data.yuluoAffection);
        PlayerPrefs.SetInt("yeyiAffection", data.yeyiAffection);
        PlayerPrefs.Save();

        yield return null; // 等一帧确保PlayerPrefs写入完成
        // An empty saved scene name falls back to firstSceneName, e.g. "" loads scene1-1 with the
        // default setting.
        SceneManager.LoadScene(string.IsNullOrEmpty(data.sceneName) ? firstSceneName : data.sceneName);
    }
}
