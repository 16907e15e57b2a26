using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PumpkinCarving.Tests
{
    /// <summary>
    /// Game1 run as Program runs it, on pad lines of the test's own and a storage folder of its own.
    /// afterDraw acts between a frame's Draw and the next frame's Update.
    /// </summary>
    public class TestGame : Game1
    {
        public static readonly string[] toMainMenu = { "", "Start", "" };
        public static readonly string[] toCarve = { "", "Start", "", "A", "" };
        static Vector2[] screenUVs;

        public Queue<object> lines = new Queue<object>();
        public Action afterDraw;
        public StringWriter output = new StringWriter();
        public string storage;

        public TestGame()
        {
            storage = Path.Combine(Path.GetTempPath(), "pumpkin-tests", Guid.NewGuid().ToString());
            Environment.SetEnvironmentVariable("XNA_STORAGE_DEVICE", storage);
        }

        public string container { get { return Path.Combine(storage, "PumpkinChop2"); } }

        /// <summary>
        /// A game in carve mode whose pumpkin targets are filled after each Draw.
        /// </summary>
        public static TestGame Carving()
        {
            TestGame game = new TestGame();
            game.afterDraw = game.FillPumpkinTargets;
            return game.Play(toCarve);
        }

        /// <summary>
        /// A carving file's data: one outline through these UVs.
        /// </summary>
        public static CutterData Outline(params Vector2[] uvs)
        {
            CutterData data = new CutterData();
            CutoutData cutout = new CutoutData();
            cutout.uvs = uvs.ToList();
            cutout.points = uvs.Select(uv => new Vector3(uv.X * 100, uv.Y * 100, 0)).ToList();
            data.cutouts = new List<CutoutData> { cutout };
            return data;
        }

        public void Store(string name, object data)
        {
            Directory.CreateDirectory(container);
            using (FileStream fs = File.Create(Path.Combine(container, name)))
            {
                new XmlSerializer(data.GetType()).Serialize(fs, data);
            }
        }

        public void StoreNames(params string[] names)
        {
            PumpkinFilenames list = new PumpkinFilenames();
            list.filenames = names.ToList();
            Store("pumpkinFilenames.crv", list);
        }

        public T Stored<T>(string name)
        {
            using (FileStream fs = File.OpenRead(Path.Combine(container, name)))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(fs);
            }
        }

        public TestGame Play(params string[] input)
        {
            foreach (string line in input)
            {
                lines.Enqueue(line);
            }
            return this;
        }

        /// <summary>
        /// Runs the check after the Draw of the frame before it.
        /// </summary>
        public TestGame Then(Action check)
        {
            lines.Enqueue(check);
            return this;
        }

        public void RunAll()
        {
            TextReader stdin = Console.In;
            TextWriter stdout = Console.Out;
            Console.SetIn(new LineReader(lines));
            Console.SetOut(output);
            try
            {
                Run();
            }
            finally
            {
                Console.SetIn(stdin);
                Console.SetOut(stdout);
            }
        }

        public List<string> screens
        {
            get { return output.ToString().Split('\n').Where(l => l.StartsWith("screen:")).ToList(); }
        }

        public string lastScreen { get { return screens.Last(); } }

        protected override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
            if (afterDraw != null)
            {
                afterDraw();
            }
        }

        /// <summary>
        /// As the GPU would have: every pixel at the depth of the pumpkin's centre, its UV the pixel's
        /// place on the screen.
        /// </summary>
        public void FillPumpkinTargets()
        {
            if (!pumpkin.depthDataDirty)
            {
                return;
            }
            Vector4 centre = Vector4.Transform(new Vector4(0, 50, 0, 1), camera.View * camera.Projection);
            float[] depth = new float[1280 * 720];
            Array.Fill(depth, centre.Z / centre.W);
            if (screenUVs == null)
            {
                screenUVs = new Vector2[1280 * 720];
                for (int i = 0; i < screenUVs.Length; i++)
                {
                    screenUVs[i] = new Vector2(i % 1280 / 1280f, i / 1280 / 720f);
                }
            }
            pumpkin.depthBuffer.GetTexture().SetData(depth);
            pumpkin.uvBuffer.GetTexture().SetData(screenUVs);
        }

        /// <summary>
        /// Left stick lines that move the cursor by dx, dy pixels (multiples of 6) with the right
        /// trigger held, each axis in turn.
        /// </summary>
        public static string[] Move(int dx, int dy)
        {
            List<string> moves = new List<string>();
            if (dx != 0)
            {
                moves.Add("LeftThumb=" + Math.Sign(dx) + ",0 RightTrigger=1 *" + Math.Abs(dx) / 6);
            }
            if (dy != 0)
            {
                moves.Add("LeftThumb=0," + -Math.Sign(dy) + " RightTrigger=1 *" + Math.Abs(dy) / 6);
            }
            return moves.ToArray();
        }

        class LineReader : TextReader
        {
            Queue<object> lines;

            public LineReader(Queue<object> l)
            {
                lines = l;
            }

            public override string ReadLine()
            {
                while (lines.Count > 0)
                {
                    object next = lines.Dequeue();
                    if (next is Action)
                    {
                        ((Action)next)();
                    }
                    else
                    {
                        return (string)next;
                    }
                }
                return null;
            }
        }
    }
}
