// Stand-in for the LeanTween library: scale and alpha tweens that advance with game time, end where
// their ease ends (so a punch ends where it began), then call their OnComplete. The engine
// stand-in updates them every frame.
using System;
using System.Collections.Generic;
using UnityEngine;

public class LTDescr
{
    internal GameObject target;
    internal Action<float> apply;
    internal float duration, elapsed;
    internal Func<float, float> ease = t => t;
    internal Action onComplete;

    public LTDescr setEasePunch()
    {
        ease = t => Mathf.Sin(t * Mathf.PI);
        return this;
    }

    public LTDescr setEaseInBack()
    {
        ease = t => t * t * (2.70158f * t - 1.70158f);
        return this;
    }

    public LTDescr setOnComplete(Action onComplete)
    {
        this.onComplete = onComplete;
        return this;
    }
}

public static class LeanTween
{
    internal static readonly List<LTDescr> tweens = new List<LTDescr>();

    public static LTDescr scale(GameObject gameObject, Vector3 to, float time)
    {
        Vector3 from = gameObject.transform.localScale;
        return Add(gameObject, time, t => gameObject.transform.localScale = Vector3.LerpUnclamped(from, to, t));
    }

    /// <summary>Fades the alpha of the object's SpriteRenderer.</summary>
    public static LTDescr alpha(GameObject gameObject, float to, float time)
    {
        SpriteRenderer renderer = gameObject.GetComponent<SpriteRenderer>();
        float from = renderer != null ? renderer.color.a : to;
        return Add(gameObject, time, t =>
        {
            if (renderer != null) renderer.color = renderer.color with { a = from + (to - from) * t };
        });
    }

    public static void cancel(GameObject gameObject) => tweens.RemoveAll(tween => (object)tween.target == gameObject);

    private static LTDescr Add(GameObject target, float time, Action<float> apply)
    {
        var tween = new LTDescr { target = target, duration = time, apply = apply };
        tweens.Add(tween);
        return tween;
    }

    internal static void Update(float deltaTime)
    {
        foreach (var tween in tweens.ToArray())
        {
            if (tween.target == null)
            {
                tweens.Remove(tween);
                continue;
            }
            tween.elapsed += deltaTime;
            if (tween.elapsed < tween.duration)
            {
                tween.apply(tween.ease(tween.elapsed / tween.duration));
                continue;
            }
            tweens.Remove(tween);
            tween.apply(tween.ease(1f));
            tween.onComplete?.Invoke();
        }
    }
}
