// Stands in for Unity's UnityEngine.Video, for running the game's scripts without the engine.
using System.Collections.Generic;

namespace UnityEngine.Video
{
    public sealed class VideoClip : Object
    {
        internal float length;

        internal VideoClip(string name, float length = 1f)
        {
            this.name = name;
            this.length = length;
        }
    }

    // Nothing is shown: a playing video ends once its clip's length has passed in real time, raising
    // loopPointReached. The engine calls TickAll every frame after Update.
    public sealed class VideoPlayer : Behaviour
    {
        private static readonly List<VideoPlayer> playingPlayers = new List<VideoPlayer>();

        private bool playing;
        private float startTime;

        public delegate void EventHandler(VideoPlayer source);

        public event EventHandler prepareCompleted;

        public event EventHandler loopPointReached;

        public VideoClip clip { get; set; }

        public bool playOnAwake { get; set; } = true;

        public bool skipOnDrop { get; set; } = true;

        public bool waitForFirstFrame { get; set; } = true;

        public bool isPlaying
        {
            get { return playing && (clip == null || Time.unscaledTime - startTime < clip.length); }
        }

        // Preparing takes no time; without a clip there is nothing to prepare.
        public void Prepare()
        {
            if (clip != null)
            {
                prepareCompleted?.Invoke(this);
            }
        }

        public void Play()
        {
            if (clip == null)
            {
                return;
            }
            if (!playing)
            {
                playing = true;
                startTime = Time.unscaledTime;
                playingPlayers.Add(this);
            }
        }

        public void Stop()
        {
            playing = false;
            playingPlayers.Remove(this);
        }

        internal void Tick()
        {
            if (!playing)
            {
                return;
            }
            if (clip == null || Time.unscaledTime - startTime >= clip.length)
            {
                Stop();
                loopPointReached?.Invoke(this);
            }
        }

        internal static void TickAll()
        {
            foreach (VideoPlayer player in playingPlayers.ToArray())
            {
                if (player == null)
                {
                    playingPlayers.Remove(player);
                    continue;
                }
                player.Tick();
            }
        }

        internal static void ResetState()
        {
            playingPlayers.Clear();
        }
    }
}
