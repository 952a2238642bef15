/*
 * Loads a level from an XML file and runs it as one drawable game component. Loading clears all
 * state, then builds backgrounds, music, screen options, tile maps, goodies, object definitions,
 * object instances, input bindings and the scroll text in a fixed order. Each frame, held keys and
 * pad buttons become named Control calls on every object instance, after which instances, physics,
 * audio and the component list update in turn. Drawing goes into a render target when one exists,
 * with components drawn before instances and the text overlays last. A static instance and a
 * static sprite batch are shared by whichever game was constructed last.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Xml;
using System.Xml.XPath;
using MercuryParticleEngine;
using MercuryParticleEngine.Emitters;
using Demo360;

namespace DataDrivenGameFW
{
    public class C2DGame : CObject
    {
        /// <summary>
        /// This is set in the constructor and cleared in Dispose and the finaliser, but only by
        /// the game it still holds; a newer game keeps it.
        /// </summary>
        private static C2DGame m_Instance;
        /// <summary>
        /// Components in update and draw order, filled through AddObject; after a load the sprite
        /// cache is always first, so it updates and draws before everything the level adds.
        /// </summary>
        private ArrayList m_Objects;

        /// <summary>
        /// Polls player one's pad; Update refreshes it once per frame before any gamepad binding is
        /// tested.
        /// </summary>
        GamePadHelper gamePadHelper;

        /// <summary>
        /// Maps a held key to a function type and name that Update invokes on every object
        /// instance.
        /// </summary>
        struct KeyBinding
        {
            public Keys key;
            public ObjectDefinition.FunctionType type;
            public string name;

            public KeyBinding(Keys key, ObjectDefinition.FunctionType type, string name)
            {
                this.key = key;
                this.type = type;
                this.name = name;
            }
        }

        /// <summary>
        /// Pad counterpart of KeyBinding, tested through the helper's isPressed rather than the
        /// keyboard state.
        /// </summary>
        struct GamePadBinding
        {
            public GamePadKeys button;
            public ObjectDefinition.FunctionType type;
            public string name;

            public GamePadBinding(GamePadKeys button, ObjectDefinition.FunctionType type, string name)
            {
                this.button = button;
                this.type = type;
                this.name = name;
            }
        }

        /// <summary>
        /// Both lists are emptied and refilled with the same fixed entries on every load.
        /// </summary>
        private List<KeyBinding> keyBindings = new List<KeyBinding>();
        private List<GamePadBinding> gamepadBindings = new List<GamePadBinding>();

        /// <summary>
        /// Cleared on each load and updated once per frame, after the object instances.
        /// </summary>
        public Physics Physics = new Physics();
        /// <summary>
        /// Keyed by each definition's TypeName, so a level with two Object elements of the same
        /// TypeName makes Dictionary.Add throw ArgumentException during loading.
        /// </summary>
        public Dictionary<string, ObjectDefinition> objectDefinitions = new Dictionary<string, ObjectDefinition>();
        public List<ObjectInstance> objectInstances = new List<ObjectInstance>(); // Actual those consists of type and instance

        /// <summary>
        /// Filled only while CUserSettings.Audio is on; with audio off it stays empty after a load.
        /// </summary>
        public Dictionary<string, MusicEffect> MusicEffects = new Dictionary<string, MusicEffect>();

        public Dictionary<string, Goody> GoodiesDefinition = new Dictionary<string, Goody>();

        /// <summary>
        /// The first font draws score, lives and the message; the scroller font is created anew on
        /// every load.
        /// </summary>
        private XNAExtras.BitmapFont font;
        private XNAExtras.BitmapFont fontScroller;

        /// <summary>
        /// Unlike score, which SetupGameOptions sets back to 0, this is not reset by loading a
        /// level.
        /// </summary>
        public int lifes = 3;

        /// <summary>
        /// Drawn for one frame and then emptied by DrawCurrentMessage, so it has to be set again
        /// every frame to stay on screen.
        /// </summary>
        public string currentMessage = "";

        /// <summary>
        /// Turns per-poll key states into edge events. For states false, true, true, false,
        /// WasPressed is true only on the second call and WasReleased only on the fourth.
        /// </summary>
        private class DebouncedKey
        {
            //Has it been pressed?
            private bool wasPressed;
            //Has it been released (but not yet pressed again?)
            private bool wasReleased;
            //What was its state in the last update?
            private bool previousState;

            public void SetPressed(bool state)
            {
                if (state == true && previousState == false)
                {
                    //Check to see if it has been pressed for the first time.
                    //This happens when the current state is true (pressed)
                    //and it previous state is false (not pressed)
                    wasPressed = true;
                }
                else
                    wasPressed = false;

                //Check to see if it has been released, this happens when
                //the buttons current state is false (not pressed)
                //and the previous state is true (pressed)
                if (state == false && previousState == true)
                    wasReleased = true;
                else
                    wasReleased = false;

                //Record the current state for next update
                previousState = state;
            }
            /// <summary>
            /// Reports the state given in the latest SetPressed call, not an edge.
            /// </summary>
            public bool IsPressed { get { return previousState; } }
            public bool WasPressed { get { return wasPressed; } }
            public bool WasReleased { get { return wasReleased; } }
        }

        public string GameFile;
        /// <summary>
        /// Set only when PlayLevel gets an empty name; the F6 key cycles through it only while it
        /// is non-null.
        /// </summary>
        private string[] gameFiles = null;
        public SpriteCache spriteCache;
        /// <summary>
        /// Static, so a newly constructed game replaces the batch every other game draws with.
        /// </summary>
        public static SpriteBatch gameSpriteBatch;
        /// <summary>
        /// Non-null after any load, because SetupGameOptions creates one each time; from then on
        /// Draw renders into it.
        /// </summary>
        public RenderTarget2D m_RenderTarget = null;

        /// <summary>
        /// Each entry is polled on every UpdateDebugStuff call; reading a key that was never added
        /// throws KeyNotFoundException.
        /// </summary>
        private Dictionary<Keys, DebouncedKey> debugKeys = new Dictionary<Keys, DebouncedKey>();

        public Vector2 ScreenDimensions;

        public int score = 0;

        private bool isDisposed;

        /// <summary>
        /// Set by PlayLevel when loading is deferred; the next Update runs LoadGame instead of a
        /// normal update, and LoadGame clears it only after every step has succeeded.
        /// </summary>
        private bool shouldBeReloaded = false;

        #region ParticleSystem
        /// <summary>
        /// Created only by SetupParticlesSystem, which is why Dispose checks it for null.
        /// </summary>
        MercuryParticleEngine.ParticleSystem _system;
        LineEmitter _snow;
        LineEmitter _scroller, _scroller2;
        #endregion

        /// <summary>
        /// Needs CFramework.GraphicsDevice to exist already, since the shared sprite batch is
        /// created on it. No level is loaded here; PlayLevel starts one.
        /// </summary>
        public C2DGame()
        {
            m_Instance = this;

            isDisposed = false;
            m_Objects = new ArrayList();

            spriteCache = new SpriteCache();

            gamePadHelper = new GamePadHelper(PlayerIndex.One);

            // load fonts
            font = new XNAExtras.BitmapFont("Content/Data/fontsAmiga.xml");

            //Setup debug key debouncers 
            debugKeys.Add(Keys.F1, new DebouncedKey());
            debugKeys.Add(Keys.F5, new DebouncedKey());
            debugKeys.Add(Keys.F4, new DebouncedKey());
            debugKeys.Add(Keys.F6, new DebouncedKey());

            gameSpriteBatch = new SpriteBatch(CFramework.GraphicsDevice);

            if (CUserSettings.Audio)
            {
                AudioManager.Init(CFramework.m_AudioEngine, CFramework.m_WaveBank, CFramework.m_SoundBank);
            }
        }

        /// <summary>
        /// An empty or null name scans ./Content/XML for *.xml files and takes the first one
        /// Directory.GetFiles returns; finding none throws. With now false, loading waits for the
        /// next Update call.
        /// </summary>
        public void PlayLevel(string gameFile, bool now)
        {
            // Check if level was loaded from xml, otherwise load up the first one found in the folder
            if ( String.IsNullOrEmpty(gameFile) ) {
                gameFiles = System.IO.Directory.GetFiles("./Content/XML", "*.xml");
                if (gameFiles.Length < 1)
                    throw new ArgumentNullException("Can't find any games to load");
                GameFile = gameFiles[0];
            }
            else
            {
                GameFile = gameFile;
            }

            if (now)
                LoadGame();
            else
                shouldBeReloaded = true;
        }

        ~C2DGame()
        {
            // The instance and the sprite batch are shared: a newer game has its own in them.
            if (m_Instance == this)
            {
                m_Instance = null;
                gameSpriteBatch.Dispose();
            }
        }

        /// <summary>
        /// Detaches from the framework and stops updating and drawing, then disposes every
        /// component before emptying the list.
        /// </summary>
        public void Dispose()
        {
            CFramework.Instance.Components.Remove(this);
            base.Enabled = false;
            base.Visible = false;

            foreach (NamedDrawableGameComponent obj in m_Objects)
            {
                obj.Dispose();
            }
            // Removes from the last index down, so no RemoveAt shifts the entries still to be
            // removed.
            for (int i = m_Objects.Count - 1; i >= 0; i--)
            {
                m_Objects.RemoveAt(i);
            }

            // just in case.. (unless a newer game has put its own batch in its place)
            if (m_Instance == this)
                gameSpriteBatch.Dispose();

            spriteCache.Dispose();

            if ( _system != null )
                _system.Dispose();

            // Clearing the static instance makes C2DGame.Instance return null after disposal,
            // unless a newer game has become the instance.
            if (m_Instance == this)
                m_Instance = null;
            isDisposed = true;
            // Keeps the finaliser from running again over shared statics that were already handled
            // here.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Setup Particles System
        /// </summary>
        private void SetupParticlesSystem()
        {
            // Snow building emitter
            _system = new MercuryParticleEngine.ParticleSystem();
            _snow = new LineEmitter(_system, 800, 800, 90);
            _snow.Position = new Vector2(400f, 510f);
            _snow.Normal = Vector2.UnitX;
            _snow.ParticleLifespan = 15000; // How long particles will live (ms)
            _snow.ParticleSpeed = 40.0f;     // In which range the speed will be taken from
            _snow.ParticleSpeedRange = 50.0f;    // In which range the speed will be taken from
            _snow.ParticleColor = Color.Azure;
            _snow.ApplyModifier(new MercuryParticleEngine.Modifiers.SineForceModifier(1.0f, 20f, Vector2.UnitY));
            _snow.ApplyModifier(new MercuryParticleEngine.Modifiers.RandomScaleModifier(0.01f, 0.15f));
            _snow.ApplyController(new MercuryParticleEngine.Controllers.TimedTriggerController(20)); // 20ms per particle ~ 50 particles per second
            _snow.ApplyModifier(new MercuryParticleEngine.Modifiers.OpacityModifier(1.0f,0.0f)); // Creates particles fading away at the end of their lives

            _scroller = new LineEmitter(_system, 800, 50, 90);
            _scroller.Position = new Vector2(900, 520);
            _scroller.Normal = -Vector2.UnitX;
            _scroller.ParticleLifespan = 9000;
            _scroller.ParticleSpeed = 100.0f;     // In which range the speed will be taken from
            _scroller.ParticleSpeedRange = 1.0f;    // In which range the speed will be taken from
            _scroller.ApplyModifier(new MercuryParticleEngine.Modifiers.ColorModifier(Color.DarkBlue, Color.PowderBlue, 0.6f, Color.Crimson));
            _scroller.ApplyModifier(new MercuryParticleEngine.Modifiers.SineForceModifier(10, 280f, Vector2.UnitY));
            _scroller.ApplyModifier(new MercuryParticleEngine.Modifiers.RandomScaleModifier(0.05f, 0.6f));
            _scroller.ApplyController(new MercuryParticleEngine.Controllers.TimedTriggerController(10)); // 10ms per particle ~ 100 particles per second
            _scroller.ApplyModifier(new MercuryParticleEngine.Modifiers.OpacityModifier(0.6f, 1.0f));

            _scroller2 = new LineEmitter(_system, 400, 50, 90);
            _scroller2.Position = new Vector2(0, 530);
            _scroller2.Normal = Vector2.UnitX;
            _scroller2.ParticleLifespan = 6000;
            _scroller2.ParticleSpeed = 150.0f;     // In which range the speed will be taken from
            _scroller2.ParticleSpeedRange = 20.0f;    // In which range the speed will be taken from
            _scroller2.ApplyModifier(new MercuryParticleEngine.Modifiers.ColorModifier(Color.Crimson, Color.PowderBlue, 0.4f, Color.DarkBlue));
            _scroller2.ApplyModifier(new MercuryParticleEngine.Modifiers.SineForceModifier(5, 50, Vector2.UnitY));
            _scroller2.ApplyModifier(new MercuryParticleEngine.Modifiers.RandomScaleModifier(0.05f, 0.3f));
            _scroller2.ApplyController(new MercuryParticleEngine.Controllers.TimedTriggerController(20)); // 20ms per particle ~ 50 particles per second
            _scroller2.ApplyModifier(new MercuryParticleEngine.Modifiers.OpacityModifier(0.3f, 1.0f));

            AddObject(_system);
        }

        /// <summary>
        /// One frame of play. Held keys are read with IsKeyDown and not debounced, so a binding
        /// fires on every frame its key stays down. When a reload is pending, the frame only loads
        /// and nothing else updates.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            if (!shouldBeReloaded)
            {

                KeyboardState keyboardState = Keyboard.GetState();
                bool moved = false;

                gamePadHelper.Update();

                foreach (KeyBinding keyBinding in keyBindings)
                {
                    if (keyboardState.IsKeyDown(keyBinding.key))
                    {
                        // Counts as movement even if no instance exists to receive the call.
                        moved = true;
                        foreach (ObjectInstance objectInstance in objectInstances)
                        {
                            objectInstance.InvokeFunction(keyBinding.type, keyBinding.name, gameTime);
                        }
                    }
                }

                // Only the keyboard decides this, so on a frame where only the pad is used every
                // instance gets both Idle and the pad's function.
                if (!moved)
                {
                    foreach (ObjectInstance objectInstance in objectInstances)
                    {
                        objectInstance.InvokeFunction(ObjectDefinition.FunctionType.Control, "Idle", gameTime);
                    }
                }

                // Pad bindings run whether or not a key was held, after the keyboard and Idle
                // calls.
                foreach (GamePadBinding binding in gamepadBindings)
                {
                    if (gamePadHelper.isPressed(binding.button))
                    {
                        foreach (ObjectInstance objectInstance in objectInstances)
                        {
                            objectInstance.InvokeFunction(binding.type, binding.name, gameTime);
                        }
                    }
                }

                // Instances update after all input calls for the frame, and physics runs after
                // them.
                foreach (ObjectInstance objectInstance in objectInstances)
                {
                    objectInstance.Update(gameTime);
                }

                this.Physics.Update(gameTime);

                if (CUserSettings.Audio)
                {
                    AudioManager.Update();
                }

                // Components update last, in the order AddObject added them.
                foreach (NamedDrawableGameComponent obj in m_Objects)
                {
                    obj.Update(gameTime);
                }

            }
            else
                LoadGame();
        }

        /// <summary>
        /// Feeds every debug key's current state to its debouncer, so each action runs once per
        /// press rather than every frame the key is held.
        /// </summary>
        private void UpdateDebugStuff()
        {
            //Get the current state of the keyboard.
            KeyboardState keyboardState = Keyboard.GetState();

            //Update debug keyboard stuff
            foreach (KeyValuePair<Keys, DebouncedKey> keyStatus in debugKeys)
            {
                keyStatus.Value.SetPressed(keyboardState.IsKeyDown(keyStatus.Key));
            }

            //Update for debugging: F5 reloads the game, F6 next game, F4 reload sprites
            if (debugKeys[Keys.F5].WasPressed)
            {
                LoadGame();
            }
            if (debugKeys[Keys.F6].WasPressed)
            {
                // For files [a, b, c] with c current, the index goes 2, then 3, then wraps to 0,
                // so a loads. A name missing from the array gives IndexOf -1, which becomes 0 and
                // loads the first file.
                if (gameFiles != null)
                {
                    // Load the next in line if exists, from the ./Content/XML/ folder
                    int gameFileIndex = Array.IndexOf(gameFiles, GameFile);
                    gameFileIndex++;
                    if (gameFileIndex >= gameFiles.Length)
                        gameFileIndex = 0;
                    GameFile = gameFiles[gameFileIndex];
                }
                LoadGame();
            }
            if (debugKeys[Keys.F4].WasPressed)
            {
                spriteCache.ReloadSprites();
            }
     
        }
        
        /// <summary>
        /// Clears the back buffer, then, when a render target exists, saves target 0, switches to
        /// the game's target and clears it white. All sprite-batch drawing shares one Begin/End
        /// pair, components first and instances after, so instances appear over backgrounds and
        /// tile maps.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            CFramework.GraphicsDevice.Clear(Color.Black);

            RenderTarget prevRenderTarget = null;
            if (m_RenderTarget != null) {
                prevRenderTarget = CFramework.GraphicsDevice.GetRenderTarget(0);
                CFramework.GraphicsDevice.SetRenderTarget(0, m_RenderTarget);
                CFramework.GraphicsDevice.Clear(ClearOptions.Target, Color.White, 1.0f, 0);
            }

            gameSpriteBatch.Begin(SpriteBlendMode.AlphaBlend);

            foreach (NamedDrawableGameComponent obj in m_Objects)
            {
                obj.Draw(gameTime);
            }

            foreach (ObjectInstance objectInstance in objectInstances)
            {
                objectInstance.Draw(gameTime);
            }

            gameSpriteBatch.End();

            // The overlays draw after End, through the fonts' own calls, and still inside the
            // render target.
            DrawScore();
            DrawLifes();
            DrawCurrentMessage();
            fontScroller.DrawScroller(gameTime);

            // Resolves the game's target, then puts back the target that was current before the
            // switch.
            if (m_RenderTarget != null) {
                CFramework.GraphicsDevice.ResolveRenderTarget(0);
                CFramework.GraphicsDevice.SetRenderTarget(0, prevRenderTarget as RenderTarget2D);
            }
        }


        /// <summary>
        /// Centres the message horizontally at mid-height. For an 800-pixel viewport and a message
        /// measuring 200, x = 400 - 100 = 300.
        /// </summary>
        public void DrawCurrentMessage()
        {
            if (currentMessage != "")
            {
                Vector2 pos = new Vector2();
                Viewport viewport;
                viewport = CFramework.GraphicsDevice.Viewport;
                pos.X = viewport.Width / 2 - font.MeasureString(currentMessage) / 2;
                pos.Y = CFramework.GraphicsDevice.Viewport.Height / 2;  
                font.DrawString(pos, Color.Black, 1.0f, currentMessage);
                currentMessage = "";
            }
        }

        /// <summary>
        /// Right-aligns the score with a 10-pixel margin at y 20. For an 800-pixel viewport and
        /// text measuring 150, x = 800 - 150 - 10 = 640.
        /// </summary>
        private void DrawScore()
        {
            string scoreText = string.Format("SCORE {0}", score);
            Vector2 scorePos = new Vector2();
            scorePos.X = CFramework.GraphicsDevice.Viewport.Width - font.MeasureString(scoreText) - 10;
            scorePos.Y = 20;

            font.DrawString(scorePos, Color.Black, 1.0f, scoreText);
        }

        /// <summary>
        /// The lives text sits at a fixed (10, 20) in the top-left corner.
        /// </summary>
        private void DrawLifes()
        {
            string lifesText = string.Format("LIFES {0}", lifes);
            Vector2 lifesPos = new Vector2();
            lifesPos.X = 10;
            lifesPos.Y = 20;

            font.DrawString(lifesPos, Color.Black, 1.0f, lifesText);
        }


        /// <summary>
        /// Starts from empty collections so a reload never mixes levels. The sprite cache goes back
        /// in first so it keeps the first update and draw slot.
        /// </summary>
        private void LoadGame()
        {
            // Clear out everything
            objectDefinitions.Clear();
            objectInstances.Clear();
            m_Objects.Clear();
            keyBindings.Clear();
            gamepadBindings.Clear();
            Physics.Clear();
            MusicEffects.Clear();
            GoodiesDefinition.Clear();
            AddObject(spriteCache);

            // Loads the file named in GameFile, which PlayLevel or the F6 key sets beforehand.
            XmlDocument doc = new XmlDocument();
            doc.Load(GameFile);

            // Backgrounds are added before tile maps, so they draw behind them.
            SetupBackgrounds(doc);

            if (CUserSettings.Audio)
            {
                SetupMusic(doc);
            }

            SetupGameOptions(doc);
            SetupTileMap(doc);

            SetupGoodies(doc);
            // Definitions must come before instances, which look them up by TypeName, and before
            // instance references, which search the components added so far.
            SetupObjectDefinitions(doc);
            SetupObjectInstances(doc);
            SetupKeyBindings(doc);

            SetupGamePadBindings(doc);

            // The HUD font is reset after the level's components are created, and the scroll font
            // then gets its own reset.
            font.Reset(CFramework.GraphicsDevice, CGfxHelper.ContentManager);

            SetupScrollText(doc);

            shouldBeReloaded = false;
        }

        /// <summary>
        /// Reads the Screen element, which must exist, into ScreenDimensions and sets the score
        /// back to 0.
        /// </summary>
        private void SetupGameOptions(XmlDocument doc)
        {
            XmlElement options = (XmlElement)doc.SelectSingleNode("DataDrivenGameFW/Screen");
            ScreenDimensions = Command.ParseVector2(options.GetAttribute("Dimensions"));
            score = 0;
 
            // A new render target is created on every load, sized from the Screen Dimensions
            // attribute. For example, "800,600" gives an 800 by 600 target. The previous load's
            // target is released first.
            if (m_RenderTarget != null)
                m_RenderTarget.Dispose();
            m_RenderTarget = new RenderTarget2D(CFramework.GraphicsDevice, (int)ScreenDimensions.X, (int)ScreenDimensions.Y, 1, SurfaceFormat.Color);
        }

        /// <summary>
        /// Reads the ScrollText element, which must exist, and creates a new scroller font from its
        /// FontDescriptor. It also reads text, direction, optional scale and position.
        /// </summary>
        private void SetupScrollText(XmlDocument doc)
        {
            XmlElement scrollText = (XmlElement)doc.SelectSingleNode("DataDrivenGameFW/ScrollText");
            string value = scrollText.GetAttribute("Value");
            string descriptor = scrollText.GetAttribute("FontDescriptor");
            Vector2 direction = Command.ParseVector2(scrollText.GetAttribute("Direction"));

            // The scale defaults to 2 when the Scale attribute is absent. Its decimal separator is
            // a dot whatever the culture, as in the level's vectors.
            float scale = 2.0f;
            if (scrollText.HasAttribute("Scale"))
            {
                scale = float.Parse(scrollText.GetAttribute("Scale"), System.Globalization.CultureInfo.InvariantCulture);
            }
            Vector2 pos = Command.ParseVector2(scrollText.GetAttribute("Position"));
    
            fontScroller = new XNAExtras.BitmapFont(descriptor);

            fontScroller.SetScroller((int)pos.X, 800, (int)pos.Y, 600, value, scale, direction);
            fontScroller.Reset(CFramework.GraphicsDevice, CGfxHelper.ContentManager);
        }

        /// <summary>
        /// Each Object element becomes a definition, stored by TypeName and also added as a
        /// component, which makes it reachable from GetDrawableComponent.
        /// </summary>
        private void SetupObjectDefinitions(XmlDocument doc)
        {
            XmlNodeList nodeList = doc.SelectNodes("DataDrivenGameFW/Object");
            foreach (XmlElement xmlElement in nodeList)
            {
                ObjectDefinition objectDefinition = new ObjectDefinition(xmlElement);
                objectDefinitions.Add(objectDefinition.TypeName, objectDefinition);
                AddObject(objectDefinition);
            }
        }

        /// <summary>
        /// Each ObjectInstance element creates Count instances of the definition named by TypeName.
        /// When WorldPosition is present it replaces Position, and all three position parameters
        /// get that value. For Position "10,20" and WorldPosition "300,40", all three are (300,40);
        /// without WorldPosition, Position is (10,20) and both world positions are zero.
        /// </summary>
        private void SetupObjectInstances(XmlDocument doc)
        {
            XmlNodeList nodeList = doc.SelectNodes("DataDrivenGameFW/ObjectInstance");
            foreach (XmlElement xmlElement in nodeList)
            {
                string typeName = xmlElement.GetAttribute("TypeName");
                Vector2 pos = Vector2.Zero;
                if (xmlElement.HasAttribute("Position"))
                {
                    pos = Command.ParseVector2(xmlElement.GetAttribute("Position"));
                }

                Vector2 worldPos = Vector2.Zero;
                Vector2 initialWorldPos = Vector2.Zero;
                if (xmlElement.HasAttribute("WorldPosition"))
                {
                    worldPos = Command.ParseVector2(xmlElement.GetAttribute("WorldPosition"));
                    pos = Command.ParseVector2(xmlElement.GetAttribute("WorldPosition"));
                    initialWorldPos = Command.ParseVector2(xmlElement.GetAttribute("WorldPosition"));
                }

                // Only this element's own Object children name the objects it refers to.
                XmlNodeList objectElements = xmlElement.SelectNodes("Object");

                // How many instances of the object should be created
                int count = 1;
                // A Count of 0 or less makes the loop below create no instances.
                if (xmlElement.HasAttribute("Count"))
                {
                    count = int.Parse(xmlElement.GetAttribute("Count"));
                }

                // Optional Name
                string name = null;
                if (xmlElement.HasAttribute("Name"))
                {
                    name = xmlElement.GetAttribute("Name");
                }

                // Every copy gets the same positions, name and reference.
                for (int i = 0; i < count; i++)
                {
                    // A TypeName with no matching Object definition throws KeyNotFoundException
                    // from the dictionary.
                    ObjectInstance objectInstance = new ObjectInstance(objectDefinitions[typeName], objectElements);
                    objectInstances.Add(objectInstance);
                    objectInstance.SetParameter("Position", pos);
                    objectInstance.SetParameter("WorldPosition", worldPos);
                    objectInstance.SetParameter("InitialWorldPosition", initialWorldPos);
                    objectInstance.IsDead = false;
                    if (!String.IsNullOrEmpty(name))
                    {
                        objectInstance.Name = name;
                    }

                    // See if there are references to other objects
                    if ((xmlElement.HasAttribute("RefName")) && (xmlElement.HasAttribute("RefTypeName")))
                    {
                        string refName = xmlElement.GetAttribute("RefName");
                        string refTypeName = xmlElement.GetAttribute("RefTypeName");
                        // Goes through the static Instance, which is this game unless a newer one
                        // has been constructed. Only m_Objects is searched, so the target must be
                        // a component added earlier, not another object instance.
                        NamedDrawableGameComponent reference = Instance.GetDrawableComponent(refTypeName, refName);
                        if (reference != null)
                        {
                            objectInstance.Reference.Add(reference.getName(), reference);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Each Goody element becomes one definition keyed by its name; a repeated name throws
        /// ArgumentException.
        /// </summary>
        private void SetupGoodies(XmlDocument doc)
        {
            XmlNodeList nodeList = doc.SelectNodes("DataDrivenGameFW/Goody");
            foreach (XmlElement xmlElement in nodeList)
            {
                Goody goodyDefinition = new Goody(xmlElement);
                GoodiesDefinition.Add(goodyDefinition.name, goodyDefinition);
            }
        }

        /// <summary>
        /// Backgrounds are added in document order, which is also their draw order.
        /// </summary>
        private void SetupBackgrounds(XmlDocument doc)
        {
            XmlNodeList nodeList = doc.SelectNodes("DataDrivenGameFW/Background");
            foreach (XmlElement xmlElement in nodeList)
            {
                Background background = new Background(xmlElement);
                AddObject(background);
            }
        }

        /// <summary>
        /// Each Music element becomes one effect keyed by its Name; a repeated name throws
        /// ArgumentException.
        /// </summary>
        private void SetupMusic(XmlDocument doc)
        {
            XmlNodeList nodeList = doc.SelectNodes("DataDrivenGameFW/Music");
            foreach (XmlElement xmlElement in nodeList)
            {
                MusicEffect musicEffect = new MusicEffect(xmlElement);
                MusicEffects.Add(musicEffect.Name, musicEffect);
            }
        }

        /// <summary>
        /// Each TileMap element becomes an engine added as a component, drawn after the
        /// backgrounds.
        /// </summary>
        private void SetupTileMap(XmlDocument doc)
        {
            XmlNodeList nodeList = doc.SelectNodes("DataDrivenGameFW/TileMap");
            foreach (XmlElement xmlElement in nodeList)
            {
                TileMapEngine tileMapEngine = new TileMapEngine(xmlElement);
                AddObject(tileMapEngine);
            }
        }

        /// <summary>
        /// Linear search returning the first component whose name matches, or null if none does.
        /// The type argument plays no part in the match.
        /// </summary>
        public NamedDrawableGameComponent GetDrawableComponent(string type, string name)
        {
 
            foreach (NamedDrawableGameComponent component in m_Objects)
            {
                if (component.getName() == name)
                    return component;
            }
            return null;
        }

        /// <summary>
        /// Arrow keys map to Up, Left, Down and Right and LeftControl maps to Fire, the same for
        /// every level.
        /// </summary>
        private void SetupKeyBindings(XmlDocument doc)
        {
            keyBindings.Add(new KeyBinding(Keys.Up, ObjectDefinition.FunctionType.Control, "Up"));
            keyBindings.Add(new KeyBinding(Keys.Left, ObjectDefinition.FunctionType.Control, "Left"));
            keyBindings.Add(new KeyBinding(Keys.Down, ObjectDefinition.FunctionType.Control, "Down"));
            keyBindings.Add(new KeyBinding(Keys.Right, ObjectDefinition.FunctionType.Control, "Right"));
            keyBindings.Add(new KeyBinding(Keys.LeftControl, ObjectDefinition.FunctionType.Control, "Fire"));
        }


        /// <summary>
        /// The pad's directions give the same four names, and the A button gives Fire.
        /// </summary>
        private void SetupGamePadBindings(XmlDocument doc)
        {
            gamepadBindings.Add(new GamePadBinding(GamePadKeys.Up, ObjectDefinition.FunctionType.Control, "Up"));
            gamepadBindings.Add(new GamePadBinding(GamePadKeys.Left, ObjectDefinition.FunctionType.Control, "Left"));
            gamepadBindings.Add(new GamePadBinding(GamePadKeys.Down, ObjectDefinition.FunctionType.Control, "Down"));
            gamepadBindings.Add(new GamePadBinding(GamePadKeys.Right, ObjectDefinition.FunctionType.Control, "Right"));

            gamepadBindings.Add(new GamePadBinding(GamePadKeys.A, ObjectDefinition.FunctionType.Control, "Fire"));
        }

        /// <summary>
        /// Points to the most recently constructed game, or null once that game has been disposed
        /// or finalised.
        /// </summary>
        public static C2DGame Instance
        {
            get { return m_Instance; }
        }

        /// <summary>
        /// Appending sets the component's update and draw position; Initialize then LoadGraphics
        /// run at once, so a component added mid-load is fully ready before the next one.
        /// </summary>
        private void AddObject(NamedDrawableGameComponent obj)
        {
            m_Objects.Add(obj);
            obj.Initialize();
            obj.LoadGraphics(); 
        }
    }
}
