/* Stand-in for Windows' user32.dll: the guide window that PostMessage would reach is not here, so
   each message is written as one line to standard output instead. Built as libuser32.so, which
   Mono loads for DllImport("user32.dll"). */
#include <stdio.h>

int PostMessage(void *hWnd, int Msg, int wParam, int lParam)
{
    printf("PostMessage hWnd=%ld msg=%d wParam=%d lParam=%d\n", (long)hWnd, Msg, wParam, lParam);
    fflush(stdout);
    return 1;
}
