/*
 * Draws a scrolling full-screen background as one textured quad. Settings come from a file name or
 * from an XML element's attributes. LoadGraphicsContent must run before Update or Draw: it fetches
 * the graphics device and the texture, builds the effect and lays out the vertices. Each Update
 * moves a texture-space offset by the scroll rate and recomputes the texture coordinates. Draw
 * renders the quad with the configured horizontal and vertical address modes, so the texture
 * repeats, mirrors, clamps or shows a border outside its own area.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using System.Xml;

namespace DataDrivenGameFW
{
    public class Background : NamedDrawableGameComponent
    {
        #region Fields
        private string filename;
        private SpriteCache.SpriteReference spriteReference;
        private VertexDeclaration vd;
        /// <summary>
        /// Four corners in this order: bottom-left, bottom-right, top-left, top-right. That order
        /// is what the two-triangle strip drawn in Draw expects.
        /// </summary>
        private VertexPositionColorTexture[] vertices = new VertexPositionColorTexture[4];
        private BasicEffect effect;
        private EffectPool ep;
        /// <summary>
        /// Scroll rate in texture units per second of game time. It is set from pixels by Scroll or
        /// LoadGraphicsContent, by dividing by the texture size.
        /// </summary>
        private Vector2 scroll;
        /// <summary>
        /// Scroll rate read from the XML "Scroll" attribute. It stays zero, so nothing scrolls,
        /// when the attribute is absent.
        /// </summary>
        private Vector2 scrollUnit;
        private Vector2 stretch = Vector2.One;
        private GraphicsDevice gd;
        /// <summary>
        /// Accumulated texture-coordinate offset. Update adds to it and it is never reset, so the
        /// sampler's address modes decide what appears once it passes 1.
        /// </summary>
        private Vector2 position;
        /// <summary>
        /// Pixel offset of the quad's top and right edges from the screen edges. It is converted to
        /// clip space in RebuildVertexBuffer.
        /// </summary>
        private Vector2 top = Vector2.Zero;
        private TextureAddressMode xwrap = TextureAddressMode.Border;
        private TextureAddressMode ywrap = TextureAddressMode.Border;
        #endregion Fields

        #region Constructors
        public Background(String filename)
        {
            this.DrawOrder = 0;

            // The file name is only stored here; the texture is resolved through the sprite cache
            // in LoadGraphicsContent.
            this.filename = filename;
        }

        /// <summary>
        /// Each optional attribute that is absent keeps its field default: zero top offset, no
        /// scroll, stretch of one and Border addressing. DrawOrder is changed only when "Order" is
        /// present.
        /// </summary>
        public Background(XmlElement element)
        {
            name = element.GetAttribute("Name");
            filename = element.GetAttribute("Texture");
            if (element.HasAttribute("Top"))
            {
                top = Command.ParseVector2(element.GetAttribute("Top"));
            }
            if (element.HasAttribute("Scroll"))
            {
                scrollUnit = Command.ParseVector2(element.GetAttribute("Scroll"));
            }
            if (element.HasAttribute("Stretch"))
            {
                stretch = Command.ParseVector2(element.GetAttribute("Stretch"));
            }
            if (element.HasAttribute("HorizontalWrap"))
            {
                xwrap = ParseAddressMode(element.GetAttribute("HorizontalWrap"));
            }
            if (element.HasAttribute("VerticalWrap"))
            {
                ywrap = ParseAddressMode(element.GetAttribute("VerticalWrap"));
            }
            
            if (element.HasAttribute("Order"))
            {
                // int.Parse throws if the attribute is not a plain integer.
                this.DrawOrder = int.Parse(element.GetAttribute("Order"));
            }
        }
        #endregion Constructors

        #region Methods
        private void RebuildVertexBuffer()
        {
            // With identity matrices, positions are clip space, where -1..1 spans the viewport and
            // y points up. Example on a 600-pixel-high viewport with top.Y = 150: ty = -1 - 0.5 =
            // -1.5. The quad then covers y from -1.5 to 0.5, so its top edge sits 150 pixels below
            // the top of the screen.
            float tx = 2.0f * top.X / gd.Viewport.Width;
            float ty = -1.0f + (-2.0f) * top.Y / gd.Viewport.Height;
            vertices[0].Position = new Vector3(-1, ty, 0.5f);
            vertices[1].Position = new Vector3(1 + tx, ty, 0.5f);
            vertices[2].Position = new Vector3(-1, 2 + ty, 0.5f);
            vertices[3].Position = new Vector3(1 + tx, 2 + ty, 0.5f);

            // White vertex colour leaves the texture colour unchanged, because the effect
            // multiplies the texture by the vertex colour.
            for(int i = 0; i < 4; i++)
            {
                vertices[i].Color = Color.White;
            }

            UpdateVertexBuffer();

        }

        private void UpdateVertexBuffer()
        {
            // With stretch 1, the quad spans viewport/texture repeats of the texture, which is one
            // texel per pixel. Example: an 800-pixel viewport and a 400-pixel texture give sx = 2,
            // so the texture is shown twice across the screen when wrapping is enabled.
            float sx = 1.0f * gd.Viewport.Width / spriteReference.Texture.Width;
            float sy = 1.0f * gd.Viewport.Height / spriteReference.Texture.Height;
            sx *= stretch.X;
            sy *= stretch.Y;
            // Bottom vertices get the larger v, because texture v grows downward while clip-space
            // y grows upward; this keeps the image upright.
            vertices[0].TextureCoordinate.X = position.X;
            vertices[0].TextureCoordinate.Y = position.Y + sy;
            vertices[1].TextureCoordinate.X = position.X + sx;
            vertices[1].TextureCoordinate.Y = position.Y + sy;
            vertices[2].TextureCoordinate.X = position.X;
            vertices[2].TextureCoordinate.Y = position.Y;
            vertices[3].TextureCoordinate.X = position.X + sx;
            vertices[3].TextureCoordinate.Y = position.Y;
        }

        /// <summary>
        /// Used to move the background.
        /// </summary>
        /// <param name="offset">Height and Width in pixels</param>
        public void Scroll(Vector2 offset)
        {
            // Pixels are converted into texture units. Update then multiplies by elapsed seconds,
            // so the offset acts as a speed in pixels per second and is not a one-time move.
            scroll.X = offset.X / spriteReference.Texture.Width;
            scroll.Y = offset.Y / spriteReference.Texture.Height;
        }


        protected override void LoadGraphicsContent(bool loadAllContent)
        {
            // The device and the sprite must be in place first, because RebuildVertexBuffer reads
            // the viewport size and UpdateVertexBuffer reads the texture size.
            gd = ((IGraphicsDeviceService)Game.Services.GetService(typeof(IGraphicsDeviceService))).GraphicsDevice;

            spriteReference = C2DGame.Instance.spriteCache.GetSpriteReference(filename);

            vd = new VertexDeclaration(gd, VertexPositionColorTexture.VertexElements);

            ep = new EffectPool();
            effect = new BasicEffect(gd, ep);

            effect.View = Matrix.Identity;
            effect.Projection = Matrix.Identity;
            effect.World = Matrix.Identity;

            effect.TextureEnabled = true;
            effect.VertexColorEnabled = true;
            
            RebuildVertexBuffer();

            // Replaces any rate set earlier by Scroll with the XML rate, now that the texture size
            // is known.
            scroll.X = scrollUnit.X / spriteReference.Texture.Width;
            scroll.Y = scrollUnit.Y / spriteReference.Texture.Height;
        }
        #endregion Methods

        protected override void UnloadGraphicsContent(bool unloadAllContent)
        {
            spriteReference = null;
            // The disposal runs only when content was loaded, since that is when gd is set.
            if (gd != null)
            {
                vd.Dispose();
                vd = null;
                ep.Dispose();
                ep = null;
                effect.Dispose();
                effect = null;
                gd = null;
            }
            base.UnloadGraphicsContent(unloadAllContent);
        }

        public override void Update(GameTime gameTime)
        {
            // Example: a rate of 0.25 units per second and a 16 ms frame advance the offset by
            // 0.004.
            position += scroll * (float)gameTime.ElapsedGameTime.TotalSeconds;

            UpdateVertexBuffer();
            
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            effect.Texture = spriteReference.Texture;

            gd.VertexDeclaration = vd;

            effect.Begin();
            effect.Techniques[0].Passes[0].Begin();
            
            // Culling is turned off so the strip's winding cannot hide the quad.
            gd.RenderState.CullMode = CullMode.None;

            gd.SamplerStates[0].AddressU = xwrap;
            gd.SamplerStates[0].AddressV = ywrap;

            // Four vertices form two triangles as a strip.
            gd.DrawUserPrimitives(PrimitiveType.TriangleStrip, vertices, 0, 2);
            effect.Techniques[0].Passes[0].End();
            effect.End();
            
            base.Draw(gameTime);
        }

        /// <summary>
        /// Matching is exact and case-sensitive.
        /// </summary>
        private TextureAddressMode ParseAddressMode(string text)
        {
            if (text.Equals("Clamp"))
            {
                return TextureAddressMode.Clamp;
            }
            else if (text.Equals("Wrap"))
            {
                return TextureAddressMode.Wrap;
            }
            else if (text.Equals("Border"))
            {
                return TextureAddressMode.Border;
            }
            else if (text.Equals("Mirror"))
            {
                return TextureAddressMode.Mirror;
            }
            else if (text.Equals("MirrorOnce"))
            {
                return TextureAddressMode.MirrorOnce;
            }
            // Any unrecognised value falls back to Border, which is the same as the field default.
            return TextureAddressMode.Border;
        }
    }
}
