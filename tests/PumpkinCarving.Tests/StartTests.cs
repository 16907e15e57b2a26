/*
 * Checks the splash's Start press, which pad becomes the player's and what the main menu loads,
 * then the exit question that B cancels and A confirms.
 */
using Microsoft.Xna.Framework;
using Xunit;

namespace PumpkinCarving.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartOnPadTwoMakesItThePlayerAndOpensTheMainMenu()
        {
            TestGame game = new TestGame();
            game.StoreNames("Jack.crv");
            // Two empty steps show the splash first; Start on pad two must then set
            // PlayerIndex.Two and load the stored file names.
            game.Play("", "", "2:Start", "").RunAll();

            Assert.Contains("\"Press Start\"", game.screens[0]);
            Assert.Equal(PlayerIndex.Two, game.playerIndex);
            Assert.Equal(GuiMode.MainMenu, game.guiMode);
            Assert.Contains("mainMenu_select/carve", game.lastScreen);
            Assert.Equal(new[] { "Jack.crv" }, game.filenames.filenames);
        }

        [Fact]
        public void ExitAsksFirstThenAEndsTheGame()
        {
            TestGame game = new TestGame();
            // DPadDown wraps from carve to exit; A brings up the exitBG question and B dismisses
            // it.
            game.Play(TestGame.toMainMenu).Play("DPadDown", "", "A", "", "B", "");
            game.RunAll();
            Assert.Contains(game.screens, s => s.Contains("exitBG"));
            Assert.DoesNotContain("exitBG", game.lastScreen);
            Assert.Equal(GuiMode.MainMenu, game.guiMode);

            game = new TestGame();
            game.Play(TestGame.toMainMenu).Play("DPadDown", "", "A", "", "A", "", "", "");
            game.RunAll();
            Assert.Equal(GuiMode.Exit, game.guiMode);
            Assert.Equal(3, game.lines.Count);
        }
    }
}
