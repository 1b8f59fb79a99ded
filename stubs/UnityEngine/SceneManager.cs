// Stand-in for the Unity engine, not Unity itself: scene loading, with only the members that the scripts
// and the example call.
namespace UnityEngine.SceneManagement;

// Scenes are not written: loading one only records its name.
public static class SceneManager
{
    public static string loadedScene { get; internal set; }

    public static void LoadScene(string sceneName)
    {
        loadedScene = sceneName;
    }
}
