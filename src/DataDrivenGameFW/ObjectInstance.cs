/*
 * Holds the run-time state of one game object created from an ObjectDefinition. Its parameters are
 * named values copied from the definition, and its properties and scripts read and write them by
 * name. On construction it registers with physics. Each frame Update runs the definition's script
 * functions, checks the screen edges, copies the tile-map scroll into WorldOffset and recurses
 * into child objects kept in list parameters. Draw scrolls any referenced tile map or background
 * by the "Step" parameter, then draws children, other referenced components and its own visuals.
 * Collide tests another object against referenced tile maps and sets that object's blocked flags.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using System.Xml;

namespace DataDrivenGameFW
{
    public class ObjectInstance
    {
        #region Fields
        private ObjectDefinition definition;

        public String Name = "unNamed";
        private ParameterInstanceCollection parameters = new ParameterInstanceCollection();
        public Dictionary<String, ObjectInstance> objectInstances = new Dictionary<string,ObjectInstance>();
        private string previousState = "Live";
        private string updateFunction = "Live";
        /// <summary>
        /// Components this object works with, scanned by Collide, UpdatePosition and Draw. Tile
        /// maps and backgrounds are recognised by their exact runtime type name, so subclasses fall
        /// through to the generic case.
        /// </summary>
        public Dictionary<String, NamedDrawableGameComponent> Reference = new Dictionary<String, NamedDrawableGameComponent>();
        private Visual visual;
        private AnimatedVisual animatedVisual;
        private AudioEffect audioEffect;
        public Boolean IsInitialised;
        /// <summary>
        /// An object starts dead. Update and Draw do nothing beyond the one-time Initialise until
        /// something sets this to false.
        /// </summary>
        public bool IsDead = true;
        /// <summary>
        /// The four side-blocked flags start true. Collide overwrites them for the object it tests.
        /// </summary>
        public bool IsBlockedOnRight = true;
        public bool IsBlockedOnLeft = true;
        public bool IsBlockedOnTop = true;
        public bool IsBlockedOnBottom = true;
        public bool IsBlockedByEndOfWorld = false;
        public bool IsBlockedByStartOfWorld = false;
        public bool IsOverAnObject = false;
        public Goody CurrentGoody = null;
        public bool IsOutOfWorld = false;
        /// <summary>
        /// The four block values are the last results of the tile map's collision checks, stored by
        /// Collide.
        /// </summary>
        public int TopBlock = 0;
        public int BottomBlock = 0;
        public int LeftBlock = 0;
        public int RightBlock = 0;
        #endregion Fields

        #region Constructors
        public ObjectInstance(ObjectDefinition definition, XmlNodeList objectElements)
        {
            // This must be assigned first, because TypeName, which the recursion check below
            // reads, goes through the definition.
            this.definition = definition;

            foreach (Parameter parameter in definition.parameters.Values)
            {
                if(parameter.Value is ObjectArrayDefinition) {
                    ObjectArrayDefinition array = (ObjectArrayDefinition)parameter.Value;
                    // An array parameter of the object's own type would create instances of itself
                    // without end, so it is rejected with ArgumentException.
                    if(array.TypeName == TypeName) {
                        throw new ArgumentException("Cannot have a parameter on an object that is of the same type as the object. This is recursive madness!");
                    }
                }

                ParameterInstance parameterInstance = new ParameterInstance(parameter);
                parameters.Add(parameter.Name, parameterInstance);

                // The match does not look at the parameter's own name. Every child element's Name
                // is looked up among the game's instances, case-insensitively, and later matches
                // overwrite earlier ones. Each Object-typed parameter therefore ends up with the
                // last match found.
                if (parameter.Type == "Object")
                {
                    foreach (XmlElement child in objectElements)
                    {
                        String name = child.GetAttribute("Name");
                        foreach (ObjectInstance instance in C2DGame.Instance.objectInstances)
                        {
                            if (instance.IsNamed(name))
                            {
                                parameterInstance.Value = instance;
                            }
                        }
                    }
                }
            }

            // From here on physics holds a reference to this object, so Destroy is needed to
            // release it.
            C2DGame.Instance.Physics.Register(this);
        }
        #endregion Constructors

        public void Destroy()
        {
            C2DGame.Instance.Physics.Unregister(this);
            parameters.Clear();
        }

        #region Properties

        public string PreviousState
        {
            get { return previousState; }
        }

        public string UpdateFunction
        {
            get 
            { 
                return updateFunction; 
            }
            set
            {
                // The outgoing value is saved first. Assigning the current name again therefore
                // makes PreviousState equal to UpdateFunction.
                previousState = updateFunction;
                updateFunction = value; 
            }
        }

        public ObjectDefinition Definition
        {
            get { return definition; }
        }

        public Vector2 Position
        {
            // A missing parameter yields null, and unboxing null to Vector2 throws
            // NullReferenceException. The other typed properties below behave the same way. Their
            // setters throw ArgumentException instead, through SetParameter.
            get { return (Vector2)GetParameter("Position"); }
            set { SetParameter("Position", value); }
        }

        public float Rotation
        {
            get { return (float)GetParameter("Rotation"); }
            set { SetParameter("Rotation", value); }
        }

        public Vector2 WorldPosition
        {
            get { return (Vector2)GetParameter("WorldPosition"); }
            set { SetParameter("WorldPosition", value); }
        }

        public Vector2 InitialWorldPosition
        {
            get { return (Vector2)GetParameter("InitialWorldPosition"); }
            set { SetParameter("InitialWorldPosition", value); }
        }
        public float Radius
        {
            get {
                if (visual != null)
                {
                    // Half the visual's width is used as the radius, so a 32-pixel-wide visual
                    // gives 16. The static visual wins over the animated one, and 0 is returned
                    // when neither has been picked yet.
                    return visual.Dimensions.X / 2.0f;
                }
                else if (animatedVisual != null)
                {
                    return animatedVisual.Dimensions.X / 2.0f;
                }
                return 0.0f;
                }
        }

        public String TypeName
        {
            get { return definition.TypeName; }
        }
        #endregion Properties

        #region Methods
        public bool IsNamed(String name)
        {
            // Compares without regard to case, so "Player" and "player" match.
            return String.Compare(name, Name, true) == 0;
        }

        public bool IsTypeName(String typeName)
        {
            return String.Compare(typeName, TypeName, true) == 0;
        }

        public bool HasParameter(String name)
        {
            return (parameters.ContainsKey(name));
        }

        public object GetParameter(String name)
        {
            if (parameters.ContainsKey(name))
            {
                return parameters[name].Value;
            }

            return null;
        }

        public void SetParameter(String name, object value)
        {
            if (!parameters.ContainsKey(name))
            {
                // Parameters cannot be added after construction; only names that came from the
                // definition can be set.
                throw new ArgumentException(String.Format("cannot set parameter {0} on object {1}. It does not exist", name, definition.TypeName));
            }

            parameters[name].Value = value;
        }

        public bool HasCollisionMethod()
        {
            return definition.HasCollisionMethod();
        }

        /// <summary>
        /// Collision against every tile map in Reference. Collide updates the blocked flags and
        /// block numbers on source, not on this. For BottomBlock, TopBlock and RightBlock, a result
        /// &gt;= 0 counts as blocked and &gt; 0 also fires the collision handler. For LeftBlock, -2
        /// means the start of the world and only &gt; 0 counts as blocked.
        /// </summary>
        public void Collide(ObjectInstance source, ObjectDefinition.FunctionType type, String key, GameTime gameTime)
        {
            foreach (KeyValuePair<string, NamedDrawableGameComponent> item in Reference)
            {
                NamedDrawableGameComponent component = item.Value;
                Type typeComponent = component.GetType();
                // Only exact TileMapEngine instances take part; other referenced components are
                // ignored here.
                if (typeComponent.FullName == "DataDrivenGameFW.TileMapEngine")
                {
                    TileMapEngine tileMap = (TileMapEngine)component;
                    if(source.TypeName == "Player")
                    {
                        int objectBlockNum = -1;
                        Vector2 hitTile = tileMap.CheckObjectCollision(source.Position, ref objectBlockNum);
                        // Goody pickup applies only to objects of type "Player". The
                        // IsOverAnObject guard keeps this from running again while a pickup is
                        // being handled.
                        if (objectBlockNum > 0 && source.IsOverAnObject == false)
                        {
                            Vector2 offset = new Vector2();
                            foreach (KeyValuePair<String, Goody> entry in C2DGame.Instance.GoodiesDefinition)
                            {
                                Goody goody = entry.Value;
                                if(goody.IsGoody(objectBlockNum))
                                {
                                    // CurrentGoody and IsOverAnObject are set only for the length
                                    // of the handler call, so the collision script can tell it was
                                    // triggered by a goody.
                                    source.CurrentGoody = goody;
                                    source.IsOverAnObject = true;
                                    Vector2 goodyBegin = goody.GetFirstTilePosition(objectBlockNum);
                                    // Removes every tile of the goody's rectangle, starting at its
                                    // first tile. Example: a goody 2 long and 1 high removes
                                    // goodyBegin + (0,0) and goodyBegin + (1,0).
                                    for(int y = 0; y < goody.GetHeight(); y++)
                                    {
                                        for (int x = 0; x < goody.GetLength(); x++)
                                        {
                                            offset.X = x;
                                            offset.Y = y;
                                            tileMap.RemoveObject(source.Position, hitTile, goodyBegin + offset);
                                        }
                                    }
                                    source.IsBlockedOnBottom = false;
                                    source.IsBlockedOnTop = false;
                                    source.InvokeFunction(ObjectDefinition.FunctionType.Collision, key, gameTime, this);
                                    source.IsOverAnObject = false;
                                    source.CurrentGoody = null;
                                }
                            }
                        }
                    }
                    // Vertical checks run only while the world Y lies inside the map. Example: 20
                    // rows of 32-pixel tiles accept 0 to 639.
                    if (source.WorldPosition.Y >= 0 && source.WorldPosition.Y < tileMap.Height * tileMap.TileHeight)
                    {
                        source.BottomBlock = tileMap.CheckBottomCollision(source.Position);
                        // A result of 0 blocks movement without firing the handler; any positive
                        // value blocks and fires it.
                        if (source.BottomBlock >= 0)
                        {
                            source.IsBlockedOnBottom = true;
                            if (source.BottomBlock > 0)
                            {
                                source.InvokeFunction(ObjectDefinition.FunctionType.Collision, key, gameTime, this);
                            }
                        }
                        else
                        {
                            source.IsBlockedOnBottom = false;
                        }

                        source.TopBlock = tileMap.CheckTopCollision(source.Position);
                        if(source.TopBlock >= 0)
                        {
                            source.IsBlockedOnTop = true;
                            if (source.TopBlock > 0)
                            {
                                source.InvokeFunction(ObjectDefinition.FunctionType.Collision, key, gameTime, this);
                            }
                        }
                        else
                        {
                            source.IsBlockedOnTop = false;
                        }
                    }

                    if (source.WorldPosition.X >= 0 && source.WorldPosition.X < tileMap.Width * tileMap.TileWidth)
                    {
                        source.LeftBlock = tileMap.CheckLeftCollision(source.Position);
                        // A result of -2 marks the start of the world and always fires the
                        // handler. Unlike the other three sides, a left result of 0 counts as not
                        // blocked.
                        if(source.LeftBlock == -2)
                        {
                            // This method only ever sets the start- and end-of-world flags to
                            // true; it never clears them.
                            source.IsBlockedByStartOfWorld = true;
                            source.IsBlockedOnLeft = true;
                            source.InvokeFunction(ObjectDefinition.FunctionType.Collision, key, gameTime, this);
                        }
                        else if (source.LeftBlock > 0)
                        {
                            source.IsBlockedOnLeft = true;
                            if (source.LeftBlock > 0)
                            {
                                source.InvokeFunction(ObjectDefinition.FunctionType.Collision, key, gameTime, this);
                            }
                        }
                        else
                        {
                            source.IsBlockedOnLeft = false;
                        }

                        source.RightBlock = tileMap.CheckRightCollision(source.Position);
                        if (source.RightBlock == -2)
                        {
                            source.IsBlockedByEndOfWorld = true;
                            source.IsBlockedOnRight = true;
                            // Several checks can fire in one call. An object blocked below and to
                            // the right with positive tiles has its handler run twice, with the
                            // same key both times.
                            source.InvokeFunction(ObjectDefinition.FunctionType.Collision, key, gameTime, this);
                        }
                        else if (source.RightBlock >= 0)
                        {
                            source.IsBlockedOnRight = true;
                            if (source.RightBlock > 0)
                            {
                                source.InvokeFunction(ObjectDefinition.FunctionType.Collision, key, gameTime, this);
                            }
                        }
                        else
                        {
                            source.IsBlockedOnRight = false;
                        }
                    }

                    if (tileMap.IsOutOfMap(source.Position))
                    {
                        source.InvokeFunction(ObjectDefinition.FunctionType.Collision, key, gameTime, this);
                        // The flag is set after the handler runs, so the handler still sees the
                        // previous value.
                        source.IsOutOfWorld = true;
                    }
                }
            }
            
        }

        public Vector2 GetScreenPosition(Vector2 worldPos, Vector2 worldOffset)
        {
            return Vector2.Zero;
        }

        public void Update(GameTime gameTime)
        {
            if (!IsInitialised)
            {
                // This runs before the IsDead test, so Initialise fires once even for an object
                // that starts dead.
                InvokeFunction(ObjectDefinition.FunctionType.Message, "Initialise", gameTime);
                IsInitialised = true;
            }

            if (IsDead)
            {
                return;
            }

            if (visual == null && definition.Visuals.Count > 0)
            {
                // A static visual is picked on the first live update and then kept; SetVisual
                // changes it.
                visual = definition.Visuals["Live"];
            }

            if (animatedVisual == null
                && definition.AnimatedVisuals.Count > 0)
            {
                // "Default" is preferred over "Live". If neither exists, nothing is picked and the
                // lookup is tried again on the next update.
                if (definition.AnimatedVisuals.ContainsKey("Default"))
                {
                    animatedVisual = definition.AnimatedVisuals["Default"];
                }
                else if (definition.AnimatedVisuals.ContainsKey("Live"))
                {
                    animatedVisual = definition.AnimatedVisuals["Live"];
                }

            }

            if (animatedVisual != null)
            {
                // The animation is advanced before the script runs, so the script sees this
                // frame's animation state.
                definition.Update(gameTime, animatedVisual, Vector2.Zero);
            }
            // The script function named by UpdateFunction runs before the screen-edge check, so
            // the check uses the position the script just set.
            InvokeFunction(ObjectDefinition.FunctionType.Update, UpdateFunction, gameTime);

            UpdateScreenCollision(gameTime);
            
            UpdatePosition(gameTime);
            UpdateChildrenObjectInstances(gameTime);
        }

        private void UpdateChildrenObjectInstances(GameTime gameTime)
        {
            foreach (ParameterInstance parameterInstance in parameters.Values)
            {
                // Only parameters holding a List<ObjectInstance> are treated as children; each
                // child is updated in full, including its own children.
                if (parameterInstance.Value is List<ObjectInstance>)
                {
                    List<ObjectInstance> array = (List<ObjectInstance>)parameterInstance.Value;

                    foreach (ObjectInstance objectInstance in array)
                    {
                        objectInstance.Update(gameTime);
                    }
                }

            }
        }

        private void UpdateScreenCollision(GameTime gameTime)
        {
            // Position is in screen pixels and is compared with the viewport. A value exactly on
            // an edge, such as 0 or Width, does not count as outside.
            Vector2 pos = (Vector2)GetParameter("Position");

            //check collision
            if (pos.X < 0)
            {
                // Each edge fires its own key and then the generic "Screen" key. Example: (-5,
                // 700) on a 600-high viewport fires ScreenLeft, Screen, ScreenBottom and Screen
                // again.
                InvokeFunction(ObjectDefinition.FunctionType.Collision, "ScreenLeft", gameTime);
                InvokeFunction(ObjectDefinition.FunctionType.Collision, "Screen", gameTime);
            }
            if (pos.Y < 0)
            {
                InvokeFunction(ObjectDefinition.FunctionType.Collision, "ScreenTop", gameTime);
                InvokeFunction(ObjectDefinition.FunctionType.Collision, "Screen", gameTime);
            }
            if (pos.X > definition.graphicsDevice.Viewport.Width)
            {
                InvokeFunction(ObjectDefinition.FunctionType.Collision, "ScreenRight", gameTime);
                InvokeFunction(ObjectDefinition.FunctionType.Collision, "Screen", gameTime);
            }
            if (pos.Y > definition.graphicsDevice.Viewport.Height)
            {
                InvokeFunction(ObjectDefinition.FunctionType.Collision, "ScreenBottom", gameTime);
                InvokeFunction(ObjectDefinition.FunctionType.Collision, "Screen", gameTime);
            }
        }

        public void UpdatePosition(GameTime gameTime)
        {
            foreach (KeyValuePair<string, NamedDrawableGameComponent> item in Reference)
            {
                NamedDrawableGameComponent component = item.Value;
                Type typeComponent = component.GetType();
                if (typeComponent.FullName == "DataDrivenGameFW.TileMapEngine")
                {
                    TileMapEngine tileMap = (TileMapEngine)component;
                    int left = tileMap.GetLeftPosition();
                    int leftSub = tileMap.GetLeftSubPosition();
                    int top = tileMap.GetTopPosition();
                    int topSub = tileMap.GetTopSubPosition();
                    // Converts the map's tile position plus sub-tile pixels into a pixel offset.
                    // Example: column 3, 32-pixel tiles and 10 sub-pixels give X = 106. With
                    // several tile maps in Reference, the last one enumerated sets the value.
                    // SetParameter throws if the definition has no WorldOffset parameter.
                    SetParameter("WorldOffset",
                        new Vector2(left * tileMap.TileWidth + leftSub,
                                    top * tileMap.TileHeight + topSub));

                }
            }
        }

        public void Draw(GameTime gameTime)
        {
            if (IsDead)
            {
                return;
            }

            foreach (ParameterInstance parameterInstance in parameters.Values)
            {
                // Children are drawn before this object's referenced components and visuals.
                if (parameterInstance.Value is List<ObjectInstance>)
                {
                    List<ObjectInstance> array = (List<ObjectInstance>)parameterInstance.Value;

                    foreach (ObjectInstance objectInstance in array)
                    {
                        objectInstance.Draw(gameTime);
                    }
                }

            }
            foreach (KeyValuePair<string, NamedDrawableGameComponent> item in Reference)
            {
                NamedDrawableGameComponent component = item.Value;
                Type typeComponent = component.GetType();

                if (typeComponent.FullName == "DataDrivenGameFW.TileMapEngine")
                {
                    TileMapEngine tileMap = (TileMapEngine)component;
                    float checkpoint = (float)GetParameter("CheckPoint");

                    // A checkpoint of -1 asks for the map to return to its origin. Setting it to 0
                    // afterwards makes that reset happen only once.
                    if (checkpoint == -1.0f)
                    {
                        tileMap.SetMapLocation(0, 0, 0, 0);
                        SetParameter("CheckPoint", 0.0f);
                    }
                    else
                    {
                        Vector2 step = (Vector2)GetParameter("Step");
                        
                        Vector2 pos = (Vector2)GetParameter("PlayerPos");
                        // Step.X is truncated toward zero, so -4.7 becomes -4.
                        int xStep = (int)step.X;

                        int check = 0;

                        if (xStep > 0)
                        {
                            check = tileMap.CheckRightCollision(pos);
                            tileMap.ScrollByPixels(xStep, 0);
                        }
                        else if (xStep < 0)
                        {
                            check = tileMap.CheckLeftCollision(pos);
                            if (check == 0)
                            {
                                // When the left check returns 0, the map moves one pixel left
                                // instead of the full step.
                                xStep = -1;
                            }
                            tileMap.ScrollByPixels(xStep, 0);
                        }

                        // Step is cleared after use, so each value scrolls once. If Reference
                        // holds both a tile map and a background, the one enumerated first uses
                        // Step and the other receives Vector2.Zero.
                        SetParameter("Step", Vector2.Zero);
                    }


                }
                else if (typeComponent.FullName == "DataDrivenGameFW.Background")
                {
                    Background background = (Background)component;

                    Vector2 step = (Vector2)GetParameter("Step");
                    // Background.Scroll treats the value as a rate, so the background keeps moving
                    // at this speed until a later step replaces it.
                    background.Scroll(step);

                    SetParameter("Step", Vector2.Zero);
                }
                else
                {
                    // Components of any other type are drawn through the definition.
                    definition.Draw(gameTime, component);
                }
            }
            if (visual != null)
            {
                definition.Draw((Vector2)GetParameter("Position"), (float)GetParameter("Rotation"), visual);
            }
            // When both a static and an animated visual are set, both are drawn at the same
            // position and rotation.
            if (animatedVisual != null)
            {
                definition.Draw((Vector2)GetParameter("Position"), (float)GetParameter("Rotation"), animatedVisual);
            }
        }


        public void InvokeFunction(ObjectDefinition.FunctionType type, String name, GameTime gameTime)
        {
            // A null sender marks a call that this object makes on itself; the overload below
            // passes the other object along.
            definition.InvokeFunction(type, name, gameTime, this, null);
        }

        public void InvokeFunction(ObjectDefinition.FunctionType type, String name, GameTime gameTime, ObjectInstance sender)
        {
            definition.InvokeFunction(type, name, gameTime, this, sender);
        }

        public void SetVisual(String name)
        {
            // Switches only when the name differs and the definition has that visual; an unknown
            // name leaves the current visual in place.
            if (visual.Name != name && definition.Visuals.ContainsKey(name))
            {
                visual = definition.Visuals[name];
            }
        }

        public void SetAnimatedVisual(String name)
        {
            if (animatedVisual.Name != name && definition.AnimatedVisuals.ContainsKey(name))
            {
                animatedVisual = definition.AnimatedVisuals[name];
            }
        }

        public void PlayEffect(String name)
        {

            // The last effect played is cached. The same name replays it directly, while an
            // unknown new name plays nothing and keeps the old cache.
            if (audioEffect == null || audioEffect.Name != name)
            {
                if (definition.AudioEffects.ContainsKey(name))
                {
                    audioEffect = definition.AudioEffects[name];

                    audioEffect.PlayEffect();
                }
            }
            else
            {
                audioEffect.PlayEffect();
            }
        }

        public void SendMessage(ObjectInstance sender, String name, GameTime gameTime)
        {
            // A message is a Message-type function looked up by name on this object's definition,
            // with the sender passed through.
            InvokeFunction(ObjectDefinition.FunctionType.Message, name, gameTime, sender);
        }

        public void ResetParameters()
        {
            foreach (ParameterInstance parameter in parameters.Values)
            {
                // Each parameter is reset on its own ParameterInstance. The state fields and flags
                // of this object are left as they are.
                parameter.Reset();
            }
        }
        #endregion

        public override string ToString()
        {
            return String.Format("{0} : {1}", TypeName, Name);
        }
    }
}
