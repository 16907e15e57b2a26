/*
 * Enters the show-off with a chosen scene and checks the drawn models, moving between scenes, the
 * in-game menu, the forest rider's timing and the gallop sound, reading private fields by
 * reflection where no public member shows them.
 */
using System;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;
using SkinnedModel;
using Xunit;

namespace PumpkinCarving.Tests
{
    public class ShowoffTests
    {
        static TestGame ShowOff(int scene)
        {
            TestGame game = new TestGame();
            // useScene is set once the main menu is reached and before DPadUp and A enter the
            // show-off, so that scene is the first one drawn.
            game.Play(TestGame.toMainMenu).Then(() => game.useScene = scene);
            return game.Play("DPadUp", "", "A", "");
        }

        static SoundState Gallop()
        {
            FieldInfo gallop = typeof(AudioManager).GetField("gallop", BindingFlags.NonPublic | BindingFlags.Instance);
            // AudioManager.audioManager serves as the shared instance, and the gallop field's
            // sound state is read from it.
            return ((SoundEffectInstance)gallop.GetValue(AudioManager.audioManager)).State;
        }

        static TimeSpan RideTime(TestGame game)
        {
            BindingFlags own = BindingFlags.NonPublic | BindingFlags.Instance;
            object forest = typeof(Game1).GetField("forest", own).GetValue(game);
            object rider = typeof(Forest).GetField("horsemanAnim", own).GetValue(forest);
            return (TimeSpan)typeof(AnimationPlayer).GetField("currentTime", own).GetValue(rider);
        }

        [Fact]
        public void ShowOffDrawsTheChosenSceneAndAMovesToTheNext()
        {
            TestGame game = ShowOff(0);
            game.Then(() =>
            {
                Assert.Contains("witch_animated/witch", game.lastScreen);
                Assert.True(game.pumpkin.includedPattern);
            });
            // Each A moves to the next scene: 0 draws the witch, 1 the horseman and 2 the
            // graveyard.
            game.Play("A", "").Then(() => Assert.Contains("horseman/rider", game.lastScreen));
            game.Play("A", "");
            game.RunAll();

            Assert.Contains("graveyard/mesh", game.lastScreen);
            Assert.Equal(GuiMode.Showoff, game.guiMode);
        }

        [Fact]
        public void ForestDrawsThePumpkinAtTheRidersHand()
        {
            TestGame game = ShowOff(1).Play("*10");
            TimeSpan before = TimeSpan.Zero;
            game.Then(() => before = RideTime(game)).Play("");
            game.RunAll();

            // One step must advance the ride by exactly one sixtieth of a second, 10,000,000 / 60
            // = 166,666 ticks with integer division.
            Assert.Equal(TimeSpan.FromTicks(TimeSpan.TicksPerSecond / 60), RideTime(game) - before);

            // The translation of WorldInt places the pumpkin within 0.6 of (0, 2, 0).
            Vector3 pumpkin = game.pumpkin.brdfEffect.Parameters["WorldInt"].GetValueMatrix().Translation;
            Assert.InRange((pumpkin - new Vector3(0, 2, 0)).Length(), 0, 0.6f);
        }

        [Fact]
        public void StartOpensTheInGameMenuWhichBClosesAndWhichReturnsToCarving()
        {
            TestGame game = ShowOff(2).Play("Start", "");
            game.Then(() => Assert.Contains("returnCarving_h", game.lastScreen));
            game.Play("B", "").Then(() => Assert.False(game.showIngame));
            game.Play("Start", "", "A", "");
            game.RunAll();

            Assert.Equal(GuiMode.Carve, game.guiMode);
            Assert.True(game.camera.PolarCamera);
        }

        [Fact]
        public void GallopLoopsOnlyInTheForestWhileSoundIsOn()
        {
            TestGame game = new TestGame();
            // One step in the main menu with scene 1 already set checks that the gallop is not
            // playing before the forest starts.
            game.Play(TestGame.toMainMenu).Then(() => game.useScene = 1).Play("");
            game.Then(() => Assert.Equal(SoundState.Stopped, Gallop()));
            game.Play("DPadUp", "", "A", "").Then(() => Assert.Equal(SoundState.Playing, Gallop()));
            // Start and then two DPadDown presses reach the sound item, and A turns sound off,
            // which must stop the gallop.
            game.Play("Start", "", "DPadDown", "", "DPadDown", "", "A", "");
            game.RunAll();

            Assert.False(game.soundOn);
            Assert.Equal(SoundState.Stopped, Gallop());
        }
    }
}
