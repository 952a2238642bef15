/*
 * Defines five serializable vertex structs, each with a property per field, a static
 * VertexElements array that maps its fields to stream-0 byte offsets and shader usages, and a
 * SizeInBytes equal to its float count times four. The element offsets follow the field
 * declaration order, so they describe the bytes of an array of that struct when its declaration is
 * built from VertexElements with SizeInBytes as stride. Each struct compares fields with ==, ORs
 * its field hash codes, and prints only the first three position components in ToString.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

/// <summary>
/// All the vertex declarations.
/// Take in mind that we can use an external definition
/// by using the build-in VertexElement classes from XNA
/// </summary>

#region Vertex

[Serializable]
public struct VertexPosTex3
{
    /// <summary>
    /// Position in 3D space
    /// </summary>
    private Vector3 m_Pos;
    public Vector3 Position
    {
        get { return m_Pos; }
        set { m_Pos = value; }
    }

    /// <summary>
    /// Texture coordinates, u v w, where w may be used
    /// as a third texture coordinate or to scale u and v. (total.. uvw)
    /// </summary>
    private Vector3 m_Tex;
    public Vector3 Tex
    {
        get { return m_Tex; }
        set { m_Tex = value; }
    }

    /// <summary>
    /// Offsets 0 and 12 mirror the field order m_Pos then m_Tex; reordering the fields would break
    /// the match.
    /// </summary>
    public static readonly VertexElement[] VertexElements = new VertexElement[] 
    { 
      new VertexElement(0, 0,VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0), 
      new VertexElement(0, sizeof(float) * 3, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0), 
    };

    /// <summary>
    /// 6 floats, 24 bytes, equal to the last offset 12 plus 12 bytes for the Vector3.
    /// </summary>
    public static int SizeInBytes { get { return sizeof(float) * (3 + 3); } }

    public VertexPosTex3(Vector3 position, Vector3 uv)
    {
        m_Pos = position;
        m_Tex = uv;
    }

    /// <summary>
    /// Combines the fields' hash codes; the equality operators compare the fields themselves, so
    /// == and != always give opposite results.
    /// </summary>
    public override int GetHashCode()
    {
        return m_Pos.GetHashCode() | m_Tex.GetHashCode();
    }

    public static bool operator !=(VertexPosTex3 left, VertexPosTex3 right)
    {
        return !(left == right);
    }

    public static bool operator ==(VertexPosTex3 left, VertexPosTex3 right)
    {
        return left.m_Pos == right.m_Pos && left.m_Tex == right.m_Tex;
    }

    /// <summary>
    /// Unboxes obj to VertexPosTex3 and reuses ==, so each component is compared by exact float
    /// equality.
    /// </summary>
    public override bool Equals(object obj)
    {
        return this == (VertexPosTex3)obj;
    }

    /// <summary>
    /// Lists only the position, as in "1,2,3"; texture coordinates are left out, so different
    /// vertices can print the same text.
    /// </summary>
    public override string ToString()
    {
        return string.Format("{0},{1},{2}", m_Pos.X, m_Pos.Y, m_Pos.Z);
    }
}

/// <summary>
/// Position plus two UV sets for blending two textures, read as texture coordinate usages 0 and 1.
/// </summary>
[Serializable]
public struct VertexPosTexTex
{
    /// <summary>
    /// Position in 3D space
    /// </summary>
    private Vector3 pos;
    public Vector3 Position
    {
        get { return pos; }
        set { pos = value; }
    }

    /// <summary>
    /// Texture coordinates, u v, in order to blend textures
    /// </summary>
    private Vector2 tex0;
    public Vector2 Tex0
    {
        get { return tex0; }
        set { tex0 = value; }
    }

    private Vector2 tex1;
    public Vector2 Tex1
    {
        get { return tex1; }
        set { tex1 = value; }
    }

    /// <summary>
    /// Offsets 0, 12 and 20: the Vector3 takes 12 bytes and tex0 8 more.
    /// </summary>
    public static readonly VertexElement[] VertexElements = new VertexElement[] 
    { 
      new VertexElement(0, 0,VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0), 
      new VertexElement(0, sizeof(float) * 3, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0), 
      new VertexElement(0, sizeof(float) * 5, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 1), 
    };

    /// <summary>
    /// 7 floats, 28 bytes.
    /// </summary>
    public static int SizeInBytes { get { return sizeof(float) * (3 + 2 + 2); } }

    public VertexPosTexTex(Vector3 position, Vector2 uv0, Vector2 uv1)
    {
        pos = position;
        tex0 = uv0;
        tex1 = uv1;
    }

    public override int GetHashCode()
    {
        // ORs all three field hashes, so vertices equal under == always hash equally.
        return pos.GetHashCode() | tex0.GetHashCode() | tex1.GetHashCode();
    }

    public static bool operator !=(VertexPosTexTex left, VertexPosTexTex right)
    {
        return !(left == right);
    }

    public static bool operator ==(VertexPosTexTex left, VertexPosTexTex right)
    {
        // All three fields must match exactly.
        return left.pos == right.pos && left.tex0 == right.tex0 && left.tex1 == right.tex1;
    }

    public override bool Equals(object obj)
    {
        return this == (VertexPosTexTex)obj;
    }

    public override string ToString()
    {
        return string.Format("{0},{1},{2}", pos.X, pos.Y, pos.Z);
    }
}

/// <summary>
/// Position and normal, 24 bytes, with the normal at byte 12 under the Normal usage.
/// </summary>
[Serializable]
public struct VertexPosNormal
{
    /// <summary>
    /// Position in 3D space
    /// </summary>
    private Vector3 m_Pos;
    public Vector3 Position
    {
        get { return m_Pos; }
        set { m_Pos = value; }
    }

    /// <summary>
    /// Vector normal
    /// </summary>
    private Vector3 m_Normal;
    public Vector3 Normal
    {
        get { return m_Normal; }
        set { m_Normal = value; }
    }

    public static readonly VertexElement[] VertexElements = new VertexElement[] 
    { 
      new VertexElement(0, 0,VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0), 
      new VertexElement(0, sizeof(float) * 3,VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Normal, 0), 
    };

    public static int SizeInBytes { get { return sizeof(float) * (3 + 3); } }

    public VertexPosNormal(Vector3 position, Vector3 n)
    {
        m_Pos = position;
        m_Normal = n;
    }

    public override int GetHashCode()
    {
        return m_Pos.GetHashCode() | m_Normal.GetHashCode();
    }

    public static bool operator !=(VertexPosNormal left, VertexPosNormal right)
    {
        return !(left == right);
    }

    public static bool operator ==(VertexPosNormal left, VertexPosNormal right)
    {
        return left.m_Pos == right.m_Pos && left.m_Normal == right.m_Normal;
    }

    public override bool Equals(object obj)
    {
        return this == (VertexPosNormal)obj;
    }

    public override string ToString()
    {
        return string.Format("{0},{1},{2}", m_Pos.X, m_Pos.Y, m_Pos.Z);
    }
}

/// <summary>
/// Unlike the other structs its fields are public as well as wrapped by properties, and its
/// position has four components.
/// </summary>
[Serializable]
public struct VertexBlobScreenSpace
{
    /// <summary>
    /// Position in 3D space
    /// </summary>
    public Vector4 m_Pos;
    public Vector4 Position
    {
        get { return m_Pos; }
        set { m_Pos = value; }
    }

    public Vector2 m_Tex;
    public Vector2 Tex
    {
        get { return m_Tex; }
        set { m_Tex = value; }
    }

    public Vector2 m_TexBack;
    public Vector2 TexBack
    {
        get { return m_TexBack; }
        set { m_TexBack = value; }
    }

    public float m_Size;
    public float Size
    {
        get { return m_Size; }
        set { m_Size = value; }
    }

    public Vector3 m_Color;
    public Vector3 Color
    {
        get { return m_Color; }
        set { m_Color = value; }
    }

    /// <summary>
    /// Offsets 0, 16, 24, 32 and 36: the Vector4 takes 16 bytes, each Vector2 8 and the size float
    /// 4; size and colour travel as texture coordinates 2 and 3, not as dedicated usages.
    /// </summary>
    public static readonly VertexElement[] VertexElements = new VertexElement[] 
    { 
      new VertexElement(0, 0,VertexElementFormat.Vector4, VertexElementMethod.Default, VertexElementUsage.Position, 0), 
      new VertexElement(0, sizeof(float) * 4,VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),  //tex coords
      new VertexElement(0, sizeof(float) * 6, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 1),  // tex2 coords
      new VertexElement(0, sizeof(float) * 8, VertexElementFormat.Single, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 2),  //size
      new VertexElement(0, sizeof(float) * 9, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 3), 
    };

    /// <summary>
    /// 12 floats, 48 bytes, matching offset 36 plus 12 for the closing Vector3.
    /// </summary>
    public static int SizeInBytes { get { return sizeof(float) * (4 + 2 + 2 + 1 + 3); } }

    public VertexBlobScreenSpace(Vector4 position, Vector2 tex, Vector2 tex_back, float size, Vector3 color)
    {
        m_Pos = position;
        m_Tex = tex;
        m_TexBack = tex_back;
        m_Size = size;
        m_Color = color;
    }

    public override int GetHashCode()
    {
        return m_Pos.GetHashCode() | m_Tex.GetHashCode() | m_TexBack.GetHashCode()| m_Size.GetHashCode() | m_Color.GetHashCode();
    }

    public static bool operator !=(VertexBlobScreenSpace left, VertexBlobScreenSpace right)
    {
        return !(left == right);
    }

    public static bool operator ==(VertexBlobScreenSpace left, VertexBlobScreenSpace right)
    {
        return left.m_Pos == right.m_Pos && left.m_Tex == right.m_Tex && left.m_TexBack == right.m_TexBack && left.m_Size == right.m_Size && left.m_Color == right.m_Color;
    }

    public override bool Equals(object obj)
    {
        return this == (VertexBlobScreenSpace)obj;
    }

    /// <summary>
    /// Prints X, Y and Z of the Vector4 position; W is not shown.
    /// </summary>
    public override string ToString()
    {
        return string.Format("{0},{1},{2}", m_Pos.X, m_Pos.Y, m_Pos.Z);
    }
}

/// <summary>
/// Point sprite used for particle effects
/// </summary>
[Serializable]
public struct VertexPointSprite
{
    /// <summary>
    /// Fields run position, colour, texture, size, the same order as VertexElements.
    /// </summary>
    public Vector3 m_Pos;
    public Vector3 Position
    {
        get { return m_Pos; }
        set { m_Pos = value; }
    }

    public Vector4 m_Color;
    public Vector4 Color
    {
        get { return m_Color; }
        set { m_Color = value; }
    }

    public Vector2 m_Tex;
    public Vector2 Tex
    {
        get { return m_Tex; }
        set { m_Tex = value; }
    }

    public float m_Size;
    public float Size
    {
        get { return m_Size; }
        set { m_Size = value; }
    }

    /// <summary>
    /// Offsets 0, 12, 28 and 36: colour is a four-float Vector4 under the Color usage, and the
    /// trailing float uses the PointSize usage.
    /// </summary>
    public static readonly VertexElement[] VertexElements = new VertexElement[] 
    { 
      new VertexElement(0, 0,VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0), 
      new VertexElement(0, sizeof(float) * 3, VertexElementFormat.Vector4, VertexElementMethod.Default, VertexElementUsage.Color, 0), 
      new VertexElement(0, sizeof(float) * 7, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0), 
      new VertexElement(0, sizeof(float) * 9, VertexElementFormat.Single, VertexElementMethod.Default, VertexElementUsage.PointSize, 0), 
    };

    /// <summary>
    /// 10 floats, 40 bytes.
    /// </summary>
    public static int SizeInBytes { get { return sizeof(float) * (3 + 4 + 2 + 1); } }

    public VertexPointSprite(Vector3 position, Vector4 color, Vector2 tex, float size)
    {
        m_Pos = position;
        m_Color = color;
        m_Tex = tex;
        m_Size = size;
    }

    public override int GetHashCode()
    {
        return m_Pos.GetHashCode() | m_Color.GetHashCode() | m_Tex.GetHashCode() | m_Size.GetHashCode();
    }

    public static bool operator !=(VertexPointSprite left, VertexPointSprite right)
    {
        return !(left == right);
    }

    public static bool operator ==(VertexPointSprite left, VertexPointSprite right)
    {
        // All four fields, Size included, must match exactly.
        return left.m_Pos == right.m_Pos && left.m_Color == right.m_Color && left.m_Tex == right.m_Tex && left.m_Size == right.m_Size;
    }

    public override bool Equals(object obj)
    {
        return this == (VertexPointSprite)obj;
    }

    public override string ToString()
    {
        return string.Format("{0},{1},{2}", m_Pos.X, m_Pos.Y, m_Pos.Z);
    }
}

#endregion
