/*
 * The game class that sets up the demo and drives it each frame. The constructor picks a 1280x720
 * or 1024x768 mode from the user settings. Initialize loads the audio banks when audio is enabled,
 * creates the post-process, overlay and scene manager, and queues the whole running order of
 * scenes with their lengths, transitions, post effects, captions and music names. When FixedUpdate
 * is set, Update and Draw hand the shared CObject.m_bRendered flag back and forth so their main
 * work alternates; Update also counts frames per second and cross-fades music, raising the new
 * track while it lowers and finally stops the old one. Most state is static and reached through
 * static properties, with Instance set by the last constructed CFramework.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Demo360
{
    /// <summary>
    /// Main demo framwork 
    /// </summary>
    public class CFramework : Game
    {
        /// <summary>
        /// Set in the constructor and returned by Instance.
        /// </summary>
        static private CFramework m_Instance;
        static private COverlay m_Overlay;
        static private GraphicsDeviceManager m_Graphics;
        /// <summary>
        /// The audio engine and banks are created only when CUserSettings.Audio is on; Update,
        /// PlayMusic and StopMusic use them only under that same setting.
        /// </summary>
        static public WaveBank m_WaveBank;
        static public SoundBank m_SoundBank;
        static public AudioEngine m_AudioEngine;
        /// <summary>
        /// These hold the current and the fading-out cue with their names. StopMusic moves the
        /// current pair into the old pair, and Update stops the old cue and drops it once its
        /// volume falls below 0.
        /// </summary>
        static private Cue m_MusicTrack;
        static private Cue m_OldMusicTrack;
        static private string m_MusicTrackName;
        static private string m_OldMusicTrackName;
        static private CSceneManager m_SceneManager;
        static private Random m_Random;
        static private CPostProcess m_PostProcess;
        static private GameTime m_GameTime;
        /// <summary>
        /// This flag is set while C is held, so one press toggles m_bShowCameraInfo only once.
        /// </summary>
        private bool m_bCameraKeyDown;
        private bool m_bShowCameraInfo;
        /// <summary>
        /// Seconds and frames counted since the last frame-rate sample; once a second has passed,
        /// the frame count becomes m_iFPS.
        /// </summary>
        private float m_fElapsed;
        private int m_iFrames;
        private int m_iFPS;

        /// <summary>
        /// This is the volume change per millisecond of game time: 0.0005 x 1000 ms is 0.5 per
        /// second, so a fade from 0 to 1, or from 1 to 0, takes about 2 seconds.
        /// </summary>
        static private float MUSIC_FADE_SPEED = 0.0005f;
        static float m_fMusicVolume = 0;
        static float m_fOldMusicVolume = 0;
        /// <summary>
        /// This stays null until the first screenshot, which creates the folder and sets the path
        /// once.
        /// </summary>
        static string m_ScreenshotPath = null;
        /// <summary>
        /// A running index that gives each screenshot file a distinct, increasing number.
        /// </summary>
        static int m_ScreenshotNum = 0;

        public CFramework()
        {
            m_Instance = this;
            m_Random = new Random();

            m_Graphics = new GraphicsDeviceManager(this);
            if (CUserSettings.WideScreen)
            {
                CGfxHelper.InitGraphicsMode(1280, 720, false);
            }
            else
            {
                CGfxHelper.InitGraphicsMode(1024, 768, false);
            }

            // With a fixed time step, XNA may call Update more than once before a Draw when frames
            // fall behind; the m_bRendered checks in Update and Draw pair them when FixedUpdate is
            // set.
            IsFixedTimeStep = true;

            m_fMusicVolume = 0.0f;
            m_fOldMusicVolume = 0.0f;
        }
        ~CFramework()
        {
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();

            CGfxHelper.Init();

            m_MusicTrackName = "";

            // The audio engine, wave bank and sound bank files are loaded only when audio is
            // enabled.
            if (CUserSettings.Audio)
            {
                m_AudioEngine = new AudioEngine("Media\\Sounds\\demo.xgs");
                m_WaveBank = new WaveBank(m_AudioEngine, "Media\\Sounds\\Wave Bank.xwb");
                m_SoundBank = new SoundBank(m_AudioEngine, "Media\\Sounds\\Sound Bank.xsb");
            }

            m_PostProcess = new CPostProcess();

            m_Overlay = new COverlay();
            m_Overlay.Visible = true;

            m_SceneManager = new CSceneManager();

            // Each transition and scene is created once, and the same instance is passed to
            // several AddScene entries; logo3DScene, for example, is queued many times.
            CTransition cube = new CCubeTransition(2.0f);
            CTransition blurfade = new CBlurFadeTransition(1.0f);
            CTransition crossfadelong = new CCrossFadeTransition(2.0f);
            CTransition crossfade = new CCrossFadeTransition(1.0f);
            CTransition crossfadeshort = new CCrossFadeTransition(0.5f);
            CTransition noise = new CNoiseTransition();
            CTransition tile = new CTileTransition();
            CTransition plasma = new CPlasmaTransition(4.0f);

            CScene roto = new RotoScene();
            CScene vinescroller = new CVineScene();
            CScene tunnelScene = new CTunnelScene();
            CScene zoomscroller = new CZoomTextScene();
            CScene ringsScene = new CDummyParticlesScene();
            CScene jellyScene = new CJellyCubeScene();
            CScene chessboardScene = new CChessboardScene();
            CScene lankyScene = new CSmurfScene();
            CScene bugsScene = new CBugsScene();
            CScene leafLogo = new CLeafLogoScene();
            CScene startupLogo = new CLogoScene();
            CScene demoIntro = new CDotLogoScene();
            CScene abstractScene = new CMetaBallsScene();
            CScene dotballScene = new CDotBallScene();
            CScene dragonballScene = new CDragonBallScene();
            CScene glenzScene = new CGlenzScene();
            CScene deformScene = new CTestScene();
            CScene plasmaScene = new CPlasmaTORRIVANScene();
            CScene amigaReset = new CAmigaReset();
            CScene greetingsScene = new CGreetingsScene();
            CScene logo3DScene = new C3DLogoScene();
            CScene starwarsScene = new CStarwarsScene();

            m_SceneManager.PlayMusic("start");
            // Each entry passes a scene, a length, a transition or null, a post-process effect,
            // and for some entries a caption string, and the entries are added in running order.
            m_SceneManager.AddScene(demoIntro, 14, crossfade, CPostProcess.EFFECT.MAX_EFFECTS);
            m_SceneManager.AddScene(leafLogo, 3.5f, plasma, CPostProcess.EFFECT.MAX_EFFECTS);
            m_SceneManager.AddScene(startupLogo, 7.5f, plasma, CPostProcess.EFFECT.MAX_EFFECTS);
            m_SceneManager.AddScene(zoomscroller, 35.5f, crossfade, CPostProcess.EFFECT.MAX_EFFECTS);

            m_SceneManager.PlayMusic("newskool");
            m_SceneManager.AddScene(vinescroller, 6.5f, null, CPostProcess.EFFECT.MAX_EFFECTS);
            m_SceneManager.AddScene(vinescroller, 0.5f, crossfadeshort, CPostProcess.EFFECT.COLOR_RADIALBLUR);
            m_SceneManager.AddScene(vinescroller, 7, crossfade, CPostProcess.EFFECT.MAX_EFFECTS);

            m_SceneManager.AddScene(logo3DScene, 2, crossfade, CPostProcess.EFFECT.MAX_EFFECTS);

            m_SceneManager.AddScene(vinescroller, 7, crossfade, CPostProcess.EFFECT.MAX_EFFECTS);
            m_SceneManager.AddScene(lankyScene, 25, crossfadeshort, CPostProcess.EFFECT.COLOR_MONOCHROME_GREEN);
            m_SceneManager.AddScene(logo3DScene, 2, crossfade, CPostProcess.EFFECT.COLOR_RADIALBLUR);
            m_SceneManager.AddScene(abstractScene, 19, crossfadeshort, CPostProcess.EFFECT.MAX_EFFECTS);
            m_SceneManager.AddScene(lankyScene, 11, crossfadeshort, CPostProcess.EFFECT.COLOR_RADIALBLUR);
            m_SceneManager.AddScene(vinescroller, 18, crossfadeshort, CPostProcess.EFFECT.COLOR_MONOCHROME);

            m_SceneManager.AddScene(logo3DScene, 2, crossfade, CPostProcess.EFFECT.COLOR_RADIALBLUR);
            m_SceneManager.AddScene(vinescroller, 14, noise, CPostProcess.EFFECT.MAX_EFFECTS);
            m_SceneManager.AddScene(bugsScene, 9, null, CPostProcess.EFFECT.MAX_EFFECTS);
            m_SceneManager.AddScene(amigaReset, 7, null, CPostProcess.EFFECT.MAX_EFFECTS);

            m_SceneManager.PlayMusic("oldskool");

            m_SceneManager.AddScene(logo3DScene, 1, crossfade, CPostProcess.EFFECT.COLOR_RADIALBLUR);
            m_SceneManager.AddScene(roto, 8, crossfade, CPostProcess.EFFECT.MAX_EFFECTS, "WE DEFINE OLDSCHOOL");
            m_SceneManager.AddScene(roto, 9, crossfade, CPostProcess.EFFECT.COLOR_RADIALBLUR, "LETS GET BLURRY");

            m_SceneManager.AddScene(logo3DScene, 1, crossfade, CPostProcess.EFFECT.COLOR_RADIALBLUR);
            m_SceneManager.AddScene(deformScene, 5, crossfade, CPostProcess.EFFECT.COLOR_RADIALBLUR, "WHO SAID THAT WE NEED A SINUS SCROLLER ...");
            m_SceneManager.AddScene(deformScene, 8, crossfade, CPostProcess.EFFECT.MAX_EFFECTS, "OF COURSE SEEN BEFORE ON AMIGA");
            m_SceneManager.AddScene(deformScene, 1, crossfade, CPostProcess.EFFECT.COLOR_RADIALBLUR);

            m_SceneManager.AddScene(logo3DScene, 1, crossfade, CPostProcess.EFFECT.COLOR_RADIALBLUR);
            m_SceneManager.AddScene(ringsScene, 10, crossfade, CPostProcess.EFFECT.COLOR_RADIALBLUR, "RINGS OF FIRE");

            m_SceneManager.AddScene(logo3DScene, 1, crossfade, CPostProcess.EFFECT.COLOR_RADIALBLUR);
            m_SceneManager.AddScene(ringsScene, 10, crossfade, CPostProcess.EFFECT.MAX_EFFECTS);

            m_SceneManager.AddScene(logo3DScene, 1, crossfade, CPostProcess.EFFECT.COLOR_RADIALBLUR);
            m_SceneManager.AddScene(glenzScene, 12, crossfade, CPostProcess.EFFECT.COLOR_RADIALBLUR, "YOU REMEMBER THESE ... ");

            m_SceneManager.AddScene(logo3DScene, 1, crossfade, CPostProcess.EFFECT.COLOR_RADIALBLUR);
            m_SceneManager.AddScene(tunnelScene, 10, crossfade, CPostProcess.EFFECT.COLOR_RADIALBLUR, "INFLUENCED  BY SANITY SILENTS AND ANARCHY ...");

            m_SceneManager.AddScene(logo3DScene, 1, crossfade, CPostProcess.EFFECT.COLOR_RADIALBLUR);
            m_SceneManager.AddScene(dragonballScene, 10, crossfade, CPostProcess.EFFECT.MAX_EFFECTS, "DRAGONBALLS ... ");

            m_SceneManager.AddScene(logo3DScene, 1, crossfade, CPostProcess.EFFECT.COLOR_RADIALBLUR);
            m_SceneManager.AddScene(plasmaScene, 10, crossfadelong, CPostProcess.EFFECT.COLOR_LED, "CLASSICAL BUT NEEDED");

            m_SceneManager.AddScene(logo3DScene, 1, crossfade, CPostProcess.EFFECT.COLOR_RADIALBLUR);
            m_SceneManager.AddScene(jellyScene, 10, tile, CPostProcess.EFFECT.MAX_EFFECTS, "JELLY");

            m_SceneManager.AddScene(logo3DScene, 1, crossfade, CPostProcess.EFFECT.COLOR_RADIALBLUR);

            m_SceneManager.PlayMusic("giana");

            m_SceneManager.AddScene(greetingsScene, 30, crossfade, CPostProcess.EFFECT.MAX_EFFECTS);
            m_SceneManager.AddScene(starwarsScene, 40, crossfade, CPostProcess.EFFECT.MAX_EFFECTS);
            m_SceneManager.AddScene(greetingsScene, 50, crossfade, CPostProcess.EFFECT.MAX_EFFECTS);
            m_SceneManager.AddScene(greetingsScene, 0, null, CPostProcess.EFFECT.MAX_EFFECTS);
        }

        protected override void LoadGraphicsContent(bool loadAllContent)
        {
        }

        /// <summary>
        /// Stops the current music cue if it is playing; with audio disabled there is no cue to
        /// stop.
        /// </summary>
        protected override void UnloadGraphicsContent(bool unloadAllContent)
        {
            if (CUserSettings.Audio)
            {
                // m_MusicTrack is null after StopMusic until PlayMusic runs again.
                if ( m_MusicTrack != null && m_MusicTrack.IsPlaying )
                {
                    m_MusicTrack.Stop(AudioStopOptions.AsAuthored);
                }
            }
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        private bool m_bTimeKeyDown = false;
        /// <summary>
        /// CSceneManager.RunningTime at the last press of T; each new press prints the time passed
        /// since then. For example, presses at 10.5 and 14.0 print 3.5.
        /// </summary>
        private float m_fLastTotalTime = 0;
        protected override void Update(GameTime gameTime)
        {
            // Stored for the static GameTime property, so other code can read the latest timing
            // without being passed it.
            m_GameTime = gameTime;

            // With FixedUpdate set, this block runs only after a Draw has set m_bRendered, and it
            // clears the flag at its end, so the next run waits for another Draw. Without
            // FixedUpdate it runs on every call.
            if (!CUserSettings.FixedUpdate || CObject.m_bRendered)
            {
                // Allows the game to exit
                base.Update(gameTime);

                if (CUserSettings.Audio)
                {
                    // The audio engine is updated once per run of this block so it can process its
                    // queued sound work.
                    m_AudioEngine.Update();
                }

                // Escape on the keyboard, or Back on player one's gamepad, ends the demo through
                // Exit.
                KeyboardState K = Keyboard.GetState( );
                if ( K.IsKeyDown( Keys.Escape ) ||
                   GamePad.GetState( PlayerIndex.One ).Buttons.Back == ButtonState.Pressed )
                {
                    QuitDemo( );
                }
                CObject.m_bRendered = false;
            }

            // The T handling uses the same debounce as the C key, so holding T prints the time
            // only once until T is released.
            if (!m_bTimeKeyDown)
            {
                KeyboardState K = Keyboard.GetState();
                if (K.IsKeyDown(Keys.T))
                {
                    m_bTimeKeyDown = true;
                    Console.WriteLine(CSceneManager.RunningTime - m_fLastTotalTime);
                    m_fLastTotalTime = CSceneManager.RunningTime;
                }
            }
            else
            {
                KeyboardState K = Keyboard.GetState();
                if (K.IsKeyUp(Keys.T))
                    m_bTimeKeyDown = false;
            }

            // When at least 1 second has built up, the frame count is stored and both counters
            // reset; any time past 1 second is dropped.
            m_fElapsed += (float)gameTime.ElapsedGameTime.TotalSeconds;
            ++m_iFrames;

            if (m_fElapsed >= 1)
            {
                m_iFPS = m_iFrames;
                m_iFrames = 0;
                m_fElapsed = 0.0f;
            }

            if (CUserSettings.Audio)
            {
                // For example, a frame of 16.67 ms adds about 0.0083, and the volume is clamped at
                // 1.
                m_fMusicVolume += MUSIC_FADE_SPEED * (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                if (m_fMusicVolume > 1)
                {
                    m_fMusicVolume = 1;
                }
                // The track name is passed as the audio category whose volume changes.
                SetMusicVolume(m_MusicTrackName, m_fMusicVolume);

                // The old track fades down at the same rate; once its volume goes below 0, its cue
                // is stopped at once and cleared, otherwise its category follows the lowered
                // volume.
                m_fOldMusicVolume -= MUSIC_FADE_SPEED * (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                if (m_fOldMusicVolume < 0)
                {
                    m_fOldMusicVolume = 0;
                    if (m_OldMusicTrack != null)
                    {
                        m_OldMusicTrack.Stop( AudioStopOptions.Immediate );
                        m_OldMusicTrack = null;
                    }
                }
                else
                {
                    SetMusicVolume(m_OldMusicTrackName, m_fOldMusicVolume);
                }
            }
        }

        public void QuitDemo()
        {
            Exit();
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            // This is Draw's side of the handshake: with FixedUpdate set, it draws only after
            // Update has cleared m_bRendered, then sets the flag.
            if (!CUserSettings.FixedUpdate || !CObject.m_bRendered)
            {
                base.Draw(gameTime);

                CGfxHelper.Render();

                // The screenshot is taken after base.Draw and CGfxHelper.Render in the same call.
                if (CUserSettings.TakeScreenshot)
                {
                    TakeScreenshot();
                }
                CObject.m_bRendered = true;
            }

            // C toggles the camera readout, using the same press-and-release debounce as T.
            if (!m_bCameraKeyDown)
            {
                KeyboardState K = Keyboard.GetState();
                if (K.IsKeyDown(Keys.C))
                {
                    m_bCameraKeyDown = true;
                    m_bShowCameraInfo = !m_bShowCameraInfo;
                }
            }
            else
            {
                KeyboardState K = Keyboard.GetState();
                if (K.IsKeyUp(Keys.C))
                    m_bCameraKeyDown = false;
            }

            // Each line is printed twice: in black offset 2 pixels right and down, then in white,
            // which gives a drop shadow.
            if (m_bShowCameraInfo)
            {
                // The readout is skipped when no camera is active.
                CCamera cam = CCamera.GetActiveCamera();
                if (cam != null)
                {
                    string ipos = "" + cam.Position;
                    string irot = "" + cam.Rotation;
                    string ifocus = "" + cam.Focus;
                    CGfxHelper.LargeFont.Print(new Vector2(18, 32), ipos, Color.Black);
                    CGfxHelper.LargeFont.Print(new Vector2(16, 30), ipos, Color.White);
                    CGfxHelper.LargeFont.Print(new Vector2(18, 54), irot, Color.Black);
                    CGfxHelper.LargeFont.Print(new Vector2(16, 52), irot, Color.White);
                    CGfxHelper.LargeFont.Print(new Vector2(18, 76), ifocus, Color.Black);
                    CGfxHelper.LargeFont.Print(new Vector2(16, 74), ifocus, Color.White);
                }
            }

            // These run on every Draw call, outside the FixedUpdate check. They draw a 20-pixel
            // strip across the top: in CDotLogoScene's color during that scene, not at all during
            // CAmigaReset, and white otherwise.
            if (SceneManager.ActiveScene is CDotLogoScene) {
                CGfxHelper.DrawQuad(Vector2.Zero, new Vector2(ScreenWidth, 20), CDotLogoScene.GetColor());
            }
            else if (SceneManager.ActiveScene is CAmigaReset )
            {
            }
            else
            {
                CGfxHelper.DrawQuad(Vector2.Zero, new Vector2(ScreenWidth, 20), Color.White );
            }
        }

        /// <summary>
        /// Resolves the back buffer into a texture of ScreenWidth x ScreenHeight and saves it as a
        /// BMP, then disposes it. The "00000" format pads the number to five digits, so number 42
        /// is saved as screenshot00042.bmp.
        /// </summary>
        static public void TakeScreenshot()
        {
            // The folder is made on first use; the images are numbered in the order drawn.
            if (m_ScreenshotPath == null)
            {
                m_ScreenshotPath = "Screenshots";
                System.IO.Directory.CreateDirectory(m_ScreenshotPath);
            }
            ResolveTexture2D screenshot = new ResolveTexture2D(GraphicsDevice, ScreenWidth, ScreenHeight, 1, SurfaceFormat.Color);
            GraphicsDevice.ResolveBackBuffer(screenshot);
            screenshot.Save(System.IO.Path.Combine(m_ScreenshotPath, "screenshot" + m_ScreenshotNum.ToString("00000") + ".bmp"), ImageFileFormat.Bmp);
            screenshot.Dispose();
            ++m_ScreenshotNum;
        }
        /// <summary>
        /// This forwards to Console.WriteLine with composite formatting, so placeholders such as
        /// {0} in message take their values from args.
        /// </summary>
        static public void Log(string message, params object[] args)
        {
            Console.WriteLine(message, args);
        }

        /// <summary>
        /// Singleton based instance
        /// </summary>
        static public CFramework Instance
        {
            get { return m_Instance; }
        }

        /// <summary>
        /// Play music track
        /// </summary>
        /// <param name="track">Track to play</param>
        static public void PlayMusic(string track)
        {
            if (CUserSettings.Audio)
            {
                StopMusic();
                m_fMusicVolume = 0;

                m_MusicTrack = m_SoundBank.GetCue( track );
                m_MusicTrack.Play();
            }
            m_MusicTrackName = track;
        }

        /// <summary>
        /// Stop currently played music track
        /// </summary>
        static public void StopMusic()
        {
            if (CUserSettings.Audio)
            {
                if (m_MusicTrack != null)
                {
                    m_OldMusicTrack = m_MusicTrack;
                    m_OldMusicTrackName = m_MusicTrackName;
                    m_fOldMusicVolume = m_fMusicVolume;
                    m_MusicTrack = null;
                }
            }
        }

        /// <summary>
        /// The name is used as an audio engine category. A null or empty name, or "giana", is
        /// skipped, so that track's category is never changed here. Each change is also written to
        /// the console, which happens on every Update while audio is enabled.
        /// </summary>
        static public void SetMusicVolume( string category, float volume)
        {
            if (category != null && category.Length > 0 && category != "giana")
            {
                AudioCategory cat = m_AudioEngine.GetCategory(category);
                cat.SetVolume(volume);

                Console.WriteLine("Setting volume " + category + " to " + volume);
            }
        }

        /// <summary>
        /// Game specific graphic device manager
        /// </summary>
        static public GraphicsDeviceManager Graphics
        {
            get { return m_Graphics; }
        }

        /// <summary>
        /// Global shortcut to graphic device used for cross platform drawing
        /// </summary>
        static public GraphicsDevice GraphicsDevice
        {
            get { return m_Graphics.GraphicsDevice; }
        }

        /// <summary>
        /// Post process shader manager
        /// </summary>
        static public CPostProcess PostProcess
        {
            get { return m_PostProcess; }
        }

        /// <summary>
        /// Our global random helper
        /// </summary>
        static public Random Random
        {
            get { return m_Random; }
        }

        /// <summary>
        /// Our global overlay helper used for drawing dots and sprites
        /// </summary>
        static public COverlay Overlay
        {
            get { return m_Overlay; }
        }

        /// <summary>
        /// Our global scene manager
        /// </summary>
        static public CSceneManager SceneManager
        {
            get { return m_SceneManager; }
        }

        /// <summary>
        /// Shortcut to get screen width
        /// </summary>
        static public int ScreenWidth
        {
            // Both screen sizes are read from the device manager's preferred back buffer size.
            get { return m_Graphics.PreferredBackBufferWidth; }
        }
        /// <summary>
        /// Shortcut to get screen height
        /// </summary>
        static public int ScreenHeight
        {
            get { return m_Graphics.PreferredBackBufferHeight; }
        }

        /// <summary>
        /// The GameTime last passed to Update, or null before the first Update.
        /// </summary>
        static public GameTime GameTime
        {
            get { return m_GameTime; }
        }
        static public string MusicTrackName
        {
            get { return m_MusicTrackName; }
        }
    }
}
