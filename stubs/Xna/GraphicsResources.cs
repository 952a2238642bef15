// Stand-in for the Microsoft XNA Framework 1.0: textures, render targets, buffers, effects, sprite batch and models.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// Base of the device resources; Dispose frees nothing, so using a resource afterwards is harmless.
    /// </summary>
    public abstract class GraphicsResource : IDisposable
    {
        public void Dispose() { }
    }

    /// <summary>
    /// Copies typed arrays to and from the byte arrays that hold resource data.
    /// </summary>
    internal static class ResourceData
    {
        /// <summary>Writes the elements into the buffer; what does not fit is dropped.</summary>
        internal static void Write<T>(byte[] buffer, T[] data, int startIndex, int elementCount) where T : struct
        {
            ReadOnlySpan<byte> source = MemoryMarshal.AsBytes(new ReadOnlySpan<T>(data, startIndex, elementCount));
            source.Slice(0, Math.Min(source.Length, buffer.Length)).CopyTo(buffer);
        }

        /// <summary>Fills the array from the start of the buffer, as far as both reach.</summary>
        internal static void Read<T>(byte[] buffer, T[] data) where T : struct
        {
            Span<byte> target = MemoryMarshal.AsBytes(new Span<T>(data));
            new ReadOnlySpan<byte>(buffer, 0, Math.Min(target.Length, buffer.Length)).CopyTo(target);
        }
    }

    /// <summary>
    /// A texture; its pixels are held in memory (all zero until set) and can be saved as an image file.
    /// </summary>
    public abstract class Texture : GraphicsResource
    {
        private int m_iWidth;
        private int m_iHeight;
        private int m_iFaces;
        private SurfaceFormat m_Format;
        private byte[] m_Data;

        internal Texture(int width, int height, int faces, SurfaceFormat format) { m_iWidth = width; m_iHeight = height; m_iFaces = faces; m_Format = format; }

        internal int TextureWidth { get { return m_iWidth; } }
        internal int TextureHeight { get { return m_iHeight; } }
        /// <summary>The pixels of the top level, allocated on first use.</summary>
        internal byte[] Data { get { return m_Data ?? (m_Data = new byte[m_iWidth * m_iHeight * m_iFaces * (m_Format == SurfaceFormat.HalfVector4 ? 8 : 4)]); } }

        /// <summary>Writes the top level (the first face) as an image file; only Bmp (24-bit) of Color textures is supported.</summary>
        public void Save(string filename, ImageFileFormat format)
        {
            if (format != ImageFileFormat.Bmp || m_Format != SurfaceFormat.Color) throw new NotSupportedException("The stand-in saves Color textures as Bmp only.");
            ReadOnlySpan<Color> pixels = MemoryMarshal.Cast<byte, Color>(Data);
            int stride = (m_iWidth * 3 + 3) & ~3;
            using (BinaryWriter writer = new BinaryWriter(File.Create(filename)))
            {
                writer.Write((byte)'B'); writer.Write((byte)'M');
                writer.Write(54 + stride * m_iHeight); writer.Write(0); writer.Write(54);
                writer.Write(40); writer.Write(m_iWidth); writer.Write(m_iHeight);
                writer.Write((short)1); writer.Write((short)24); writer.Write(0); writer.Write(stride * m_iHeight);
                writer.Write(2835); writer.Write(2835); writer.Write(0); writer.Write(0);
                byte[] row = new byte[stride];
                for (int y = m_iHeight - 1; y >= 0; y--)
                {
                    for (int x = 0; x < m_iWidth; x++)
                    {
                        Color c = pixels[y * m_iWidth + x];
                        row[x * 3] = c.B; row[x * 3 + 1] = c.G; row[x * 3 + 2] = c.R;
                    }
                    writer.Write(row);
                }
            }
        }
    }

    /// <summary>
    /// A 2D texture with its size and in-memory pixel data (SetData then GetData round trips).
    /// </summary>
    public class Texture2D : Texture
    {
        public Texture2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, ResourceUsage usage, SurfaceFormat format, ResourceManagementMode resourceManagementMode)
            : base(width, height, 1, format) { }
        internal Texture2D(int width, int height, SurfaceFormat format) : base(width, height, 1, format) { }

        public int Width { get { return TextureWidth; } }
        public int Height { get { return TextureHeight; } }

        public void GetData<T>(T[] data) where T : struct { ResourceData.Read(Data, data); }
        public void SetData<T>(T[] data) where T : struct { ResourceData.Write(Data, data, 0, data.Length); }
    }

    /// <summary>
    /// A texture the back buffer is resolved into (GraphicsDevice.ResolveBackBuffer), e.g. for screenshots.
    /// </summary>
    public class ResolveTexture2D : Texture2D
    {
        public ResolveTexture2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format)
            : base(width, height, format) { }
    }

    /// <summary>
    /// A cube map (six square faces).
    /// </summary>
    public class TextureCube : Texture
    {
        internal TextureCube(int size, SurfaceFormat format) : base(size, size, 6, format) { }
    }

    /// <summary>
    /// A surface that can be rendered into instead of the back buffer.
    /// </summary>
    public abstract class RenderTarget : GraphicsResource
    {
        private int m_iWidth;
        private int m_iHeight;

        internal RenderTarget(int width, int height) { m_iWidth = width; m_iHeight = height; }

        public int Width { get { return m_iWidth; } }
        public int Height { get { return m_iHeight; } }
    }

    /// <summary>
    /// A 2D render target; GetTexture returns its texture (always the same object).
    /// </summary>
    public class RenderTarget2D : RenderTarget
    {
        private SurfaceFormat m_Format;
        private Texture2D m_Texture;

        public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format)
            : base(width, height) { m_Format = format; }
        public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format, MultiSampleType multiSampleType, int multiSampleQuality)
            : this(graphicsDevice, width, height, numberLevels, format) { }

        public Texture2D GetTexture() { return m_Texture ?? (m_Texture = new Texture2D(Width, Height, m_Format)); }
    }

    /// <summary>
    /// Vertex data held in memory.
    /// </summary>
    public class VertexBuffer : GraphicsResource
    {
        private byte[] m_Data;

        public VertexBuffer(GraphicsDevice graphicsDevice, int sizeInBytes, ResourceUsage usage, ResourceManagementMode resourceManagementMode) { m_Data = new byte[sizeInBytes]; }

        public int SizeInBytes { get { return m_Data.Length; } }

        public void GetData<T>(T[] data) where T : struct { ResourceData.Read(m_Data, data); }
        public void SetData<T>(T[] data) where T : struct { ResourceData.Write(m_Data, data, 0, data.Length); }
    }

    /// <summary>
    /// Index data held in memory.
    /// </summary>
    public class IndexBuffer : GraphicsResource
    {
        private byte[] m_Data;

        public IndexBuffer(GraphicsDevice graphicsDevice, int sizeInBytes, ResourceUsage usage, ResourceManagementMode resourceManagementMode, IndexElementSize elementSize) { m_Data = new byte[sizeInBytes]; }

        public int SizeInBytes { get { return m_Data.Length; } }

        public void GetData<T>(T[] data) where T : struct { ResourceData.Read(m_Data, data); }
        public void SetData<T>(T[] data) where T : struct { ResourceData.Write(m_Data, data, 0, data.Length); }
        public void SetData<T>(T[] data, int startIndex, int elementCount) where T : struct { ResourceData.Write(m_Data, data, startIndex, elementCount); }
    }

    /// <summary>
    /// The layout of a vertex.
    /// </summary>
    public class VertexDeclaration : GraphicsResource
    {
        private VertexElement[] m_Elements;

        public VertexDeclaration(GraphicsDevice graphicsDevice, VertexElement[] elements) { m_Elements = (VertexElement[])elements.Clone(); }

        public VertexElement[] GetVertexElements() { return (VertexElement[])m_Elements.Clone(); }
    }

    /// <summary>
    /// One component of a vertex layout.
    /// </summary>
    public struct VertexElement
    {
        public VertexElement(short stream, short offset, VertexElementFormat elementFormat, VertexElementMethod elementMethod, VertexElementUsage elementUsage, byte usageIndex)
        {
            Stream = stream; Offset = offset; VertexElementFormat = elementFormat; VertexElementMethod = elementMethod; VertexElementUsage = elementUsage; UsageIndex = usageIndex;
        }

        public short Stream { get; private set; }
        public short Offset { get; private set; }
        public VertexElementFormat VertexElementFormat { get; private set; }
        public VertexElementMethod VertexElementMethod { get; private set; }
        public VertexElementUsage VertexElementUsage { get; private set; }
        public byte UsageIndex { get; private set; }
    }

    #region Effects

    /// <summary>
    /// A shader effect. Any parameter or technique name gives an object (made on first use and kept);
    /// every technique has one pass.
    /// </summary>
    public class Effect : GraphicsResource
    {
        private EffectParameterCollection m_Parameters = new EffectParameterCollection();
        private EffectTechniqueCollection m_Techniques = new EffectTechniqueCollection();

        internal Effect() { CurrentTechnique = m_Techniques[0]; }

        public EffectParameterCollection Parameters { get { return m_Parameters; } }
        public EffectTechniqueCollection Techniques { get { return m_Techniques; } }
        public EffectTechnique CurrentTechnique { get; set; }

        public void Begin() { }
        public void Begin(SaveStateMode saveStateMode) { }
        public void End() { }
        public void CommitChanges() { }

        /// <summary>A copy with its own parameters (same values) and techniques.</summary>
        public Effect Clone(GraphicsDevice device)
        {
            Effect clone = (Effect)MemberwiseClone();
            clone.m_Parameters = m_Parameters.Clone();
            clone.m_Techniques = m_Techniques.Clone();
            clone.CurrentTechnique = clone.m_Techniques[CurrentTechnique.Name];
            return clone;
        }
    }

    /// <summary>
    /// An effect parameter; keeps the last value set.
    /// </summary>
    public class EffectParameter
    {
        private object m_Value;

        internal EffectParameter(object value) { m_Value = value; }

        public void SetValue(bool value) { m_Value = value; }
        public void SetValue(float value) { m_Value = value; }
        public void SetValue(Vector3 value) { m_Value = value; }
        public void SetValue(Vector4 value) { m_Value = value; }
        public void SetValue(Matrix value) { m_Value = value; }
        public void SetValue(Texture value) { m_Value = value; }

        public float GetValueSingle() { return Get<float>(); }
        public Texture2D GetValueTexture2D() { return m_Value as Texture2D; }

        internal object Value { get { return m_Value; } }

        private T Get<T>() where T : struct { return m_Value is T ? (T)m_Value : default(T); }
    }

    /// <summary>
    /// The parameters of an effect by name.
    /// </summary>
    public class EffectParameterCollection
    {
        private Dictionary<string, EffectParameter> m_Parameters = new Dictionary<string, EffectParameter>();

        public EffectParameter this[string name]
        {
            get
            {
                EffectParameter parameter;
                if (!m_Parameters.TryGetValue(name, out parameter)) m_Parameters.Add(name, parameter = new EffectParameter(null));
                return parameter;
            }
        }

        internal EffectParameterCollection Clone()
        {
            EffectParameterCollection clone = new EffectParameterCollection();
            foreach (KeyValuePair<string, EffectParameter> entry in m_Parameters) clone.m_Parameters.Add(entry.Key, new EffectParameter(entry.Value.Value));
            return clone;
        }
    }

    /// <summary>
    /// A rendering technique with one pass.
    /// </summary>
    public class EffectTechnique
    {
        private string m_Name;
        private EffectPassCollection m_Passes = new EffectPassCollection(new EffectPass[] { new EffectPass() });

        internal EffectTechnique(string name) { m_Name = name; }

        public string Name { get { return m_Name; } }
        public EffectPassCollection Passes { get { return m_Passes; } }
    }

    /// <summary>
    /// The techniques of an effect, by name or index.
    /// </summary>
    public class EffectTechniqueCollection
    {
        private List<EffectTechnique> m_Techniques = new List<EffectTechnique>();

        public EffectTechnique this[string name]
        {
            get
            {
                EffectTechnique technique = m_Techniques.Find(t => t.Name == name);
                if (technique == null) m_Techniques.Add(technique = new EffectTechnique(name));
                return technique;
            }
        }

        public EffectTechnique this[int index]
        {
            get
            {
                while (m_Techniques.Count <= index) m_Techniques.Add(new EffectTechnique("Technique" + m_Techniques.Count));
                return m_Techniques[index];
            }
        }

        internal EffectTechniqueCollection Clone()
        {
            EffectTechniqueCollection clone = new EffectTechniqueCollection();
            foreach (EffectTechnique technique in m_Techniques) clone.m_Techniques.Add(new EffectTechnique(technique.Name));
            return clone;
        }
    }

    /// <summary>
    /// A pass of a technique.
    /// </summary>
    public class EffectPass
    {
        public void Begin() { }
        public void End() { }
    }

    /// <summary>
    /// The passes of a technique.
    /// </summary>
    public class EffectPassCollection : ReadOnlyCollection<EffectPass>
    {
        internal EffectPassCollection(IList<EffectPass> passes) : base(passes) { }
    }

    /// <summary>
    /// Shares parameters between effects.
    /// </summary>
    public class EffectPool : IDisposable
    {
        public void Dispose() { }
    }

    /// <summary>
    /// A directional light of BasicEffect.
    /// </summary>
    public class DirectionalLight
    {
        public bool Enabled { get; set; }
        public Vector3 Direction { get; set; }
        public Vector3 DiffuseColor { get; set; }
        public Vector3 SpecularColor { get; set; }
    }

    /// <summary>
    /// The fixed-function style effect with lighting, texture, vertex colour and fog settings.
    /// </summary>
    public class BasicEffect : Effect
    {
        private DirectionalLight m_Light0 = new DirectionalLight();
        private DirectionalLight m_Light1 = new DirectionalLight();

        public BasicEffect(GraphicsDevice device, EffectPool effectPool)
        {
            World = Matrix.Identity; View = Matrix.Identity; Projection = Matrix.Identity;
            DiffuseColor = Vector3.One; Alpha = 1.0f;
        }

        public Matrix World { get; set; }
        public Matrix View { get; set; }
        public Matrix Projection { get; set; }
        public Texture2D Texture { get; set; }
        public float Alpha { get; set; }
        public float SpecularPower { get; set; }
        public float FogStart { get; set; }
        public float FogEnd { get; set; }
        public Vector3 AmbientLightColor { get; set; }
        public Vector3 DiffuseColor { get; set; }
        public Vector3 EmissiveColor { get; set; }
        public Vector3 SpecularColor { get; set; }
        public Vector3 FogColor { get; set; }
        public bool LightingEnabled { get; set; }
        public bool TextureEnabled { get; set; }
        public bool VertexColorEnabled { get; set; }
        public bool FogEnabled { get; set; }
        public DirectionalLight DirectionalLight0 { get { return m_Light0; } }
        public DirectionalLight DirectionalLight1 { get { return m_Light1; } }
    }

    #endregion

    /// <summary>
    /// Draws sprites (counted in GraphicsDevice.SpritesDrawn).
    /// </summary>
    public class SpriteBatch : GraphicsResource
    {
        private GraphicsDevice m_Device;

        public SpriteBatch(GraphicsDevice graphicsDevice) { m_Device = graphicsDevice; }

        public void Begin() { }
        public void Begin(SpriteBlendMode blendMode) { }
        public void End() { }

        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color) { m_Device.SpritesDrawn++; }
        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth) { m_Device.SpritesDrawn++; }
        public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, SpriteEffects effects, float layerDepth) { m_Device.SpritesDrawn++; }
    }

    #region Models

    /// <summary>
    /// A model; content-loaded models have no meshes and no Tag.
    /// </summary>
    public class Model
    {
        private ModelMeshCollection m_Meshes = new ModelMeshCollection(new ModelMesh[0]);

        internal Model() { }

        public ModelMeshCollection Meshes { get { return m_Meshes; } }
        public object Tag { get; set; }
    }

    /// <summary>The meshes of a model.</summary>
    public class ModelMeshCollection : ReadOnlyCollection<ModelMesh>
    {
        internal ModelMeshCollection(IList<ModelMesh> meshes) : base(meshes) { }
    }

    /// <summary>
    /// A mesh of a model; Effects are the effects of its parts.
    /// </summary>
    public class ModelMesh
    {
        private ModelMeshPartCollection m_Parts = new ModelMeshPartCollection(new ModelMeshPart[0]);

        internal ModelMesh() { }

        public ModelMeshPartCollection MeshParts { get { return m_Parts; } }
        public ModelEffectCollection Effects { get { return new ModelEffectCollection(m_Parts.Select(p => p.Effect).ToList()); } }
        public BoundingSphere BoundingSphere { get { return new BoundingSphere(); } }

        public void Draw() { }
    }

    /// <summary>The parts of a mesh.</summary>
    public class ModelMeshPartCollection : ReadOnlyCollection<ModelMeshPart>
    {
        internal ModelMeshPartCollection(IList<ModelMeshPart> parts) : base(parts) { }
    }

    /// <summary>The effects of a mesh.</summary>
    public class ModelEffectCollection : ReadOnlyCollection<Effect>
    {
        internal ModelEffectCollection(IList<Effect> effects) : base(effects) { }
    }

    /// <summary>
    /// A part of a mesh, drawn with one effect.
    /// </summary>
    public class ModelMeshPart
    {
        public Effect Effect { get; set; }
    }

    #endregion
}
