/*
 * STAND-IN, not the real user32: the game's window for SWRS_BGM on a machine without Windows or
 * the game. The "window" exists while the memory image file named by SWRS_GAME_IMAGE exists
 * (see kernel32.c); window class and title are not compared.
 */
#include <stdint.h>
#include <stdlib.h>
#include <unistd.h>

void *FindWindow(const char *className, const char *windowName)
{
    const char *image = getenv("SWRS_GAME_IMAGE");
    (void)className;
    (void)windowName;
    return image != NULL && access(image, R_OK) == 0 ? (void *)(intptr_t)1 : NULL;
}

int GetWindowThreadProcessId(void *window, int *processId)
{
    (void)window;
    *processId = (int)getpid();
    return 1;
}
