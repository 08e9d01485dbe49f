// Stand-in for Unity's scene components: Canvas, Camera, Animator, ParticleSystem, AudioSource, Rigidbody2D, the 2D colliders and contacts. No rendering, physics or sound.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        /// <summary>Layout is not computed by the stand-in, so there is nothing to bring up to date.</summary>
        public static void ForceUpdateCanvases() { }
    }

    public sealed class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5;
    }

    public class Animator : Behaviour
    {
        [NonSerialized] Dictionary<string, int> ints;
        public void SetInteger(string name, int value) => (ints ??= new Dictionary<string, int>())[name] = value;
        public int GetInteger(string name) => ints != null && ints.TryGetValue(name, out var v) ? v : 0;
    }

    public sealed class ParticleSystem : Component
    {
        float time;
        /// <summary>Advances the system's clock by t seconds (from zero when restart), as Unity's fast-forward; nothing is drawn.</summary>
        public void Simulate(float t, bool withChildren, bool restart)
        {
            time = (restart ? 0 : time) + t;
            if (withChildren) foreach (var p in GetComponentsInChildren<ParticleSystem>()) if (p != this) p.time = (restart ? 0 : p.time) + t;
        }
    }

    public sealed class AudioSource : Behaviour
    {
        float until = -1;   // game time at which the current sound ends
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public bool isPlaying => Time.time < until;
        public void Play() => until = clip == null ? -1 : loop ? float.PositiveInfinity : Time.time + clip.seconds;
        public void Stop() => until = -1;
        public void PlayOneShot(AudioClip c, float volume) => PlayOneShot(c);
        public void PlayOneShot(AudioClip c) { if (c != null) until = Math.Max(until, Time.time + c.seconds); }
    }

    public enum RigidbodyType2D { Dynamic, Kinematic, Static }

    public sealed class Rigidbody2D : Component
    {
        const float FixedStep = 0.02f, Mass = 1;
        public RigidbodyType2D bodyType { get; set; }
        public Vector2 velocity { get; set; }
        /// <summary>A force acts on a dynamic body over one physics step, as Unity's ForceMode2D.Force.</summary>
        public void AddForce(Vector2 force) { if (bodyType == RigidbodyType2D.Dynamic) velocity += force * (FixedStep / Mass); }
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
    }

    public sealed class CircleCollider2D : Collider2D { }

    public struct ContactPoint2D
    {
        public Vector2 point { get; internal set; }
    }

    public class Collision2D
    {
        public Collider2D collider { get; internal set; }
        public GameObject gameObject => collider?.gameObject;
        public ContactPoint2D[] contacts { get; internal set; } = new ContactPoint2D[0];
    }
}

namespace UnityHost
{
    using UnityEngine;
    using System.Linq;

    /// <summary>Builds the contacts that a physics engine would report, for the host to send (Engine.Send(body, "OnCollisionEnter2D", c)).</summary>
    public static class Contacts
    {
        public static Collision2D Collision(Collider2D other, params Vector2[] points) =>
            new Collision2D { collider = other, contacts = points.Select(p => new ContactPoint2D { point = p }).ToArray() };
    }
}
