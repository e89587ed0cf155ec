// Stands in for Unity's audio (UnityEngine and UnityEngine.Audio), for running the game's scripts without the engine.
using System;
using System.Collections.Immutable;
using UnityEngine.Audio;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        internal float length;

        internal AudioClip(string name, float length = 1f)
        {
            this.name = name;
            this.length = length;
        }

        // A clip as long as a WAV file's samples last: its data size over the bytes a second of
        // its "fmt " chunk's rate, channels and sample size takes; null when it has no such chunks.
        internal static AudioClip FromWav(string name, byte[] wav)
        {
            float bytesPerSecond = 0f;
            int at = 12;
            while (at + 8 <= wav.Length)
            {
                string id = System.Text.Encoding.ASCII.GetString(wav, at, 4);
                int size = BitConverter.ToInt32(wav, at + 4);
                if (id == "fmt ")
                {
                    bytesPerSecond = BitConverter.ToInt32(wav, at + 12) * BitConverter.ToInt16(wav, at + 10) * (BitConverter.ToInt16(wav, at + 22) / 8f);
                }
                else if (id == "data" && bytesPerSecond > 0f)
                {
                    return new AudioClip(name, size / bytesPerSecond);
                }
                at += 8 + size + (size & 1);
            }
            return null;
        }
    }

    // Nothing is heard: the source remembers its clip, settings and whether it was told to play;
    // a clip not looping stops once its length has passed.
    public sealed class AudioSource : Behaviour
    {
        private float volumeValue = 1f;
        private bool playing;
        private float playStart;

        // The clip last given to PlayOneShot.
        internal AudioClip lastOneShot;

        public AudioClip clip { get; set; }

        public float volume
        {
            get { return volumeValue; }
            set { volumeValue = Math.Clamp(value, 0f, 1f); }
        }

        public bool loop { get; set; }

        public bool playOnAwake { get; set; } = true;

        public bool ignoreListenerPause { get; set; }

        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        public bool isPlaying
        {
            get { return playing && (loop || Time.unscaledTime - playStart < clip.length); }
        }

        public void Play()
        {
            playing = clip != null;
            playStart = Time.unscaledTime;
        }

        public void PlayOneShot(AudioClip clip)
        {
            lastOneShot = clip;
        }

        public void Stop()
        {
            playing = false;
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private ImmutableDictionary<string, float> values = ImmutableDictionary<string, float>.Empty;

        internal AudioMixer(string name)
        {
            this.name = name;
        }

        public bool SetFloat(string name, float value)
        {
            values = values.SetItem(name, value);
            return true;
        }

        internal bool GetFloatInternal(string name, out float value)
        {
            return values.TryGetValue(name, out value);
        }
    }

    public class AudioMixerGroup : Object
    {
        internal AudioMixerGroup(string name)
        {
            this.name = name;
        }
    }
}
