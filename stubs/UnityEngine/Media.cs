// A plain stand-in for the Unity engine: sound, animation, particles, renderers and the camera.
// Nothing is drawn or heard: AudioSource.Play prints the clip's name, the sound device's part.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; }
        /// <summary>The host's blank clip: a name and a length, no samples.</summary>
        public AudioClip(string name, float length) { this.name = name; this.length = length; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1;
        public float pitch { get; set; } = 1;
        [NonSerialized] float playedAt = float.NegativeInfinity;
        public bool isPlaying => clip != null && Time.time < playedAt + clip.length;
        public void Play()
        {
            playedAt = Time.time;
            Console.WriteLine("♪ " + clip?.name);
        }
    }

    public class Animator : Behaviour
    {
        List<string> trueBools = new List<string>();
        public bool GetBool(string name) => trueBools.Contains(name);
        public void SetBool(string name, bool value)
        {
            trueBools.Remove(name);
            if (value) trueBools.Add(name);
        }
    }

    public class ParticleSystem : Component { }

    public class Material : Object
    {
        public Color color { get; set; } = Color.white;
        public Material() { }
        public Material(Material source) { name = source.name; color = source.color; }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material[] materials { get; set; } = new Material[0];
        /// <summary>Enabled, active and in front of an enabled camera, within its far plane and field of view.</summary>
        public bool isVisible => enabled && gameObject.activeInHierarchy &&
            Object.FindObjectsOfType<Camera>().Any(c => c.enabled && c.Sees(transform.position));
    }

    public class MeshRenderer : Renderer { }

    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60;
        public float farClipPlane { get; set; } = 1000;
        internal bool Sees(Vector3 point)
        {
            var d = point - transform.position;
            return d.magnitude <= farClipPlane && Vector3.Angle(transform.forward, d) <= fieldOfView;
        }
    }
}
