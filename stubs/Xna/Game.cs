// Stand-in for the Microsoft XNA Framework 1.0: game loop, game time, components, services and the device manager.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Snapshot of the game clock handed to Update and Draw.
    /// </summary>
    public class GameTime
    {
        private TimeSpan m_TotalGameTime;
        private TimeSpan m_ElapsedGameTime;

        public GameTime(TimeSpan totalGameTime, TimeSpan elapsedGameTime) { m_TotalGameTime = totalGameTime; m_ElapsedGameTime = elapsedGameTime; }

        public TimeSpan TotalGameTime { get { return m_TotalGameTime; } }
        public TimeSpan ElapsedGameTime { get { return m_ElapsedGameTime; } }
    }

    /// <summary>
    /// The window of a game (only its client size).
    /// </summary>
    public class GameWindow
    {
        private Rectangle m_ClientBounds;

        internal GameWindow(Rectangle clientBounds) { m_ClientBounds = clientBounds; }

        public Rectangle ClientBounds { get { return m_ClientBounds; } }
    }

    /// <summary>
    /// Service registry of a game (type to provider object).
    /// </summary>
    public class GameServiceContainer : IServiceProvider
    {
        private Dictionary<Type, object> m_Services = new Dictionary<Type, object>();

        public void AddService(Type type, object provider) { m_Services.Add(type, provider); }
        public object GetService(Type type) { object provider; return m_Services.TryGetValue(type, out provider) ? provider : null; }
    }

    /// <summary>
    /// Gives access to the graphics device of a game.
    /// </summary>
    public interface IGraphicsDeviceService
    {
        GraphicsDevice GraphicsDevice { get; }
    }

    /// <summary>
    /// Creates and configures the game's graphics device; registers itself as IGraphicsDeviceService.
    /// The device is created by Game.Run/Tick before Initialize, with the preferred back buffer size.
    /// </summary>
    public class GraphicsDeviceManager : IGraphicsDeviceService
    {
        private GraphicsDevice m_Device;

        public GraphicsDeviceManager(Game game)
        {
            PreferredBackBufferWidth = 800;
            PreferredBackBufferHeight = 600;
            game.Services.AddService(typeof(IGraphicsDeviceService), this);
            game.m_GraphicsManager = this;
        }

        public GraphicsDevice GraphicsDevice { get { return m_Device; } }
        public bool IsFullScreen { get; set; }
        public int PreferredBackBufferWidth { get; set; }
        public int PreferredBackBufferHeight { get; set; }

        /// <summary>Resizes the back buffer of an existing device to the preferred size.</summary>
        public void ApplyChanges() { if (m_Device != null) m_Device.SetBackBufferSize(PreferredBackBufferWidth, PreferredBackBufferHeight); }

        internal void CreateDevice() { m_Device = new GraphicsDevice(PreferredBackBufferWidth, PreferredBackBufferHeight); }
    }

    /// <summary>
    /// Updateable part of a game, registered in Game.Components.
    /// </summary>
    public class GameComponent : IDisposable
    {
        private Game m_Game;
        private bool m_bEnabled = true;
        private int m_iUpdateOrder;
        internal bool m_bInitialized;

        public GameComponent(Game game) { m_Game = game; }

        public Game Game { get { return m_Game; } }
        public bool Enabled { get { return m_bEnabled; } set { m_bEnabled = value; } }
        public int UpdateOrder { get { return m_iUpdateOrder; } set { m_iUpdateOrder = value; } }

        public virtual void Initialize() { }
        public virtual void Update(GameTime gameTime) { }

        /// <summary>Calls Dispose(true), which removes the component from Game.Components.</summary>
        public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
        protected virtual void Dispose(bool disposing) { if (disposing && m_Game != null) m_Game.Components.Remove(this); }
    }

    /// <summary>
    /// Component that is also drawn, with graphics content loaded by the game.
    /// </summary>
    public class DrawableGameComponent : GameComponent
    {
        private bool m_bVisible = true;
        private int m_iDrawOrder;

        public DrawableGameComponent(Game game) : base(game) { }

        public bool Visible { get { return m_bVisible; } set { m_bVisible = value; } }
        public int DrawOrder { get { return m_iDrawOrder; } set { m_iDrawOrder = value; } }

        public virtual void Draw(GameTime gameTime) { }
        protected virtual void LoadGraphicsContent(bool loadAllContent) { }
        protected virtual void UnloadGraphicsContent(bool unloadAllContent) { }

        internal void LoadGraphicsContentFromGame() { LoadGraphicsContent(true); }
    }

    /// <summary>
    /// The components of a game (thread-safe: finalizers remove components too).
    /// </summary>
    public class GameComponentCollection
    {
        private List<GameComponent> m_Components = new List<GameComponent>();

        public int Count { get { lock (m_Components) return m_Components.Count; } }
        public void Add(GameComponent component) { lock (m_Components) m_Components.Add(component); }
        public bool Remove(GameComponent component) { lock (m_Components) return m_Components.Remove(component); }

        internal bool Contains(GameComponent component) { lock (m_Components) return m_Components.Contains(component); }
        internal GameComponent[] Snapshot() { lock (m_Components) return m_Components.ToArray(); }
    }

    /// <summary>
    /// The game: creates the device, initialises, then runs Update/Draw at a fixed 1/60 s step until Exit.
    /// Tick() runs a single frame so that tests can step the game without real time passing.
    /// </summary>
    public class Game
    {
        private static readonly TimeSpan s_FrameStep = TimeSpan.FromTicks(166667);

        private GameServiceContainer m_Services = new GameServiceContainer();
        private GameComponentCollection m_Components = new GameComponentCollection();
        private bool m_bInitialized;
        private bool m_bExitRequested;
        private TimeSpan m_TotalGameTime;
        internal GraphicsDeviceManager m_GraphicsManager;

        public Game() { IsFixedTimeStep = true; }

        public GameServiceContainer Services { get { return m_Services; } }
        public GameComponentCollection Components { get { return m_Components; } }
        public bool IsFixedTimeStep { get; set; }
        /// <summary>True once Exit() has been called.</summary>
        public bool ExitRequested { get { return m_bExitRequested; } }

        /// <summary>Reads terminal keys, ticks in real time until Exit(), then unloads graphics content.</summary>
        public void Run()
        {
            Keyboard.StartTerminalReader();
            Stopwatch clock = Stopwatch.StartNew();
            TimeSpan next = TimeSpan.Zero;
            while (!m_bExitRequested)
            {
                Tick();
                if (IsFixedTimeStep)
                {
                    next += s_FrameStep;
                    TimeSpan wait = next - clock.Elapsed;
                    if (wait > TimeSpan.Zero) Thread.Sleep(wait);
                    else if (wait < TimeSpan.FromSeconds(-0.5)) next = clock.Elapsed;
                }
            }
            UnloadGraphicsContent(true);
        }

        /// <summary>Runs one frame of 1/60 s (Update then Draw); the first call creates the device and initialises.</summary>
        public void Tick()
        {
            if (!m_bInitialized)
            {
                m_bInitialized = true;
                if (m_GraphicsManager != null) m_GraphicsManager.CreateDevice();
                Initialize();
                LoadGraphicsContent(true);
            }
            Keyboard.LatchFrame();
            m_TotalGameTime += s_FrameStep;
            GameTime time = new GameTime(m_TotalGameTime, s_FrameStep);
            Update(time);
            Draw(time);
            Keyboard.ReleaseFrame();
        }

        public void Exit() { m_bExitRequested = true; }

        /// <summary>Initialises the components and loads their graphics content.</summary>
        protected virtual void Initialize() { foreach (GameComponent component in m_Components.Snapshot()) InitializeComponent(component); }
        protected virtual void LoadGraphicsContent(bool loadAllContent) { }
        protected virtual void UnloadGraphicsContent(bool unloadAllContent) { }

        /// <summary>Updates the enabled components in UpdateOrder (ties in insertion order).</summary>
        protected virtual void Update(GameTime gameTime)
        {
            foreach (GameComponent component in m_Components.Snapshot().OrderBy(c => c.UpdateOrder))
            {
                if (!m_Components.Contains(component)) continue;
                InitializeComponent(component);
                if (component.Enabled) component.Update(gameTime);
            }
        }

        /// <summary>Draws the visible drawable components in DrawOrder (ties in insertion order).</summary>
        protected virtual void Draw(GameTime gameTime)
        {
            foreach (DrawableGameComponent component in m_Components.Snapshot().OfType<DrawableGameComponent>().OrderBy(c => c.DrawOrder))
            {
                if (!m_Components.Contains(component)) continue;
                InitializeComponent(component);
                if (component.Visible) component.Draw(gameTime);
            }
        }

        private static void InitializeComponent(GameComponent component)
        {
            if (component.m_bInitialized) return;
            component.m_bInitialized = true;
            component.Initialize();
            DrawableGameComponent drawable = component as DrawableGameComponent;
            if (drawable != null) drawable.LoadGraphicsContentFromGame();
        }
    }
}
