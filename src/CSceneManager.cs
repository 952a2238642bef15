/*
 * Plays a demo as a timeline of scenes and composites them to the screen. AddScene and PlayMusic
 * stamp each entry with the demo time accumulated so far, so they must be called in playback
 * order. Update advances the running time and starts the first scene. When the next entry's start
 * time arrives, or the skip input is held, it switches scenes either directly or through the
 * leaving scene's transition, and it quits once the final entry is current. Update also starts
 * scheduled music tracks and keeps a decaying pulse value while music sync is on. Draw renders the
 * current scene, and the next one during a transition, through an optional post-process effect
 * into private targets, enlarged and brightened by the pulse, then composes them onto the target
 * that was bound on entry.
 */
using System;
using System.Collections;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Demo360;

/******************************************************************************
 * CSceneManager                                                              *
 ******************************************************************************/
public class CSceneManager: CObject
{
  #region local constant
  /// <summary>
  /// Pixels added beyond each screen edge when the sync pulse is 1; a pulse of 0.5 gives 40.
  /// </summary>
  private const float SCREEN_EXPAND = 80.0f;
  #endregion

  #region local members
  /// <summary>
  /// One timeline entry: its transition is used when leaving it, its effect while it is shown.
  /// </summary>
  private struct SceneInfo
  {
    public CScene     m_Scene;
    /// <summary>
    /// Sum of all durations added before this entry, e.g. durations 10 and 5 give starts 0, 10 and
    /// 15.
    /// </summary>
    public float      m_fStartTime;
    public String     m_szSceneName;
    public CTransition m_Transition;
    public CPostProcess.EFFECT m_Effect;
  }
  /// <summary>
  /// A track that Update starts once running time reaches m_fTime.
  /// </summary>
  private struct MusicInfo
  {
    public float      m_fTime;
    public String     m_Track;
  }

  /// <summary>
  /// Index of the current entry; m_SceneIdx + 1 is the incoming one.
  /// </summary>
  private int m_SceneIdx;
  private ArrayList m_Scenes;
  /// <summary>
  /// Stays null until the first Update calls SetScene.
  /// </summary>
  private CScene    m_ThisScene;
  /// <summary>
  /// Null while the final entry is current, which makes Update quit the demo.
  /// </summary>
  private CScene    m_NextScene;
  /// <summary>
  /// Non-null only while a transition runs; Update and Draw branch on it.
  /// </summary>
  private CTransition m_Transition;

  /// <summary>
  /// Next track not yet played; tracks start strictly in list order.
  /// </summary>
  private int       m_MusicIdx;
  private ArrayList m_MusicTracks;

  /// <summary>
  /// Static and read through DemoTime and RunningTime, so constructing another manager resets them
  /// for everyone.
  /// </summary>
  private static float m_fTotalDemoTime;
  private static float m_fTotalRunningTime;

  private bool  m_bMusicSync;
  private float m_fMusicSyncValue;
  private float m_fBassTimer;
  private float m_fHihatTimer;

  /// <summary>
  /// Screen-sized images of the finished current and incoming scene, handed to the transition or
  /// copied to screen.
  /// </summary>
  private RenderTarget2D m_SceneTexture;
  private RenderTarget2D m_NextSceneTexture;
  #endregion

  #region public members
  /// <summary>
  /// Zeroed at the start of each Update and Draw respectively.
  /// </summary>
  public static int m_NumScenesRunning;
  public static int m_NumScenesRendering;
  #endregion
 
  /****************************************************************************
  * Constructor                                                               *
  ****************************************************************************/
  public CSceneManager()
  {
    m_SceneIdx = 0;
    m_MusicIdx = 0;
    m_Scenes = new ArrayList();
    m_MusicTracks = new ArrayList();
    m_ThisScene = null;
    m_NextScene = null;
    m_Transition = null;
    m_fTotalDemoTime = 0;
    m_fTotalRunningTime = 0;
    m_bMusicSync = false;
    m_fBassTimer = 0;
    m_fHihatTimer = 0;
    m_fMusicSyncValue = 0;
    // One below the overlay, so the manager draws before it.
    this.DrawOrder = CFramework.Overlay.DrawOrder - 1;

    // create render targets
    m_SceneTexture = new RenderTarget2D(CFramework.GraphicsDevice, CFramework.ScreenWidth,CFramework.ScreenHeight, 1, SurfaceFormat.Color,CFramework.GraphicsDevice.PresentationParameters.MultiSampleType,CFramework.GraphicsDevice.PresentationParameters.MultiSampleQuality); 
	  // Same size and multisampling as the back buffer, one level.
	  m_NextSceneTexture = new RenderTarget2D(CFramework.GraphicsDevice, CFramework.ScreenWidth, CFramework.ScreenHeight, 1, SurfaceFormat.Color,CFramework.GraphicsDevice.PresentationParameters.MultiSampleType,CFramework.GraphicsDevice.PresentationParameters.MultiSampleQuality); 
  }

  /****************************************************************************
  * AddScene                                                                  *
  ****************************************************************************/
  public void AddScene(CScene scene, float duration, CTransition transition, CPostProcess.EFFECT effect,String scene_name = "")
  {
    SceneInfo info = new SceneInfo();
    info.m_Scene = scene;
    info.m_szSceneName = scene_name;
    info.m_fStartTime = m_fTotalDemoTime;
    info.m_Transition = transition;
    info.m_Effect = effect;
    
    // A duration of -2 pushes later starts 10000000 seconds ahead, so only the skip input
    // advances; -1 adds nothing, so the next entry starts at the same time.
    m_Scenes.Add(info);

    // handle indefinate durations
    if (duration == -2) m_fTotalDemoTime += 10000000;
    else if (duration != -1) m_fTotalDemoTime += duration;
  }

  /****************************************************************************
  * PlayMusic                                                                 *
  ****************************************************************************/
  public void PlayMusic(String track)
  {
    MusicInfo info = new MusicInfo();
    // The track starts when the next entry added after this call begins.
    info.m_fTime = m_fTotalDemoTime;
    info.m_Track = track;

    m_MusicTracks.Add(info);
  }

  #region update and draw
  /****************************************************************************
  * Update                                                                    *
  ****************************************************************************/
  public override void Update(float elapsed_time)
  {
    SceneInfo current_scene;
    SceneInfo next_scene;

    m_NumScenesRunning = 0;
    if (m_Scenes.Count > 0)
    {
      #region update current scene and check if it is time to start transition
      // Time only advances while entries exist.
      m_fTotalRunningTime += elapsed_time;

      if (m_ThisScene == null)
      {
        // Lazily starts the first entry on the first Update.
        this.SetScene(0,true);
      }

      base.Update(elapsed_time);

      if (m_Transition != null)
      {
        // True means finished; the incoming scene was already started when the transition began,
        // so SetScene is told not to start it again.
        if (m_Transition.Update(elapsed_time))
        {
          // transition has finished
          m_ThisScene.Stop();
          m_Transition.Stop();
          m_Transition = null;
          this.SetScene(m_SceneIdx + 1,false);
        }
      }
      else
      if (m_NextScene != null)
      {
        // m_NextScene being non-null guarantees entry m_SceneIdx + 1 exists.
        current_scene = (SceneInfo)m_Scenes[m_SceneIdx];
        next_scene    = (SceneInfo)m_Scenes[m_SceneIdx + 1];

        // The keys are polled every frame, so holding N or Y keeps skipping.
        if ((m_fTotalRunningTime >= next_scene.m_fStartTime) || (Keyboard.GetState().IsKeyDown(Keys.N)) || (GamePad.GetState(PlayerIndex.One).Buttons.Y == ButtonState.Pressed))
        {
          // Snaps running time to the next start, e.g. 12.3 becomes 20 on a skip, keeping later
          // scenes and music on schedule.
          m_fTotalRunningTime += next_scene.m_fStartTime - m_fTotalRunningTime;

          if (current_scene.m_Transition != null)
          {
            #region transition effect
            m_NextScene.Start();
            // When both entries share one scene object it stays enabled and visible.
            if (m_ThisScene != m_NextScene)
            {
              m_ThisScene.Enabled = false;
              m_ThisScene.Visible = false;
            }
            // The transition comes from the entry being left.
            m_Transition = current_scene.m_Transition;
            m_Transition.Start();
            #endregion
          }
          else
          {
            #region simple scene switch
            m_ThisScene.Stop();
            this.SetScene(m_SceneIdx + 1, true);
            #endregion
          }
        }
      }
      else
      {
        // if we don't do this, nextscene will never be set on last scene
        // so quit demo
        CFramework.Instance.QuitDemo();
      }
      #endregion
    }

    #region play later scheduled music tracks
    // Only one track can start per Update.
    if (m_MusicIdx != m_MusicTracks.Count)
    {
      MusicInfo music_info = (MusicInfo)m_MusicTracks[m_MusicIdx];

      if (m_fTotalRunningTime >= music_info.m_fTime)
      {
        CFramework.PlayMusic(music_info.m_Track);
        ++m_MusicIdx;
      }
    }
    #endregion

    #region calc musicsync value
    // setup sync value
    if ((m_bMusicSync) && (!(ActiveScene is CStarwarsScene)) && (!(ActiveScene is CGreetingsScene)))
    {
      // Timers run only with sync on and outside the two scene types excluded above.
      m_fBassTimer += elapsed_time;
      m_fHihatTimer += elapsed_time;

      // Every 4 seconds (60/15) the pulse jumps to 1.
      if (m_fBassTimer > 60.0f / 15.0f)     // 60 seconds / BPM
      {
        m_fBassTimer = 0;
        m_fMusicSyncValue = 1.0f;
      }
      // Every second the pulse is raised to at least 0.5, never lowering a bass pulse.
      if (m_fHihatTimer > 60.0f / 60.0f)     // 60 seconds / BPM
      {
        m_fHihatTimer = 0;

        if (m_fMusicSyncValue < 0.5f)
        {
          m_fMusicSyncValue = 0.5f;
        }
      }
    }
    else
    {
      m_fMusicSyncValue = 0;
    }
    // Eases the pulse toward 0 each frame, so each beat fades out.
    m_fMusicSyncValue = CMath.BlendTwoVariables(m_fMusicSyncValue, 0.0f, 1.0f, elapsed_time);
    #endregion
  }

  /****************************************************************************
  * Draw                                                                      *
  ****************************************************************************/
  public override void Draw(GameTime gameTime)
  {
    m_NumScenesRendering = 0;

    base.Draw(gameTime);

    // expand the scene quad by the music sync value
    float fExpand = SCREEN_EXPAND * m_fMusicSyncValue;
    // With fExpand 40, ul is (-40,-40) and lr is (ScreenWidth+80, ScreenHeight+80).
    Vector2 ul = new Vector2(-fExpand,-fExpand);
    Vector2 lr = new Vector2(CFramework.ScreenWidth + 2 * fExpand, CFramework.ScreenHeight + 2* fExpand);

    // set brightness
    CGfxHelper.Brightness = 0.40f * m_fMusicSyncValue;

    // get current scene render target
    RenderTarget2D backup_rt = CFramework.GraphicsDevice.GetRenderTarget(0) as RenderTarget2D;

    // disable alpha blending
    CFramework.GraphicsDevice.RenderState.AlphaBlendEnable = false;

    #region render scene
    // current scene
    if (CFramework.SceneManager.Effect != CPostProcess.EFFECT.MAX_EFFECTS)
    {
      // MAX_EFFECTS means no effect; otherwise the enlarged scene passes through the post-process
      // stage, and its result is copied into m_SceneTexture at plain screen size.
      CFramework.PostProcess.BeginRenderStage(CPostProcess.RenderStage.COLOR);
      CGfxHelper.DrawQuad(m_ThisScene.RenderTarget.GetTexture(), ul, lr, Color.White);
      CFramework.PostProcess.EndRenderStage();

      // apply postprocesses
      CFramework.PostProcess.Begin();
      CFramework.PostProcess.Render(CFramework.SceneManager.Effect);
      CFramework.PostProcess.End();

      // set render target
      CFramework.GraphicsDevice.SetRenderTarget(0, m_SceneTexture);

      // draw
      CGfxHelper.DrawQuad(CFramework.PostProcess.ReadTarget.GetTexture(), Vector2.Zero, new Vector2(CFramework.ScreenWidth, CFramework.ScreenHeight), Color.White);
      // resolve render target
      CFramework.GraphicsDevice.ResolveRenderTarget(0);
    }
    else
    {
      // set render target
      CFramework.GraphicsDevice.SetRenderTarget(0, m_SceneTexture);
      // Without an effect, the enlarged quad is drawn straight into the cleared target.
      CFramework.GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.Black, 1.0f, 0);

      CGfxHelper.DrawQuad(m_ThisScene.RenderTarget.GetTexture(), ul, lr, Color.White);

      // Resolving makes GetTexture return this frame's image.
      CFramework.GraphicsDevice.ResolveRenderTarget(0);
    }

    // next scene (if transitioning)
    CFramework.GraphicsDevice.SetRenderTarget(0, backup_rt);

    // The incoming scene is rendered only during a transition; NextEffect reads entry m_SceneIdx +
    // 1, which exists then.
    if (m_Transition != null)
    {
      if (CFramework.SceneManager.NextEffect != CPostProcess.EFFECT.MAX_EFFECTS)
      {
        CFramework.PostProcess.BeginRenderStage(CPostProcess.RenderStage.COLOR);
        CGfxHelper.DrawQuad(m_NextScene.RenderTarget.GetTexture(), ul, lr, Color.White);
        CFramework.PostProcess.EndRenderStage();

        // apply postprocesses
        CFramework.PostProcess.Begin();
        CFramework.PostProcess.Render(CFramework.SceneManager.NextEffect);
        CFramework.PostProcess.End();

        // set render target
        CFramework.GraphicsDevice.SetRenderTarget(0, m_NextSceneTexture);

        // draw
        CGfxHelper.DrawQuad(CFramework.PostProcess.ReadTarget.GetTexture(), Vector2.Zero, new Vector2(CFramework.ScreenWidth, CFramework.ScreenHeight), Color.White);
        // resolve render target
        CFramework.GraphicsDevice.ResolveRenderTarget(0);
      }
      else
      {
        // set render target
        CFramework.GraphicsDevice.SetRenderTarget(0, m_NextSceneTexture);
        CFramework.GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.Black, 1.0f, 0);

        CGfxHelper.DrawQuad(m_NextScene.RenderTarget.GetTexture(), ul, lr, Color.White);

        CFramework.GraphicsDevice.ResolveRenderTarget(0);
      }
    }
    #endregion

    #region compose scene
    // reset effect parameters
    CGfxHelper.Brightness = 0;
    // Composition goes back to the target bound when Draw began.
    CFramework.GraphicsDevice.SetRenderTarget(0, backup_rt);

    // enable alpha blending and clear
    CFramework.GraphicsDevice.RenderState.AlphaBlendEnable = true;
    // Cleared to white before the transition blends both images.
    CFramework.GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.White, 1.0f, 0);

    // The transition decides how the two textures are mixed.
    if (m_Transition != null)
    {
      // composite transition
      m_Transition.Render(m_SceneTexture, m_NextSceneTexture);
    }
    else
    {
      // With no transition the finished scene texture is copied opaquely at screen size.
      CFramework.GraphicsDevice.RenderState.AlphaBlendEnable = false;
      CGfxHelper.DrawQuad(m_SceneTexture.GetTexture(), Vector2.Zero, new Vector2(CFramework.ScreenWidth, CFramework.ScreenHeight), Color.White);
    }
    #endregion
  }
  #endregion

  #region private helper functions
  /****************************************************************************
  * SetScene                                                                  *
  ****************************************************************************/
  private void SetScene(int scene_idx,bool start_scene)
  {
    // Quits when the list is empty or scene_idx runs past the end.
    if (m_Scenes.Count > 0)
    {
      if (scene_idx < m_Scenes.Count)
      {
        m_SceneIdx = scene_idx;

        // set current scene
        SceneInfo scene_info = (SceneInfo)m_Scenes[m_SceneIdx];
        m_ThisScene = scene_info.m_Scene;
        // start_scene is false after a transition because that scene was started when it began.
        if (start_scene) m_ThisScene.Start();
    
        // set next scene (if any)
        if (m_SceneIdx + 1 < m_Scenes.Count)
        {
          scene_info = (SceneInfo)m_Scenes[m_SceneIdx + 1];
          m_NextScene = scene_info.m_Scene;
        }
        else
        {
          // Marks the final entry as current; the next Update then quits.
          m_NextScene = null;
        }
      }
      else CFramework.Instance.QuitDemo();
    }
    else CFramework.Instance.QuitDemo();
  }
  #endregion
 
  #region properties
  public bool IsTransitioning()
  {
    if (m_Transition != null) return true;
    else return false;
  }

  public CScene ActiveScene
  {
    get      { return m_ThisScene; }
  }
  public CScene NextActiveScene
  {
    get      { return m_NextScene; }
  }
  public String SceneName
  {
    get
    {
      // During a transition the incoming entry's name is reported.
      if (this.IsTransitioning())
      {
        SceneInfo info = (SceneInfo)m_Scenes[m_SceneIdx + 1];
        return info.m_szSceneName;
      }
      else
      {
        SceneInfo info = (SceneInfo)m_Scenes[m_SceneIdx];
        return info.m_szSceneName;
      }
    }
  }

  public CPostProcess.EFFECT Effect
  {
    get
    {
      // Valid only after the first Update has set an index.
      SceneInfo info = (SceneInfo)m_Scenes[m_SceneIdx];
      return info.m_Effect;
    }
  }

  public CPostProcess.EFFECT NextEffect
  {
    get
    {
      // On the final entry m_SceneIdx + 1 is past the end and the ArrayList indexer throws.
      SceneInfo info = (SceneInfo)m_Scenes[m_SceneIdx + 1];
      return info.m_Effect;
    }
  }

  /// <summary>
  /// Total scheduled length, growing with each AddScene.
  /// </summary>
  public static float DemoTime
  {
    get { return m_fTotalDemoTime; }
  }
  public static float RunningTime
  {
    get { return m_fTotalRunningTime; }
  }

  /// <summary>
  /// Write-only; Update clears the pulse while this is off.
  /// </summary>
  public bool MusicSync
  {
    set { m_bMusicSync = value; }
  }

  public float MusicSyncValue
  {
    get { return m_fMusicSyncValue; }
  }
  #endregion
}
