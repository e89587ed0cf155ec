// The start: does the engine's part for the title scene, then clicks New Game or Continue.
// Usage: dotnet run --project examples/Start -- new|continue [persistentDataPath]
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Runs the title scene without the engine: it registers a SaveLoadManager prefab and builds the
/// title objects. It wires both buttons to the STARTGAME handlers, runs frames, clicks the chosen
/// button and prints the scene, dialogue index and affection values it ends on. The exit code is 1
/// when any script threw.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        string choice = args.Length > 0 ? args[0] : "new";
        string persistentDataPath = args.Length > 1 ? args[1]
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GameStart");
        Host.Reset("START", persistentDataPath);
        Console.WriteLine("persistentDataPath: " + Application.persistentDataPath);

        GameObject saveManager = Host.RegisterPrefab("Prefabs/SaveLoadManager", new GameObject("SaveLoadManager"));
        saveManager.AddComponent<SaveLoadManager>();

        new GameObject("LanguageBootstrapper").AddComponent<LanguageBootstrapper>();
        STARTGAME title = new GameObject("STARTGAME").AddComponent<STARTGAME>();
        Button newGame = new GameObject("NewGameButton").AddComponent<Button>();
        Button continueGame = new GameObject("ContinueButton").AddComponent<Button>();
        // Hands the continue button to STARTGAME through its continueButton field before any frame
        // runs.
        Host.Set(title, "continueButton", continueGame);
        newGame.onClick.AddListener(title.StartNewGame);
        continueGame.onClick.AddListener(title.LoadGame);

        // Runs frames before reading interactable so that the title's Start has run by then.
        Host.Frames(2);
        Console.WriteLine("Continue interactable: " + continueGame.interactable);
        if (choice == "continue") continueGame.onClick.Invoke();
        else newGame.onClick.Invoke();
        Host.Frames(3);

        Console.WriteLine("Scene: " + SceneManager.GetActiveScene().name);
        Console.WriteLine("dialogIndex: " + PlayerPrefs.GetInt("dialogIndex", 0)
            + ", affection xingxia/yuluo/yeyi: " + PlayerPrefs.GetInt("xingxiaAffection", 0)
            + "/" + PlayerPrefs.GetInt("yuluoAffection", 0) + "/" + PlayerPrefs.GetInt("yeyiAffection", 0));
        return Host.Exceptions.Count == 0 ? 0 : 1;
    }
}
