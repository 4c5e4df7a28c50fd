/* Stand-in for user32.dll (built as libuser32.so): only the three calls RunClass makes.
   A window's handle is the id of the process that owns it; the desktop is the folder $USER32_DESKTOP. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>

static FILE *desktop_file(const char *name, const char *mode)
{
    char path[4096];
    snprintf(path, sizeof path, "%s/%s", getenv("USER32_DESKTOP"), name);
    return fopen(path, mode);
}

intptr_t GetForegroundWindow(void)
{
    long hWnd = 0;
    FILE *f = desktop_file("foreground", "r");
    if (f)
    {
        if (fscanf(f, "%ld", &hWnd) != 1)
            hWnd = 0;
        fclose(f);
    }
    return hWnd;
}

uint32_t GetWindowThreadProcessId(intptr_t hWnd, uint32_t *lpdwProcessId)
{
    *lpdwProcessId = (uint32_t)hWnd;
    return (uint32_t)hWnd;
}

int SetWindowPos(intptr_t hWnd, intptr_t hWndInsertAfter, int X, int Y, int cx, int cy, uint32_t uFlags)
{
    FILE *f = desktop_file("zorder", "a");
    if (!f)
        return 0;
    fprintf(f, "%ld\t%ld\t%u\n", (long)hWnd, (long)hWndInsertAfter, uFlags);
    fclose(f);
    return 1;
}
