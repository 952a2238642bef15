/*
 * Plays a camera along a spline through a list of knot positions while a second spline sets where
 * the camera looks, and offers an in-game editor for those knots. Update detects key presses
 * through KeyPressed, which compares against the key snapshot taken at the end of the previous
 * Update, so Update must run once per frame for each press to register once. In edit mode the knot
 * lists are changed in place and pushed into both splines every frame, and Draw shows the curves.
 * Otherwise Update samples both splines at a shared parameter running from 0 to 1 until Finished
 * reports true.
 */
using System;
using System.Collections;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Demo360;

public class CCameraPath : CObject
{
	// private members
	ArrayList       m_CameraPath         = new ArrayList();
	ArrayList       m_CameraFocusPath    = new ArrayList();
    
	private	CSpline	m_CameraSpline;
	private	CSpline	m_CameraFocusSpline;
    private bool    m_bEditing;
    private CCamera m_Camera;
    private float   m_fSpeed;
    /// <summary>
    /// Shared parameter for both splines. Playback advances it only while it is in [0, 1).
    /// </summary>
    private float   m_fSplinePosition;
    private int     m_CurrentKnot;
    private Keys[]  m_LastKeys;
	
    public CCameraPath( CCamera camera, float speed, Vector3[] camera_path, Vector3[] focus_path )
    {
        Enabled = false;

        // camera path
        for( int i=0; i < camera_path.Length; i++ )
        {
            m_CameraPath.Add( camera_path[i] );
        }

        // camera focus path
        for( int i=0; i < camera_path.Length; i++ )
        {
            m_CameraFocusPath.Add( focus_path[i] );
        }

        // store camera and speed
        m_Camera = camera;
        m_fSpeed = speed;

        // setup defaults
        m_CurrentKnot = 0;
        m_fSplinePosition = 0.0f;

        // create splines
        m_CameraSpline      = new CSpline( m_CameraPath );
		m_CameraFocusSpline = new CSpline( m_CameraFocusPath );
    }

    public override void Update( GameTime gameTime )
    {
        float elapsed_time = (float)gameTime.ElapsedGameTime.TotalSeconds;

        base.Update( gameTime );

        // handle keyboard input
        if ( KeyPressed( Keys.P ) )
        {
            Editing = !Editing;
        }

        if (KeyPressed(Keys.PageDown))
        {
            // Steps back one knot, clamped at 0, and moves the camera and its focus onto that knot
            // so it can be checked or overwritten.
            m_CurrentKnot --;
            if( m_CurrentKnot < 0 ) 
            {
                m_CurrentKnot = 0;
            }

            m_Camera.Position = (Vector3)m_CameraPath[m_CurrentKnot];
            m_Camera.Focus = (Vector3)m_CameraFocusPath[m_CurrentKnot];
        }
        if (KeyPressed(Keys.PageUp))
        {
            m_CurrentKnot ++;
            // Clamps to the last index: with 5 knots, PageUp on knot 4 gives 5, which is set back
            // to 4.
            if( m_CurrentKnot == m_CameraPath.Count )
            {
                m_CurrentKnot = m_CameraPath.Count-1;
            }
            m_Camera.Position = (Vector3)m_CameraPath[m_CurrentKnot];
            m_Camera.Focus = (Vector3)m_CameraFocusPath[m_CurrentKnot];
        }

        if (KeyPressed(Keys.OemPlus))
        {
            m_fSpeed += 0.01f;
        }
        if (KeyPressed(Keys.OemMinus))
        {
            m_fSpeed -= 0.01f;
        }

        if (KeyPressed(Keys.Space))
        {
            // Overwrites the selected knot with the camera's current pose, keeping position and
            // focus at the same index.
            m_CameraPath[m_CurrentKnot] = m_Camera.Position;
            m_CameraFocusPath[m_CurrentKnot] = m_Camera.Focus;
        }

        if (KeyPressed(Keys.I))
        {
            // Appends the current pose as a new knot and selects it, so a following Space edits
            // this knot.
            m_CameraPath.Add( m_Camera.Position );
            m_CameraFocusPath.Add( m_Camera.Focus );
            m_CurrentKnot = m_CameraPath.Count-1;
        }

        if (KeyPressed(Keys.I))
        {
            Console.Write("---------------------------------------------\n");
            Console.Write("speed = ");
            Console.Write(m_fSpeed);
            Console.Write("\n\n");
            foreach (Vector3 position in m_CameraPath)
            {
                Console.Write("new Vector3( ");
                Console.Write(position.X);
                Console.Write("f, ");
                Console.Write(position.Y);
                Console.Write("f, ");
                Console.Write(position.Z);
                Console.Write("f ),\n");
            }
            Console.Write("\n");
            foreach (Vector3 position in m_CameraFocusPath)
            {
                Console.Write("new Vector3( ");
                Console.Write(position.X);
                Console.Write("f, ");
                Console.Write(position.Y);
                Console.Write("f, ");
                Console.Write(position.Z);
                Console.Write("f ),\n");
            }
            Console.Write("---------------------------------------------\n");
        }

        if( m_bEditing )
        {
            // update camera path splines
            m_CameraSpline.SetKnots( m_CameraPath );
		    m_CameraFocusSpline.SetKnots( m_CameraFocusPath );

            // update camera
            CCamera.ManualControl( m_Camera, 32, 64, elapsed_time );
        }
        else if( ( m_fSplinePosition >= 0.0f ) && ( m_fSplinePosition < 1.0f ) )
        {
		    // Both splines are sampled before advancing, so the last sampled parameter is below 1.
		    // At speed 0.1 with 1/60 s frames, it grows about 0.00167 per frame, which is 10
		    // seconds for a full pass.
		    m_Camera.Position = m_CameraSpline.GetPosition( m_fSplinePosition );
		    m_Camera.Focus = m_CameraFocusSpline.GetPosition( m_fSplinePosition );
            m_fSplinePosition += m_fSpeed * elapsed_time;
        }

        // store pressed keys
        m_LastKeys = Keyboard.GetState().GetPressedKeys();
    }

    public override void Draw(GameTime gameTime)
    {
        base.Draw( gameTime );

        if( m_bEditing )
        {
            // render camera and focus splines
		    m_CameraSpline.Render( Color.BlueViolet );
		    m_CameraFocusSpline.Render( Color.GreenYellow );

            // Draws about 100 lines from the camera spline to the focus spline at matching
            // parameters, step 0.01, showing where the camera looks along the path.
            float end_time = 1.0f;
            float step = end_time / 100.0f;
            float time = 0.0f;

            while (time < end_time)
            {
                Vector3 pos = m_CameraSpline.GetPosition(time);
                Vector3 look = m_CameraFocusSpline.GetPosition(time);
                CGfxHelper.DebugLine(pos, look, Color.HotPink);
                time += step;
            }
        }
    }

    public bool Finished()
    {
        return m_fSplinePosition >= 1.0f;
    }

    // --------------------------
    // PROPERTIES
    // --------------------------

    public bool Editing
    {
        get    { return m_bEditing; }
        set    
        {
            m_bEditing = value;
            if( m_bEditing == true )
            {
                // initialise camera state
               m_CurrentKnot = 0;
               m_Camera.Position = (Vector3)m_CameraPath[m_CurrentKnot];
               m_Camera.Focus    = (Vector3)m_CameraFocusPath[m_CurrentKnot];
            }
			else
			{
				m_fSplinePosition = 0.0f;
			}
        }
    }


    bool KeyPressed(Keys key)
    {
        // A press counts only on the frame the key goes down: the key is down now and absent from
        // the previous snapshot. Before the first snapshot, any held key counts.
        if( Keyboard.GetState().IsKeyDown( key ) )
        {
            if( m_LastKeys == null ) return true;
            for( int i=0; i < m_LastKeys.Length; i++ )
            {
                if( m_LastKeys[i] == key ) return false;
            }
            return true;
        }

        return false;
    }
}
