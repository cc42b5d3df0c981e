// Stand-in for Unity's UI and TextMeshPro components: they hold what the scripts set, for the screen the player prints.
using UnityEngine;

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Sprite sprite;
        public Sprite overrideSprite;
        public Color color = Color.white;
        public float fillAmount = 1f;
    }

    public class Button : Behaviour
    {
        public bool interactable = true;
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : Behaviour
    {
        public string text = "";
        public Color color = Color.white;
    }

    public class TMP_InputField : MonoBehaviour
    {
        public string text = "";
        internal bool selected;

        /// <summary>The Type.Method its edit event calls, as the scene wires it.</summary>
        internal string onEdit;

        /// <summary>Gives the field the focus, as a tap on it would.</summary>
        public void Select() { selected = true; }
    }
}

namespace UnityEngine.Networking
{
    /// <summary>The namespace is imported by the scripts; nothing in it is called.</summary>
    internal static class UnityWebRequest { }
}
