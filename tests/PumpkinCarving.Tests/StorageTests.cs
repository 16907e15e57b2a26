/*
 * Drives a whole game through scripted pad lines to check saving, loading, browsing, deleting and
 * overwriting carvings, and that trial mode writes nothing. Play and Then only queue work; it runs
 * in order once RunAll starts the game, so each Then sees the state after the frame before it.
 * Results are read back with XmlSerializer from the test's own storage folder, so the tests check
 * the files on disk as well as the live cutter and name list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

namespace PumpkinCarving.Tests
{
    /// <summary>
    /// xUnit builds a fresh instance for each test, so the constructor turns trial mode off before
    /// every test and Dispose turns it back on afterwards, whatever the test set.
    /// </summary>
    public class StorageTests : IDisposable
    {
        /// <summary>
        /// Corners at offsets (-120, -120), (120, -120) and (120, 120) from where the cursor
        /// starts: a 120-pixel move becomes 20 held frames and a 240-pixel move 40, at 6 pixels a
        /// frame, and each A then empty line presses and releases the button.
        /// </summary>
        static readonly string[] triangle = TestGame.Move(-120, -120).Concat(new[] { "A", "" }).Concat(TestGame.Move(240, 0)).Concat(new[] { "A", "" })
            .Concat(TestGame.Move(0, 240)).Concat(new[] { "A", "" }).ToArray();
        static readonly string[] openLoad = { "Start", "", "DPadDown", "", "DPadDown", "", "DPadDown", "", "A", "" };

        public StorageTests()
        {
            Guide.SimulateTrialMode = false;
        }

        public void Dispose()
        {
            Guide.SimulateTrialMode = true;
        }

        /// <summary>
        /// Flattens the UV of every point of every cutout in cutout order, so two lists are equal
        /// only if both the outlines and their order match.
        /// </summary>
        static List<Vector2> UVs(Cutter cutter)
        {
            return cutter.cutouts.SelectMany(c => c.getUVPoints()).Select(p => p.uv).ToList();
        }

        [Fact]
        public void SavedCarvingLandsAsXmlAndLoadingItRebuildsTheSameOutlines()
        {
            TestGame game = TestGame.Carving();
            List<Vector2> carved = null;
            List<Vector3> points = null;
            game.Play(triangle).Then(() =>
            {
                carved = UVs(game.cutter);
                points = game.cutter.cutouts[0].getPoints();
            });
            // The typed name carries an é, but the file checked below is Jack.crv, so that letter
            // is not kept in the file name.
            game.Play("Start", "", "DPadDown", "", "DPadDown", "", "A", "Ja\u00e9ck", "B", "");
            // This Start-menu item empties the cutter, so the later match must come from the
            // loaded file and not from what was left on screen.
            game.Play("Start", "", "DPadDown", "", "A", "", "A", "").Then(() => Assert.Empty(UVs(game.cutter)));
            game.Play(openLoad).Play("A", "");
            game.RunAll();

            CutterData saved = game.Stored<CutterData>("Jack.crv");
            Assert.Equal(points, saved.cutouts[0].points);
            Assert.Equal(carved, saved.cutouts[0].uvs);
            Assert.Equal(new[] { "Jack.crv" }, game.Stored<PumpkinFilenames>("pumpkinFilenames.crv").filenames);
            Assert.Equal(carved, UVs(game.cutter));
            Assert.Equal(points, game.cutter.cutouts[0].getPoints());
            Assert.False(game.showLoading);
        }

        [Fact]
        public void AfterLoadingACarvingWithNoPointsYAndAStartAFreshOutline()
        {
            TestGame game = TestGame.Carving();
            game.Store("Blank.crv", TestGame.Outline());
            game.StoreNames("Blank.crv");
            // The *20 line repeats empty input for twenty frames. A file whose only outline has no
            // UVs then loads as no cutouts at all.
            game.Play(openLoad).Play("*20", "A", "").Then(() => Assert.Empty(game.cutter.cutouts));
            game.Play("Y", "", "A", "");
            game.RunAll();

            Assert.Single(game.cutter.cutouts);
            Assert.Single(game.cutter.cutouts[0].getPoints());
        }

        [Fact]
        public void LoadBrowserShowsEachSavedCarvingAndBRestoresTheCarvingYouHad()
        {
            TestGame game = TestGame.Carving();
            game.Store("A.crv", TestGame.Outline(new Vector2(0.1f, 0.1f), new Vector2(0.2f, 0.1f), new Vector2(0.2f, 0.2f)));
            game.Store("B.crv", TestGame.Outline(new Vector2(0.5f, 0.5f), new Vector2(0.6f, 0.5f), new Vector2(0.6f, 0.6f)));
            game.StoreNames("A.crv", "B.crv");
            game.Play("A", "").Play(openLoad);
            game.Then(() =>
            {
                Assert.Contains("loadBG loadArrows \"A\"", game.lastScreen);
                Assert.Equal(0.1f, UVs(game.cutter)[0].X);
            });
            game.Play("DPadRight", "");
            game.Then(() =>
            {
                Assert.Contains("\"B\"", game.lastScreen);
                Assert.Equal(0.5f, UVs(game.cutter)[0].X);
            });
            game.Play("B", "");
            game.RunAll();

            // The single UV (0.5, 0.5) is the point placed before the browser opened.
            // FillPumpkinTargets maps pixel (640, 360) to 640/1280 and 360/720, the middle of the
            // screen. B.crv also starts at 0.5 but has three UVs, so the list form tells the two
            // apart.
            Assert.Equal(new[] { new Vector2(0.5f, 0.5f) }, UVs(game.cutter));
            Assert.False(game.showLoading);
        }

        [Fact]
        public void YDeletesTheShownCarvingAfterAskingAndShowsTheNext()
        {
            TestGame game = TestGame.Carving();
            game.Store("A.crv", TestGame.Outline(new Vector2(0.1f, 0.1f), new Vector2(0.2f, 0.1f), new Vector2(0.2f, 0.2f)));
            game.Store("B.crv", TestGame.Outline(new Vector2(0.5f, 0.5f), new Vector2(0.6f, 0.5f), new Vector2(0.6f, 0.6f)));
            game.StoreNames("A.crv", "B.crv");
            // Y asks before deleting: answering 2 keeps A.crv, and answering 1 below deletes it
            // and shows B.
            game.Play(openLoad).Play("Y", "2", "").Then(() => Assert.True(File.Exists(Path.Combine(game.container, "A.crv"))));
            game.Play("Y", "1", "");
            game.RunAll();

            Assert.False(File.Exists(Path.Combine(game.container, "A.crv")));
            Assert.True(File.Exists(Path.Combine(game.container, "B.crv")));
            Assert.Equal(new[] { "B.crv" }, game.Stored<PumpkinFilenames>("pumpkinFilenames.crv").filenames);
            Assert.Equal(new[] { "B.crv" }, game.filenames.filenames);
            Assert.Equal(0.5f, UVs(game.cutter)[0].X);
        }

        [Fact]
        public void ReplacingAListedNameAsksFirstAndKeepingTheOldOneLeavesItsFile()
        {
            TestGame game = TestGame.Carving();
            game.Store("Jack.crv", TestGame.Outline(new Vector2(0.1f, 0.1f), new Vector2(0.2f, 0.1f), new Vector2(0.2f, 0.2f)));
            game.StoreNames("Jack.crv");
            string old = File.ReadAllText(Path.Combine(game.container, "Jack.crv"));
            string[] saveJack = { "Start", "", "DPadDown", "", "DPadDown", "", "A", "Jack" };
            // Jack is already listed, so saving asks first. Answering 2 must leave the old file's
            // text unchanged, and answering 1 later replaces it without adding a second list
            // entry.
            game.Play(triangle).Play(saveJack).Play("2", "");
            game.Then(() => Assert.Equal(old, File.ReadAllText(Path.Combine(game.container, "Jack.crv"))));
            game.Play(saveJack).Play("1", "");
            game.RunAll();

            Assert.Equal(UVs(game.cutter), game.Stored<CutterData>("Jack.crv").cutouts[0].uvs);
            Assert.Equal(new[] { "Jack.crv" }, game.filenames.filenames);
        }

        [Fact]
        public void SaveInTrialModeEndsAtTheBuyScreenAndWritesNothing()
        {
            Guide.SimulateTrialMode = true;
            TestGame game = TestGame.Carving();
            game.Play(triangle).Play("Start", "", "DPadDown", "", "DPadDown", "", "A", "");
            game.Then(() => Assert.Contains("buyText", game.lastScreen));
            game.Play("A", "").Then(() => Assert.Contains("cantBuy", game.lastScreen));
            game.Play("A", "");
            game.RunAll();

            Assert.DoesNotContain("cantBuy", game.lastScreen);
            // Nothing may reach the storage folder, not even the name list.
            Assert.Empty(Directory.GetFiles(game.container));
        }
    }
}
