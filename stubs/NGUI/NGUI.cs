// Stand-in for the NGUI interface library: a label's text, click listeners and a position tween.
// Plain: nothing is drawn; the host delivers clicks as NGUI's camera would.
using UnityEngine;

public class UILabel : MonoBehaviour
{
    public string text = "";
}

public class UIEventListener : MonoBehaviour
{
    public delegate void VoidDelegate(GameObject go);
    public VoidDelegate onClick;

    /// <summary>The object's listener, added when absent.</summary>
    public static UIEventListener Get(GameObject go) => go.GetComponent<UIEventListener>() ?? go.AddComponent<UIEventListener>();
}

/// <summary>Only enabled by the scripts; the slide itself is not simulated.</summary>
public class TweenPosition : MonoBehaviour { }
