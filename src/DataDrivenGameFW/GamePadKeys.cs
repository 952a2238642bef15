/*
 * Numbers the gamepad inputs 0 to 23: face and menu buttons, d-pad directions, triggers, shoulders
 * and stick clicks, followed by a minimum and a maximum entry for each axis of both thumbsticks.
 */
namespace DataDrivenGameFW
{
    public enum GamePadKeys
    {
        Start = 0,
        Back = 1,
        A = 2,
        B = 3,
        X = 4,
        Y = 5,
        Up = 6,
        Down = 7,
        Left = 8,
        Right = 9,
        LeftTrigger = 10,
        RightTrigger = 11,
        LeftShoulder = 12,
        RightShoulder = 13,
        LeftStick = 14,
        RightStick = 15,
        ThumbstickLeftXMin = 16,
        ThumbstickLeftXMax = 17,
        ThumbstickLeftYMin = 18,
        ThumbstickLeftYMax = 19,
        ThumbstickRightXMin = 20,
        ThumbstickRightXMax = 21,
        ThumbstickRightYMin = 22,
        ThumbstickRightYMax = 23,
    }
}
