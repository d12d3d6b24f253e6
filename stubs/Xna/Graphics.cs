// A stand-in for XNA Framework 3.1 (Microsoft.Xna.Framework.Graphics): nothing is drawn. The text a frame draws
// with DrawString is kept for the game loop to write out; every other call is accepted and does nothing.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework.Graphics
{
    public enum SpriteBlendMode { None, AlphaBlend, Additive }
    public enum SpriteSortMode { Deferred, Immediate, Texture, BackToFront, FrontToBack }
    public enum SaveStateMode { None, SaveState }
    public enum SpriteEffects { None, FlipHorizontally, FlipVertically }
    public enum SurfaceFormat { Color }
    public enum TextureUsage { None, AutoGenerateMipMap }
    public enum SetDataOptions { None, Discard, NoOverwrite }
    public enum MultiSampleType { None }
    public enum TextureAddressMode { Wrap, Mirror, Clamp }
    public enum CullMode { None, CullClockwiseFace, CullCounterClockwiseFace }
    public enum Blend { Zero, One, SourceAlpha, InverseSourceAlpha }
    public enum BlendFunction { Add }
    public enum CompareFunction { Never, Less, Equal, LessEqual, Greater, NotEqual, GreaterEqual, Always }

    public struct Color
    {
        public byte R, G, B, A;
        public Color(byte r, byte g, byte b) : this(r, g, b, 255) { }
        public Color(byte r, byte g, byte b, byte a) { R = r; G = g; B = b; A = a; }
        public static Color White { get { return new Color(255, 255, 255); } }
        public static Color Black { get { return new Color(0, 0, 0); } }
        public static Color Red { get { return new Color(255, 0, 0); } }
    }

    public struct Viewport
    {
        public int Width { get; internal set; }
        public int Height { get; internal set; }
    }

    public class PresentationParameters
    {
        public int BackBufferWidth { get; internal set; }
        public int BackBufferHeight { get; internal set; }
        public SurfaceFormat BackBufferFormat { get; internal set; }
        public MultiSampleType MultiSampleType { get; internal set; }
        public int MultiSampleQuality { get; internal set; }
    }

    public class RenderState
    {
        public bool DepthBufferEnable { get; set; }
        public CullMode CullMode { get; set; }
        public bool AlphaBlendEnable { get; set; }
        public Blend SourceBlend { get; set; }
        public Blend AlphaSourceBlend { get; set; }
        public Blend DestinationBlend { get; set; }
        public BlendFunction BlendFunction { get; set; }
        public Blend AlphaDestinationBlend { get; set; }
        public bool AlphaTestEnable { get; set; }
        public CompareFunction AlphaFunction { get; set; }
        public int ReferenceAlpha { get; set; }
    }

    public class SamplerState
    {
        public TextureAddressMode AddressU { get; set; }
        public TextureAddressMode AddressV { get; set; }
    }

    public class SamplerStateCollection
    {
        readonly SamplerState state = new SamplerState();
        /// <summary>
        /// Every index gives the same SamplerState, so a change through one sampler shows on all of
        /// them; XNA keeps one state per sampler.
        /// </summary>
        public SamplerState this[int index] { get { return state; } }
    }

    public class TextureCollection
    {
        /// <summary>
        /// Reading always gives null and setting is ignored; XNA returns the texture last set at
        /// that index.
        /// </summary>
        public Texture this[int index] { get { return null; } set { } }
    }

    public class GraphicsDevice
    {
        public Viewport Viewport { get; private set; }
        public PresentationParameters PresentationParameters { get; private set; }
        public RenderState RenderState { get; private set; }
        public SamplerStateCollection SamplerStates { get; private set; }
        public TextureCollection Textures { get; private set; }

        internal GraphicsDevice(int width, int height)
        {
            PresentationParameters = new PresentationParameters();
            RenderState = new RenderState();
            SamplerStates = new SamplerStateCollection();
            Textures = new TextureCollection();
            Resize(width, height);
        }

        internal void Resize(int width, int height)
        {
            Viewport = new Viewport { Width = width, Height = height };
            PresentationParameters.BackBufferWidth = width;
            PresentationParameters.BackBufferHeight = height;
        }

        public void Clear(Color color) { }
        public void SetRenderTarget(int renderTargetIndex, RenderTarget2D renderTarget) { }
    }

    public class Texture
    {
        internal Texture() { }
    }

    public class Texture2D : Texture
    {
        internal Texture2D() { }
        public Texture2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, TextureUsage usage, SurfaceFormat format) { }
        /// <summary>
        /// data is left as passed in; XNA fills it with the texture's pixels.
        /// </summary>
        public void GetData<T>(int level, Rectangle? rect, T[] data, int startIndex, int elementCount) where T : struct { }
        public void SetData<T>(T[] data, int startIndex, int elementCount, SetDataOptions options) where T : struct { }
        public void Dispose() { }
    }

    public class RenderTarget2D
    {
        public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format, MultiSampleType multiSampleType, int multiSampleQuality) { }
        /// <summary>
        /// Each call gives a new blank texture with nothing rendered, where XNA gives the target's
        /// contents.
        /// </summary>
        public Texture2D GetTexture() { return new Texture2D(); }
    }

    public class VertexBuffer
    {
    }

    public class SpriteFont
    {
        internal SpriteFont() { }
    }

    public class SpriteBatch
    {
        // The strings drawn in the current frame, a string drawn twice in a row (a shadow, then its text) once.
        internal static readonly List<string> drawn = new List<string>();

        public SpriteBatch(GraphicsDevice graphicsDevice) { }
        public void Begin() { }
        public void Begin(SpriteBlendMode blendMode) { }
        public void Begin(SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode) { }
        public void End() { }
        public void Draw(Texture2D texture, Rectangle destinationRectangle, Color color) { }
        public void Draw(Texture2D texture, Vector2 position, Color color) { }
        public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color) { }
        public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, SpriteEffects effects, float layerDepth) { }

        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color)
        {
            if (drawn.Count == 0 || drawn[drawn.Count - 1] != text)
                drawn.Add(text);
        }
    }

    public class Effect
    {
        public EffectParameterCollection Parameters { get; private set; }
        public EffectTechniqueCollection Techniques { get; private set; }
        public EffectTechnique CurrentTechnique { get; set; }
        public GraphicsDevice GraphicsDevice { get; private set; }

        internal Effect(GraphicsDevice graphicsDevice)
        {
            GraphicsDevice = graphicsDevice;
            Parameters = new EffectParameterCollection();
            Techniques = new EffectTechniqueCollection();
            CurrentTechnique = new EffectTechnique();
        }

        public Effect Clone(GraphicsDevice device) { return new Effect(device); }
        public void Begin() { }
        public void End() { }
    }

    public class EffectParameterCollection
    {
        readonly Dictionary<string, EffectParameter> parameters = new Dictionary<string, EffectParameter>();
        public EffectParameter this[string name]
        {
            get
            {
                EffectParameter parameter;
                // Any name gives a parameter, made on first use and kept; XNA gives null for a
                // name the effect does not define.
                if (!parameters.TryGetValue(name, out parameter))
                    parameters[name] = parameter = new EffectParameter();
                return parameter;
            }
        }
    }

    public class EffectParameter
    {
        Texture texture;
        /// <summary>
        /// Only a texture is kept, and only GetValueTexture2D reads it back. The other values are
        /// dropped, where XNA stores them all.
        /// </summary>
        public void SetValue(Matrix value) { }
        public void SetValue(Texture value) { texture = value; }
        public void SetValue(Vector3 value) { }
        public void SetValue(Vector2 value) { }
        public void SetValue(float value) { }
        public void SetValue(bool value) { }
        public Texture2D GetValueTexture2D() { return texture as Texture2D; }
    }

    public class EffectTechniqueCollection
    {
        readonly Dictionary<string, EffectTechnique> techniques = new Dictionary<string, EffectTechnique>();
        public EffectTechnique this[string name]
        {
            get
            {
                EffectTechnique technique;
                // As with parameters, an unknown technique name is made here rather than giving
                // null as XNA does.
                if (!techniques.TryGetValue(name, out technique))
                    techniques[name] = technique = new EffectTechnique();
                return technique;
            }
        }
    }

    public class EffectTechnique
    {
        public EffectPassCollection Passes { get; private set; }
        internal EffectTechnique() { Passes = new EffectPassCollection(); }
    }

    public class EffectPassCollection
    {
        readonly EffectPass pass = new EffectPass();
        public EffectPass this[int index] { get { return pass; } }
    }

    public class EffectPass
    {
        public void Begin() { }
        public void End() { }
    }

    // A blank model: no bones and no meshes, and the Tag its content file carries.
    public class Model
    {
        public ModelBoneCollection Bones { get; private set; }
        public ModelMeshCollection Meshes { get; private set; }
        public object Tag { get; set; }

        internal Model()
        {
            Bones = new ModelBoneCollection(new List<ModelBone>());
            Meshes = new ModelMeshCollection(new List<ModelMesh>());
        }

        public void CopyAbsoluteBoneTransformsTo(Matrix[] destinationBoneTransforms) { }
    }

    public class ModelBone
    {
        public int Index { get; internal set; }
    }

    public class ModelBoneCollection : ReadOnlyCollection<ModelBone>
    {
        internal ModelBoneCollection(IList<ModelBone> bones) : base(bones) { }
    }

    public class ModelMeshCollection : ReadOnlyCollection<ModelMesh>
    {
        internal ModelMeshCollection(IList<ModelMesh> meshes) : base(meshes) { }
    }

    public class ModelEffectCollection : ReadOnlyCollection<Effect>
    {
        internal ModelEffectCollection(IList<Effect> effects) : base(effects) { }
    }

    public class ModelMeshPartCollection : ReadOnlyCollection<ModelMeshPart>
    {
        internal ModelMeshPartCollection(IList<ModelMeshPart> parts) : base(parts) { }
    }

    public class ModelMesh
    {
        public ModelEffectCollection Effects { get; internal set; }
        public ModelMeshPartCollection MeshParts { get; internal set; }
        public ModelBone ParentBone { get; internal set; }
        public void Draw() { }
        public void Draw(SaveStateMode saveStateMode) { }
    }

    public class ModelMeshPart
    {
        public Effect Effect { get; set; }
    }
}
