/* Stand-in for the two Windows user32 calls the client makes; Mono finds libuser32.so beside the
   program. There is no DPI awareness to set and no foreground window to force on this desktop. */
int SetProcessDPIAware(void) { return 1; }
int SetForegroundWindow(int window) { return 1; }
