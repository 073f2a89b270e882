// Plain stand-in, for this project, of Unity's lights, lens flares, particles and audio. Nothing
// is drawn or heard: each sound and each change of music prints a line.
using System;

namespace UnityEngine
{
    public class Light : Behaviour
    {
        public float intensity { get; set; } = 1;
    }

    public class LensFlare : Behaviour
    {
        public float brightness { get; set; } = 1;
    }

    public class ParticleSystem : Component
    {
        public Color startColor { get; set; } = Color.white;

        public void Play()
        {
        }

        public void Stop()
        {
        }
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public float volume { get; set; } = 1;
        public bool isPlaying { get; private set; }

        public void Play()
        {
            Playing(true);
        }

        public void Stop()
        {
            Playing(false);
        }

        void Playing(bool playing)
        {
            if (isPlaying != playing)
            {
                isPlaying = playing;
                Console.WriteLine("music " + gameObject.name + (playing ? " plays" : " stops"));
            }
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
        {
            Console.WriteLine("sound " + clip.name + " at " + position);
        }
    }
}
