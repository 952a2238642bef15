using System;
using Microsoft.Xna.Framework;

public class CMath
{
    public const float PI = (float)Math.PI;

    public static bool IsParallel( Vector3 v0, Vector3 v1 )
    {
        // Vectors are treated as parallel when the squared length of their cross product is under
        // 0.00001, so a zero vector is parallel to everything.
        return ( Math.Abs( Vector3.Cross( v0, v1 ).LengthSquared() ) < 0.00001f );
    }

    /// <summary>
    /// Returns a unit vector at right angles to v0, crossing with Right instead of Up when v0 is
    /// near vertical so the cross product is not zero.
    /// </summary>
    public static Vector3 Perpendicular( Vector3 v0 )
    {
        Vector3 perpendicular;
        if ( IsParallel( v0, Vector3.Up ) )
        {
            perpendicular = Vector3.Cross( Vector3.Right, v0 );
        }
        else
        {
            perpendicular = Vector3.Cross( v0, Vector3.Up );
        }

        return Vector3.Normalize( perpendicular );
    }

    public static Vector2 Rotate( Vector2 vec, float rotation )
    {
        // Rotates by -rotation in the usual sense: for vec (1,0) and rotation pi/2 the result is
        // (0,-1).
        float sin = (float)Math.Sin( rotation );
        float cos = (float)Math.Cos( rotation );
        return new Vector2( vec.X * cos - vec.Y * (-sin), vec.X * (-sin) + vec.Y * cos );
    }

    public static Vector3 Rotate(Vector3 vec, float rotation)
    {
        float sin = (float)Math.Sin(rotation);
        float cos = (float)Math.Cos(rotation);
        // Only X and Y are rotated; Z is always dropped to 0.
        return new Vector3(vec.X * cos - vec.Y * (-sin), vec.X * (-sin) + vec.Y * cos, 0);
    }

    public static float Square( float x )
    {
        return x*x;
    }

    public static bool AngleWithinRange( float angle )
    {
        return ((angle <= Math.PI) && (angle >= -Math.PI));
    }

    /// <summary>
    /// Wraps an angle into (-pi, pi]; for example 3pi/2 becomes -pi/2.
    /// </summary>
    public static float RestrictAngle(float angle)
    {
        // C# % keeps the sign of the dividend, so the result here lies in (-2pi, 2pi) and needs
        // one of the corrections below.
        angle = angle%MathHelper.TwoPi;
        if (angle > Math.PI)
            angle -= MathHelper.TwoPi;
        if (angle <= -Math.PI)
            angle += MathHelper.TwoPi;

        return angle;
    }

    // returns the angular distance between the two angles measured in radians
    public static float AngularDistance( float start, float destination )
    {
        // Signed shortest turn from start to destination, in (-pi, pi].
        return RestrictAngle( destination - start );
    }

    // blend attempts to rotate the start angle the destination angle
    // it returns a new value for from_angle
    public static float BlendTwoAngles(float from_rad, float to_rad, float blend_speed, float delta)
    {
        // The blend factor is capped at 1 so a large speed or frame time lands exactly on the
        // target and never overshoots.
        float blend = ( blend_speed * delta >= 1.0f ) ? 1.0f : blend_speed * delta;
        float adist = AngularDistance(from_rad, to_rad);
        // The result is not wrapped back into (-pi, pi].
        return from_rad + adist * blend;
    }

    // blends from value 1 to value 2
    // throws 'blend_speed' amount of value 2 to value 1
    // and returns the new value of value 1
    public static float BlendTwoVariables( float from, float to, float blend_speed, float delta )
    {
        // Example: from 0, to 10, speed 2, delta 0.1 gives blend 0.2 and a result of 2.
        float blend = (blend_speed * delta >= 1.0f) ? 1.0f : blend_speed * delta;
        return from + (to-from)*blend;
    }

    // blends from value 1 to value 2
    // throws 'blend_speed' amount of value 2 to value 1
    // and returns the new value of value 1
    public static Vector2 BlendTwoVariables(Vector2 from, Vector2 to, float blend_speed, float delta)
    {
        float blend = (blend_speed * delta >= 1.0f) ? 1.0f : blend_speed * delta;
        return from + (to - from) * blend;
    }

    // blends from value 1 to value 2
    // throws 'blend_speed' amount of value 2 to value 1
    // and returns the new value of value 1
    public static Vector3 BlendTwoVariables(Vector3 from, Vector3 to, float blend_speed, float delta)
    {
        float blend = (blend_speed * delta >= 1.0f) ? 1.0f : blend_speed * delta;
        return from + (to - from) * blend;
    }
}
