/*
 * Stand-in for Windows' user32.dll, which Mono lacks: only GetKeyState, answering for the Ctrl key
 * (VK_CONTROL) from the X server's keymap, as OMKeyboardState asks when the tray menu opens.
 * Built with gcc by sysarex.csproj off Windows and mapped in its App.config (dllmap).
 */
#include <X11/Xlib.h>
#include <X11/keysym.h>

#define VK_CONTROL 0x11

static int is_down(Display *display, const char *keys, KeySym sym)
{
    KeyCode code = XKeysymToKeycode(display, sym);
    return code != 0 && (keys[code / 8] & (1 << (code % 8)));
}

short GetKeyState(int nVirtKey)
{
    char keys[32];
    int down;
    Display *display;

    if (nVirtKey != VK_CONTROL || (display = XOpenDisplay(NULL)) == NULL)
        return 0;
    XQueryKeymap(display, keys);
    down = is_down(display, keys, XK_Control_L) || is_down(display, keys, XK_Control_R);
    XCloseDisplay(display);
    /* The high-order bit tells that the key is down. */
    return down ? (short)0x8000 : 0;
}
