/* Stand-in for the four user32 functions that Program.cs imports, for Mono on X11, which has no
   global hotkey and no system move loop. Built into libuser32.so beside the exe, where Mono finds
   it for DllImport("user32.dll"). Windows uses the real user32. */
#include <stdint.h>

int RegisterHotKey(void *hWnd, int id, int fsModifiers, int vk) { return 1; }
int UnregisterHotKey(void *hWnd, int id) { return 1; }
int ReleaseCapture(void) { return 1; }
intptr_t SendMessage(void *hWnd, int msg, intptr_t wParam, intptr_t lParam) { return 0; }
