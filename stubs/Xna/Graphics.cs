// Stand-in for the Microsoft XNA Framework 1.0: graphics device, device states, adapter and graphics enums.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// The graphics device. It draws no pixels: it keeps its state, checks draw calls against the
    /// data given and counts the primitives drawn.
    /// </summary>
    public class GraphicsDevice
    {
        private RenderState m_RenderState = new RenderState();
        private SamplerStateCollection m_SamplerStates = new SamplerStateCollection();
        private VertexStreamCollection m_Vertices = new VertexStreamCollection();
        private PresentationParameters m_PresentationParameters = new PresentationParameters();
        private RenderTarget[] m_RenderTargets = new RenderTarget[4];
        private Viewport m_Viewport;

        internal GraphicsDevice(int backBufferWidth, int backBufferHeight) { SetBackBufferSize(backBufferWidth, backBufferHeight); }

        public RenderState RenderState { get { return m_RenderState; } }
        public SamplerStateCollection SamplerStates { get { return m_SamplerStates; } }
        public VertexStreamCollection Vertices { get { return m_Vertices; } }
        public IndexBuffer Indices { get; set; }
        public VertexDeclaration VertexDeclaration { get; set; }
        public PresentationParameters PresentationParameters { get { return m_PresentationParameters; } }
        /// <summary>The size of the current render target (or of the back buffer).</summary>
        public Viewport Viewport { get { return m_Viewport; } }
        /// <summary>Primitives passed to the Draw* calls so far (tests see that something was drawn).</summary>
        public long PrimitivesDrawn { get; private set; }
        /// <summary>Sprites passed to SpriteBatch.Draw so far.</summary>
        public long SpritesDrawn { get; internal set; }

        public void Clear(Color color) { }
        public void Clear(ClearOptions options, Color color, float depth, int stencil) { }
        public void Clear(ClearOptions options, Vector4 color, float depth, int stencil) { }

        /// <summary>Sets the render target of a slot; null on slot 0 goes back to the back buffer.</summary>
        public void SetRenderTarget(int renderTargetIndex, RenderTarget2D renderTarget)
        {
            m_RenderTargets[renderTargetIndex] = renderTarget;
            if (renderTargetIndex == 0)
            {
                if (renderTarget != null) SetViewport(renderTarget.Width, renderTarget.Height);
                else SetViewport(m_PresentationParameters.BackBufferWidth, m_PresentationParameters.BackBufferHeight);
            }
        }
        /// <summary>The render target last set on the slot (null = back buffer).</summary>
        public RenderTarget GetRenderTarget(int renderTargetIndex) { return m_RenderTargets[renderTargetIndex]; }
        public void ResolveRenderTarget(int renderTargetIndex) { }
        /// <summary>Copies the back buffer into the texture (the stand-in's back buffer has no pixels: the texture keeps its own).</summary>
        public void ResolveBackBuffer(ResolveTexture2D resolveTarget) { if (resolveTarget == null) throw new ArgumentNullException("resolveTarget"); }

        public void DrawUserPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset, int primitiveCount) where T : struct
        {
            CheckRange("vertexData", vertexData.Length, vertexOffset, VertexCount(primitiveType, primitiveCount));
            PrimitivesDrawn += primitiveCount;
        }

        public void DrawUserIndexedPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset, int numVertices, short[] indexData, int indexOffset, int primitiveCount) where T : struct
        {
            CheckRange("vertexData", vertexData.Length, vertexOffset, numVertices);
            CheckRange("indexData", indexData.Length, indexOffset, VertexCount(primitiveType, primitiveCount));
            PrimitivesDrawn += primitiveCount;
        }

        public void DrawPrimitives(PrimitiveType primitiveType, int startVertex, int primitiveCount) { PrimitivesDrawn += primitiveCount; }
        public void DrawIndexedPrimitives(PrimitiveType primitiveType, int baseVertex, int minVertexIndex, int numVertices, int startIndex, int primitiveCount) { PrimitivesDrawn += primitiveCount; }

        internal void SetBackBufferSize(int width, int height)
        {
            m_PresentationParameters.BackBufferWidth = width;
            m_PresentationParameters.BackBufferHeight = height;
            if (m_RenderTargets[0] == null) SetViewport(width, height);
        }

        private void SetViewport(int width, int height) { m_Viewport = new Viewport { X = 0, Y = 0, Width = width, Height = height, MinDepth = 0.0f, MaxDepth = 1.0f }; }

        private static int VertexCount(PrimitiveType primitiveType, int primitiveCount)
        {
            switch (primitiveType)
            {
                case PrimitiveType.PointList: return primitiveCount;
                case PrimitiveType.LineList: return primitiveCount * 2;
                case PrimitiveType.LineStrip: return primitiveCount + 1;
                case PrimitiveType.TriangleList: return primitiveCount * 3;
                default: return primitiveCount + 2;
            }
        }

        private static void CheckRange(string name, int length, int offset, int count)
        {
            if (offset < 0 || count < 0 || offset + count > length)
                throw new ArgumentOutOfRangeException(name, "The array holds " + length + " elements, the call reads " + count + " from " + offset + ".");
        }
    }

    /// <summary>Fixed-function render states (kept, not applied).</summary>
    public class RenderState
    {
        public bool AlphaBlendEnable { get; set; }
        public bool AlphaTestEnable { get; set; }
        public bool DepthBufferEnable { get; set; }
        public bool DepthBufferWriteEnable { get; set; }
        public bool PointSpriteEnable { get; set; }
        public CullMode CullMode { get; set; }
        public Blend SourceBlend { get; set; }
        public Blend DestinationBlend { get; set; }
        public Blend AlphaSourceBlend { get; set; }
        public Blend AlphaDestinationBlend { get; set; }
        public BlendFunction BlendFunction { get; set; }
        public BlendFunction AlphaBlendOperation { get; set; }
        public CompareFunction AlphaFunction { get; set; }
        public float PointSize { get; set; }
    }

    /// <summary>Filtering and addressing of one texture sampler.</summary>
    public class SamplerState
    {
        public TextureFilter MinFilter { get; set; }
        public TextureFilter MagFilter { get; set; }
        public TextureAddressMode AddressU { get; set; }
        public TextureAddressMode AddressV { get; set; }
    }

    /// <summary>The device's samplers by index.</summary>
    public class SamplerStateCollection
    {
        private SamplerState[] m_States = new SamplerState[16];

        public SamplerState this[int index] { get { return m_States[index] ?? (m_States[index] = new SamplerState()); } }
    }

    /// <summary>One vertex stream: buffer, byte offset and stride.</summary>
    public class VertexStream
    {
        public VertexBuffer VertexBuffer { get; private set; }
        public int OffsetInBytes { get; private set; }
        public int VertexStride { get; private set; }

        public void SetSource(VertexBuffer vertexBuffer, int offsetInBytes, int vertexStride) { VertexBuffer = vertexBuffer; OffsetInBytes = offsetInBytes; VertexStride = vertexStride; }
    }

    /// <summary>The device's vertex streams by index.</summary>
    public class VertexStreamCollection
    {
        private VertexStream[] m_Streams = new VertexStream[16];

        public VertexStream this[int index] { get { return m_Streams[index] ?? (m_Streams[index] = new VertexStream()); } }
    }

    /// <summary>Back buffer settings of the device.</summary>
    public class PresentationParameters
    {
        public int BackBufferWidth { get; set; }
        public int BackBufferHeight { get; set; }
        public MultiSampleType MultiSampleType { get; set; }
        public int MultiSampleQuality { get; set; }
    }

    /// <summary>A screen resolution.</summary>
    public struct DisplayMode
    {
        private int m_iWidth;
        private int m_iHeight;

        internal DisplayMode(int width, int height) { m_iWidth = width; m_iHeight = height; }

        public int Width { get { return m_iWidth; } }
        public int Height { get { return m_iHeight; } }
    }

    /// <summary>The display modes an adapter supports.</summary>
    public class DisplayModeCollection : ReadOnlyCollection<DisplayMode>
    {
        internal DisplayModeCollection(IList<DisplayMode> modes) : base(modes) { }
    }

    /// <summary>The display adapter: a 1280x720 desktop that also supports 1024x768.</summary>
    public class GraphicsAdapter
    {
        private static GraphicsAdapter s_DefaultAdapter = new GraphicsAdapter();
        private DisplayModeCollection m_Modes = new DisplayModeCollection(new DisplayMode[]
        {
            new DisplayMode(640, 480), new DisplayMode(800, 600), new DisplayMode(1024, 768), new DisplayMode(1280, 720)
        });

        public static GraphicsAdapter DefaultAdapter { get { return s_DefaultAdapter; } }
        public DisplayMode CurrentDisplayMode { get { return new DisplayMode(1280, 720); } }
        public DisplayModeCollection SupportedDisplayModes { get { return m_Modes; } }
    }

    #region Enums

    /// <summary>Buffers cleared by GraphicsDevice.Clear.</summary>
    [Flags]
    public enum ClearOptions { Target = 1, DepthBuffer = 2 }

    /// <summary>Back-face culling.</summary>
    public enum CullMode { None = 1, CullClockwiseFace = 2, CullCounterClockwiseFace = 3 }

    /// <summary>Blend factors.</summary>
    public enum Blend { InverseSourceColor = 4, SourceAlpha = 5, InverseSourceAlpha = 6, DestinationAlpha = 7 }

    /// <summary>Blend operations.</summary>
    public enum BlendFunction { Add = 1 }

    /// <summary>Comparison for alpha and depth tests.</summary>
    public enum CompareFunction { Greater = 5 }

    /// <summary>How vertices form primitives.</summary>
    public enum PrimitiveType { PointList = 1, LineList = 2, LineStrip = 3, TriangleList = 4, TriangleStrip = 5, TriangleFan = 6 }

    /// <summary>Texture filtering.</summary>
    public enum TextureFilter { Point = 1, Linear = 2 }

    /// <summary>Texture addressing outside 0..1.</summary>
    public enum TextureAddressMode { Wrap = 1, Mirror = 2, Clamp = 3, Border = 4, MirrorOnce = 5 }

    /// <summary>Pixel formats.</summary>
    public enum SurfaceFormat { Color = 1, Single = 2, HalfVector4 = 3 }

    /// <summary>Resource usage flags.</summary>
    [Flags]
    public enum ResourceUsage { None = 0, Dynamic = 1, WriteOnly = 8, Tiled = 16 }

    /// <summary>Whether resources are restored automatically after a device reset.</summary>
    public enum ResourceManagementMode { Manual = 0, Automatic = 1 }

    /// <summary>Size of an index.</summary>
    public enum IndexElementSize { SixteenBits = 0 }

    /// <summary>Device state an effect saves around Begin/End.</summary>
    public enum SaveStateMode { None = 0 }

    /// <summary>Blending of a sprite batch.</summary>
    public enum SpriteBlendMode { None = 0, AlphaBlend = 1 }

    /// <summary>Sprite mirroring.</summary>
    public enum SpriteEffects { None = 0 }

    /// <summary>Multisampling of render targets and the back buffer.</summary>
    public enum MultiSampleType { None = 0 }

    /// <summary>Data type of a vertex element.</summary>
    public enum VertexElementFormat { Single = 0, Vector2 = 1, Vector3 = 2, Vector4 = 3, Color = 4 }

    /// <summary>Tessellation method of a vertex element.</summary>
    public enum VertexElementMethod { Default = 0 }

    /// <summary>Meaning of a vertex element.</summary>
    public enum VertexElementUsage { Position = 0, Normal = 3, PointSize = 4, TextureCoordinate = 5, Color = 10 }

    /// <summary>File formats for Texture.Save (the stand-in writes Bmp).</summary>
    public enum ImageFileFormat { Bmp = 0, Jpg = 1, Png = 3, Dds = 4 }

    #endregion
}
