// Stand-in for SharpDX.XInput, which src/JoyInX/JoyInX.cs uses; that package is not served by
// any registry. A gamepad is a device and none is attached here: every controller answers
// IsConnected false, and GetState() gives a state with no button pressed.
using System;

namespace SharpDX.XInput
{
    public enum UserIndex { One, Two, Three, Four }

    [Flags]
    public enum GamepadButtonFlags : ushort
    {
        None = 0
    }

    public struct Gamepad
    {
        public GamepadButtonFlags Buttons;
    }

    public struct State
    {
        public Gamepad Gamepad;
    }

    public class Controller
    {
        public Controller(UserIndex userIndex) { }

        public bool IsConnected => false;

        public State GetState() => new State();
    }
}
