// Stand-in for the Unity engine, not Unity itself: the texts and graphics of the HUD, with only the
// members that the scripts and the example call.
namespace UnityEngine.UI;

public class Graphic : MonoBehaviour
{
    public Color color = Color.white;
}

public class Text : Graphic
{
    public string text = string.Empty;
}

public class Image : Graphic
{
}
