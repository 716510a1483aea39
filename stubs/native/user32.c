/* Stand-in for the Windows user32 functions ErpClient and the updater call. There is no Windows
 * window manager here: EnumWindows enumerates no windows, and the others do nothing. */
#include <string.h>

typedef int (*EnumWindowsCallback)(int hwnd, int lParam);

int EnumWindows(EnumWindowsCallback callback, int lParam) { return 1; }
void GetWindowText(int hwnd, char *text, int max) { if (max > 0) text[0] = 0; }
int ShowWindowAsync(int hwnd, int cmdShow) { return 1; }
int SetForegroundWindow(int hwnd) { return 1; }
int SendMessage(void *hwnd, unsigned int msg, unsigned long wParam, unsigned long lParam) { return 0; }
int ReleaseCapture(void) { return 1; }
