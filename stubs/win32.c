/* Stand-in for the two Windows console calls that Program.Main makes, GetConsoleWindow
   (kernel32.dll) and ShowWindow (user32.dll). Under Mono there is no console window: there is no
   window to give, and showing or hiding one does nothing. App.config maps both DLLs here. */
void *GetConsoleWindow(void)
{
    return 0;
}

int ShowWindow(void *hWnd, int nCmdShow)
{
    return 0;
}
