/*
 * Interprets a behaviour described in XML. The constructor turns each child element of a node into
 * a Command, and Execute runs those commands in order against an owner object each time it is
 * called. Each command is chosen by its name: it moves or rotates the owner, changes the owner's
 * named parameters, tests a condition and runs a nested sub-function, or changes game-wide state
 * such as score, lives, level, music and the shown message. The owner's parameters are the shared
 * state: commands read and write them by name, so later commands see earlier results, and values
 * like Gravity or timers carry over from frame to frame. An exception from any command is caught
 * and logged, and it disables the whole function, so every later call does nothing.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using Microsoft.Xna.Framework;

namespace DataDrivenGameFW
{
    public class Function
    {
        /// <summary>
        /// One generator is shared by every Function instance. CreateRandomDirection,
        /// CreateRandomWholeNumber and CreateRandomScreenPosition in all functions therefore draw
        /// from a single sequence.
        /// </summary>
        static Random random = new Random();

        /// <summary>
        /// Holds the commands in XML document order. Execute walks this list from front to back on
        /// each call, so list order is execution order, and a command sees any parameter changes
        /// made by the commands before it in the same frame.
        /// </summary>
        public List<Command> Commands = new List<Command>();

        string name;
        /// <summary>
        /// Set to true by the catch in Execute when a command fails. Nothing in this class clears
        /// it, so after one failure every call to Execute on this instance returns at once.
        /// </summary>
        bool disabled;

        string previousState;

        /// <summary>
        /// The element's own tag becomes the function name. XPath "*" selects only child elements,
        /// skipping text and comment nodes, and each child becomes one Command in document order.
        /// An element with no children gives an empty list, and Execute then does nothing.
        /// </summary>
        public Function(XmlElement element)
        {
            name = element.Name;
            XmlNodeList nodeList = element.SelectNodes("*");
            foreach (XmlElement child in nodeList)
            {
                Commands.Add(new Command(child));
            }
        }

        public string Name
        {
            get { return name; }
        }

        /// <summary>
        /// Runs each command once against owner for this call. owner supplies and receives all
        /// parameter values. sender is passed to reference resolution in CopyParameter and
        /// SendMessage. Nested sub-functions get the same gameTime, owner and sender.
        /// </summary>
        public void Execute(GameTime gameTime, ObjectInstance owner, ObjectInstance sender)
        {
            if (disabled) return;

            // The try wraps the whole loop. When a command throws, the commands before it keep
            // their effects, the rest of the list is skipped for this call, and the function stays
            // disabled from then on.
            try
            {
                foreach (Command p_Command in Commands)
                {
                    //skip temporatily disabled commands
                    if (p_Command.Name[0] == '_')
                        continue;

                    // Both time values are recomputed for every command, so a FrameTime override
                    // on one command affects only that command. elapsedTime is in seconds and is
                    // used by Move, Rotate, Add, RotateVector and Periodically.
                    float elapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;
                    // FrameTime never replaces this value. Only During uses it, so During always
                    // counts real frame milliseconds even when FrameTime is set.
                    float elapsedTimeMs = (float)gameTime.ElapsedGameTime.TotalMilliseconds;

                    // An optional per-command override in seconds. For example, FrameTime 0.02
                    // makes Move step as if 20 ms had passed, whatever the real frame length was.
                    float? frameTimeArg = p_Command.ResolveArgumentFloat(owner, "FrameTime", true);
                    if (frameTimeArg != null) elapsedTime = (float)frameTimeArg;

                    switch (p_Command.Name)
                    {
                        case "Move":
                            {
                                // Speed is looked up in three places in turn: the command's own
                                // Speed argument, then the owner's Speed parameter (which must
                                // hold a float for the cast below), then the default 1.
                                float? moveSpeed = p_Command.ResolveArgumentFloat(owner, "Speed", true);

                                if (moveSpeed == null && owner.HasParameter("Speed"))
                                {
                                    moveSpeed = (float)owner.GetParameter("Speed");
                                }

                                if (moveSpeed == null) moveSpeed = 1f;
                                // If Direction resolves to null, direction.Value throws
                                // InvalidOperationException, and the catch then disables the
                                // function.
                                Vector2? direction = p_Command.ResolveArgumentVector(owner, "Direction", false);

                                // The World argument only has to be present; its value is never
                                // read. With it, the world-space position moves instead of the
                                // screen position. Example: Direction (1,0), Speed 200 and a 0.016
                                // s frame add 3.2 to X.
                                if (p_Command.HasArgument("World"))
                                {
                                    owner.WorldPosition += direction.Value * elapsedTime * moveSpeed.Value;
                                }
                                else
                                {
                                    owner.Position += direction.Value * elapsedTime * moveSpeed.Value;
                                }

                                break;
                            }
                        case "Jump":
                            {
                                // Speed is looked up the same way as in Move: the command's
                                // argument first, then the owner's Speed parameter, then 1.
                                float? moveSpeed = p_Command.ResolveArgumentFloat(owner, "Speed", true);

                                if (moveSpeed == null && owner.HasParameter("Speed"))
                                {
                                    moveSpeed = (float)owner.GetParameter("Speed");
                                }

                                if (moveSpeed == null) moveSpeed = 1f;

                                float? maxGravity = p_Command.ResolveArgumentFloat(owner, "MaxGravity", true);
                                // MaxGravity defaults to 7 and caps the Gravity value built up
                                // below.
                                if (maxGravity == null) maxGravity = 7f;

                                float? acceleration = null;
                                // UseVariableAcceleration holds the name of an owner parameter,
                                // and that parameter's current float is used as the acceleration,
                                // so other commands can change it while the game runs. Without it,
                                // Acceleration comes from the command and defaults to 0.5.
                                if (p_Command.HasArgument("UseVariableAcceleration"))
                                {
                                    string paramName = p_Command.GetArgument("UseVariableAcceleration");
                                    acceleration = (float)owner.GetParameter(paramName);
                                }
                                else acceleration = p_Command.ResolveArgumentFloat(owner, "Acceleration", true);

                                if (acceleration == null) acceleration = 0.5f;

                                Vector2? direction = p_Command.ResolveArgumentVector(owner, "Direction", false);
                                // The owner must hold a float Gravity parameter, or the unboxing
                                // cast throws. Jump, Fall and ClampToObject all share this value
                                // as the owner's running vertical speed.
                                float gravity = (float)owner.GetParameter("Gravity");

                                // The test is made before adding, so Gravity can pass MaxGravity
                                // for one frame before it is pinned. Example: Gravity 6.8,
                                // Acceleration 0.5 and MaxGravity 7 give 7.3 this frame and 7 on
                                // the next.
                                if (gravity < maxGravity && maxGravity != null)
                                {
                                    gravity = gravity + acceleration.Value;
                                }
                                else
                                {
                                    gravity = maxGravity.Value;
                                }

                                // Only the sign of each Direction component is used, so (0,5) acts
                                // the same as (0,1). The step is Speed times Gravity per call,
                                // with no elapsed-time scaling. The step is subtracted, so a
                                // positive component lowers that coordinate: Gravity 2.5, Speed 1
                                // and Direction (0,1) take 2.5 off Y.
                                Vector2 resultantMove = new Vector2(Math.Sign(direction.Value.X) * moveSpeed.Value * gravity, Math.Sign(direction.Value.Y) * moveSpeed.Value * gravity);
                                if (p_Command.HasArgument("World"))
                                {
                                    owner.WorldPosition -= resultantMove;
                                }
                                else
                                {
                                    owner.Position -= resultantMove;
                                }

                                // Gravity is written back so that the next frame continues from
                                // this value.
                                owner.SetParameter("Gravity", gravity);

                                break;
                            }
                        case "Fall":
                            {
                                // Unlike Jump, Speed comes only from the command's argument
                                // (default 1); the owner's Speed parameter is never consulted.
                                float? moveSpeed = p_Command.ResolveArgumentFloat(owner, "Speed", true);

                                if (moveSpeed == null) moveSpeed = 1f;

                                float? maxGravity = p_Command.ResolveArgumentFloat(owner, "MaxGravity", true);
                                if (maxGravity == null) maxGravity = 7f;
                                float? gravAccl = p_Command.ResolveArgumentFloat(owner, "Acceleration", true);
                                if (gravAccl == null) gravAccl = 0.5f;

                                Vector2? direction = p_Command.ResolveArgumentVector(owner, "Direction", false);
                                float gravity = (float)owner.GetParameter("Gravity");
                                // A negative Gravity left by an earlier upward Jump is reset to 0
                                // here, so the fall begins from rest.
                                if (gravity < 0) gravity = 0;

                                if (gravity < maxGravity && maxGravity != null)
                                {
                                    gravity = gravity + gravAccl.Value;
                                }
                                else
                                {
                                    gravity = maxGravity.Value;
                                }

                                // Example: Direction (0,-1), starting Gravity 0 and Acceleration
                                // 0.5. Gravity becomes 0.5 and resultantMove is (0,-0.5), so
                                // subtracting it adds 0.5 to Y.
                                Vector2 resultantMove = new Vector2(Math.Sign(direction.Value.X) * moveSpeed.Value * gravity, Math.Sign(direction.Value.Y) * moveSpeed.Value * gravity);

                                if (p_Command.HasArgument("World"))
                                {
                                    owner.WorldPosition -= resultantMove;
                                }
                                else
                                {
                                    owner.Position -= resultantMove;
                                }

                                owner.SetParameter("Gravity", gravity);
                                break;
                            }
                        case "Rotate":
                            {
                                float? angle = p_Command.ResolveArgumentFloat(owner, "Angle", false);
                                // Angle is a rate per second scaled by elapsedTime and added
                                // directly to Rotation, with no degree-to-radian conversion,
                                // unlike the RotateVector command. A null Angle makes the cast
                                // throw.
                                owner.Rotation += (float)angle * elapsedTime;
                                break;
                            }
                        case "ClampToScreen":
                            {
                                Microsoft.Xna.Framework.Vector2 clampPosition = owner.Position;

                                // The bounds come from the viewport of the graphics device held by
                                // the owner's definition. The position is clamped inclusively to
                                // 0..Width and 0..Height, and the size of the visual is not taken
                                // into account.
                                clampPosition.X = MathHelper.Clamp(clampPosition.X, 0f, owner.Definition.graphicsDevice.Viewport.Width);
                                clampPosition.Y = MathHelper.Clamp(clampPosition.Y, 0f, owner.Definition.graphicsDevice.Viewport.Height);
                                owner.Position = clampPosition;
                                break;
                            }
                        case "ClampToHorizontalScreen":
                            {
                                Microsoft.Xna.Framework.Vector2 clampPosition = owner.Position;

                                if (p_Command.HasArgument("Boundary"))
                                {
                                    // Boundary's X is the lower limit and its Y is the upper limit
                                    // for the X coordinate. For example, (50,750) keeps X between
                                    // 50 and 750. Without Boundary the range is 0 to the viewport
                                    // width.
                                    Vector2? boundary = p_Command.ResolveArgumentVector(owner, "Boundary", false);

                                    clampPosition.X = MathHelper.Clamp(clampPosition.X, boundary.Value.X, boundary.Value.Y);
                                }
                                else
                                {
                                    clampPosition.X = MathHelper.Clamp(clampPosition.X, 0f, owner.Definition.graphicsDevice.Viewport.Width);
                                }


                                
                                owner.Position = clampPosition;
                                break;
                            }
                        case "ClampToVerticalScreen":
                            {
                                Microsoft.Xna.Framework.Vector2 clampPosition = owner.Position;

                                if (p_Command.HasArgument("Boundary"))
                                {
                                    // The same convention applies on the Y axis: Boundary's X is
                                    // the lower limit and its Y the upper limit. Without Boundary
                                    // the range is 0 to the viewport height.
                                    Vector2? boundary = p_Command.ResolveArgumentVector(owner, "Boundary", false);

                                    clampPosition.Y = MathHelper.Clamp(clampPosition.Y, boundary.Value.X, boundary.Value.Y);
                                }
                                else
                                {
                                    clampPosition.Y = MathHelper.Clamp(clampPosition.Y, 0f, owner.Definition.graphicsDevice.Viewport.Height);
                                }

                                owner.Position = clampPosition;
                                break;
                            }
                        case "ConvertWorldToScreen":
                            {
                                // WorldOffset is a literal "x,y" or the name of an owner parameter.
                                Vector2? worldOffset = p_Command.ResolveArgumentVector(owner, "WorldOffset", false);

                                // The screen position is the world position minus the offset.
                                // Example: world (1200,300) with offset (1000,0) gives screen
                                // (200,300).
                                owner.Position = owner.WorldPosition - worldOffset.Value;
                                break;
                            }
                        case "ClampToObject":
                            {
                                // Landing on something sets Gravity to zero, but only if the owner
                                // has that parameter, so the next Fall or Jump starts from rest. Y
                                // snaps to BottomBlock only when BottomBlock is positive; a value
                                // of 0 or less leaves Position as it is.
                                if (owner.IsBlockedOnBottom)
                                {
                                    if (owner.HasParameter("Gravity"))
                                        owner.SetParameter("Gravity", 0f);

                                    if (owner.BottomBlock > 0)
                                        owner.Position = new Vector2(owner.Position.X, owner.BottomBlock);
                                }

                                // This check runs after the bottom case, so when the owner is
                                // blocked on both sides the top snap is the one that remains.
                                if (owner.IsBlockedOnTop)
                                {
                                    if(owner.HasParameter("Gravity"))
                                        owner.SetParameter("Gravity", 0f);

                                    if (owner.TopBlock > 0)
                                        owner.Position = new Vector2(owner.Position.X, owner.TopBlock);
                                }

                                // Contact on the left or right is only logged; X is not adjusted
                                // by this command.
                                if(owner.IsBlockedOnLeft)
                                {
                                    Demo360.CFramework.Log("something on left");
                                }

                                if (owner.IsBlockedOnRight)
                                {
                                    Demo360.CFramework.Log("something on right");
                                }

                                break;
                            }
                        case "Set":
                            {
                                string parameterName = p_Command.GetArgument("Parameter");


                                // The type of the value the parameter already holds decides how
                                // Value is read: a float parameter takes a float and a Vector2
                                // parameter takes a vector. A parameter holding any other type is
                                // left unchanged.
                                object param = owner.GetParameter(parameterName);

                                if (param is float)
                                {
                                    float? newFloatValue = p_Command.ResolveArgumentFloat(owner, "Value", false);
                                    float v = (float)newFloatValue;
                                    owner.SetParameter(parameterName, v);
                                    break;
                                }
                                if(param is Vector2)
                                {
                                    Vector2? newVector2Value = p_Command.ResolveArgumentVector(owner, "Value", false);
                                    Vector2 v = (Vector2)newVector2Value;
                                    owner.SetParameter(parameterName, v);
                                }
                                break;
                            }
                        case "CopyParameter":
                            {
                                // Source may resolve to sender, which is passed in as the last
                                // argument. If the source lacks SourceParameter, the
                                // ArgumentException thrown below reaches the catch and disables
                                // this function.
                                ObjectInstance source = p_Command.ResolveArgumentObjectReference(owner, "Source", false, sender);
                                if (!source.HasParameter(p_Command.GetArgument("SourceParameter")))
                                    throw new ArgumentException(string.Format("Tried to CopyParameter non existant \"{0}\" from source \"{1}\"", p_Command.GetArgument("SourceParameter"), sender));

                                owner.SetParameter(p_Command.GetArgument("Parameter"), source.GetParameter(p_Command.GetArgument("SourceParameter")));
                                break;
                            }
                        case "ResetParameters":
                            {
                                owner.ResetParameters();
                                break;
                            }
                        case "Sin":
                            {
                                // Value is in degrees and converted to radians before taking the
                                // sine. For example, 30 stores 0.5 and 90 stores 1.
                                owner.SetParameter(
                                    p_Command.GetArgument("Parameter"), 
                                    (float)Math.Sin(MathHelper.ToRadians((float)p_Command.ResolveArgumentFloat(owner, "Value", false)))
                                    );
                                break;
                            }
                        case "Multiply":
                            {
                                string parameterName = p_Command.GetArgument("Parameter");
                                object p1 = owner.GetParameter(parameterName);
                                float? p2 = null;
                                // The factor comes from another owner parameter named by
                                // Parameter2, which must hold a float, or otherwise from Value. A
                                // float parameter is multiplied directly. A Vector2 has both
                                // components scaled, so (4,2) times 0.5 gives (2,1). Parameters of
                                // any other type are left unchanged.
                                if (p_Command.HasArgument("Parameter2"))
                                {
                                    p2 = (float)owner.GetParameter(p_Command.GetArgument("Parameter2"));
                                }
                                else p2 = p_Command.ResolveArgumentFloat(owner, "Value", false);

                                if (p1 is float)
                                {
                                    float f1 = (float)p1;
                                    owner.SetParameter(parameterName, f1 * p2);
                                }
                                else if (p1 is Vector2)
                                {
                                    
                                    Vector2 v1 = (Vector2)p1;

                                    owner.SetParameter(parameterName, v1 * p2);
                                }
                                break;
                            }
                        case "Divide":
                            {
                                string parameterName = p_Command.GetArgument("Parameter");
                                object p1 = owner.GetParameter(parameterName);
                                // The divisor comes only from Value; there is no Parameter2 form
                                // here. Float and Vector2 parameters are divided as in Multiply,
                                // and other types are left unchanged.
                                float? p2 = p_Command.ResolveArgumentFloat(owner, "Value", false);
                                if (p1 is float)
                                {
                                    float f1 = (float)p1;
                                    owner.SetParameter(parameterName, f1 / p2);
                                }
                                else if (p1 is Vector2)
                                {
                                    Vector2 v1 = (Vector2)p1;

                                    owner.SetParameter(parameterName, v1 / p2);
                                }
                                break;
                            }
                        case "Add":
                            {
                                string p1Name = p_Command.GetArgument("Parameter");
                                object p1 = owner.GetParameter(p1Name);
                                // The addend is multiplied by timeCorrectedBy. That stays 1 unless
                                // TimeCorrected resolves true; it is then this command's
                                // elapsedTime in seconds, which turns the addend into a per-second
                                // rate.
                                float timeCorrectedBy = 1f;

                                if (p_Command.HasArgument("TimeCorrected"))
                                    if (p_Command.ResolveArgumentBool(owner, "TimeCorrected", false) == true)
                                        timeCorrectedBy = elapsedTime;

                                if (p_Command.HasArgument("Parameter2"))
                                {
                                    // Parameter2 names an owner parameter that must hold a float.
                                    // When the target is a Vector2, the same amount is added to
                                    // both X and Y, so (1,1) plus 2 gives (3,3).
                                    float p2 = (float)owner.GetParameter(p_Command.GetArgument("Parameter2"));
                                    if (p1 is float)
                                    {
                                        float f1 = (float)p1;

                                        owner.SetParameter(p1Name, f1 + (p2 * timeCorrectedBy));
                                    }
                                    else if (p1 is Vector2)
                                    {
                                        Vector2 v1 = (Vector2)p1;

                                        v1.X += p2 * timeCorrectedBy;
                                        v1.Y += p2 * timeCorrectedBy;
                                        owner.SetParameter(p1Name, v1);
                                    }
                                }
                                else
                                {
                                    // With Value, a float parameter takes a float and a Vector2
                                    // parameter takes a vector. Example: Velocity (10,0), Value
                                    // (2,0), TimeCorrected true and a 0.5 s frame give (11,0).
                                    if (p1 is float)
                                    {
                                        float f1 = (float)p1;
                                        float? otherArg = p_Command.ResolveArgumentFloat(owner, "Value", false);
                                        float? modified = otherArg * timeCorrectedBy;
                                        owner.SetParameter(p1Name, f1 + modified);
                                    }
                                    else if (p1 is Vector2)
                                    {
                                        Vector2 v1 = (Vector2)p1;
                                        Vector2? otherArg = p_Command.ResolveArgumentVector(owner, "Value", false);
                                        float? modified = timeCorrectedBy;
                                        owner.SetParameter(p1Name, v1 + otherArg * modified);
                                        
                                    }
                                }
                                break;
                            }
                        case "Lerp":
                            {
                                string p1Name = p_Command.GetArgument("Parameter");
                                object p1 = owner.GetParameter(p1Name);

                                // Amount is the fraction of the remaining gap covered on each
                                // call, and it is not scaled by time. Example: a float 0 moving
                                // toward Target 10 with Amount 0.25 becomes 2.5, then 4.375 on the
                                // next call.
                                float? amt = p_Command.ResolveArgumentFloat(owner, "Amount", false);

                                if (p1 is float)
                                {
                                    float f1 = (float)p1;

                                    float? p2 = p_Command.ResolveArgumentFloat(owner, "Target", false);

                                    owner.SetParameter(p1Name, f1 + (p2 - f1) * amt.Value);
                                }
                                else if(p1 is Vector2)
                                {
                                    Vector2 v1 = (Vector2)p1;

                                    Vector2? p2 = p_Command.ResolveArgumentVector(owner, "Target", false);



                                    // XNA's Vector2.Lerp applies the same formula, v1 + (p2 - v1)
                                    // * amount, to each component.
                                    owner.SetParameter(p1Name, Vector2.Lerp(v1, p2.Value, amt.Value));
                                }
                                break;
                            }
                        case "ClampLength":
                            {
                                string p1Name = p_Command.GetArgument("Parameter");
                                object p1 = owner.GetParameter(p1Name);

                                // Only Vector2 parameters are changed, and only when they are
                                // longer than Max. Scaling by Max divided by the length keeps the
                                // direction. Example: (6,8) has length 10, so Max 5 gives (3,4).
                                // Shorter vectors stay as they are.
                                if (p1 is Vector2)
                                {
                                    Vector2 v1 = (Vector2)p1;

                                    float? max = p_Command.ResolveArgumentFloat(owner, "Max", false);
                                    float length = v1.Length();

                                    if (length > max && max != null)
                                    {
                                        v1 = v1 * ((float)max / length);
                                        owner.SetParameter(p1Name, v1);
                                    }
                                }
                                break;
                            }
                        case "CreateSpan":
                            {
                                Vector2? from = p_Command.ResolveArgumentVector(owner, "From", false);
                                Vector2? to = p_Command.ResolveArgumentVector(owner, "To", false);
                                // Stores the vector that points from From to To. Example: From
                                // (1,1) and To (4,5) give (3,4).
                                owner.SetParameter(p_Command.GetArgument("Parameter"), to.Value - from.Value);
                                break;
                            }
                        case "RotateVector":
                            {
                                string p1Name = p_Command.GetArgument("Parameter");
                                object p1 = owner.GetParameter(p1Name);

                                if (p1 is Vector2)
                                {
                                    Vector2 v1 = (Vector2)p1;

                                    float? angle = p_Command.ResolveArgumentFloat(owner, "Angle", false);

                                    float convertedAngle = (float)angle;
                                    // Angle is in degrees per second: it is converted to radians
                                    // and then scaled by elapsedTime. Example: 90 with a 0.5 s
                                    // frame turns the vector by 45 degrees. Parameters that are
                                    // not Vector2 are left unchanged.
                                    convertedAngle = MathHelper.ToRadians(convertedAngle) * elapsedTime;

                                    v1 = RotateVector(ref v1, convertedAngle);

                                    owner.SetParameter(p1Name, v1);
                                }
                                break;
                            }
                        case "RescaleVector":
                            {
                                string parameterName = p_Command.GetArgument("Parameter");
                                object p1 = owner.GetParameter(parameterName);
                                if (p1 is Vector2)
                                {
                                    Vector2 vector = (Vector2)p1;

                                    float? length = p_Command.ResolveArgumentFloat(owner, "Length", false);

                                    float vectorLength = vector.Length();

                                    // Keeps the direction and sets the length to Length. Example:
                                    // (3,4) has length 5, so Length 10 gives (6,8).
                                    vector *= (float)length / vectorLength;

                                    owner.SetParameter(parameterName, vector);
                                }
                                break;
                            }
                        case "IfVectorGreaterThan":
                            {
                                // Both components must be strictly greater than Value. The
                                // parameter must hold a Vector2, or the cast throws and disables
                                // the function.
                                Vector2 vector1 = (Vector2)owner.GetParameter(p_Command.GetArgument("Parameter"));

                                Vector2? value = p_Command.ResolveArgumentVector(owner, "Value", false);
                                if (vector1.X > value.Value.X && vector1.Y > value.Value.Y)
                                {
                                    p_Command.SubFunction.Execute(gameTime, owner, sender);
                                }

                                break;
                            }
                        case "IfVectorLessThan":
                            {
                                Vector2 vector1 = (Vector2)owner.GetParameter(p_Command.GetArgument("Parameter"));

                                Vector2? value = p_Command.ResolveArgumentVector(owner, "Value", false);
                                // Uses <= on both components, so this is not the opposite of
                                // IfVectorGreaterThan. A vector equal to Value passes here, while
                                // a mixed one such as (1,5) against (3,3) passes neither test.
                                if (vector1.X <= value.Value.X && vector1.Y <= value.Value.Y)
                                {
                                    p_Command.SubFunction.Execute(gameTime, owner, sender);
                                }

                                break;
                            }
                        case "PrintParameter":
                            {
                                string p1Name = p_Command.GetArgument("Parameter");
                                object p1 = owner.GetParameter(p1Name);
                                float f1 = (float)p1;

                                break;
                            }
                        case "PrintMessage":
                            {
                                // The same text goes both to the log and to the game's
                                // currentMessage field.
                                Demo360.CFramework.Log(p_Command.GetArgument("Message"));
                                C2DGame.Instance.currentMessage = p_Command.GetArgument("Message");
                                break;
                            }

                        case "CreateRandomDirection":
                            {
                                // Rotating the unit Y vector by a uniform random angle in [0, 2π)
                                // gives a random direction of length 1.
                                Vector2 vector = Vector2.UnitY;

                                owner.SetParameter(p_Command.GetArgument("Parameter"), RotateVector(ref vector, (float)random.NextDouble() * MathHelper.TwoPi));
                                break;
                            }
                        case "CreateRandomWholeNumber":
                            {
                                float? min = p_Command.ResolveArgumentFloat(owner, "Min", false);
                                float? max = p_Command.ResolveArgumentFloat(owner, "Max", false);

                                // Random.Next(range) returns 0 up to range minus 1, so the result
                                // runs from Min up to Max minus 1. Example: Min 2 and Max 5 give
                                // 2, 3 or 4, stored as a float. Fractional values are truncated,
                                // so Min 2.7 with Max 5 gives 2 or 3. If Max is below Min, range
                                // is negative, Next throws, and the catch disables the function.
                                int range = (int)(max - min);

                                owner.SetParameter(p_Command.GetArgument("Parameter"), (float)((int)min + random.Next(range)));
                                break;
                            }
                        case "CreateRandomScreenPosition":
                            {
                                // Each coordinate is uniform in [0, dimension) of the game's
                                // ScreenDimensions.
                                owner.SetParameter(p_Command.GetArgument("Parameter"),
                                    new Vector2(C2DGame.Instance.ScreenDimensions.X * (float)random.NextDouble(),
                                                C2DGame.Instance.ScreenDimensions.Y * (float)random.NextDouble()));
                                break;
                            }
                        case "SetVisual":
                            {
                                owner.SetVisual(p_Command.GetArgument("Name"));
                                break;
                            }
                        case "SetAnimatedVisual":
                            {
                                owner.SetAnimatedVisual(p_Command.GetArgument("Name"));
                                break;
                            }
                        case "SetDead":
                            {
                                owner.IsDead = true;
                                break;
                            }
                        case "SetAlive":
                            {
                                owner.IsDead = false;
                                break;
                            }
                        case "SetUpdateFunction":
                            {
                                // A Name argument takes priority. Without one, UseGoody switches
                                // to the current goody's updateState; UpdateFunction is left
                                // unchanged when no goody is held or its updateState is "none".
                                if (p_Command.HasArgument("Name"))
                                    owner.UpdateFunction = p_Command.GetArgument("Name");
                                else
                                {
                                    bool? useGoody = p_Command.ResolveArgumentBool(owner, "UseGoody", false);
                                    if (useGoody.Value && owner.CurrentGoody != null && owner.CurrentGoody.updateState != "none")
                                    {
                                        owner.UpdateFunction = owner.CurrentGoody.updateState;
                                    }
                                }

                                break;
                            }
                        case "RestorePreviousState":
                            {
                                // Reads the owner's PreviousState; this class never writes that
                                // property.
                                owner.UpdateFunction = owner.PreviousState;
                                break;
                            }
                        case "During":
                            {
                                string p1Name = p_Command.GetArgument("Parameter");
                                object p1 = owner.GetParameter(p1Name);
                                // Parameter is a float counter in real milliseconds, and Period is
                                // measured in milliseconds as well.
                                float f1 = (float)p1;

                                f1 += elapsedTimeMs;

                                float? period = p_Command.ResolveArgumentFloat(owner, "Period", false);

                                // The counter is stored only when the sub-function runs. Once a
                                // frame would push it past Period, it stays at its last stored
                                // value, so the block normally stops running until something
                                // resets the parameter. Example: Period 1000 with 16 ms frames
                                // runs about 62 times.
                                if (f1 <= period && period != null)
                                {
                                    p_Command.SubFunction.Execute(gameTime, owner, sender);
                                    owner.SetParameter(p1Name, f1);
                                }
                                break;
                            }
                        case "Periodically":
                            {
                                string p1Name = p_Command.GetArgument("Parameter");
                                object p1 = owner.GetParameter(p1Name);
                                float f1 = (float)p1;

                                // Unlike During, this counter is in seconds and uses elapsedTime,
                                // so FrameTime affects it.
                                f1 += elapsedTime;

                                float? period = p_Command.ResolveArgumentFloat(owner, "Period", false);
                                // The strict > makes the sub-function fire one frame after the
                                // counter reaches Period, and the overshoot is dropped. Example:
                                // Period 2 with 0.5 s frames counts 0.5, 1, 1.5, 2, then 2.5 fires
                                // and resets to 0, so it fires every 2.5 s.
                                if (f1 > period && period != null)
                                {
                                    f1 = 0f; // fix wraparound
                                    p_Command.SubFunction.Execute(gameTime, owner, sender);
                                }

                                owner.SetParameter(p1Name, f1);

                                break;
                            }
                        case "WithAnyDead":
                            {
                                string parameterName = p_Command.GetArgument("Parameter");
                                // From names an owner parameter that holds a List<ObjectInstance>.
                                // Only the first dead entry is stored under Parameter, and the
                                // sub-function runs once for it. If no entry is dead, nothing runs
                                // and Parameter keeps its old value.
                                List<ObjectInstance> instances = (List<ObjectInstance>)owner.GetParameter(p_Command.GetArgument("From"));
                                foreach (ObjectInstance instance in instances)
                                {
                                    if (instance.IsDead)
                                    {
                                        owner.SetParameter(parameterName, instance);

                                        p_Command.SubFunction.Execute(gameTime, owner, sender);
                                        break;
                                    }
                                }

                                break;
                            }
                        case "IfEquals":
                            {
                                float value1 = (float)owner.GetParameter(p_Command.GetArgument("Parameter"));

                                float value2 = (float)p_Command.ResolveArgumentFloat(owner, "Value", false);

                                // This is an exact float comparison, so a value built up in
                                // fractional steps such as 0.1 may never match exactly.
                                if (value1 == value2)
                                {
                                    p_Command.SubFunction.Execute(gameTime, owner, sender);
                                }
                                break;
                            }
                        case "IfGreaterThan":
                            {
                                float value1 = (float)owner.GetParameter(p_Command.GetArgument("Parameter"));
                                float value2 = (float)p_Command.ResolveArgumentFloat(owner, "Value", false);

                                if (value1 > value2)
                                {
                                    p_Command.SubFunction.Execute(gameTime, owner, sender);
                                }
                                break;
                            }
                        case "IfLessThan":
                            {
                                float value1 = (float)owner.GetParameter(p_Command.GetArgument("Parameter"));
                                float value2 = (float)p_Command.ResolveArgumentFloat(owner, "Value", false);

                                if (value1 < value2)
                                {
                                    p_Command.SubFunction.Execute(gameTime, owner, sender);
                                }
                                break;
                            }
                        case "IfUpdateFunctionIs":
                            {
                                if (owner.UpdateFunction == p_Command.GetArgument("Name"))
                                {
                                    p_Command.SubFunction.Execute(gameTime, owner, sender);
                                }
                                break;
                            }
                        case "IfUpdateFunctionIsNot":
                            {
                                if (owner.UpdateFunction != p_Command.GetArgument("Name"))
                                {
                                    p_Command.SubFunction.Execute(gameTime, owner, sender);
                                }
                                break;
                            }
                        case "IfIsBlockedOnBottom":
                            {
                                bool? value = p_Command.ResolveArgumentBool(owner, "Value", false);

                                // Comparing a bool with a bool? gives false when Value resolves to
                                // null, so in that case the sub-function never runs. The other
                                // blocked-side, world-edge and over-object tests below follow the
                                // same pattern.
                                if (owner.IsBlockedOnBottom == value)
                                {
                                    p_Command.SubFunction.Execute(gameTime, owner, sender);
                                }

                                break;
                            }
                        case "IfIsBlockedOnTop":
                            {
                                bool? value = p_Command.ResolveArgumentBool(owner, "Value", false);

                                if (owner.IsBlockedOnTop == value)
                                {
                                    p_Command.SubFunction.Execute(gameTime, owner, sender);
                                }

                                break;
                            }
                        case "IfIsBlockedOnRight":
                            {
                                bool? value = p_Command.ResolveArgumentBool(owner, "Value", false);

                                if (owner.IsBlockedOnRight == value)
                                {
                                    p_Command.SubFunction.Execute(gameTime, owner, sender);
                                }

                                break;
                            }
                        case "IfIsBlockedOnLeft":
                            {
                                bool? value = p_Command.ResolveArgumentBool(owner, "Value", false);

                                if (owner.IsBlockedOnLeft == value)
                                {
                                    p_Command.SubFunction.Execute(gameTime, owner, sender);
                                }

                                break;
                            }

                        case "IfIsStartOfTheWorld":
                            {
                                bool? value = p_Command.ResolveArgumentBool(owner, "Value", false);

                                // Runs the sub-function when the owner's start-of-world blocking
                                // flag equals Value, using the same nullable comparison as the
                                // blocked-side tests.
                                if (owner.IsBlockedByStartOfWorld == value)
                                {
                                    p_Command.SubFunction.Execute(gameTime, owner, sender);
                                }

                                break;
                            }
                        case "IfIsEndOfTheWorld":
                            {
                                bool? value = p_Command.ResolveArgumentBool(owner, "Value", false);

                                if (owner.IsBlockedByEndOfWorld == value)
                                {
                                    p_Command.SubFunction.Execute(gameTime, owner, sender);
                                }

                                break;
                            }
                        case "IsOutOfWorld":
                            {
                                bool? value = p_Command.ResolveArgumentBool(owner, "Value", false);

                                // Tests the owner's IsOutOfWorld flag against Value with the same
                                // nullable comparison.
                                if (owner.IsOutOfWorld == value)
                                {
                                    p_Command.SubFunction.Execute(gameTime, owner, sender);
                                }
                                break;
                            }
                        case "IfIsOverAnObject":
                            {
                                bool? value = p_Command.ResolveArgumentBool(owner, "Value", false);

                                if (owner.IsOverAnObject == value)
                                {
                                    p_Command.SubFunction.Execute(gameTime, owner, sender);
                                }

                                break;
                            }
                        case "ResurrectAll":
                            {
                                string instanceTypeName = p_Command.GetArgument("Type");
                                List<ObjectInstance> instances = C2DGame.Instance.objectInstances;
                                // Scans every instance in the game, not only the owner. Dead
                                // instances with a matching TypeName are revived at
                                // InitialWorldPosition. Only IsDead and WorldPosition are reset;
                                // Position and parameters keep their current values.
                                foreach (ObjectInstance objectInstance in instances)
                                {
                                    if (objectInstance.TypeName == instanceTypeName && objectInstance.IsDead)
                                    {
                                        objectInstance.IsDead = false;
                                        objectInstance.WorldPosition = objectInstance.InitialWorldPosition;
                                    }
                                }
                                break;
                            }
                        case "IfAllDead":
                            {
                                List<ObjectInstance> instances = (List<ObjectInstance>)owner.GetParameter(p_Command.GetArgument("In"));
                                bool allDead = true;
                                // An empty list counts as all dead, so the sub-function runs for
                                // an empty list too.
                                foreach (ObjectInstance p_ObjectInstance in instances)
                                {
                                    if (!p_ObjectInstance.IsDead)
                                    {
                                        allDead = false;
                                        break;
                                    }
                                }

                                if (allDead)
                                {
                                    p_Command.SubFunction.Execute(gameTime, owner, sender);
                                }
                                break;
                            }
                        case "DecrementLife":
                            {
                                // Lives drop by 1 unless Value is given. Value is truncated to an
                                // int, so 2.9 removes 2. The sub-function runs every time, after
                                // the decrement.
                                int amount = 1;
                                if (p_Command.HasArgument("Value"))
                                {
                                    float? value = p_Command.ResolveArgumentFloat(owner, "Value", false);
                                    amount = (int)value.Value;
                                }
                                C2DGame.Instance.lifes -= amount;
                                p_Command.SubFunction.Execute(gameTime, owner, sender);
                                break;
                            }
                        case "IncrementScore":
                            {
                                if (p_Command.HasArgument("Value"))
                                {
                                    // Value is truncated toward zero the same way as in
                                    // DecrementLife. Without Value, UseGoody adds the held goody's
                                    // points, and nothing is added when no goody is held.
                                    C2DGame.Instance.score += (int)p_Command.ResolveArgumentFloat(owner, "Value", false).Value;
                                }
                                else
                                {
                                    bool? useGoody = p_Command.ResolveArgumentBool(owner, "UseGoody", false);
                                    if (useGoody.Value && owner.CurrentGoody != null)
                                    {
                                        C2DGame.Instance.score += owner.CurrentGoody.points;
                                    }
                                }
                                break;
                            }
                        case "LoadLevel":
                            {
                                // After PlayLevel returns, the remaining commands in this list
                                // still run against the same owner.
                                C2DGame.Instance.PlayLevel(p_Command.GetArgument("XMLFile"), false);
                                break;
                            }
                        case "PlayMusic":
                            {

                                // Music plays only when audio is enabled and the name is a known
                                // music effect; an unknown name is skipped without error.
                                // StopMusic below follows the same rule.
                                if (CUserSettings.Audio && C2DGame.Instance.MusicEffects.ContainsKey(p_Command.GetArgument("Name")))
                                {
                                    MusicEffect song = C2DGame.Instance.MusicEffects[p_Command.GetArgument("Name")];
                                    song.PlaySong();
                                }
                                break;
                            }
                        case "StopMusic":
                            {


                                if (CUserSettings.Audio && C2DGame.Instance.MusicEffects.ContainsKey(p_Command.GetArgument("Name")))
                                {
                                    MusicEffect song = C2DGame.Instance.MusicEffects[p_Command.GetArgument("Name")];
                                    song.StopSong();
                                }

                                break;
                            }
                        case "PlayEffect":
                            {
                                // With audio off, this command returns early, so neither Name nor
                                // UseGoody is read.
                                if (!CUserSettings.Audio)
                                    break;

                                if (p_Command.HasArgument("Name"))
                                {
                                    // A Name argument takes priority. Otherwise UseGoody plays the
                                    // held goody's cue, and nothing plays when no goody is held.
                                    owner.PlayEffect(p_Command.GetArgument("Name"));
                                }
                                else
                                {
                                    bool? useGoody = p_Command.ResolveArgumentBool(owner, "UseGoody", false);
                                    if (useGoody.Value && owner.CurrentGoody != null)
                                    {
                                        owner.PlayEffect(owner.CurrentGoody.cue);
                                    }
                                }

                                break;
                            }
                        case "SendMessage":
                            {
                                // The recipient may resolve to sender. owner is passed as the
                                // message's source, together with gameTime.
                                ObjectInstance recipient = p_Command.ResolveArgumentObjectReference(owner, "To", false, sender);
                                string message = p_Command.GetArgument("Message");
                                recipient.SendMessage(owner, message, gameTime);
                                break;
                            }
                        default:
                            // Any unknown command name throws, and the catch then disables the
                            // function, so one misspelt command stops every command of this
                            // function on all later frames. Names that start with '_' are skipped
                            // earlier and never reach this point.
                            throw new ArgumentException("Don't know how to execute\"" + p_Command.Name + "\"");
                    }
                }
            }
            catch (Exception p_Exception)
            {
                // Only the function name, the owner and the exception message are logged; the
                // exception's stack trace is not.
                Demo360.CFramework.Log("Failed to execute function \"{0}\" on owner \"{1}\" with error:\n***\n{2}\n***", Name, owner, p_Exception.Message);
                disabled = true;
            }

        }

        /// <summary>
        /// Standard 2D rotation by an angle in radians: X' = cos·X − sin·Y and Y' = sin·X + cos·Y.
        /// Example: (1,0) rotated by π/2 gives about (0,1). val is passed by ref but only read, and
        /// the result is returned as a new vector, which the callers here assign.
        /// </summary>
        public static Vector2 RotateVector(ref Vector2 val, float angle)
        {
            Vector2 res = Vector2.Zero;
            float sinVal = (float)Math.Sin(angle);
            float cosVal = (float)Math.Cos(angle);
            res.X = cosVal * val.X - sinVal * val.Y;
            res.Y = sinVal * val.X + cosVal * val.Y;
            return res;
        }
    }
}
