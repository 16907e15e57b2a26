/*
 * Reads the song title shown on screen and checks that a new song follows when one ends or when X
 * is pressed in the show-off.
 */
using System.Linq;
using Microsoft.Xna.Framework.Media;
using Xunit;

namespace PumpkinCarving.Tests
{
    public class MusicTests
    {
        static readonly string[] titles = { "Cryptic Sorrow", "Earnest", "Road of Trials", "Temptress", "Crossing the Threshold", "First Night",
            "Wounded", "Some Amount of Evil", "Road to Hell", "Smoking Gun" };

        static string Title(string screen)
        {
            // Single throws unless exactly one listed title appears in quotes, so a screen with no
            // title or with two fails the test.
            return titles.Single(t => screen.Contains("\"" + t + "\""));
        }

        [Fact]
        public void SongThatEndsIsFollowedByAnotherWithItsTitle()
        {
            TestGame game = new TestGame();
            string first = null;
            // The 200 further steps must outlast the first song, since its title has to change
            // while the player still reports Playing.
            game.Play(TestGame.toMainMenu).Then(() => first = Title(game.lastScreen)).Play("*200");
            game.RunAll();

            Assert.NotEqual(first, Title(game.lastScreen));
            Assert.Equal(MediaState.Playing, MediaPlayer.State);
        }

        [Fact]
        public void XInAShowOffSceneSkipsToAnotherSong()
        {
            TestGame game = new TestGame();
            string first = null;
            game.Play(TestGame.toMainMenu).Play("DPadUp", "", "A", "").Then(() => first = Title(game.lastScreen)).Play("X", "");
            game.RunAll();

            Assert.NotEqual(first, Title(game.lastScreen));
        }
    }
}
