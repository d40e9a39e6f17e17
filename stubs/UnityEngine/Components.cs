// Stand-in for the Unity engine's built-in components and assets (Camera, SpriteRenderer, Sprite,
// AudioClip, AudioSource, Collider) and its attributes. A speaker's stand-in: AudioSource prints
// the name of the clip it plays.
using System;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;
        public float aspect = 16f / 9f;

        public static Camera main => Object.FindObjectsByType<Camera>(FindObjectsSortMode.None).FirstOrDefault();
    }

    public struct Bounds
    {
        public Vector3 size;
    }

    /// <summary>A blank placeholder sprite, one unit square.</summary>
    public class Sprite : Object
    {
        public Bounds bounds = new Bounds { size = new Vector3(1f, 1f, 0f) };
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
        public Color color = Color.white;
        public bool flipX;
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public float volume = 1f;

        public void Play() => Debug.Log($"[sound] {clip.name}{(loop ? " (loop)" : "")}");
        public void PlayOneShot(AudioClip oneShot, float volumeScale) => Debug.Log($"[sound] {oneShot.name}");
    }

    /// <summary>A sphere trigger of the given radius around its object's position.</summary>
    public class Collider : Component
    {
        public float radius = 0.5f;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max) { }
    }
}

namespace UnityEngine.Scripting
{
    /// <summary>Keeps code from being stripped in a player build; nothing is stripped here.</summary>
    public sealed class PreserveAttribute : Attribute { }
}

namespace UnityEngine.Serialization
{
    // The generated files import this namespace; nothing of it is called.
    internal static class Imported { }
}
