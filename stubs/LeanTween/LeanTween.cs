// Stand-in for the LeanTween plug-in: value, move and scale tweens over game time, with eases, callbacks, loops and cancel.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Only four of LeanTween's ease types exist here, so any other ease the library offers cannot be
/// set.
/// </summary>
public enum LeanTweenType { linear, easeOutQuad, easeInOutQuad, easeOutCubic }

public class LTDescr
{
    internal GameObject target;
    internal bool hasTarget, cancelled;
    internal Action<Vector3> apply;
    internal Vector3 from, to;
    internal float time, passed;
    internal LeanTweenType ease;
    internal Action<float> onUpdate;
    internal Action onComplete;
    internal int loops = 1;

    public LTDescr setEase(LeanTweenType easeType) { ease = easeType; return this; }
    public LTDescr setEaseOutQuad() { return setEase(LeanTweenType.easeOutQuad); }
    public LTDescr setEaseInOutQuad() { return setEase(LeanTweenType.easeInOutQuad); }
    public LTDescr setOnUpdate(Action<float> onUpdate) { this.onUpdate = onUpdate; return this; }
    public LTDescr setOnComplete(Action onComplete) { this.onComplete = onComplete; return this; }
    public LTDescr setLoopCount(int loopCount) { loops = loopCount; return this; }

    internal float Eased(float t)
    {
        switch (ease)
        {
            case LeanTweenType.easeOutQuad: return t * (2 - t);
            case LeanTweenType.easeInOutQuad: return t < 0.5f ? 2 * t * t : 1 - (2 - 2 * t) * (2 - 2 * t) / 2;
            case LeanTweenType.easeOutCubic: return 1 - (1 - t) * (1 - t) * (1 - t);
            default: return t;
        }
    }
}

public static class LeanTween
{
    static readonly List<LTDescr> tweens = new List<LTDescr>();
    static GameObject runner;

    static LeanTween()
    {
        Engine.resets.Add(() => { tweens.Clear(); runner = null; });
    }

    /// <summary>Advances every tween each frame; kept across scene loads.</summary>
    sealed class Runner : MonoBehaviour
    {
        void Update() { Advance(Time.deltaTime); }
    }

    /// <summary>
    /// The cap is ignored: real LeanTween sizes a fixed tween pool by it, while this list grows
    /// without limit.
    /// </summary>
    public static void init(int maxSimultaneousTweens) { EnsureRunner(); }

    static void EnsureRunner()
    {
        if (runner != null) return;
        runner = new GameObject("~LeanTween");
        runner.AddComponent<Runner>();
        UnityEngine.Object.DontDestroyOnLoad(runner);
    }

    static LTDescr Add(GameObject target, Vector3 from, Vector3 to, float time, Action<Vector3> apply)
    {
        EnsureRunner();
        var tween = new LTDescr { target = target, hasTarget = target is object, from = from, to = to, time = time, apply = apply };
        tweens.Add(tween);
        return tween;
    }

    public static LTDescr value(GameObject gameObject, float from, float to, float time)
    {
        return Add(gameObject, new Vector3(from, 0, 0), new Vector3(to, 0, 0), time, null);
    }

    public static LTDescr value(float from, float to, float time) { return value(null, from, to, time); }

    public static LTDescr move(GameObject gameObject, Vector3 to, float time)
    {
        Transform t = gameObject.transform;
        return Add(gameObject, t.position, to, time, v => t.position = v);
    }

    public static LTDescr scale(GameObject gameObject, Vector3 to, float time)
    {
        Transform t = gameObject.transform;
        return Add(gameObject, t.localScale, to, time, v => t.localScale = v);
    }

    public static void cancel(GameObject gameObject)
    {
        foreach (LTDescr tween in tweens)
            if (ReferenceEquals(tween.target, gameObject)) tween.cancelled = true;
        tweens.RemoveAll(t => t.cancelled);
    }

    static void Advance(float dt)
    {
        foreach (LTDescr tween in tweens.ToArray())
        {
            if (tween.cancelled) continue;
            if (tween.hasTarget && tween.target == null) { tween.cancelled = true; continue; }
            tween.passed += dt;
            float ratio = tween.time <= 0 ? 1f : Math.Min(1f, tween.passed / tween.time);
            Vector3 v = tween.from + (tween.to - tween.from) * tween.Eased(ratio);
            bool last = ratio >= 1f && --tween.loops <= 0;
            if (ratio >= 1f && !last) tween.passed = 0;
            if (last) tween.cancelled = true;
            try
            {
                tween.apply?.Invoke(v);
                tween.onUpdate?.Invoke(v.x);
                if (last) tween.onComplete?.Invoke();
            }
            catch (Exception e) { Engine.LogException(e); }
        }
        tweens.RemoveAll(t => t.cancelled);
    }
}
