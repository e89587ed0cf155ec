// Stand-in for Unity's scene management: a load takes effect at the end of the frame.
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        private readonly string sceneName;
        private readonly int index;

        internal Scene(string name, int buildIndex)
        {
            sceneName = name;
            index = buildIndex;
        }

        public string name => sceneName;

        public int buildIndex => index;
    }

    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene()
        {
            return Engine.SceneFor(Engine.ActiveSceneName);
        }

        // A scene outside the build (the host's list, when it gives one) is not loaded, as in Unity.
        public static void LoadScene(string sceneName)
        {
            if (!Application.CanStreamedLevelBeLoaded(sceneName))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            Debug.Log("[LoadScene] " + sceneName);
            // A scene given by its path (as a bundle lists it) is named by its file.
            Engine.pendingScene = sceneName != null && sceneName.Contains('/') ? System.IO.Path.GetFileNameWithoutExtension(sceneName) : sceneName;
        }

        public static void LoadScene(int sceneBuildIndex)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= Engine.sceneNames.Count)
            {
                Debug.LogError("Scene with build index " + sceneBuildIndex + " couldn't be loaded");
                return;
            }
            LoadScene(Engine.sceneNames[sceneBuildIndex]);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            if (!Application.CanStreamedLevelBeLoaded(sceneName))
            {
                LoadScene(sceneName);
                return null;
            }
            AsyncOperation op = new AsyncOperation();
            Engine.pendingOperations.Add(op);
            LoadScene(sceneName);
            return op;
        }

        internal static void RaiseLoaded(Scene scene)
        {
            sceneLoaded?.Invoke(scene, LoadSceneMode.Single);
        }

        internal static void ResetState()
        {
            sceneLoaded = null;
        }
    }
}
