// Stand-in for XNA's audio and media on this machine: silent, keeping the state the game reads.
using System;

namespace Microsoft.Xna.Framework.Audio
{
    public enum SoundState
    {
        Playing,
        Paused,
        Stopped
    }

    public enum AudioStopOptions
    {
        AsAuthored,
        Immediate
    }

    public class SoundEffect
    {
        internal SoundEffect(string name, TimeSpan duration)
        {
            Name = name;
            Duration = duration;
        }

        public string Name { get; private set; }
        public TimeSpan Duration { get; private set; }

        /// <summary>
        /// Plays nothing here and always returns true. XNA's SoundEffect.Play plays the sound.
        /// </summary>
        public bool Play()
        {
            CreateInstance().Play();
            return true;
        }

        public SoundEffectInstance CreateInstance()
        {
            return new SoundEffectInstance(this);
        }
    }

    public class SoundEffectInstance
    {
        SoundEffect effect;
        bool playing;
        TimeSpan started;

        internal SoundEffectInstance(SoundEffect e)
        {
            effect = e;
            Volume = 1;
        }

        public bool IsLooped { get; set; }
        public float Volume { get; set; }

        public SoundState State
        {
            get
            {
                if (playing && !IsLooped && FrameClock.Now - started >= effect.Duration)
                {
                    playing = false;
                }
                return playing ? SoundState.Playing : SoundState.Stopped;
            }
        }

        public void Play()
        {
            playing = true;
            started = FrameClock.Now;
        }

        public void Stop()
        {
            playing = false;
        }
    }

    // The game keeps these for XACT but never creates them.
    public class AudioEngine : IDisposable
    {
        public void Dispose() { }
    }

    public class WaveBank : IDisposable
    {
        public void Dispose() { }
    }

    public class SoundBank : IDisposable
    {
        /// <summary>
        /// Gives null here, unlike XACT's SoundBank, which returns a Cue for the name.
        /// </summary>
        public Cue GetCue(string name) { return null; }
        public void PlayCue(string name) { }
        public void Dispose() { }
    }

    public class Cue
    {
        public void Play() { }
        public void Stop(AudioStopOptions options) { }
    }
}

namespace Microsoft.Xna.Framework.Media
{
    public enum MediaState
    {
        Stopped,
        Playing,
        Paused
    }

    public class Song
    {
        internal Song(string name, TimeSpan duration)
        {
            Name = name;
            Duration = duration;
        }

        public string Name { get; private set; }
        public TimeSpan Duration { get; private set; }
    }

    public static class MediaPlayer
    {
        static Song song;
        static TimeSpan started;

        public static event EventHandler MediaStateChanged;

        public static MediaState State { get; private set; }
        public static float Volume { get; set; } = 1;
        public static bool IsRepeating { get; set; }
        /// <summary>
        /// Always true here. In XNA it is false while the player's own music has control.
        /// </summary>
        public static bool GameHasControl { get { return true; } }

        internal static void Reset()
        {
            MediaStateChanged = null;
            State = MediaState.Stopped;
            Volume = 1;
            IsRepeating = false;
        }

        public static void Play(Song s)
        {
            song = s;
            started = FrameClock.Now;
            SetState(MediaState.Playing);
        }

        /// <summary>Ends the song whose duration has passed in game time.</summary>
        internal static void Advance()
        {
            if (State == MediaState.Playing && FrameClock.Now - started >= song.Duration)
            {
                if (IsRepeating)
                {
                    started = FrameClock.Now;
                }
                else
                {
                    SetState(MediaState.Stopped);
                }
            }
        }

        static void SetState(MediaState state)
        {
            if (State != state)
            {
                State = state;
                if (MediaStateChanged != null)
                {
                    MediaStateChanged(null, EventArgs.Empty);
                }
            }
        }
    }
}
