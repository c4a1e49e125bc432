/* Stand-in for the Windows console calls that DataImport makes: kernel32's GetConsoleWindow
   and user32's ShowWindow, which Mono on Linux lacks. There is no console window to hide
   here: the handle is a fixed token and ShowWindow only keeps the state asked for.
   Built as libuser32.so beside DataImport.exe (answers user32.dll) and preloaded with
   LD_PRELOAD (answers kernel32.dll, which Mono maps to itself). */
static int shown = 1;

void *GetConsoleWindow(void)
{
    return (void *)1;
}

int ShowWindow(void *hWnd, int nCmdShow)
{
    int was = shown;
    shown = nCmdShow != 0;
    return was;
}
