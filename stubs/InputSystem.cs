// Stand-in for Unity's Input System package: the keyboard with the keys the plug-in reads. The host
// presses a key for one frame.
namespace UnityEngine.InputSystem
{
    public sealed class Keyboard
    {
        public static Keyboard? current { get; set; }

        public KeyControl f7Key { get; } = new KeyControl();
        public KeyControl f8Key { get; } = new KeyControl();
        public KeyControl f9Key { get; } = new KeyControl();
    }

    public sealed class KeyControl
    {
        public bool wasPressedThisFrame { get; set; }
    }
}
