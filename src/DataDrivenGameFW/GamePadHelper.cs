/*
 * Turns the per-frame state of one XNA gamepad into pressed and released events, and also exposes
 * the latest readings through properties. Update is the driver and should be called once per
 * frame: it reads a fresh GamePadState for the stored player into state, compares it button by
 * button with oldstate, raises the matching events, and then copies state into oldstate. isPressed
 * holds the rule for when a key counts as down. The Pressed properties and the Update comparisons
 * both use it, so all of them agree on the trigger threshold. Every property reflects only the
 * most recent Update, and before the first call they read a zero-initialised state.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace DataDrivenGameFW
{
    /// <summary>
    /// A Class to encapsulate an XNA GamePad for a given player
    /// and provide events for state changes in states.
    /// 
    /// Overview of the Design Is based on the Input Helper Classes for Keyboard
    /// and Mouse. However there is a few differences which is unique
    /// for an GamePad. Check every method for more information.
    /// 
    /// 
    /// Gamepad Name Mapping for Xbox360 Pad
    /// ====================================
    /// 
    /// X   Y
    /// A   B
    /// 
    /// Back
    /// Start
    /// 
    /// Left            LeftShoulder
    /// Right           RightShoulder
    /// Up              LeftTrigger
    /// Down            RightTrigger
    /// 
    /// LeftStick       RightStick
    /// 
    /// </summary>
    internal class GamePadHelper
    {
        #region Constructors
        /// <summary>
        /// Only stores the player index; no pad is read until the first Update, so the properties
        /// return default values until then.
        /// </summary>
        public GamePadHelper(PlayerIndex player)
        {
            this.player = player;
        }
        #endregion

        #region Delegate
        /// <summary>
        /// Handlers receive no arguments, so a handler that needs more than the fact of the change
        /// (for example a thumbstick value) must read it back from this helper's properties.
        /// </summary>
        public delegate void ehInputStateChange();
        #endregion

        #region Events
        /// <summary>
        /// Each Pressed event fires once on the Update where its key goes from up to down. Holding
        /// the key does not repeat it. A press and release that both happen between two Update
        /// calls raise nothing.
        /// </summary>
        public event ehInputStateChange evtAPressed = null;
        public event ehInputStateChange evtBPressed = null;
        public event ehInputStateChange evtXPressed = null;
        public event ehInputStateChange evtYPressed = null;

        public event ehInputStateChange evtStartPressed = null;
        public event ehInputStateChange evtBackPressed = null;
        public event ehInputStateChange evtLeftShoulderPressed = null;
        public event ehInputStateChange evtRightShoulderPressed = null;
        public event ehInputStateChange evtLeftTriggerPressed = null;
        public event ehInputStateChange evtRightTriggerPressed = null;

        public event ehInputStateChange evtLeftStickPressed = null;
        public event ehInputStateChange evtRightStickPressed = null;

        public event ehInputStateChange evtUpPressed = null;
        public event ehInputStateChange evtDownPressed = null;
        public event ehInputStateChange evtLeftPressed = null;
        public event ehInputStateChange evtRightPressed = null;


        /// <summary>
        /// Each Released event fires once on the Update where its key goes from down to up. It is
        /// the counterpart of the Pressed event raised for the same key.
        /// </summary>
        public event ehInputStateChange evtAReleased = null;
        public event ehInputStateChange evtBReleased = null;
        public event ehInputStateChange evtXReleased = null;
        public event ehInputStateChange evtYReleased = null;

        public event ehInputStateChange evtStartReleased = null;
        public event ehInputStateChange evtBackReleased = null;

        public event ehInputStateChange evtLeftShoulderReleased = null;
        public event ehInputStateChange evtRightShoulderReleased = null;
        public event ehInputStateChange evtLeftTriggerReleased = null;
        public event ehInputStateChange evtRightTriggerReleased = null;

        public event ehInputStateChange evtLeftStickReleased = null;
        public event ehInputStateChange evtRightStickReleased = null;

        public event ehInputStateChange evtUpReleased = null;
        public event ehInputStateChange evtDownReleased = null;
        public event ehInputStateChange evtLeftReleased = null;
        public event ehInputStateChange evtRightReleased = null;
        #endregion

        #region Properties
        /// <summary>
        /// The raw snapshot from the last Update, including IsConnected. Before any Update it is
        /// the struct's default value.
        /// </summary>
        public GamePadState State
        {
            get { return state; }
        }

        /// <summary>
        /// Returns 0 when the pad is disconnected, so a caller can feed this straight into movement
        /// without checking the connection itself. The other three stick axes follow the same rule.
        /// </summary>
        public float ThumbStickLeftX
        {
            get 
            {
                if (!state.IsConnected)
                    return 0;
                else
                    return state.ThumbSticks.Left.X; 
            }
        }

        public float ThumbStickLeftY
        {
            get 
            {
                if (!state.IsConnected)
                    return 0;
                else
                    return state.ThumbSticks.Left.Y; 
            }
        }

        public float ThumbStickRightX
        {
            get
            {
                if (!state.IsConnected)
                    return 0;
                else
                    return state.ThumbSticks.Right.X; 
            }
        }

        public float ThumbStickRightY
        {
            get
            {
                if (!state.IsConnected)
                    return 0;
                else
                    return state.ThumbSticks.Right.Y; 
            }
        }

        /// <summary>
        /// Unlike the stick axes, the Pressed properties do not check IsConnected and report
        /// whatever the last read state holds. For the triggers they apply the analog threshold in
        /// isPressed rather than a button state.
        /// </summary>
        public bool LeftTriggerPressed
        {
            get { return isPressed(GamePadKeys.LeftTrigger); }
        }

        public bool RightTriggerPressed
        {
            get { return isPressed(GamePadKeys.RightTrigger); }
        }

        public bool LeftShoulderPressed
        {
            get { return isPressed(GamePadKeys.LeftShoulder); }
        }

        public bool RightShoulderPressed
        {
            get { return isPressed(GamePadKeys.RightShoulder); }
        }

        public bool LeftStickPressed
        {
            get { return isPressed(GamePadKeys.LeftStick); }
        }

        public bool RightStickPressed
        {
            get { return isPressed(GamePadKeys.RightStick); }
        }

        public bool UpPressed
        {
            get { return isPressed(GamePadKeys.Up); }
        }

        public bool DownPressed
        {
            get { return isPressed(GamePadKeys.Down); }
        }

        public bool LeftPressed
        {
            get { return isPressed(GamePadKeys.Left); }
        }

        public bool RightPressed
        {
            get { return isPressed(GamePadKeys.Right); }
        }

        public bool APressed
        {
            get { return isPressed(GamePadKeys.A); }
        }

        public bool BPressed
        {
            get { return isPressed(GamePadKeys.B); }
        }

        public bool XPressed
        {
            get { return isPressed(GamePadKeys.X); }
        }

        public bool YPressed
        {
            get { return isPressed(GamePadKeys.Y); }
        }

        public bool StartPressed
        {
            get { return isPressed(GamePadKeys.Start); }
        }

        public bool BackPressed
        {
            get { return isPressed(GamePadKeys.Back); }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Check if a Key is pressed.
        /// 
        /// For regular keys a state of ButtonState.Pressed is checked.
        /// for Trigger keys the Value (position) is checked to be over a THRESHHOLD.
        /// </summary>
        public bool isPressed(GamePadKeys key)
        {
            // Reads only state, never oldstate, so the answer is always about the most recent
            // Update; Update relies on this when it compares the current value against oldstate.
            switch (key)
            {
                // Single States are handled ordinary
                case GamePadKeys.A:         return (state.Buttons.A == ButtonState.Pressed);
                case GamePadKeys.B:         return (state.Buttons.B == ButtonState.Pressed);
                case GamePadKeys.X:         return (state.Buttons.X == ButtonState.Pressed);
                case GamePadKeys.Y:         return (state.Buttons.Y == ButtonState.Pressed);
                case GamePadKeys.Start:     return (state.Buttons.Start == ButtonState.Pressed);
                case GamePadKeys.Back:      return (state.Buttons.Back == ButtonState.Pressed);

                // Analog Positions are handled as compares over a Threshold (TriggerPulledEpsilon)
                case GamePadKeys.LeftTrigger:   return (state.Triggers.Left > TriggerPulledEpsilon);
                // The comparison is strict: with the threshold at 0.05, a trigger at 0.03 or
                // exactly 0.05 is not pressed, and one at 0.06 is.
                case GamePadKeys.RightTrigger:  return (state.Triggers.Right > TriggerPulledEpsilon);

                case GamePadKeys.LeftShoulder:  return (state.Buttons.LeftShoulder == ButtonState.Pressed);
                case GamePadKeys.RightShoulder:  return (state.Buttons.RightShoulder == ButtonState.Pressed);

                case GamePadKeys.LeftStick:  return (state.Buttons.LeftStick == ButtonState.Pressed);
                case GamePadKeys.RightStick:  return (state.Buttons.RightStick == ButtonState.Pressed);

                case GamePadKeys.Up:        return (state.DPad.Up == ButtonState.Pressed);
                case GamePadKeys.Down:      return (state.DPad.Down == ButtonState.Pressed);
                case GamePadKeys.Left:      return (state.DPad.Left == ButtonState.Pressed);
                case GamePadKeys.Right:     return (state.DPad.Right == ButtonState.Pressed);

                // Any GamePadKeys value without a case here is reported as not pressed, so it can
                // never raise an event through Update either.
                default: return false;
            }
        }

        /// <summary>
        /// Update the GamePad, get current state and compare to old state if events are 
        /// to be fired!
        /// </summary>
        public void Update()
        {
            // Read out current state from the XNA GamePad
            state = GamePad.GetState(player);

            // When the pad is disconnected no events are raised at all, but oldstate is still
            // overwritten with the disconnected read. Events resume on the first connected frame,
            // compared against that disconnected snapshot. Handlers are called synchronously in a
            // fixed order: face buttons, Start, Back, shoulders, triggers, stick clicks, then the
            // DPad. While they run, state already holds the new frame and oldstate still holds the
            // previous one.
            if (state.IsConnected)
            { 
                // Send events
                if (state.Buttons.A != oldstate.Buttons.A)
                {
                    // Reached only when the button's value differs between the two frames, so
                    // isPressed alone tells the direction: true raises Pressed, false raises
                    // Released. Each event is null-checked because no handler may be attached.
                    // Every digital button and DPad direction below follows this same pattern.
                    if (isPressed(GamePadKeys.A))
                    { if (evtAPressed != null) evtAPressed(); }
                    else
                    { if (evtAReleased != null) evtAReleased(); }
                }
                if (state.Buttons.B != oldstate.Buttons.B)
                {
                    if (isPressed(GamePadKeys.B))
                    { if (evtBPressed != null) evtBPressed(); }
                    else
                    { if (evtBReleased != null) evtBReleased(); }

                }
                if (state.Buttons.X != oldstate.Buttons.X)
                {
                    if (isPressed(GamePadKeys.X))
                    { if (evtXPressed != null) evtXPressed(); }
                    else
                    { if (evtXReleased != null) evtXReleased(); }

                }
                if (state.Buttons.Y != oldstate.Buttons.Y)
                {
                    if (isPressed(GamePadKeys.Y))
                    { if (evtYPressed != null) evtYPressed(); }
                    else
                    { if (evtYReleased != null) evtYReleased(); }

                }
                if (state.Buttons.Start != oldstate.Buttons.Start)
                {
                    if (isPressed(GamePadKeys.Start))
                    { if (evtStartPressed != null) evtStartPressed(); }
                    else
                    { if (evtStartReleased != null) evtStartReleased(); }

                }
                if (state.Buttons.Back != oldstate.Buttons.Back)
                {
                    if (isPressed(GamePadKeys.Back))
                    { if (evtBackPressed != null) evtBackPressed(); }
                    else
                    { if (evtBackReleased != null) evtBackReleased(); }

                }
                if (state.Buttons.LeftShoulder != oldstate.Buttons.LeftShoulder)
                {
                    if (isPressed(GamePadKeys.LeftShoulder))
                    { if (evtLeftShoulderPressed != null) evtLeftShoulderPressed(); }
                    else
                    { if (evtLeftShoulderReleased != null) evtLeftShoulderReleased(); }

                }
                if (state.Buttons.RightShoulder != oldstate.Buttons.RightShoulder)
                {
                    if (isPressed(GamePadKeys.RightShoulder))
                    { if (evtRightShoulderPressed != null) evtRightShoulderPressed(); }
                    else
                    { if (evtRightShoulderReleased != null) evtRightShoulderReleased(); }

                }
                // The triggers are analog, so comparing raw values would raise an event for every
                // small movement. Both frames are first reduced to above or below the threshold,
                // and only a crossing counts. For example, 0.04 to 0.06 raises LeftTriggerPressed,
                // 0.06 to 0.30 raises nothing, and 0.30 to 0.02 raises LeftTriggerReleased. The
                // old side repeats the threshold test by hand because isPressed only looks at the
                // current state.
                if ((isPressed(GamePadKeys.LeftTrigger)) != (oldstate.Triggers.Left > TriggerPulledEpsilon))
                {
                    if (isPressed(GamePadKeys.LeftTrigger))
                    { if (evtLeftTriggerPressed != null) evtLeftTriggerPressed(); }
                    else
                    { if (evtLeftTriggerReleased != null) evtLeftTriggerReleased(); }

                }
                if ((isPressed(GamePadKeys.RightTrigger)) != (oldstate.Triggers.Right > TriggerPulledEpsilon))
                {
                    if (isPressed(GamePadKeys.RightTrigger))
                    { if (evtRightTriggerPressed != null) evtRightTriggerPressed(); }
                    else
                    { if (evtRightTriggerReleased != null) evtRightTriggerReleased(); }

                }
                if (state.Buttons.LeftStick != oldstate.Buttons.LeftStick)                        
                {
                    if (isPressed(GamePadKeys.LeftStick))
                    { if (evtLeftStickPressed != null) evtLeftStickPressed(); }
                    else
                    { if (evtLeftStickReleased != null) evtLeftStickReleased(); }

                }
                if (state.Buttons.RightStick != oldstate.Buttons.RightStick)                    
                {
                    if (isPressed(GamePadKeys.RightStick))
                    { if (evtRightStickPressed != null) evtRightStickPressed(); }
                    else
                    { if (evtRightStickReleased != null) evtRightStickReleased(); }

                }
                if (state.DPad.Up != oldstate.DPad.Up)
                {
                    if (isPressed(GamePadKeys.Up))
                    { if (evtUpPressed != null) evtUpPressed(); }
                    else
                    { if (evtUpReleased != null) evtUpReleased(); }

                }
                if (state.DPad.Down != oldstate.DPad.Down)
                {
                    if (isPressed(GamePadKeys.Down))
                    { if (evtDownPressed != null) evtDownPressed(); }
                    else
                    { if (evtDownReleased != null) evtDownReleased(); }

                }
                if (state.DPad.Left != oldstate.DPad.Left)
                {
                    if (isPressed(GamePadKeys.Left))
                    { if (evtLeftPressed != null) evtLeftPressed(); }
                    else
                    { if (evtLeftReleased != null) evtLeftReleased(); }

                }
                if (state.DPad.Right != oldstate.DPad.Right)
                {
                    if (isPressed(GamePadKeys.Right))
                    { if (evtRightPressed != null) evtRightPressed(); }
                    else
                    { if (evtRightReleased != null) evtRightReleased(); }

                }
            }

            // keep the oldstate for next state "compare"
            oldstate = state;
        }
        #endregion

        #region private fields
        /// <summary>
        /// This Epsilon sets the threshold for the triggers (analog Values!)
        /// to be detected as pressed or released.
        /// </summary>
        float TriggerPulledEpsilon = 0.05f;

        /// <summary>
        /// Fixed at construction; every Update reads this same pad.
        /// </summary>
        PlayerIndex player;
        /// <summary>
        /// state is the current frame and oldstate the previous one, and the pair is rotated at the
        /// end of each Update. oldstate starts zero-initialised, with no button down and triggers
        /// at 0. So on the first Update, any key already held differs from it and raises its
        /// Pressed event.
        /// </summary>
        GamePadState state,
                     oldstate;
        #endregion
    }
}
