/*
 * Builds a type-level object definition from one XML element, parsed once in the constructor: its
 * parameters, its named Update, Collision, Messages and Control functions, static and animated
 * visuals, audio effects and collision settings. Callers pass owner and sender ObjectInstance
 * values into InvokeFunction by category and name, and use the Draw and Update overloads with one
 * of this definition's visuals. LoadGraphicsContent resolves each visual's sprite from the shared
 * sprite cache, and UnloadGraphicsContent clears it; the Draw overloads do nothing while a sprite
 * is missing. Control functions keep their debounce threshold here, so that state is shared by
 * every instance passed in.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Xml;
using System.Globalization;

#pragma warning disable 1591

namespace DataDrivenGameFW
{
    /// <summary>
    /// A plain string-keyed dictionary of ParameterInstance values that adds no members of its own.
    /// </summary>
    public class ParameterInstanceCollection : Dictionary<string, ParameterInstance>
    {
        public ParameterInstanceCollection()
            : base()
        {

        }
    }

    /*
     * Object Definition Component is essentially a complete defintion for all attributes attached to an object that are
     * not actual instance related.  The actual state of the object is stored in an ObjectInstance, which has a definition
     * that it can go look up the actual function definitions in.
    */
    public class ObjectDefinition : NamedDrawableGameComponent
    {
        /// <summary>
        /// Read from the same TypeName attribute as name, so the two start out equal.
        /// </summary>
        private string typeName;
        /// <summary>
        /// The initializer is overwritten by ParseParameters during construction.
        /// </summary>
        public ParameterCollection parameters = new ParameterCollection();
        //collision methods...this is lame, but collisions are binary, more than one will be a mess.
        private Dictionary<string, Function> updateFunctions = new Dictionary<string, Function>();
        /// <summary>
        /// Its keys are also copied into PhysicalListeners by ParseFunctions.
        /// </summary>
        private Dictionary<string, Function> collisionFunctions = new Dictionary<string, Function>();
        private Dictionary<string, ControlFunction> controlFunctions = new Dictionary<string, ControlFunction>();
        private Dictionary<string, Function> messageFunctions = new Dictionary<string, Function>();//this will be used to store received messages.


        /// <summary>
        /// Names from CollisionTypes/CollisionType elements; PhysicalListeners holds collision
        /// function names, and PhysicalCollisionMethods holds the CollisionTypes/CollisionMethod
        /// names.
        /// </summary>
        public List<string> PhysicalTypes = new List<string>();
        public List<string> PhysicalListeners = new List<string>();
        public List<string> PhysicalCollisionMethods = new List<string>();
        /// <summary>
        /// All three dictionaries are keyed by each element's Name. Dictionary.Add throws
        /// ArgumentException on a repeated name, so duplicate names in the XML stop construction.
        /// </summary>
        public Dictionary<string, Visual> Visuals = new Dictionary<string, Visual>();
        public Dictionary<string, AnimatedVisual> AnimatedVisuals = new Dictionary<string, AnimatedVisual>();
        public Dictionary<string, AudioEffect> AudioEffects = new Dictionary<string, AudioEffect>();
        bool hasSpecificCollisionMethod = false;

        SpriteBatch spriteBatch;
        public GraphicsDevice graphicsDevice;

        public ObjectDefinition(XmlElement element)
        {
            name = element.GetAttribute("TypeName");
            ParseObject(element);
            // The sprite batch is taken from the shared game batch when the definition is
            // constructed, and again each time content is loaded.
            spriteBatch = C2DGame.gameSpriteBatch;
        }

        /// <summary>
        /// this is the object type that refers to the content
        /// class that will be used to draw this unique Visual object definition
        /// </summary>
        public string TypeName { get { return typeName; } }


        private void ParseObject(XmlElement element)
        {
            this.typeName = element.GetAttribute("TypeName");
            ParseParameters(element);
            ParseFunctions(element);
            ParseVisuals(element);
            ParseAnimatedVisuals(element);
            ParseAudioEffects(element);
            ParseCollisionMethod(element);
            ParseCollisionTypes(element);
        }

        private void ParseCollisionMethod(XmlElement element)
        {
            XmlNodeList nodes = element.SelectNodes("CollisionTypes/CollisionMethod");
            foreach (XmlElement methodElement in nodes)
            {
                hasSpecificCollisionMethod = true;
                PhysicalCollisionMethods.Add(methodElement.GetAttribute("Name"));
            }
        }

        private void ParseCollisionTypes(XmlElement element)
        {
            XmlNodeList nodes = element.SelectNodes("CollisionTypes/CollisionType");
            foreach (XmlElement typeElement in nodes)
            {
                PhysicalTypes.Add(typeElement.GetAttribute("Name"));
            }
        }

        private void ParseAudioEffects(XmlElement element)
        {
            XmlNodeList nodes = element.SelectNodes("AudioEffects/*");
            foreach (XmlElement audioElement in nodes)
            {
                AudioEffect effect = new AudioEffect(audioElement);
                AudioEffects.Add(effect.Name, effect);
            }
        }
        private void ParseVisuals(XmlElement element)
        {
            XmlNodeList nodes = element.SelectNodes("Visuals/*");
            foreach (XmlElement visualElement in nodes)
            {
                Visual vis = new Visual(visualElement);
                Visuals.Add(vis.Name, vis);
            }
        }

        private void ParseAnimatedVisuals(XmlElement element)
        {
            XmlNodeList nodes = element.SelectNodes("AnimatedVisuals/*");
            foreach (XmlElement visualElement in nodes)
            {
                AnimatedVisual vis = new AnimatedVisual(visualElement);
                AnimatedVisuals.Add(vis.Name, vis);
                // A default animated visual is stored twice, under its own name and under
                // "Default". Values therefore yields it twice, and a second default, or a default
                // already named Default, makes Add throw.
                if (vis.isDefault)
                    AnimatedVisuals.Add("Default", vis);
            }
        }

        /// <summary>
        /// Each child element matched by path becomes one Function keyed by its Name; if nothing
        /// matches, the container is left unchanged.
        /// </summary>
        private void CollectFunctions(XmlElement root, string path, ref Dictionary<string, Function> container)
        {
            XmlNodeList nodes = root.SelectNodes(path);
            foreach (XmlElement functionElement in nodes)
            {
                Function func = new Function(functionElement);
                container.Add(func.Name, func);
            }
        }

        private void CollectControlFunctions(XmlElement root)
        {
            XmlNodeList controlFunctionElements = root.SelectNodes("Control/*");
            foreach (XmlElement functionElement in controlFunctionElements)
            {
                ControlFunction controlFunc = new ControlFunction();
                controlFunc.Function = new Function(functionElement);
                if (functionElement.HasAttribute("Debounce"))
                {
                    // Debounce is given in seconds and parsed with the invariant culture, so a
                    // decimal point works under any locale.
                    float seconds = float.Parse(functionElement.GetAttribute("Debounce"), CultureInfo.InvariantCulture);
                    // TimeSpan ticks are 100 ns, hence the factor 10,000,000: 0.25 gives 2,500,000
                    // ticks, or 250 ms. The int cast limits useful values to about 214.7 seconds.
                    // Without the attribute, Debounce stays zero.
                    controlFunc.Debounce = new TimeSpan((int)(seconds * 10000000));
                }
                controlFunctions.Add(controlFunc.Function.Name, controlFunc);
            }
        }

        private void ParseFunctions(XmlElement element)
        {
            CollectFunctions(element, "Update/*", ref updateFunctions);
            CollectFunctions(element, "Collision/*", ref collisionFunctions);
            CollectFunctions(element, "Messages/*", ref messageFunctions);
            CollectControlFunctions(element);


            foreach (string functionKey in collisionFunctions.Keys)
            {
                PhysicalListeners.Add(functionKey);
                //this is a Physical Event that will cause the the specified functionname to be called.
                //each collision method can have a different function, but it works nearly identically.
            }
        }

        private void ParseParameters(XmlElement element)
        {
            List<Parameter> specialParams = new List<Parameter>();
            // Four built-in parameters handed to ParameterCollection together with the XML. The
            // three positions start at Vector2.Zero with null limits, and Rotation starts at 0
            // with the full float range.
            specialParams.Add(new Parameter("Position", Vector2.Zero, null, null));
            specialParams.Add(new Parameter("WorldPosition", Vector2.Zero, null, null));
            specialParams.Add(new Parameter("InitialWorldPosition", Vector2.Zero, null, null));
            specialParams.Add(new Parameter("Rotation", 0.0f, float.MinValue, float.MaxValue));
            parameters = new ParameterCollection(element, specialParams);
        }

        protected override void LoadGraphicsContent(bool loadAllContent)
        {
            graphicsDevice = ((IGraphicsDeviceService)Game.Services.GetService(typeof(IGraphicsDeviceService))).GraphicsDevice;
            spriteBatch = C2DGame.gameSpriteBatch;
            foreach (Visual vis in Visuals.Values)
            {
                vis.SpriteReference = C2DGame.Instance.spriteCache.GetSpriteReference(vis.TextureName);
            }
            foreach (AnimatedVisual vis in AnimatedVisuals.Values)
            {
                // Sprites are fetched by texture name; the doubled default animated visual is
                // simply looked up twice.
                vis.SpriteReference = C2DGame.Instance.spriteCache.GetSpriteReference(vis.TextureName);
            }
            base.LoadGraphicsContent(loadAllContent);
        }

        protected override void UnloadGraphicsContent(bool unloadAllContent)
        {
            // Clearing the sprite references makes every visual Draw overload return early until
            // the next LoadGraphicsContent.
            spriteBatch = null;
            foreach (Visual vis in Visuals.Values)
            {
                vis.SpriteReference = null;
            }
            foreach (AnimatedVisual vis in AnimatedVisuals.Values)
            {
                vis.SpriteReference = null;
            }
            base.UnloadGraphicsContent(unloadAllContent);
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
        }

        public void Draw(GameTime gameTime, NamedDrawableGameComponent component)
        {
            if (component == null) return;
            component.Draw(gameTime);
        }
        public void Draw(Vector2 position, float rotation, AnimatedVisual vis)
        {
            if (vis == null)
                return;
            if (vis.SpriteReference == null) return;
            // DrawRectangle is a field of the visual held by this definition, so each call
            // overwrites its X and Y, truncating the position toward zero, while its width and
            // height are left as they are.
            vis.DrawRectangle.X = (int)(position.X);
            vis.DrawRectangle.Y = (int)(position.Y);

            // The origin is half of Dimensions, so rotation pivots on that point and position
            // marks where it lands. Rotation arrives in degrees and is converted to radians.
            Vector2 drawCenter = Vector2.Zero;
            drawCenter.X += vis.Dimensions.X / 2f;
            drawCenter.Y += vis.Dimensions.Y / 2f;

            // Uses the shared sprite batch without calling Begin or End, so the caller must
            // already have begun it.
            spriteBatch.Draw(vis.SpriteReference.Texture, vis.DrawRectangle, vis.SourceRectangle, Color.White, MathHelper.ToRadians(rotation), drawCenter, SpriteEffects.None, 0f);
        }

        public void Draw(Vector2 position, float rotation, Visual vis)
        {
            if (vis == null)
                return;
            if (vis.SpriteReference == null) return;
            vis.DrawRectangle.X = (int)(position.X);
            vis.DrawRectangle.Y = (int)(position.Y);

            Vector2 drawCenter = Vector2.Zero;
            drawCenter.X += vis.Dimensions.X / 2f;
            drawCenter.Y += vis.Dimensions.Y / 2f;

            spriteBatch.Draw(vis.SpriteReference.Texture, vis.DrawRectangle, vis.SourceRectangle, Color.White, MathHelper.ToRadians(rotation), drawCenter,  SpriteEffects.None, 0f);
        }

        public void Update(GameTime gameTime, AnimatedVisual vis, Vector2 offset)
        {
            if (vis == null)
                return;
            // Sets the offset before advancing the animation frame by this frame's elapsed
            // seconds.
            vis.Offset = offset;
            vis.UpdateFrame((float)gameTime.ElapsedGameTime.TotalSeconds);
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }

        public bool HasCollisionMethod()
        {
            return hasSpecificCollisionMethod;
        }
        /// <summary>
        /// Selects which of the four function dictionaries InvokeFunction searches.
        /// </summary>
        public enum FunctionType
        {
            Control, Collision, Update, Message
        }

        /// <summary>
        /// Unknown names in any category are ignored without error.
        /// </summary>
        public void InvokeFunction(FunctionType type, string name, GameTime gameTime, ObjectInstance owner, ObjectInstance sender)
        {
            switch (type)
            {
                case FunctionType.Update:
                    if (updateFunctions.ContainsKey(name))
                        updateFunctions[name].Execute(gameTime, owner, sender);
                    break;
                case FunctionType.Control:
                    if (controlFunctions.ContainsKey(name))
                    {
                        ControlFunction controlFunction = controlFunctions[name];
                        // The comparison is strictly greater, so with zero debounce a second call
                        // at the same TotalGameTime is ignored, and nothing runs while
                        // TotalGameTime is exactly zero. With a 0.25 s debounce and a call at 10.0
                        // s, the threshold becomes 10.25 s: a call at 10.2 s is skipped, and one
                        // at 10.3 s runs.
                        if (gameTime.TotalGameTime > controlFunction.NextThreshold)
                        {
                            controlFunction.Function.Execute(gameTime, owner, sender);
                            // The threshold is set after Execute returns, and it lives in this
                            // definition, so one debounce window covers every owner passed in.
                            controlFunction.NextThreshold = gameTime.TotalGameTime + controlFunction.Debounce;
                        }
                    }
                    break;
                case FunctionType.Collision:
                    if (collisionFunctions.ContainsKey(name))
                        collisionFunctions[name].Execute(gameTime, owner, sender);
                    break;
                case FunctionType.Message:
                    if (messageFunctions.ContainsKey(name))
                        messageFunctions[name].Execute(gameTime, owner, sender);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Debounce and NextThreshold stay at TimeSpan.Zero until parsed or first fired.
        /// </summary>
        private class ControlFunction
        {
            public Function Function;
            public TimeSpan Debounce;
            public TimeSpan NextThreshold;
        }
    }
}
