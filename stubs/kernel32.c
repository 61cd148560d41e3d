/*
 * STAND-IN, not the real kernel32: the game's process memory for SWRS_BGM on a machine without
 * Windows or the game. The memory is the file named by SWRS_GAME_IMAGE: a read at an address
 * reads the file at that offset. OpenProcess opens the file; the handle is its descriptor plus 1.
 */
#include <fcntl.h>
#include <stdint.h>
#include <stdlib.h>
#include <unistd.h>

void *OpenProcess(int desiredAccess, int inheritHandle, int processId)
{
    const char *image = getenv("SWRS_GAME_IMAGE");
    int fd = image != NULL ? open(image, O_RDONLY) : -1;
    (void)desiredAccess;
    (void)inheritHandle;
    (void)processId;
    return (void *)(intptr_t)(fd + 1);
}

int ReadProcessMemory(void *process, const void *address, void *buffer, size_t size, size_t *read)
{
    ssize_t n = pread((int)(intptr_t)process - 1, buffer, size, (off_t)(intptr_t)address);
    *read = n < 0 ? 0 : (size_t)n;
    return n == (ssize_t)size;
}

int CloseHandle(void *handle)
{
    return close((int)(intptr_t)handle - 1) == 0;
}
