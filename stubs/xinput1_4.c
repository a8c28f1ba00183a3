/* Stand-in for the Windows XInput DLL (xinput1_4.dll), i.e. the game pad, which this machine
   lacks. Desktop.csproj builds it as libxinput1_4.so when not built on Windows, and Mono loads
   that file for DllImport("xinput1_4.dll"). Pad 0 is connected while the environment variable
   XINPUT_BUTTONS holds its button word in hex (e.g. 0x1008 for A and right); with the variable
   unset, and for every other pad, it answers ERROR_DEVICE_NOT_CONNECTED. */
#include <stdlib.h>
#include <string.h>

#define ERROR_DEVICE_NOT_CONNECTED 1167

typedef struct
{
    unsigned short wButtons;
    unsigned char bLeftTrigger;
    unsigned char bRightTrigger;
    short sThumbLX;
    short sThumbLY;
    short sThumbRX;
    short sThumbRY;
} XINPUT_GAMEPAD;

typedef struct
{
    unsigned int dwPacketNumber;
    XINPUT_GAMEPAD Gamepad;
} XINPUT_STATE;

unsigned int XInputGetState(unsigned int dwUserIndex, XINPUT_STATE *pState)
{
    const char *buttons = getenv("XINPUT_BUTTONS");
    if (dwUserIndex != 0 || buttons == NULL)
        return ERROR_DEVICE_NOT_CONNECTED;

    memset(pState, 0, sizeof *pState);
    pState->Gamepad.wButtons = (unsigned short)strtoul(buttons, NULL, 16);
    return 0;
}
