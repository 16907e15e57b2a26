/*
 * Steps through the main menu, its buy and help screens, the idle switch to the show-off, and the
 * carve menu's new-pumpkin and music items, checking what each press leaves on screen and in the
 * game's state.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Media;
using Xunit;

namespace PumpkinCarving.Tests
{
    public class MenuTests
    {
        static TestGame MainMenu()
        {
            return new TestGame().Play(TestGame.toMainMenu);
        }

        [Fact]
        public void MainMenuMovesThroughFiveItemsInTrialModeAndWraps()
        {
            TestGame game = MainMenu();
            // Going up from carve, the items run showoff, buy, help, exit and back to carve, so
            // DPadDown from carve wraps to exit; LeftThumb up moves like DPadUp.
            game.Play("DPadDown", "").Then(() => Assert.Contains("mainMenu_select/exit", game.lastScreen));
            game.Play("DPadUp", "").Then(() => Assert.Contains("mainMenu_select/carve", game.lastScreen));
            game.Play("LeftThumb=0,1", "").Then(() => Assert.Contains("mainMenu_select/showoff", game.lastScreen));
            game.Play("DPadUp", "").Then(() => Assert.Contains("mainMenu_buy_select/mesh", game.lastScreen));
            game.Play("DPadUp", "");
            game.RunAll();

            Assert.Contains("mainMenu_select/help", game.lastScreen);
        }

        [Fact]
        public void BuyEndsAtTheCantBuyScreenUntilA()
        {
            TestGame game = MainMenu().Play("DPadUp", "", "DPadUp", "", "A", "");
            game.Then(() => Assert.Contains("cantBuy", game.lastScreen));
            game.Play("A", "");
            game.RunAll();

            Assert.DoesNotContain("cantBuy", game.lastScreen);
            Assert.Equal(GuiMode.MainMenu, game.guiMode);
        }

        [Fact]
        public void HelpShowsUntilAOrB()
        {
            TestGame game = MainMenu().Play("DPadUp", "", "DPadUp", "", "DPadUp", "", "A", "");
            // Splitting on spaces matches help only as a whole word, so item names such as
            // mainMenu_select/help do not count.
            game.Then(() => Assert.Contains("help", game.lastScreen.Split(' ')));
            game.Play("A", "").Then(() => Assert.DoesNotContain("help", game.lastScreen.Split(' ')));
            // The selection stays on help, so a second A shows the help again, this time for B to
            // close.
            game.Play("A", "").Then(() => Assert.Contains("help", game.lastScreen.Split(' ')));
            game.Play("B", "");
            game.RunAll();

            Assert.DoesNotContain("help", game.lastScreen.Split(' '));
            Assert.Equal(GuiMode.MainMenu, game.guiMode);
        }

        [Fact]
        public void BReturnsToTheSplash()
        {
            TestGame game = MainMenu().Play("B", "");
            game.RunAll();

            Assert.Equal(GuiMode.Splash, game.guiMode);
            Assert.Contains("\"Press Start\"", game.lastScreen);
        }

        [Fact]
        public void IdleSpellStartsTheShowOffWithASavedCarving()
        {
            TestGame game = new TestGame();
            CutterData data = TestGame.Outline(new Vector2(0.1f, 0.1f), new Vector2(0.2f, 0.1f), new Vector2(0.2f, 0.2f));
            game.Store("Jack.crv", data);
            game.StoreNames("Jack.crv");
            // The game is still in the main menu after 1190 steps but in the show-off 20 steps
            // later, which pins the idle switch between the two; the show-off must then hold the
            // stored outline's three points.
            game.Play(TestGame.toMainMenu).Play("*1190").Then(() => Assert.Equal(GuiMode.MainMenu, game.guiMode));
            game.Play("*20");
            game.RunAll();

            Assert.Equal(GuiMode.Showoff, game.guiMode);
            Assert.Equal(data.cutouts[0].uvs, game.cutter.cutouts[0].getUVPoints().Select(p => p.uv));
        }

        [Fact]
        public void NewPumpkinAsksThenAClearsTheCarvingAndBKeepsIt()
        {
            TestGame game = TestGame.Carving();
            // The first A places one point, so keeping and clearing the carving can be told apart;
            // Start opens the carve menu, and DPadDown then A bring up the startNewPumpkin
            // question.
            game.Play("A", "", "Start", "", "DPadDown", "", "A", "");
            game.Then(() => Assert.Contains("startNewPumpkin", game.lastScreen));
            game.Play("B", "").Then(() => Assert.Single(game.cutter.cutouts[0].getPoints()));
            game.Play("A", "", "A", "");
            game.RunAll();

            Assert.Empty(game.cutter.cutouts[0].getPoints());
            Assert.False(game.showCarveMenu);
        }

        [Fact]
        public void CarveMenuTogglesTheMusicVolumeAndReturnsToTheMainMenu()
        {
            TestGame game = new TestGame();
            // Four DPadDown presses after Start reach the music item; each A there toggles it,
            // giving volume 0 and then 1, and the item below returns to the main menu.
            game.Play(TestGame.toCarve).Play("Start", "", "DPadDown", "", "DPadDown", "", "DPadDown", "", "DPadDown", "", "A", "");
            game.Then(() =>
            {
                Assert.False(game.musicOn);
                Assert.Equal(0, MediaPlayer.Volume);
            });
            game.Play("A", "").Then(() => Assert.Equal(1, MediaPlayer.Volume));
            game.Play("DPadDown", "", "A", "");
            game.RunAll();

            Assert.True(game.musicOn);
            Assert.Equal(GuiMode.MainMenu, game.guiMode);
            Assert.False(game.showCarveMenu);
        }
    }
}
