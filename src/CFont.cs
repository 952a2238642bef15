using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Demo360;

/// <summary>
/// Fixed-pitch bitmap font. The texture holds one row of equal cells; a character's cell is its
/// index in the remap table. Characters are looked up upper-cased, and one missing from the table
/// draws nothing but still advances.
/// </summary>
public class CFont
{
    //--------------------------------------------------------------------------------------------------
    public CFont(string texture_name, int cell_width, int cell_height, int advance, string remap_table)
    {
        m_Texture = CGfxHelper.ContentManager.Load<Texture2D>(texture_name);
        m_iCellWidth = cell_width;
        m_iCellHeight = cell_height;
        m_iAdvance = advance;
        m_RemapTable = remap_table;

        // The same effect as CGfxHelper's, whose Init sets its screen-pixel projection.
        m_Effect2D = CGfxHelper.ContentManager.Load<Effect>("Media\\Shaders\\2d");

        m_VertexDeclPosColTex = new VertexDeclaration(CFramework.GraphicsDevice, VertexPosColorTex.VertexElements);
        m_VertsPosColTex = new VertexPosColorTex[4];
    }

    //--------------------------------------------------------------------------------------------------
    public void Print(Vector2 pos, string text, Color col)
    {
        Print(pos, text, text.Length, col);
    }

    //--------------------------------------------------------------------------------------------------
    /// <summary>
    /// Prints the first length characters of text with pos as the top-left corner. The colour's
    /// alpha fades the text.
    /// </summary>
    public void Print(Vector2 pos, string text, int length, Color col)
    {
        float u_size = (float)m_iCellWidth / m_Texture.Width;
        float v_size = (float)m_iCellHeight / m_Texture.Height;

        for (int i = 0; i < 4; i++)
        {
            m_VertsPosColTex[i].Color = col;
        }

        VertexDeclaration vert_decl = CFramework.GraphicsDevice.VertexDeclaration;
        CFramework.GraphicsDevice.VertexDeclaration = m_VertexDeclPosColTex;

        m_Effect2D.CurrentTechnique = m_Effect2D.Techniques["PosColTex2D"];
        m_Effect2D.Parameters["g_Texture"].SetValue(m_Texture);
        m_Effect2D.Parameters["g_fBrightness"].SetValue(CGfxHelper.Brightness);
        m_Effect2D.Begin();
        foreach (EffectPass effect_pass in m_Effect2D.CurrentTechnique.Passes)
        {
            effect_pass.Begin();
            Vector2 glyph_pos = pos;
            for (int i = 0; i < length; i++)
            {
                int cell = m_RemapTable.IndexOf(char.ToUpperInvariant(text[i]));
                if (cell >= 0)
                {
                    // Same strip order as CGfxHelper.DrawQuad: bottom-left, top-left,
                    // bottom-right, top-right.
                    float u0 = cell * u_size;
                    m_VertsPosColTex[0].Position = new Vector3(glyph_pos.X, glyph_pos.Y + m_iCellHeight, 0.0f);
                    m_VertsPosColTex[1].Position = new Vector3(glyph_pos.X, glyph_pos.Y, 0.0f);
                    m_VertsPosColTex[2].Position = new Vector3(glyph_pos.X + m_iCellWidth, glyph_pos.Y + m_iCellHeight, 0.0f);
                    m_VertsPosColTex[3].Position = new Vector3(glyph_pos.X + m_iCellWidth, glyph_pos.Y, 0.0f);
                    m_VertsPosColTex[0].Tex = new Vector2(u0, v_size);
                    m_VertsPosColTex[1].Tex = new Vector2(u0, 0.0f);
                    m_VertsPosColTex[2].Tex = new Vector2(u0 + u_size, v_size);
                    m_VertsPosColTex[3].Tex = new Vector2(u0 + u_size, 0.0f);
                    CFramework.GraphicsDevice.DrawUserPrimitives<VertexPosColorTex>(PrimitiveType.TriangleStrip, m_VertsPosColTex, 0, 2);
                }
                glyph_pos.X += m_iAdvance;
            }
            effect_pass.End();
        }
        m_Effect2D.End();

        // restore vertex declaration
        CFramework.GraphicsDevice.VertexDeclaration = vert_decl;
    }

    //--------------------------------------------------------------------------------------------------
    /// <summary>
    /// Width of text in pixels; the font is fixed pitch.
    /// </summary>
    public int StringWidth(string text)
    {
        return text.Length * m_iAdvance;
    }

    //--------------------------------------------------------------------------------------------------
    // properties

    /// <summary>
    /// Advance from one letter to the next.
    /// </summary>
    public int Width
    {
        get { return m_iAdvance; }
    }

    /// <summary>
    /// Cell height.
    /// </summary>
    public int Height
    {
        get { return m_iCellHeight; }
    }

    //--------------------------------------------------------------------------------------------------
    // private members

    private Texture2D m_Texture;
    private int m_iCellWidth;
    private int m_iCellHeight;
    private int m_iAdvance;
    private string m_RemapTable;

    private Effect m_Effect2D;
    private VertexDeclaration m_VertexDeclPosColTex;
    private VertexPosColorTex[] m_VertsPosColTex;
}
