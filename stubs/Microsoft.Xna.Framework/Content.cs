// Stand-in for XNA's content manager on this machine: loads the blank placeholders in Content/.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

namespace Microsoft.Xna.Framework.Content
{
    public class ContentLoadException : Exception
    {
        public ContentLoadException(string message) : base(message)
        {
        }
    }

    /// <summary>Reads the whitespace-separated values that a placeholder hands to a type reader.</summary>
    public class ContentReader
    {
        Queue<string> tokens;

        internal ContentReader(IEnumerable<string> values)
        {
            tokens = new Queue<string>(values);
        }

        public string ReadString() { return tokens.Dequeue(); }
        public int ReadInt32() { return int.Parse(tokens.Dequeue(), CultureInfo.InvariantCulture); }
        public float ReadSingle() { return float.Parse(tokens.Dequeue(), CultureInfo.InvariantCulture); }

        public Matrix ReadMatrix()
        {
            Matrix m;
            m.M11 = ReadSingle(); m.M12 = ReadSingle(); m.M13 = ReadSingle(); m.M14 = ReadSingle();
            m.M21 = ReadSingle(); m.M22 = ReadSingle(); m.M23 = ReadSingle(); m.M24 = ReadSingle();
            m.M31 = ReadSingle(); m.M32 = ReadSingle(); m.M33 = ReadSingle(); m.M34 = ReadSingle();
            m.M41 = ReadSingle(); m.M42 = ReadSingle(); m.M43 = ReadSingle(); m.M44 = ReadSingle();
            return m;
        }
    }

    public abstract class ContentTypeReader
    {
        internal abstract object ReadObject(ContentReader input);
    }

    public abstract class ContentTypeReader<T> : ContentTypeReader
    {
        internal override object ReadObject(ContentReader input)
        {
            return Read(input, default(T));
        }

        protected internal abstract T Read(ContentReader input, T existingInstance);
    }

    public class ContentManager
    {
        Dictionary<string, object> loaded = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public string RootDirectory { get; set; }

        public T Load<T>(string assetName)
        {
            object asset;
            if (!loaded.TryGetValue(assetName, out asset))
            {
                asset = Read(typeof(T), assetName, Find(assetName));
                loaded[assetName] = asset;
            }
            return (T)asset;
        }

        /// <summary>
        /// This takes any file under the root whose path without its extension matches the name,
        /// where XNA reads only the compiled .xnb file.
        /// </summary>
        string Find(string assetName)
        {
            string root = Path.Combine(AppContext.BaseDirectory, RootDirectory ?? "");
            string wanted = assetName.Replace('\\', '/');
            if (Directory.Exists(root))
            {
                foreach (string file in Directory.EnumerateFiles(root, "*", SearchOption.AllDirectories))
                {
                    string relative = Path.GetRelativePath(root, file).Replace('\\', '/');
                    relative = relative.Substring(0, relative.Length - Path.GetExtension(relative).Length);
                    if (string.Equals(relative, wanted, StringComparison.OrdinalIgnoreCase))
                    {
                        return file;
                    }
                }
            }
            throw new ContentLoadException("File not found: " + Path.Combine(root, assetName));
        }

        static object Read(Type type, string name, string file)
        {
            if (type == typeof(Texture2D))
            {
                // A PNG gives its size in the IHDR chunk, big-endian, from byte 16.
                byte[] png = File.ReadAllBytes(file);
                int width = png[16] << 24 | png[17] << 16 | png[18] << 8 | png[19];
                int height = png[20] << 24 | png[21] << 16 | png[22] << 8 | png[23];
                // Only the size is kept and no pixels are read, unlike XNA, which loads the image
                // data.
                return new Texture2D(new Surface(width, height, SurfaceFormat.Color)) { Name = name };
            }
            if (type == typeof(SoundEffect))
            {
                return new SoundEffect(name, WaveDuration(file));
            }
            if (type == typeof(Song))
            {
                return new Song(name, WaveDuration(file));
            }
            if (type == typeof(SpriteFont))
            {
                return ReadFont(file);
            }
            if (type == typeof(Effect))
            {
                return ReadEffect(name, file);
            }
            if (type == typeof(Model))
            {
                return ReadModel(name, file);
            }
            throw new ContentLoadException("No reader for " + type.Name + ": " + name);
        }

        static TimeSpan WaveDuration(string file)
        {
            // A plain PCM WAV: the byte rate at 28, the "data" chunk's size at 40.
            byte[] wav = File.ReadAllBytes(file);
            return TimeSpan.FromSeconds((double)BitConverter.ToInt32(wav, 40) / BitConverter.ToInt32(wav, 28));
        }

        static SpriteFont ReadFont(string file)
        {
            XElement asset = XDocument.Load(file, LoadOptions.PreserveWhitespace).Root.Element("Asset");
            List<char> characters = new List<char>();
            foreach (XElement region in asset.Descendants("CharacterRegion"))
            {
                for (int c = (char)region.Element("Start").Value[0]; c <= region.Element("End").Value[0]; c++)
                {
                    characters.Add((char)c);
                }
            }
            SpriteFont font = new SpriteFont();
            font.size = float.Parse(asset.Element("Size").Value, CultureInfo.InvariantCulture);
            font.characters = new ReadOnlyCollection<char>(characters);
            return font;
        }

        static IEnumerable<string[]> Lines(string file)
        {
            foreach (string line in File.ReadAllLines(file))
            {
                string text = line.Contains("//") ? line.Substring(0, line.IndexOf("//")) : line;
                string[] words = text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length > 0)
                {
                    yield return words;
                }
            }
        }

        static Effect ReadEffect(string name, string file)
        {
            // Only technique and pass names are taken and no shader is compiled, whereas XNA loads
            // compiled effect code.
            Effect effect = new Effect();
            effect.Name = name;
            foreach (string[] words in Lines(file))
            {
                if (words[0] == "technique")
                {
                    effect.techniques.Add(new EffectTechnique { Name = words[1] });
                }
                else if (words[0] == "pass")
                {
                    effect.techniques[effect.techniques.Count - 1].passes.Add(new EffectPass { Name = words[1] });
                }
            }
            return effect;
        }

        /// <summary>
        /// Lines "bone NAME [PARENT]" and "mesh NAME [BONE]", then "tag READER" whose following
        /// values the named type reader turns into Model.Tag. Without bone lines a root bone stands in.
        /// </summary>
        static Model ReadModel(string name, string file)
        {
            Model model = new Model();
            ContentTypeReader tagReader = null;
            List<string> tagValues = new List<string>();
            foreach (string[] words in Lines(file))
            {
                if (tagReader != null)
                {
                    tagValues.AddRange(words);
                }
                else if (words[0] == "bone")
                {
                    ModelBone bone = new ModelBone { Name = words[1], Index = model.bones.Count, Transform = Matrix.Identity };
                    bone.Parent = words.Length > 2 ? model.bones.First(b => b.Name == words[2]) : null;
                    model.bones.Add(bone);
                }
                else if (words[0] == "mesh")
                {
                    if (model.bones.Count == 0)
                    {
                        model.bones.Add(new ModelBone { Name = "Root", Transform = Matrix.Identity });
                    }
                    ModelMesh mesh = new ModelMesh { Name = words[1], modelName = name };
                    mesh.ParentBone = words.Length > 2 ? model.bones.First(b => b.Name == words[2]) : model.bones[0];
                    // Every mesh gets a unit sphere at the origin here, where XNA computes the
                    // sphere from the mesh's vertices.
                    mesh.BoundingSphere = new BoundingSphere(Vector3.Zero, 1);
                    // Each mesh gets one part with a new BasicEffect and no geometry, unlike XNA's
                    // parts, which hold vertex and index data.
                    mesh.parts.Add(new ModelMeshPart { Effect = new BasicEffect() });
                    model.meshes.Add(mesh);
                }
                else if (words[0] == "tag")
                {
                    tagReader = (ContentTypeReader)Activator.CreateInstance(Type.GetType(string.Join(" ", words.Skip(1)), true));
                }
            }
            if (tagReader != null)
            {
                model.Tag = tagReader.ReadObject(new ContentReader(tagValues));
            }
            return model;
        }
    }
}
