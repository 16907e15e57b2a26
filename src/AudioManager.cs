/*
 * Loads a fixed playlist of songs and several sound effects, starts a random song, and plays
 * another random song each time the media player goes from playing to stopped. One shared
 * instance, created by Initialize and added to the game's components, backs the static play
 * helpers, and those helpers check the game's sound toggle first. Update runs every frame and
 * starts or stops the looping gallop and bubble sounds, plus a timed cackle, based on the scene
 * index, GUI mode and sound toggle. Draw fades the current song's title in and out for five
 * seconds after each change. The cue-based helpers do nothing unless the audio engine, sound bank
 * and wave bank fields are all non-null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Graphics;

namespace PumpkinCarving
{
    public class StorageDeviceEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the event response complete call back method.
        /// </summary>
        /// <value>The event response.</value>
        public StorageDeviceSelectorEventResponse EventResponse { get; set; }
    }

    public class StorageDevicePromptEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets a value indicating whether [prompt for device].
        /// </summary>
        /// <value><c>true</c> if [prompt for device]; otherwise, <c>false</c>.</value>
        public bool PromptForDevice { get; set; }
    }

    public class AudioManager : GameComponent
    {
        /// <summary>
        /// Set by Initialize. The play helpers dereference it without a null check, so Initialize
        /// must run before any of them is called.
        /// </summary>
        public static AudioManager audioManager = null;
        private AudioEngine audioEngine;
        private int currentSong;

        /// <summary>
        /// Same object as the instance field below. The static copy lets the static PlayCue reach
        /// storageManager.
        /// </summary>
        private static Game1 Game;
        private Game1 game;
        /// <summary>
        /// Last media player state seen by the state-change handler, used to spot a
        /// playing-to-stopped change.
        /// </summary>
        private MediaState lastState;
        /// <summary>
        /// Cue started by PlayMusic, kept so the next PlayMusic call can stop it before starting
        /// another.
        /// </summary>
        private Cue musicCue;
        private Random rand;
        private List<Song> songs;

        private SoundBank soundBank;
        private WaveBank waveBank;
        private SpriteFont font;
        private String songTitle="";
        private SoundEffect button;
        private SoundEffect transition;
        private SoundEffect wrongMove;
        /// <summary>
        /// These are instances rather than plain effects, so they can be looped, stopped and
        /// checked for state.
        /// </summary>
        private SoundEffectInstance gallop;
        private SoundEffectInstance cackle;
        private SoundEffectInstance bubble;
        /// <summary>
        /// Seconds until the next cackle. Starting at 10 means the first cackle comes ten seconds
        /// into scene 0 in Showoff mode.
        /// </summary>
        private float cackleTimer = 10;
        /// <summary>
        /// Seconds left for the song-title overlay. displaySongInfo sets it to 5 and Draw counts it
        /// down.
        /// </summary>
        private float infoTimer = 0;

        /// <summary>
        /// Private, so creation goes through Initialize, which keeps the static field and the
        /// game's components list in step. The content manager must be ready to load here.
        /// </summary>
        private AudioManager(Game game, String settingsFile, String waveBankFile, String soundBankFile) : base(game)
        {
            Game = (Game1)game;
            this.game = (Game1)game;
            songs = new List<Song>();
            // List order matters: displaySongInfo maps indices 0 to 9 to titles in this same
            // order, so adding, removing or reordering songs needs a matching edit there.
            songs.Add(game.Content.Load<Song>("Music/Cryptic Sorrow"));
            songs.Add(game.Content.Load<Song>("Music/Earnest"));
            songs.Add(game.Content.Load<Song>("Music/Ghostpocalypse - 3 Road of Trials"));
            songs.Add(game.Content.Load<Song>("Music/Ghostpocalypse - 4 Temptress"));
            songs.Add(game.Content.Load<Song>("Music/Ghostpocalypse 6Threshold"));
            songs.Add(game.Content.Load<Song>("Music/Quinns Song-First Night"));
            songs.Add(game.Content.Load<Song>("Music/Wounded"));
            songs.Add(game.Content.Load<Song>("Music/Some Amount of Evil"));
            songs.Add(game.Content.Load<Song>("Music/Road to Hell"));
            songs.Add(game.Content.Load<Song>("Music/Smoking Gun"));

            button = game.Content.Load<SoundEffect>("heartbeat");
            transition = game.Content.Load<SoundEffect>("transition");
            wrongMove = game.Content.Load<SoundEffect>("wrongMove");
            // Gallop and bubble loop until Update stops them. Cackle plays once each time its
            // timer runs out.
            gallop = game.Content.Load<SoundEffect>("gallop").CreateInstance();
            gallop.IsLooped = true;
            bubble = game.Content.Load<SoundEffect>("bubble").CreateInstance();
            bubble.IsLooped = true;
            bubble.Volume = .1f;
            cackle = game.Content.Load<SoundEffect>("cackle").CreateInstance();
            
            rand = new Random();
            currentSong = rand.Next(songs.Count);
            MediaPlayer.Play(songs[currentSong]);
            displaySongInfo();
            // Recorded after Play, so the handler can later see this song go from Playing to
            // Stopped.
            lastState = MediaPlayer.State;
            MediaPlayer.MediaStateChanged += new EventHandler(MediaPlayer_MediaStateChanged);
            // With repeating off, the end of a song produces the Stopped state that makes the
            // handler call NextSong.
            MediaPlayer.IsRepeating = false;
            SetVolume(0.6f);
            font = game.Content.Load<SpriteFont>("GypsyCurseSmall");
        }

        /// <summary>
        /// Only the engine and the banks are released here; songs and effects loaded through the
        /// content manager are not touched. base.Dispose sits in finally so it runs even if one of
        /// these throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    if (soundBank != null)
                    {
                        soundBank.Dispose();
                        soundBank = null;
                    }
                    if (waveBank != null)
                    {
                        waveBank.Dispose();
                        waveBank = null;
                    }
                    if (audioEngine != null)
                    {
                        audioEngine.Dispose();
                        audioEngine = null;
                    }
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Plays the wrong move sound.
        /// </summary>
        public static void playWrongMove()
        {
            // The toggle is read through Game1.game, not through the stored Game field.
            if (Game1.game.soundOn)
                audioManager.wrongMove.Play();
        }

        public static void playButton()
        {
            if (Game1.game.soundOn)
                audioManager.button.Play();
        }

        public static void playTransition()
        {
            if (Game1.game.soundOn)
                audioManager.transition.Play();
        }

        public static void playGallop()
        {
            if (Game1.game.soundOn)
            {
                // The state check keeps the per-frame calls from Update from restarting the loop
                // over and over.
                if (audioManager.gallop.State != SoundState.Playing)
                {
                    audioManager.gallop.Volume = .5f;
                    audioManager.gallop.Play();
                }
            }
        }

        /// <summary>
        /// Gets the cue.
        /// </summary>
        /// <param name="cueName">Name of the cue.</param>
        /// <returns></returns>
        public static Cue GetCue(string cueName)
        {
            // Returns null if any of the four is missing, so callers must check the result.
            if (audioManager != null && audioManager.audioEngine != null && audioManager.soundBank != null && audioManager.waveBank != null)
            {
                return audioManager.soundBank.GetCue(cueName);
            }

            return null;
        }

        /// <summary>
        /// Initializes the specified settings file.
        /// </summary>
        /// <param name="settingsFile">The settings file.</param>
        /// <param name="waveBankFile">The wave bank file.</param>
        /// <param name="soundBankFile">The sound bank file.</param>
        public static void Initialize(Game game, String settingsFile, String waveBankFile, String soundBankFile)
        {
            // Create the instance of the AudioManager            
            audioManager = new AudioManager(game, settingsFile, waveBankFile, soundBankFile);

            // Add it to the game component
            if (game != null)
                game.Components.Add(audioManager);
        }

        /// <summary>
        /// Medias the player_ media end event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void MediaPlayer_MediaStateChanged(object sender, EventArgs e)
        {
            // While the game lacks control of the media player, state changes are ignored and
            // lastState is not updated.
            if (MediaPlayer.GameHasControl)
            {
                // Only Playing to Stopped counts as a song ending. A pause or any other change
                // leaves the playlist alone.
                if (lastState == MediaState.Playing && MediaPlayer.State == MediaState.Stopped)
                {
                    NextSong();
                }

                lastState = MediaPlayer.State;
            }
        }

        public void NextSong()
        {
            // Redraws while the pick equals the current song. j is tested before it increments, so
            // there are at most ten redraws, eleven draws in all. With ten songs, a repeat
            // survives all eleven draws with probability 0.1^11. With a single song, the cap ends
            // the loop and that song plays again.
            int newSong = rand.Next(songs.Count);
            int j = 0;
            while (newSong == currentSong)
            {
                newSong = rand.Next(songs.Count);
                if (j++ > 8) break;
            }

            currentSong = newSong;
            MediaPlayer.Play(songs[currentSong]);
            displaySongInfo();
        }

        private void displaySongInfo()
        {
            // An index outside 0 to 9 leaves the previous title in place, though the timer still
            // restarts.
            infoTimer = 5;
            if (currentSong == 0)
            {
                songTitle = "Cryptic Sorrow";
            }
            else if (currentSong == 1)
            {
                songTitle = "Earnest";
            }
            else if (currentSong == 2)
            {
                songTitle = "Road of Trials";
            }
            else if (currentSong == 3)
            {
                songTitle = "Temptress";
            }
            else if (currentSong == 4)
            {
                songTitle = "Crossing the Threshold";
            }
            else if (currentSong == 5)
            {
                songTitle = "First Night";
            }
            else if (currentSong == 6)
            {
                songTitle = "Wounded";
            }
            else if (currentSong == 7)
            {
                songTitle = "Some Amount of Evil";
            }
            else if (currentSong == 8)
            {
                songTitle = "Road to Hell";
            }
            else if (currentSong == 9)
            {
                songTitle = "Smoking Gun";
            }            
        }

        /// <summary>
        /// This is not a GameComponent override, so the owner must call it every frame. The title
        /// timer only runs down while it is being called.
        /// </summary>
        public void Draw(GameTime gameTime)
        {
            if (infoTimer > 0)
            {
                infoTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                // Begins and ends its own batch, so it must not be called while game.spriteBatch
                // is already begun.
                game.spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);
                float alpha = 1;
                // During the first second the title fades in, for example t=4.5 gives alpha 0.5.
                // Between t=4 and t=1 it is fully opaque. In the last second alpha equals t, so
                // t=0.5 gives 0.5.
                if (infoTimer > 1)
                    alpha = Math.Min(5 - infoTimer, 1);
                else
                    alpha = infoTimer;
                game.spriteBatch.DrawString(font, songTitle, new Vector2(128, 500), new Color(1, 1, 1, alpha));
                game.spriteBatch.DrawString(font, "By: Kevin MacLeod", new Vector2(128, 540), new Color(1, 1, 1, alpha));
                game.spriteBatch.End();
            }
        }

        /// <summary>
        /// Plays the cue.
        /// </summary>
        /// <param name="cueName">Name of the cue.</param>
        public static void PlayCue(string cueName)
        {
            // While storageManager.loading is set, only the "Birds" cue passes this outer test.
            // The inner test also blocks any cue whose name contains "button" during loading.
            // Nothing plays with sound off or with a null or empty name.
            if(!Game.storageManager.loading || cueName == "Birds")
            if (cueName != "" && cueName != null && audioManager != null && audioManager.audioEngine != null && audioManager.soundBank != null && audioManager.waveBank != null)
            {
                    if (!cueName.Contains("button") || !Game.storageManager.loading)
                    {
                        if (Game1.game.soundOn)
                        {

                            audioManager.soundBank.PlayCue(cueName);
                        }
                    }
            }
        }

        /// <summary>
        /// Plays the music.
        /// </summary>
        /// <param name="musicCueName">Name of the music cue.</param>
        public static void PlayMusic(string musicCueName)
        {

            // Stops the previous cue with AsAuthored before replacing it. GetCue can return null,
            // which leaves musicCue null until the next call.
            if (musicCueName != "" && musicCueName != null && audioManager != null && audioManager.audioEngine != null && audioManager.soundBank != null && audioManager.waveBank != null)
            {
                if (audioManager.musicCue != null)
                {
                    audioManager.musicCue.Stop(AudioStopOptions.AsAuthored);
                }
                audioManager.musicCue = GetCue(musicCueName);
                if (audioManager.musicCue != null)
                {
                    audioManager.musicCue.Play();                    
                }
            }
        }

        /// <summary>
        /// Sets the volume.
        /// </summary>
        /// <param name="value">The value.</param>
        public void SetVolume(float value)
        {
            // Sets the media player volume only, so songs are affected but sound-effect instances
            // are not. The constructor starts it at 0.6.
            MediaPlayer.Volume = value;
        }

        public override void Update(GameTime gameTime)
        {
            // Gallop is stopped when sound is off or the mode is not Showoff. Leaving scene 1 also
            // stops it if it is playing.
            if ((gallop.State == SoundState.Playing && game.useScene != 1) || game.soundOn == false ||
                game.guiMode != GuiMode.Showoff)
            {
                gallop.Stop();
            }
            // Together with the stop above, the gallop loop runs only in scene 1, in Showoff, with
            // sound on.
            if(gallop.State != SoundState.Playing && game.useScene == 1 && game.soundOn == true && game.guiMode == GuiMode.Showoff)
                playGallop();

            if (game.guiMode == GuiMode.Showoff && game.soundOn == false)
            {
                bubble.Stop();
            }
            else if (game.guiMode == GuiMode.Showoff && game.useScene == 0 && game.soundOn == true)
            {
                cackleTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (cackleTimer <= 0)
                {
                    // The next cackle comes 30 to 59.7 seconds later. rand.Next(100) gives 0 to
                    // 99, scaled by 0.01*30, so a roll of 50 gives 30+15 = 45 s.
                    cackleTimer = 30 + rand.Next(100) * .01f * 30;
                    cackle.Play();
                }

                // Restarts the bubble only once it has stopped, so the running loop is not
                // restarted every frame.
                if (bubble.State == SoundState.Stopped)
                {
                    bubble.Play();
                }
            }
            else
                bubble.Stop();

            base.Update(gameTime);
        }
    }
}
