// Stand-in for XNA's graphics on this machine: a renderer that draws nothing, keeps the pixels the
// game reads back, and names what each frame drew.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;

namespace Microsoft.Xna.Framework.Graphics
{
    public enum SurfaceFormat { Color, Rgba64, Vector2 }
    public enum MultiSampleType { None }
    public enum RenderTargetUsage { DiscardContents, PreserveContents }
    public enum DepthFormat { Depth24Stencil8 }
    public enum Blend { One, SourceAlpha, InverseSourceAlpha }
    public enum BlendFunction { Add }
    public enum CullMode { None, CullClockwiseFace, CullCounterClockwiseFace }
    public enum TextureAddressMode { Wrap }
    public enum PrimitiveType { PointList, LineList, TriangleList, TriangleStrip, TriangleFan }
    public enum SpriteBlendMode { None, AlphaBlend }
    public enum SpriteSortMode { Deferred, Immediate }
    public enum SaveStateMode { None, SaveState }
    public enum SpriteEffects { None }

    /// <summary>The pixels of a texture or target, kept as bytes in its format and filled only when read.</summary>
    internal class Surface
    {
        public int width, height;
        public SurfaceFormat format;
        byte[] data;
        Color clearColor;

        public Surface(int w, int h, SurfaceFormat f)
        {
            width = w;
            height = h;
            format = f;
        }

        public void Clear(Color c)
        {
            data = null;
            clearColor = c;
        }

        public void CopyFrom(Surface s)
        {
            clearColor = s.clearColor;
            data = s.data == null ? null : (byte[])s.data.Clone();
        }

        public byte[] Data
        {
            get
            {
                if (data == null)
                {
                    byte[] pixel;
                    if (format == SurfaceFormat.Vector2)
                    {
                        pixel = MemoryMarshal.AsBytes(new float[] { clearColor.R / 255f, clearColor.G / 255f }.AsSpan()).ToArray();
                    }
                    else if (format == SurfaceFormat.Rgba64)
                    {
                        pixel = MemoryMarshal.AsBytes(new ushort[] { (ushort)(clearColor.R * 257), (ushort)(clearColor.G * 257), (ushort)(clearColor.B * 257), (ushort)(clearColor.A * 257) }.AsSpan()).ToArray();
                    }
                    else
                    {
                        pixel = new byte[] { clearColor.R, clearColor.G, clearColor.B, clearColor.A };
                    }
                    data = new byte[width * height * pixel.Length];
                    for (int i = 0; i < data.Length; i += pixel.Length)
                    {
                        Buffer.BlockCopy(pixel, 0, data, i, pixel.Length);
                    }
                }
                return data;
            }
        }
    }

    public abstract class Texture
    {
        public string Name { get; set; }
    }

    public class Texture2D : Texture
    {
        internal Surface surface;

        internal Texture2D(Surface s)
        {
            surface = s;
        }

        public int Width { get { return surface.width; } }
        public int Height { get { return surface.height; } }

        public void GetData<T>(T[] data) where T : struct
        {
            ReadOnlySpan<T> pixels = MemoryMarshal.Cast<byte, T>(surface.Data);
            pixels.Slice(0, Math.Min(pixels.Length, data.Length)).CopyTo(data);
        }

        public void SetData<T>(T[] data) where T : struct
        {
            Span<T> pixels = MemoryMarshal.Cast<byte, T>(surface.Data.AsSpan());
            data.AsSpan(0, Math.Min(pixels.Length, data.Length)).CopyTo(pixels);
        }
    }

    public class ResolveTexture2D : Texture2D
    {
        public ResolveTexture2D(GraphicsDevice device, int width, int height, int levels, SurfaceFormat format)
            : base(new Surface(width, height, format))
        {
        }
    }

    public class RenderTarget2D
    {
        Texture2D texture;

        public RenderTarget2D(GraphicsDevice device, int width, int height, int levels, SurfaceFormat format,
            MultiSampleType multiSampleType, int multiSampleQuality, RenderTargetUsage usage)
        {
            texture = new Texture2D(new Surface(width, height, format));
        }

        public RenderTarget2D(GraphicsDevice device, int width, int height, int levels, SurfaceFormat format)
            : this(device, width, height, levels, format, MultiSampleType.None, 0, RenderTargetUsage.DiscardContents)
        {
        }

        public Texture2D GetTexture()
        {
            return texture;
        }
    }

    public class DepthStencilBuffer
    {
        public DepthStencilBuffer(GraphicsDevice device, int width, int height, DepthFormat format)
        {
        }
    }

    public class PresentationParameters
    {
        public int BackBufferWidth { get; set; }
        public int BackBufferHeight { get; set; }
        public SurfaceFormat BackBufferFormat { get; set; }
        public MultiSampleType MultiSampleType { get; set; }
        public int MultiSampleQuality { get; set; }
    }

    public class RenderState
    {
        public bool AlphaBlendEnable { get; set; }
        public bool AlphaTestEnable { get; set; }
        public bool DepthBufferEnable { get; set; }
        public bool DepthBufferWriteEnable { get; set; }
        public Blend SourceBlend { get; set; }
        public Blend DestinationBlend { get; set; }
        public Blend AlphaSourceBlend { get; set; }
        public Blend AlphaDestinationBlend { get; set; }
        public BlendFunction BlendFunction { get; set; }
        public CullMode CullMode { get; set; }
        public float PointSize { get; set; }
        public int ReferenceAlpha { get; set; }
    }

    public class SamplerState
    {
        public TextureAddressMode AddressU { get; set; }
        public TextureAddressMode AddressV { get; set; }
    }

    public class SamplerStateCollection
    {
        SamplerState[] states = { new SamplerState(), new SamplerState(), new SamplerState(), new SamplerState() };

        public SamplerState this[int index] { get { return states[index]; } }
    }

    public class TextureCollection
    {
        Texture[] textures = new Texture[16];

        public Texture this[int index]
        {
            get { return textures[index]; }
            set { textures[index] = value; }
        }
    }

    public struct Viewport
    {
        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public float MinDepth { get; set; }
        public float MaxDepth { get; set; }

        public Vector3 Unproject(Vector3 source, Matrix projection, Matrix view, Matrix world)
        {
            Matrix inverse = Matrix.Invert(world * view * projection);
            Vector4 clip = new Vector4((source.X - X) / Width * 2 - 1, 1 - (source.Y - Y) / Height * 2,
                (source.Z - MinDepth) / (MaxDepth - MinDepth), 1);
            Vector4 p = Vector4.Transform(clip, inverse);
            return new Vector3(p.X / p.W, p.Y / p.W, p.Z / p.W);
        }
    }

    public class GraphicsDevice
    {
        internal static GraphicsDevice current;
        Surface backBuffer;
        RenderTarget2D[] renderTargets = new RenderTarget2D[4];
        List<string> drawn = new List<string>();
        HashSet<string> drawnSet = new HashSet<string>();

        internal GraphicsDevice(int width, int height)
        {
            backBuffer = new Surface(width, height, SurfaceFormat.Color);
            PresentationParameters = new PresentationParameters();
            PresentationParameters.BackBufferWidth = width;
            PresentationParameters.BackBufferHeight = height;
            Viewport viewport = new Viewport();
            viewport.Width = width;
            viewport.Height = height;
            viewport.MaxDepth = 1;
            Viewport = viewport;
            RenderState = new RenderState();
            SamplerStates = new SamplerStateCollection();
            Textures = new TextureCollection();
            current = this;
        }

        public PresentationParameters PresentationParameters { get; private set; }
        public RenderState RenderState { get; private set; }
        public SamplerStateCollection SamplerStates { get; private set; }
        public TextureCollection Textures { get; private set; }
        public Viewport Viewport { get; set; }
        public VertexDeclaration VertexDeclaration { get; set; }
        public DepthStencilBuffer DepthStencilBuffer { get; set; }

        public void SetRenderTarget(int index, RenderTarget2D target)
        {
            renderTargets[index] = target;
        }

        public void Clear(Color color)
        {
            (renderTargets[0] == null ? backBuffer : renderTargets[0].GetTexture().surface).Clear(color);
        }

        /// <summary>
        /// No draw call here changes pixels, so the resolved texture only ever holds the back
        /// buffer's last clear color.
        /// </summary>
        public void ResolveBackBuffer(ResolveTexture2D destination)
        {
            destination.surface.CopyFrom(backBuffer);
        }

        /// <summary>
        /// Empty: unlike XNA, nothing is drawn and nothing is added to the frame's screen line.
        /// </summary>
        public void DrawUserPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset, int primitiveCount) where T : struct
        {
        }

        /// <summary>
        /// A name repeated within a frame is kept once, in the order it was first drawn, so the
        /// screen line shows what was drawn, not how often.
        /// </summary>
        internal void Record(string item)
        {
            if (drawnSet.Add(item))
            {
                drawn.Add(item);
            }
        }

        internal void BeginFrame()
        {
            drawn.Clear();
            drawnSet.Clear();
        }

        internal string EndFrame()
        {
            return "screen: " + string.Join(" ", drawn);
        }
    }

    public struct VertexElement
    {
    }

    public class VertexDeclaration
    {
        public VertexDeclaration(GraphicsDevice device, VertexElement[] elements)
        {
        }
    }

    public struct VertexPositionColor
    {
        public Vector3 Position;
        public Color Color;
        public static readonly VertexElement[] VertexElements = new VertexElement[2];

        public VertexPositionColor(Vector3 position, Color color)
        {
            Position = position;
            Color = color;
        }
    }

    public struct VertexPositionColorTexture
    {
        public Vector3 Position;
        public Color Color;
        public Vector2 TextureCoordinate;
        public static readonly VertexElement[] VertexElements = new VertexElement[3];
    }

    public struct VertexPositionTexture
    {
        public Vector3 Position;
        public Vector2 TextureCoordinate;
    }

    public class EffectParameter
    {
        object value;

        public void SetValue(bool v) { value = v; }
        public void SetValue(int v) { value = v; }
        public void SetValue(float v) { value = v; }
        public void SetValue(float[] v) { value = v; }
        public void SetValue(Vector2 v) { value = v; }
        public void SetValue(Vector2[] v) { value = v; }
        public void SetValue(Vector3 v) { value = v; }
        public void SetValue(Vector4 v) { value = v; }
        public void SetValue(Matrix v) { value = v; }
        public void SetValue(Matrix[] v) { value = v; }
        public void SetValue(Texture v) { value = v; }

        /// <summary>
        /// Returns only a matrix set through SetValue(Matrix); any other stored value, or none at
        /// all, makes the unboxing throw.
        /// </summary>
        public Matrix GetValueMatrix() { return (Matrix)value; }
    }

    public class EffectParameterCollection
    {
        Dictionary<string, EffectParameter> parameters = new Dictionary<string, EffectParameter>();

        /// <summary>
        /// Unlike XNA, which gives null for a name the effect lacks, any name here creates and
        /// keeps an empty parameter.
        /// </summary>
        public EffectParameter this[string name]
        {
            get
            {
                EffectParameter p;
                if (!parameters.TryGetValue(name, out p))
                {
                    p = new EffectParameter();
                    parameters[name] = p;
                }
                return p;
            }
        }
    }

    public class EffectPass
    {
        public string Name { get; internal set; }
        public void Begin() { }
        public void End() { }
    }

    public class EffectTechnique
    {
        internal List<EffectPass> passes = new List<EffectPass>();
        public string Name { get; internal set; }
        public ReadOnlyCollection<EffectPass> Passes { get { return passes.AsReadOnly(); } }
    }

    public class Effect
    {
        internal List<EffectTechnique> techniques = new List<EffectTechnique>();

        internal Effect()
        {
            Parameters = new EffectParameterCollection();
        }

        public string Name { get; internal set; }
        public EffectParameterCollection Parameters { get; private set; }
        public ReadOnlyCollection<EffectTechnique> Techniques { get { return techniques.AsReadOnly(); } }

        /// <summary>
        /// Begin, End and CommitChanges do nothing here, while XNA's apply the effect's state to
        /// the device.
        /// </summary>
        public void Begin() { }
        public void End() { }
        public void CommitChanges() { }
    }

    public class BasicDirectionalLight
    {
        public Vector3 DiffuseColor { get; set; }
    }

    public class BasicEffect : Effect
    {
        internal BasicEffect()
        {
            DirectionalLight0 = new BasicDirectionalLight();
            EffectTechnique technique = new EffectTechnique();
            technique.passes.Add(new EffectPass());
            techniques.Add(technique);
        }

        public Texture2D Texture { get; set; }
        public bool TextureEnabled { get; set; }
        public Matrix World { get; set; }
        public Matrix View { get; set; }
        public Matrix Projection { get; set; }
        public Vector3 AmbientLightColor { get; set; }
        public BasicDirectionalLight DirectionalLight0 { get; private set; }

        /// <summary>
        /// Empty here; XNA's turns on its three default lights and sets their colors.
        /// </summary>
        public void EnableDefaultLighting() { }
    }

    public class SpriteFont
    {
        internal float size;
        internal ReadOnlyCollection<char> characters;

        public ReadOnlyCollection<char> Characters { get { return characters; } }

        /// <summary>
        /// Width is a flat 0.6 times the size per character and height is 1.25 times the size, with
        /// no glyph widths or line breaks; size 20 and "abc" give 36 by 25.
        /// </summary>
        public Vector2 MeasureString(string text)
        {
            return new Vector2(text.Length * size * 0.6f, size * 1.25f);
        }
    }

    public class SpriteBatch
    {
        GraphicsDevice device;

        public SpriteBatch(GraphicsDevice graphicsDevice)
        {
            device = graphicsDevice;
        }

        /// <summary>
        /// Begin and End keep no state, so Draw and DrawString work without Begin, where XNA
        /// throws.
        /// </summary>
        public void Begin() { }
        public void Begin(SpriteBlendMode blendMode) { }
        public void Begin(SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode) { }
        public void End() { }

        public void Draw(Texture2D texture, Vector2 position, Color color)
        {
            Record(texture);
        }

        public void Draw(Texture2D texture, Rectangle destination, Color color)
        {
            Record(texture);
        }

        public void Draw(Texture2D texture, Rectangle destination, Rectangle? source, Color color, float rotation, Vector2 origin, SpriteEffects effects, float layerDepth)
        {
            Record(texture);
        }

        public void Draw(Texture2D texture, Vector2 position, Rectangle? source, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
        {
            Record(texture);
        }

        public void DrawString(SpriteFont font, string text, Vector2 position, Color color)
        {
            device.Record("\"" + text + "\"");
        }

        public void DrawString(SpriteFont font, string text, Vector2 position, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
        {
            device.Record("\"" + text + "\"");
        }

        /// <summary>
        /// A texture whose Name is null draws without leaving a mark in the screen line.
        /// </summary>
        void Record(Texture2D texture)
        {
            if (texture.Name != null)
            {
                device.Record(texture.Name);
            }
        }
    }

    public class ModelBone
    {
        public string Name { get; internal set; }
        public int Index { get; internal set; }
        public ModelBone Parent { get; internal set; }
        public Matrix Transform { get; set; }
    }

    public class ModelMeshPart
    {
        public Effect Effect { get; set; }
    }

    public class ModelMesh
    {
        internal string modelName;
        internal List<ModelMeshPart> parts = new List<ModelMeshPart>();

        public string Name { get; internal set; }
        public ModelBone ParentBone { get; internal set; }
        public BoundingSphere BoundingSphere { get; internal set; }
        public ReadOnlyCollection<ModelMeshPart> MeshParts { get { return parts.AsReadOnly(); } }

        /// <summary>
        /// Records the model and mesh names on the most recently created graphics device, and
        /// applies no effect.
        /// </summary>
        public void Draw()
        {
            GraphicsDevice.current.Record(modelName + "/" + Name);
        }
    }

    public class Model
    {
        internal List<ModelMesh> meshes = new List<ModelMesh>();
        internal List<ModelBone> bones = new List<ModelBone>();

        public ReadOnlyCollection<ModelMesh> Meshes { get { return meshes.AsReadOnly(); } }
        public ReadOnlyCollection<ModelBone> Bones { get { return bones.AsReadOnly(); } }
        public object Tag { get; set; }
    }
}
