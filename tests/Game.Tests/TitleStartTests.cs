/*
 * Tests the title screen's start and continue paths, plus language bootstrapping and localization
 * lookup. Each test builds only the objects it needs, drives a method, advances frames through
 * Host, and then checks the active scene or the PlayerPrefs values left behind. New game and the
 * missing-save paths both end in scene1-1 with dialogIndex reset to 0. Continue copies the
 * autosave's fields into PlayerPrefs under their own keys.
 */
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class TitleStartTests : TestBase
    {
        private STARTGAME title;
        private Button continueButton;

        // The title scene as the start builds it: STARTGAME with its Continue button.
        private void BuildTitle()
        {
            // The Continue button is wired before any frame passes, so the title's first update
            // already sees it.
            title = Add<STARTGAME>("STARTGAME");
            continueButton = Add<Button>("ContinueButton");
            Host.Set(title, "continueButton", continueButton);
            Host.Frames(1);
        }

        private static void WriteAutosave(string json)
        {
            // The file name and folder are what LoadGame and the Continue button's state depend
            // on; an empty string still creates the file.
            File.WriteAllText(Path.Combine(Application.persistentDataPath, "autosave.json"), json);
        }

        [Fact]
        public void NewGameClearsProgressAndLoadsTheFirstScene()
        {
            PlayerPrefs.SetInt("yuluoAffection", 30);
            PlayerPrefs.SetInt("dialogIndex", 40);
            BuildTitle();
            // No autosave was written, so Continue starts disabled.
            Assert.False(continueButton.interactable);

            title.StartNewGame();
            Host.Frames(1);

            Assert.Equal("scene1-1", SceneManager.GetActiveScene().name);
            Assert.False(PlayerPrefs.HasKey("yuluoAffection"));
            // The -1 default separates a key reset to 0 from a deleted one: 40 must become 0, not
            // vanish.
            Assert.Equal(0, PlayerPrefs.GetInt("dialogIndex", -1));
        }

        [Fact]
        public void ContinueLoadsTheAutosavesSceneAndAffection()
        {
            WriteAutosave("{\"sceneName\":\"scene3-2\",\"diaIndex\":17,\"xingxiaAffection\":5,\"yuluoAffection\":12,\"yeyiAffection\":40}");
            BuildTitle();
            Assert.True(continueButton.interactable);

            title.LoadGame();
            // Three frames rather than one give the load time to finish before the scene is
            // checked.
            Host.Frames(3);

            Assert.Equal("scene3-2", SceneManager.GetActiveScene().name);
            // The JSON field diaIndex lands under the PlayerPrefs key dialogIndex, so the stored
            // value is 17.
            Assert.Equal(17, PlayerPrefs.GetInt("dialogIndex", 0));
            Assert.Equal(5, PlayerPrefs.GetInt("xingxiaAffection", 0));
            Assert.Equal(12, PlayerPrefs.GetInt("yuluoAffection", 0));
            Assert.Equal(40, PlayerPrefs.GetInt("yeyiAffection", 0));
        }

        [Theory]
        [InlineData(null)]
        [InlineData("")]
        public void ContinueWithNoOrAnEmptyAutosaveStartsANewGame(string autosave)
        {
            // The null case writes no file, while the empty case writes a zero-length file; both
            // must fall back to a new game.
            if (autosave != null) WriteAutosave(autosave);
            PlayerPrefs.SetInt("dialogIndex", 40);
            BuildTitle();

            title.LoadGame();
            Host.Frames(3);

            Assert.Equal("scene1-1", SceneManager.GetActiveScene().name);
            Assert.Equal(0, PlayerPrefs.GetInt("dialogIndex", -1));
        }

        [Fact]
        public void TheTitleMakesTheSaveManagerFromItsPrefab()
        {
            Host.RegisterPrefab("Prefabs/SaveLoadManager", new GameObject("SaveLoadManager")).AddComponent<SaveLoadManager>();
            BuildTitle();

            // Building the title must leave exactly one SaveLoadManager in the scene.
            Assert.Single(Object.FindObjectsOfType<SaveLoadManager>());
        }

        [Fact]
        public void FirstStartPicksTheSystemLanguageAndASavedChoiceWins()
        {
            CultureInfo before = CultureInfo.CurrentUICulture;
            try
            {
                // Both cultures are set because the bootstrapper could read either; the finally
                // block restores them from the saved UI culture.
                CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = new CultureInfo("ja-JP");
                Add<LanguageBootstrapper>("Bootstrapper");
                // A ja-JP system with no saved choice stores the code jp.
                Assert.Equal("jp", PlayerPrefs.GetString("language", ""));

                PlayerPrefs.SetString("language", "en");
                Add<LanguageBootstrapper>("Bootstrapper2");
                // An existing saved language is kept rather than replaced by the system culture.
                Assert.Equal("en", PlayerPrefs.GetString("language", ""));
            }
            finally
            {
                CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = before;
            }
        }

        [Fact]
        public void LocalizationReadsTheChosenColumnWithFallbacks()
        {
            Localization.Init("en");
            Assert.Equal("Save", Localization.T("ui.button.save"));
            // An unknown key comes back unchanged.
            Assert.Equal("no.such.key", Localization.T("no.such.key"));

            // The zh column is empty in the shipped file, so zh reads the cn cell.
            Localization.Init("zh");
            string zh = Localization.T("ui.button.save");
            Localization.Init("cn");
            Assert.Equal(Localization.T("ui.button.save"), zh);
            // This guards against the fallback returning the raw key instead of the cn text.
            Assert.NotEqual("ui.button.save", zh);
        }
    }
}
