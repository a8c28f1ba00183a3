using System.Runtime.InteropServices;

namespace Desktop
{
    /// <summary>
    /// The Windows XInput game pad API, as the emulation loop polls it.
    /// </summary>
    public static class XInput
    {
        public const ushort XINPUT_GAMEPAD_DPAD_UP = 0x0001;
        public const ushort XINPUT_GAMEPAD_DPAD_DOWN = 0x0002;
        public const ushort XINPUT_GAMEPAD_DPAD_LEFT = 0x0004;
        public const ushort XINPUT_GAMEPAD_DPAD_RIGHT = 0x0008;
        public const ushort XINPUT_GAMEPAD_A = 0x1000;
        public const ushort XINPUT_GAMEPAD_B = 0x2000;

        [StructLayout(LayoutKind.Sequential)]
        public struct XINPUT_GAMEPAD
        {
            public ushort wButtons;
            public byte bLeftTrigger;
            public byte bRightTrigger;
            public short sThumbLX;
            public short sThumbLY;
            public short sThumbRX;
            public short sThumbRY;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct XINPUT_STATE
        {
            public uint dwPacketNumber;
            public XINPUT_GAMEPAD Gamepad;
        }

        /// <summary>
        /// Returns 0 when the pad is connected, and ERROR_DEVICE_NOT_CONNECTED (1167) when not.
        /// </summary>
        [DllImport("xinput1_4.dll")]
        public static extern int XInputGetState(int dwUserIndex, out XINPUT_STATE pState);
    }
}
