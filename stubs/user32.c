/* Stand-in for Windows' user32 (the host): the two calls that Form1 makes to drag its window succeed and do nothing. */
int ReleaseCapture(void) { return 1; }
int PostMessage(void *hWnd, unsigned msg, unsigned wParam, unsigned lParam) { return 1; }
