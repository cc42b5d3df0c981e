/*
 * Creates GameObjects under a parent and attaches components, with every helper going through Go
 * so each object gets the same parenting and layer rule. The remaining helpers return placeholder
 * sprites, audio clips and vectors built from a name or from values.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>Small helpers the scene builders place objects with, as the editor would.</summary>
internal static class Build
{
    internal static GameObject Go(string name, Transform parent = null, bool active = true)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent);
        // Children take the parent's layer; a root object keeps the layer a new GameObject starts
        // with.
        if (parent != null) go.layer = parent.gameObject.layer;
        if (!active) go.SetActive(false);
        return go;
    }

    internal static GameObject Go(string name, Transform parent, Vector3 localPosition)
    {
        GameObject go = Go(name, parent);
        // Set after SetParent, so the position is relative to the parent.
        go.transform.localPosition = localPosition;
        return go;
    }

    internal static T Add<T>(string name, Transform parent = null) where T : Component, new()
    {
        return Go(name, parent).AddComponent<T>();
    }

    internal static TextMeshProUGUI Text(string name, Transform parent, string text = "")
    {
        TextMeshProUGUI t = Add<TextMeshProUGUI>(name, parent);
        t.text = text;
        return t;
    }

    internal static Image Image(string name, Transform parent)
    {
        return Add<Image>(name, parent);
    }

    internal static GameObject Button(string name, Transform parent, bool active = true)
    {
        // The Button and Image components are added even when the object starts inactive.
        GameObject go = Go(name, parent, active);
        go.AddComponent<Button>();
        go.AddComponent<Image>();
        return go;
    }

    /// <summary>Blank placeholder art.</summary>
    internal static Sprite Sprite(string name) { return new Sprite(name); }

    internal static AudioClip Clip(string name, float length) { return new AudioClip(name, length); }

    internal static Vector3 V(float x, float y, float z) { return new Vector3(x, y, z); }
}
