// Stand-in for the Microsoft XNA Framework 1.0: viewport rectangle and depth range, with projection.
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// The rectangle of the render target drawn into and its depth range (new Viewport() has
    /// MinDepth 0, MaxDepth 1). Project/Unproject map between world space and viewport pixels.
    /// </summary>
    public struct Viewport
    {
        public Viewport() { MaxDepth = 1.0f; }

        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public float MinDepth { get; set; }
        public float MaxDepth { get; set; }

        /// <summary>World point to (pixel x, pixel y, depth): world*view*projection, divide by w, map to the viewport.</summary>
        public Vector3 Project(Vector3 source, Matrix projection, Matrix view, Matrix world)
        {
            Vector4 v = Vector4.Transform(source, world * view * projection);
            return new Vector3(X + (v.X / v.W + 1.0f) * 0.5f * Width, Y + (-v.Y / v.W + 1.0f) * 0.5f * Height,
                               MinDepth + v.Z / v.W * (MaxDepth - MinDepth));
        }

        /// <summary>The inverse of Project: (pixel x, pixel y, depth) to a world point.</summary>
        public Vector3 Unproject(Vector3 source, Matrix projection, Matrix view, Matrix world)
        {
            Vector3 ndc = new Vector3((source.X - X) / Width * 2.0f - 1.0f, -((source.Y - Y) / Height * 2.0f - 1.0f),
                                      (source.Z - MinDepth) / (MaxDepth - MinDepth));
            Vector4 v = Vector4.Transform(ndc, Matrix.Invert(world * view * projection));
            return new Vector3(v.X / v.W, v.Y / v.W, v.Z / v.W);
        }
    }
}
