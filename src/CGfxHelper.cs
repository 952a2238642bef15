/*
 * Holds shared 2D and debug rendering state and uses it to draw screen-space quads and world-space
 * debug lines. Init must run once before anything else: it loads the fonts and both effects,
 * builds the vertex declarations, fills two four-vertex scratch arrays and gives the 2D effect a
 * top-left-origin orthographic matrix. Each quad method overwrites those scratch vertices in
 * bottom-left, top-left, bottom-right, top-right order and draws them as a two-triangle strip
 * through a named technique. It then puts back the caller's vertex declaration. Debug lines are
 * queued as vertex pairs during the frame, then drawn and cleared together by Render.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Demo360;

/// <summary>
/// Utility class that provides a collection of methods for dealing with Xna Graphics.
/// </summary>
public static class CGfxHelper
{
    //--------------------------------------------------------------------------------------------------
    public static void Init()
    {
        // init content manager
        m_ContentManager = new ContentManager(CFramework.Instance.Services);

        // load fonts
        m_LargeFont = new CFont("Media\\Textures\\Fonts\\Large_Font", 22, 22, 18, m_LargeFontRemapTable);
        // The small font gets a shorter remap table than the large one, so it carries no
        // punctuation glyphs.
        m_SmallFont = new CFont("Media\\Textures\\Fonts\\Small_Font", 16, 16, 16, m_SmallFontRemapTable);

        // load shaders
        m_Effect2D = m_ContentManager.Load<Effect>("Media\\Shaders\\2d");

        // setup rendering vertex buffers
        m_VertexDeclPosCol = new VertexDeclaration(CFramework.GraphicsDevice, VertexPositionColor.VertexElements);
        // Scratch vertices for untextured quads; the zero positions and colours are placeholders
        // that every DrawQuad call overwrites before drawing.
        m_VertsPosCol = new VertexPositionColor[]
        {
            new VertexPositionColor(new Vector3(0, 0, 0), new Color(0, 0, 0)),
            new VertexPositionColor(new Vector3(0, 0, 0), new Color(0, 0, 0)),
            new VertexPositionColor(new Vector3(0, 0, 0), new Color(0, 0, 0)),
            new VertexPositionColor(new Vector3(0, 0, 0), new Color(0, 0, 0))
        };
        // VertexPosColorTex is a custom vertex type, so its declaration must be built from its own
        // VertexElements rather than a built-in one.
        m_VertexDeclPosColTex = new VertexDeclaration(CFramework.GraphicsDevice, VertexPosColorTex.VertexElements);
        // Default texture coordinates put (0,0) on the top-left vertex (index 1) and (1,1) on the
        // bottom-right (index 2), so a texture maps upright onto a y-down quad. Methods that
        // change these UVs restore them afterwards, and callers rely on that.
        m_VertsPosColTex = new VertexPosColorTex[]
        {
            new VertexPosColorTex(new Vector3(0, 0, 0), new Vector4(0, 0, 0, 0), new Vector2(0, 1)),
            new VertexPosColorTex(new Vector3(0, 0, 0), new Vector4(0, 0, 0, 0), new Vector2(0, 0)),
            new VertexPosColorTex(new Vector3(0, 0, 0), new Vector4(0, 0, 0, 0), new Vector2(1, 1)),
            new VertexPosColorTex(new Vector3(0, 0, 0), new Vector4(0, 0, 0, 0), new Vector2(1, 0))
        };

        // setup orthographic projection matrix
        m_OrthographicMtx = Matrix.CreateOrthographicOffCenter(0, (float)(CFramework.ScreenWidth), (float)(CFramework.ScreenHeight), 0, 0.0f, 1000.0f);
        // With top set to 0 and bottom to ScreenHeight, y grows downward and (0,0) is the top-left
        // pixel, which is the space all DrawQuad positions are given in. The matrix is set once
        // here, so quads are laid out for the screen size at Init time.
        m_Effect2D.Parameters["g_OrthogonalMatrix"].SetValue(m_OrthographicMtx);

        // setup debug rendering
        m_DebugLineVB = new VertexBuffer(CFramework.GraphicsDevice, 32768, ResourceUsage.WriteOnly | ResourceUsage.Dynamic, ResourceManagementMode.Manual);
        // Position takes bytes 0 to 11 and the packed Color takes bytes 12 to 15, giving a 16-byte
        // stride that matches DebugLineVert and the stride passed to SetSource in Render. The
        // 32768-byte buffer therefore holds 2048 vertices, exactly MAX_DEBUG_LINES times two.
        VertexElement[] vertexElements =
        {
          new VertexElement(0,  0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
          new VertexElement(0, 12, VertexElementFormat.Color, VertexElementMethod.Default, VertexElementUsage.Color, 0),
        };
        // Must describe the same layout as DebugLineVert, or Render would read colours from the
        // wrong offset.
        m_DebugLineVDecl = new VertexDeclaration(CFramework.GraphicsDevice, vertexElements);
        // Both effects come through the same ContentManager, so they share its lifetime.
        m_DebugLineFx = m_ContentManager.Load<Effect>("Media\\Shaders\\debug_line");

        // set brightness to default value
        m_fBrightness = 0;
    }

    //--------------------------------------------------------------------------------------------------
    public static bool InitGraphicsMode(int iWidth, int iHeight, bool bFullScreen)
    {
        // A window can have any size up to the current desktop resolution, but full screen needs
        // an exact mode the adapter lists. For example, on a 1920x1080 desktop a 1280x720 window
        // is accepted and a 2560x1440 window is refused.
        if (!bFullScreen)
        {
            // Width and height are checked separately, and both must fit before any graphics
            // setting changes.
            if (iWidth <= GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width)
            {
                if (iHeight <= GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height)
                {
                    CFramework.Graphics.PreferredBackBufferWidth = iWidth;
                    CFramework.Graphics.PreferredBackBufferHeight = iHeight;
                    CFramework.Graphics.IsFullScreen = bFullScreen;
					CFramework.Graphics.ApplyChanges();
                    return true;
                }
            }
        }
        else
        {
            // Only exact width and height matches count; refresh rate and format are not compared,
            // so the first mode of the right size is enough.
            foreach (DisplayMode dm in GraphicsAdapter.DefaultAdapter.SupportedDisplayModes)
            {
                if (dm.Width == iWidth && dm.Height == iHeight)
                {
                    CFramework.Graphics.PreferredBackBufferWidth = iWidth;
                    CFramework.Graphics.PreferredBackBufferHeight = iHeight;
                    CFramework.Graphics.IsFullScreen = bFullScreen;
					CFramework.Graphics.ApplyChanges();
                    return true;
                }
            }
        }

        // On failure no preferred size or full-screen flag has been changed, so the previous mode
        // stays in effect.
        return false;
    }

    //--------------------------------------------------------------------------------------------------
    public static void Render()
    {
        // Skipping the draw when nothing was queued also avoids a SetData call with an empty
        // array.
        if (m_DebugLines.Count > 0)
        {
            // The whole queue is uploaded every frame; DebugLine caps it at 2048 vertices, which
            // is exactly the buffer's capacity.
            m_DebugLineVB.SetData<DebugLineVert>(m_DebugLines.ToArray());
            // Stride 16 matches the 12-byte position plus 4-byte colour of DebugLineVert.
            CFramework.GraphicsDevice.Vertices[0].SetSource(m_DebugLineVB, 0, 16);
            CFramework.GraphicsDevice.VertexDeclaration = m_DebugLineVDecl;

            // Lines are in world space, so they are transformed by the active camera's view times
            // projection, unlike the 2D quads which use the orthographic matrix.
            m_DebugLineFx.Parameters["g_mWorldViewProjection"].SetValue(CCamera.GetActiveCamera().ViewMtx * CCamera.GetActiveCamera().ProjectionMtx);
            // SaveStateMode.None means the effect does not save or restore device states around
            // this draw.
            m_DebugLineFx.Begin(SaveStateMode.None);
            m_DebugLineFx.CurrentTechnique.Passes[0].Begin();
            // LineList uses two vertices per line, so a queue of 6 vertices draws 3 lines.
            CFramework.GraphicsDevice.DrawPrimitives(PrimitiveType.LineList, 0, m_DebugLines.Count / 2);
            m_DebugLineFx.CurrentTechnique.Passes[0].End();
            m_DebugLineFx.End();
        }

        // The queue is emptied every frame, drawn or not, so callers must re-submit debug lines
        // each frame for them to stay visible.
        m_DebugLines.Clear();
    }

    //--------------------------------------------------------------------------------------------------
    public static void DrawQuad(Vector2 pos, Vector2 size, Color col)
    {
        // The single colour goes to all four corners, giving a flat fill.
        DrawQuad(pos, size, col, col, col, col);
    }

    //--------------------------------------------------------------------------------------------------
    public static void DrawQuad(Vector2 pos, Vector2 size, Color col0, Color col1, Color col2, Color col3)
    {
        // Colours are shuffled so col0 is top-left, col1 bottom-left, col2 top-right and col3
        // bottom-right, while the array runs bottom-left, top-left, bottom-right, top-right as the
        // triangle strip needs.
        m_VertsPosCol[0].Color = col1;
        m_VertsPosCol[1].Color = col0;
        m_VertsPosCol[2].Color = col3;
        m_VertsPosCol[3].Color = col2;
        // pos is the top-left corner and size extends right and down in pixels; for pos (10,20)
        // and size (100,50), vertex 0 lands at (10,70) and vertex 3 at (110,20).
        m_VertsPosCol[0].Position = new Vector3(pos.X, pos.Y + size.Y, 0.0f);
        m_VertsPosCol[1].Position = new Vector3(pos.X, pos.Y, 0.0f);
        m_VertsPosCol[2].Position = new Vector3(pos.X + size.X, pos.Y + size.Y, 0.0f);
        m_VertsPosCol[3].Position = new Vector3(pos.X + size.X, pos.Y, 0.0f);

        // The caller's vertex declaration is saved so it can be put back after the draw, leaving
        // device state as it was found.
        VertexDeclaration vert_decl = CFramework.GraphicsDevice.VertexDeclaration;
        CFramework.GraphicsDevice.VertexDeclaration = m_VertexDeclPosCol;

        // start effect and render
        m_Effect2D.CurrentTechnique = m_Effect2D.Techniques["PosCol2D"];
        // Brightness is pushed on every draw, so changing the Brightness property takes effect on
        // the next quad.
        m_Effect2D.Parameters["g_fBrightness"].SetValue(m_fBrightness);
        m_Effect2D.Begin();
        foreach (EffectPass effect_pass in m_Effect2D.CurrentTechnique.Passes)
        {
            effect_pass.Begin();
            // Two primitives from four strip vertices make the two triangles of the rectangle.
            CFramework.GraphicsDevice.DrawUserPrimitives<VertexPositionColor>(PrimitiveType.TriangleStrip, m_VertsPosCol, 0, 2);
            effect_pass.End();
        }
        m_Effect2D.End();

        // restore vertex declaration
        CFramework.GraphicsDevice.VertexDeclaration = vert_decl;
    }

    //--------------------------------------------------------------------------------------------------
    public static void DrawQuad(Texture2D texture, Vector2 pos, Vector2 size, Color col)
    {
        // Same corner layout as the untextured version, with one colour tinting the whole texture.
        DrawQuad(texture, pos, size, col, col, col, col);
    }

    //--------------------------------------------------------------------------------------------------
    public static void DrawQuad(Texture2D texture, Vector2 pos, Vector2 size, Color col0, Color col1, Color col2, Color col3)
    {
        // Same colour shuffle and top-left-origin placement as the untextured DrawQuad; texture
        // coordinates are left at their defaults, so the full texture is stretched over the quad.
        m_VertsPosColTex[0].Color = col1;
        m_VertsPosColTex[1].Color = col0;
        m_VertsPosColTex[2].Color = col3;
        m_VertsPosColTex[3].Color = col2;
        m_VertsPosColTex[0].Position = new Vector3(pos.X, pos.Y + size.Y, 0.0f);
        m_VertsPosColTex[1].Position = new Vector3(pos.X, pos.Y, 0.0f);
        m_VertsPosColTex[2].Position = new Vector3(pos.X + size.X, pos.Y + size.Y, 0.0f);
        m_VertsPosColTex[3].Position = new Vector3(pos.X + size.X, pos.Y, 0.0f);

        // Textured quads switch to the position-colour-texture declaration, which must match
        // VertexPosColorTex.
        VertexDeclaration vert_decl = CFramework.GraphicsDevice.VertexDeclaration;
        CFramework.GraphicsDevice.VertexDeclaration = m_VertexDeclPosColTex;

        // start effect and render
        m_Effect2D.CurrentTechnique = m_Effect2D.Techniques["PosColTex2D"];
        // The texture is bound per call, so each quad can use a different one through the same
        // effect.
        m_Effect2D.Parameters["g_Texture"].SetValue(texture);
        m_Effect2D.Parameters["g_fBrightness"].SetValue(m_fBrightness);
        m_Effect2D.Begin();
        foreach (EffectPass effect_pass in m_Effect2D.CurrentTechnique.Passes)
        {
            effect_pass.Begin();
            CFramework.GraphicsDevice.DrawUserPrimitives<VertexPosColorTex>(PrimitiveType.TriangleStrip, m_VertsPosColTex, 0, 2);
            effect_pass.End();
        }
        m_Effect2D.End();

        // restore vertex declaration
        CFramework.GraphicsDevice.VertexDeclaration = vert_decl;
    }

    //--------------------------------------------------------------------------------------------------
    public static void DrawQuad(Texture2D texture, Vector2 pos, Vector2 size, float rotation, Color col)
    {
        // Rotated quad with a uniform tint.
        DrawQuad(texture, pos, size, rotation, col, col, col, col);
    }

    //--------------------------------------------------------------------------------------------------
    public static void DrawQuad(Texture2D texture, Vector2 pos, Vector2 size, float rotation, Color col0, Color col1, Color col2, Color col3)
    {
        // rotated points
        Vector2 p0 = CMath.Rotate(new Vector2(0 - size.X * 0.5f, 0 + size.Y * 0.5f), rotation);
        // Corners are built around the origin and rotated, so in this overload pos is the quad's
        // centre, not its top-left corner. With size (10,4) and rotation 0, corner 1 is (-5,-2)
        // before pos is added.
        Vector2 p1 = CMath.Rotate(new Vector2(0 - size.X * 0.5f, 0 - size.Y * 0.5f), rotation);
        Vector2 p2 = CMath.Rotate(new Vector2(0 + size.X * 0.5f, 0 + size.Y * 0.5f), rotation);
        Vector2 p3 = CMath.Rotate(new Vector2(0 + size.X * 0.5f, 0 - size.Y * 0.5f), rotation);

        // The colour order matches the unrotated overloads, so col0 still belongs to the corner
        // that is top-left before rotation.
        m_VertsPosColTex[0].Color = col1;
        m_VertsPosColTex[1].Color = col0;
        m_VertsPosColTex[2].Color = col3;
        m_VertsPosColTex[3].Color = col2;
        // Each rotated corner offset is added to the centre position; depth stays 0.
        m_VertsPosColTex[0].Position = new Vector3(pos.X + p0.X, pos.Y + p0.Y, 0.0f);
        m_VertsPosColTex[1].Position = new Vector3(pos.X + p1.X, pos.Y + p1.Y, 0.0f);
        m_VertsPosColTex[2].Position = new Vector3(pos.X + p2.X, pos.Y + p2.Y, 0.0f);
        m_VertsPosColTex[3].Position = new Vector3(pos.X + p3.X, pos.Y + p3.Y, 0.0f);

        VertexDeclaration vert_decl = CFramework.GraphicsDevice.VertexDeclaration;
        CFramework.GraphicsDevice.VertexDeclaration = m_VertexDeclPosColTex;

        // start effect and render
        m_Effect2D.CurrentTechnique = m_Effect2D.Techniques["PosColTex2D"];
        m_Effect2D.Parameters["g_Texture"].SetValue(texture);
        m_Effect2D.Parameters["g_fBrightness"].SetValue(m_fBrightness);
        m_Effect2D.Begin();
        foreach (EffectPass effect_pass in m_Effect2D.CurrentTechnique.Passes)
        {
            effect_pass.Begin();
            CFramework.GraphicsDevice.DrawUserPrimitives<VertexPosColorTex>(PrimitiveType.TriangleStrip, m_VertsPosColTex, 0, 2);
            effect_pass.End();
        }
        m_Effect2D.End();

        // restore vertex declaration
        CFramework.GraphicsDevice.VertexDeclaration = vert_decl;
    }

    //--------------------------------------------------------------------------------------------------
    public static void DrawQuad(Texture2D texture, Vector2 pos, Vector2 size, float rotation, float uscale, float vscale, Color col0, Color col1, Color col2, Color col3)
    {
        // backup original tex coods
        Vector2 tex0 = m_VertsPosColTex[0].Tex;
        // The UVs are saved here because this overload replaces them with scaled ones, and the
        // other textured draws depend on the defaults being back afterwards.
        Vector2 tex1 = m_VertsPosColTex[1].Tex;
        Vector2 tex2 = m_VertsPosColTex[2].Tex;
        Vector2 tex3 = m_VertsPosColTex[3].Tex;

        // rotated points
        Vector2 p0 = CMath.Rotate(new Vector2(0 - size.X * 0.5f, 0 + size.Y * 0.5f), rotation);
        Vector2 p1 = CMath.Rotate(new Vector2(0 - size.X * 0.5f, 0 - size.Y * 0.5f), rotation);
        Vector2 p2 = CMath.Rotate(new Vector2(0 + size.X * 0.5f, 0 + size.Y * 0.5f), rotation);
        Vector2 p3 = CMath.Rotate(new Vector2(0 + size.X * 0.5f, 0 - size.Y * 0.5f), rotation);

        m_VertsPosColTex[0].Color = col1;
        m_VertsPosColTex[1].Color = col0;
        m_VertsPosColTex[2].Color = col3;
        m_VertsPosColTex[3].Color = col2;
        m_VertsPosColTex[0].Position = new Vector3(pos.X + p0.X, pos.Y + p0.Y, 0.0f);
        m_VertsPosColTex[1].Position = new Vector3(pos.X + p1.X, pos.Y + p1.Y, 0.0f);
        m_VertsPosColTex[2].Position = new Vector3(pos.X + p2.X, pos.Y + p2.Y, 0.0f);
        m_VertsPosColTex[3].Position = new Vector3(pos.X + p3.X, pos.Y + p3.Y, 0.0f);

        // UVs run from 0 up to uscale and vscale instead of 0 to 1. With uscale 2 the coordinates
        // reach 2 across the width, and how that samples depends on the effect's texture
        // addressing.
        m_VertsPosColTex[0].Tex = new Vector2(0, vscale);
        m_VertsPosColTex[1].Tex = new Vector2(0, 0);
        m_VertsPosColTex[2].Tex = new Vector2(uscale, vscale);
        m_VertsPosColTex[3].Tex = new Vector2(uscale, 0);

        VertexDeclaration vert_decl = CFramework.GraphicsDevice.VertexDeclaration;
        CFramework.GraphicsDevice.VertexDeclaration = m_VertexDeclPosColTex;

        // start effect and render
        m_Effect2D.CurrentTechnique = m_Effect2D.Techniques["PosColTex2D"];
        m_Effect2D.Parameters["g_Texture"].SetValue(texture);
        m_Effect2D.Parameters["g_fBrightness"].SetValue(m_fBrightness);
        m_Effect2D.Begin();
        foreach (EffectPass effect_pass in m_Effect2D.CurrentTechnique.Passes)
        {
            effect_pass.Begin();
            CFramework.GraphicsDevice.DrawUserPrimitives<VertexPosColorTex>(PrimitiveType.TriangleStrip, m_VertsPosColTex, 0, 2);
            effect_pass.End();
        }
        m_Effect2D.End();

        // restore vertex declaration
        CFramework.GraphicsDevice.VertexDeclaration = vert_decl;

        // restore original tex coods
        m_VertsPosColTex[0].Tex = tex0;
        // Restoring the saved UVs keeps the default-coordinate rule that the other textured
        // overloads depend on.
        m_VertsPosColTex[1].Tex = tex1;
        m_VertsPosColTex[2].Tex = tex2;
        m_VertsPosColTex[3].Tex = tex3;
    }

    //--------------------------------------------------------------------------------------------------
    public static void DrawFullScreenQuad(Color col, Effect effect)
    {
        // Full-screen quad with one colour at every corner.
        DrawFullScreenQuad(col, col, col, col, effect);
    }

    //--------------------------------------------------------------------------------------------------
    public static void DrawFullScreenQuad(Color col0, Color col1, Color col2, Color col3, Effect effect)
    {
        // compute correct u,v bounds
        float u0 = 1.0f + 1.0f / CFramework.ScreenWidth;
        // Each bound sits one screen-size fraction past 1; for a 1280-pixel width, u0 = 1.00078125
        // and u1 = -1.00078125. These values are used as raw positions, not passed through the
        // orthographic matrix, so the caller's effect decides how they are transformed.
        float u1 = -1.0f - 1.0f / CFramework.ScreenWidth;
        float v0 = 1.0f + 1.0f / CFramework.ScreenHeight;
        float v1 = -1.0f - 1.0f / CFramework.ScreenHeight;

        m_VertsPosColTex[0].Color = col1;
        m_VertsPosColTex[1].Color = col0;
        m_VertsPosColTex[2].Color = col3;
        m_VertsPosColTex[3].Color = col2;
        // Depth is fixed at 1.0. The UVs are whatever the scratch array currently holds, which is
        // the defaults because the other methods restore them.
        m_VertsPosColTex[0].Position = new Vector3(u0, v0, 1.0f);
        m_VertsPosColTex[1].Position = new Vector3(u0, v1, 1.0f);
        m_VertsPosColTex[2].Position = new Vector3(u1, v0, 1.0f);
        m_VertsPosColTex[3].Position = new Vector3(u1, v1, 1.0f);

        VertexDeclaration vert_decl = CFramework.GraphicsDevice.VertexDeclaration;
        CFramework.GraphicsDevice.VertexDeclaration = m_VertexDeclPosColTex;

        // start effect and render
        effect.Begin();
        // The caller's effect is used as it stands: no technique or parameter is set here,
        // including brightness, so the caller must prepare it beforehand.
        foreach (EffectPass effect_pass in effect.CurrentTechnique.Passes)
        {
            effect_pass.Begin();
            CFramework.GraphicsDevice.DrawUserPrimitives<VertexPosColorTex>(PrimitiveType.TriangleStrip, m_VertsPosColTex, 0, 2);
            effect_pass.End();
        }
        effect.End();

        // restore vertex declaration
        CFramework.GraphicsDevice.VertexDeclaration = vert_decl;
    }

    //--------------------------------------------------------------------------------------------------
    public static void DrawQuadAlpha(Texture2D texture, Vector2 pos, Vector2 size, Color col)
    {
        // Alpha-technique quad with a uniform tint.
        DrawQuadAlpha(texture, pos, size, col, col, col, col);
    }

    //--------------------------------------------------------------------------------------------------
    public static void DrawQuadAlpha(Texture2D texture, Vector2 pos, Vector2 size, Color col0, Color col1, Color col2, Color col3)
    {
        // Identical geometry and colour layout to the textured DrawQuad; the only difference is
        // the PosColTex2DAlpha technique chosen below.
        m_VertsPosColTex[0].Color = col1;
        m_VertsPosColTex[1].Color = col0;
        m_VertsPosColTex[2].Color = col3;
        m_VertsPosColTex[3].Color = col2;
        m_VertsPosColTex[0].Position = new Vector3(pos.X, pos.Y + size.Y, 0.0f);
        m_VertsPosColTex[1].Position = new Vector3(pos.X, pos.Y, 0.0f);
        m_VertsPosColTex[2].Position = new Vector3(pos.X + size.X, pos.Y + size.Y, 0.0f);
        m_VertsPosColTex[3].Position = new Vector3(pos.X + size.X, pos.Y, 0.0f);

        VertexDeclaration vert_decl = CFramework.GraphicsDevice.VertexDeclaration;
        CFramework.GraphicsDevice.VertexDeclaration = m_VertexDeclPosColTex;

        // start effect and render
        m_Effect2D.CurrentTechnique = m_Effect2D.Techniques["PosColTex2DAlpha"];
        // The texture and brightness go to the same parameters as the non-alpha path, so the alpha
        // technique reads the same inputs.
        m_Effect2D.Parameters["g_Texture"].SetValue(texture);
        m_Effect2D.Parameters["g_fBrightness"].SetValue(m_fBrightness);
        m_Effect2D.Begin();
        foreach (EffectPass effect_pass in m_Effect2D.CurrentTechnique.Passes)
        {
            effect_pass.Begin();
            CFramework.GraphicsDevice.DrawUserPrimitives<VertexPosColorTex>(PrimitiveType.TriangleStrip, m_VertsPosColTex, 0, 2);
            effect_pass.End();
        }
        m_Effect2D.End();

        // restore vertex declaration
        CFramework.GraphicsDevice.VertexDeclaration = vert_decl;
    }

    //--------------------------------------------------------------------------------------------------
    public static void DrawQuadAlphaRandom(Texture2D texture, Vector2 pos, Vector2 size, Color col)
    {
        // NextDouble returns values in [0,1), so each UV offset shifts the texture by less than
        // one full repeat in each direction.
        float u_offset = (float)CFramework.Random.NextDouble();
        float v_offset = (float)CFramework.Random.NextDouble();

        m_VertsPosColTex[0].Color = col;
        m_VertsPosColTex[1].Color = col;
        m_VertsPosColTex[2].Color = col;
        m_VertsPosColTex[3].Color = col;
        m_VertsPosColTex[0].Position = new Vector3(pos.X, pos.Y + size.Y, 0.0f);
        m_VertsPosColTex[1].Position = new Vector3(pos.X, pos.Y, 0.0f);
        m_VertsPosColTex[2].Position = new Vector3(pos.X + size.X, pos.Y + size.Y, 0.0f);
        m_VertsPosColTex[3].Position = new Vector3(pos.X + size.X, pos.Y, 0.0f);
        // Each UV is shifted by the same offset, keeping the mapping at one texture repeat across
        // the quad. For example, u_offset 0.25 makes u run from 0.25 to 1.25.
        m_VertsPosColTex[0].Tex = new Vector2(0.0f + u_offset, 1.0f + v_offset);
        m_VertsPosColTex[1].Tex = new Vector2(0.0f + u_offset, 0.0f + v_offset);
        m_VertsPosColTex[2].Tex = new Vector2(1.0f + u_offset, 1.0f + v_offset);
        m_VertsPosColTex[3].Tex = new Vector2(1.0f + u_offset, 0.0f + v_offset);

        VertexDeclaration vert_decl = CFramework.GraphicsDevice.VertexDeclaration;
        CFramework.GraphicsDevice.VertexDeclaration = m_VertexDeclPosColTex;

        // start effect and render
        m_Effect2D.CurrentTechnique = m_Effect2D.Techniques["PosColTex2DAlpha"];
        m_Effect2D.Parameters["g_Texture"].SetValue(texture);
        m_Effect2D.Parameters["g_fBrightness"].SetValue(m_fBrightness);
        m_Effect2D.Begin();
        foreach (EffectPass effect_pass in m_Effect2D.CurrentTechnique.Passes)
        {
            effect_pass.Begin();
            CFramework.GraphicsDevice.DrawUserPrimitives<VertexPosColorTex>(PrimitiveType.TriangleStrip, m_VertsPosColTex, 0, 2);
            effect_pass.End();
        }
        m_Effect2D.End();

        // restore texcoords
        m_VertsPosColTex[0].Tex = new Vector2(0, 1);
        // UVs are reset to the fixed defaults from Init rather than to saved copies; this holds
        // only while the scratch array entered this method with those defaults.
        m_VertsPosColTex[1].Tex = new Vector2(0, 0);
        m_VertsPosColTex[2].Tex = new Vector2(1, 1);
        m_VertsPosColTex[3].Tex = new Vector2(1, 0);

        // restore vertex declaration
        CFramework.GraphicsDevice.VertexDeclaration = vert_decl;
    }

    //--------------------------------------------------------------------------------------------------
    public static void DebugLine(Vector3 start, Vector3 end, Color col)
    {
        // check limit
        if (m_DebugLines.Count >= MAX_DEBUG_LINES * 2)
        {
            // Lines past the limit are dropped silently; the limit of 1024 lines, or 2048
            // vertices, matches the debug vertex buffer's size.
            return;
        }

        // add verts
        DebugLineVert debug_vert;
        // Each line takes two consecutive list entries, start then end, both in the same colour,
        // as LineList in Render expects.
        debug_vert.pos = start;
        debug_vert.color = col;
        m_DebugLines.Add(debug_vert);
        debug_vert.pos = end;
        debug_vert.color = col;
        m_DebugLines.Add(debug_vert);
    }

    //--------------------------------------------------------------------------------------------------
    public static void DrawGrid(int size, int step, Color color)
    {
        // Lines are placed at x = -size, -size+step and so on, stopping below size. For size 10
        // and step 5 that is x = -10, -5, 0 and 5, with no line at +10. The step must be positive,
        // or the loop never ends.
        for (int i = -size; i < size; i += step)
        {
            DebugLine(new Vector3(i, 0, -size), new Vector3(i, 0, size), color);
        }

        // Same spacing along z, giving lines parallel to the x axis across the y = 0 plane.
        for (int i = -size; i < size; i += step)
        {
            DebugLine(new Vector3(-size, 0, i), new Vector3(size, 0, i), color);
        }
    }

    //--------------------------------------------------------------------------------------------------
    public static void DrawPoint(Vector3 p, Color color)
    {
        // A point is drawn as three unit-length segments centred on p along the up, right and
        // forward axes, so it uses three of the 1024 debug line slots.
        DebugLine(p - Vector3.Up * 0.5f, p + Vector3.Up * 0.5f, color);
        DebugLine(p - Vector3.Right * 0.5f, p + Vector3.Right * 0.5f, color);
        DebugLine(p - Vector3.Forward * 0.5f, p + Vector3.Forward * 0.5f, color);
    }

    //--------------------------------------------------------------------------------------------------
    public static Vector3 RGB(byte r, byte g, byte b)
    {
        // Each channel is divided by 255, so 255 maps to 1.0 and 128 to about 0.502.
        return new Vector3((float)r / 255.0f, (float)g / 255.0f, (float)b / 255.0f);
    }

    //--------------------------------------------------------------------------------------------------
    public static Vector3 RGB(Color col)
    {
        return new Vector3((float)col.R / 255.0f, (float)col.G / 255.0f, (float)col.B / 255.0f);
    }

    //--------------------------------------------------------------------------------------------------
    public static Color RGB(Vector3 col)
    {
        // The byte cast truncates and does not clamp, so inputs should stay within 0 to 1; 0.5
        // becomes 127. Alpha is always fully opaque.
        return new Color((byte)(col.X * 255), (byte)(col.Y * 255), (byte)(col.Z * 255), 255);
    }

    //--------------------------------------------------------------------------------------------------
    public static Vector4 RGBA(Color col)
    {
        return new Vector4((float)col.R / 255.0f, (float)col.G / 255.0f, (float)col.B / 255.0f, (float)col.A / 255.0f);
    }

    //--------------------------------------------------------------------------------------------------
    public static Vector4 RGBA(byte r, byte g, byte b, byte a)
    {
        return new Vector4((float)r / 255.0f, (float)g / 255.0f, (float)b / 255.0f, (float)a / 255.0f);
    }

    //--------------------------------------------------------------------------------------------------
    public static Color RGBA(Vector4 col)
    {
        // Same truncation as the three-channel version, now applied to alpha too, so inputs should
        // stay within 0 to 1.
        return new Color((byte)(col.X * 255), (byte)(col.Y * 255), (byte)(col.Z * 255), (byte)(col.W * 255));
    }

    //--------------------------------------------------------------------------------------------------
    public static void SetModelEffect(Model model, Effect effect)
    {
        // ugly hack for setting a single effect on a model
        foreach (ModelMesh mesh in model.Meshes)
        {
            foreach (ModelMeshPart mesh_part in mesh.MeshParts)
            {
                // Each mesh part gets its own clone, so later parameter changes made on the passed
                // effect do not reach the model; they must be set through each part's Effect.
                mesh_part.Effect = effect.Clone(CFramework.GraphicsDevice);
            }
        }
    }

    //--------------------------------------------------------------------------------------------------
    // poor man's global debug stuff

    private struct DebugLineVert
    {
        /// <summary>
        /// The field order, position then colour, gives the 16-byte layout described by
        /// m_DebugLineVDecl; reordering the fields would break Render's vertex reads.
        /// </summary>
        public Vector3 pos;
        public Color color;
    }

    //--------------------------------------------------------------------------------------------------
    // properties

    public static ContentManager ContentManager
    {
        // Null until Init has run.
        get { return m_ContentManager; }
    }

    //--------------------------------------------------------------------------------------------------
    public static float Brightness
    {
        // Sent to the 2D effect as g_fBrightness on every DrawQuad call; DrawFullScreenQuad does
        // not use it.
        get { return m_fBrightness; }
        set { m_fBrightness = value; }
    }

    //--------------------------------------------------------------------------------------------------
    public static CFont SmallFont
    {
        get { return m_SmallFont; }
    }

    //--------------------------------------------------------------------------------------------------
    public static CFont LargeFont
    {
        get { return m_LargeFont; }
    }

    //--------------------------------------------------------------------------------------------------
    public static string RandomBackground
    {
        // Random.Next excludes its upper bound, so the index ranges over 0 to 7 for these eight
        // paths.
        get { return m_BackgroundNames[CFramework.Random.Next(0, m_BackgroundNames.Length)]; }
    }

    /// <summary>
    /// Asset paths for RandomBackground.
    /// </summary>
    static string[] m_BackgroundNames =
    {
        "Media\\Textures\\backgrounds\\bg1",
        "Media\\Textures\\backgrounds\\bg2",
        "Media\\Textures\\backgrounds\\bg3",
        "Media\\Textures\\backgrounds\\bg4",
        "Media\\Textures\\backgrounds\\bg5",
        "Media\\Textures\\backgrounds\\bg6",
        "Media\\Textures\\backgrounds\\bg7",
        "Media\\Textures\\backgrounds\\bg8",
    };

    //--------------------------------------------------------------------------------------------------
    // private members

    private const int MAX_DEBUG_LINES = 1024;

    /// <summary>
    /// A flat list of vertex pairs, so its count is always twice the number of queued lines;
    /// DebugLine fills it and Render empties it.
    /// </summary>
    private static List<DebugLineVert> m_DebugLines = new List<DebugLineVert>();
    private static ContentManager m_ContentManager;
    private static Matrix m_OrthographicMtx;

    private static Effect m_Effect2D;
    private static VertexDeclaration m_VertexDeclPosCol;
    /// <summary>
    /// The same scratch array is rewritten by every untextured draw, so its contents are only valid
    /// during a single call.
    /// </summary>
    private static VertexPositionColor[] m_VertsPosCol;
    private static VertexDeclaration m_VertexDeclPosColTex;
    /// <summary>
    /// Shared by every textured and full-screen draw; positions and colours are overwritten each
    /// call, while the UVs must be left at their Init defaults afterwards.
    /// </summary>
    private static VertexPosColorTex[] m_VertsPosColTex;
    private static VertexBuffer m_DebugLineVB;
    private static VertexDeclaration m_DebugLineVDecl;
    private static Effect m_DebugLineFx;

    /// <summary>
    /// Also reset to 0 by Init, so values set before Init do not survive it.
    /// </summary>
    private static float m_fBrightness = 0;

    private static CFont m_LargeFont;
    private static CFont m_SmallFont;
    /// <summary>
    /// Passed to CFont in Init together with the large font texture path.
    /// </summary>
    private static string m_LargeFontRemapTable = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789!?-:.";
    private static string m_SmallFontRemapTable = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
}
