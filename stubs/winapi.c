/* Stand-in for the two Windows DLL functions the program calls (kernel32 FreeConsole, User32
 * GetKeyState), built into libwinapi.so and mapped to both DLL names by <dllmap> in SAC.exe.config.
 * The keyboard is a device: a key counts as held while its decimal code is listed in the file named
 * by the environment variable HELD_KEYS (codes separated by white space). */
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

void FreeConsole(void) {}

static unsigned char held[256];
static struct timespec last_read;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

/* 128 (the high bit) when vk is held, else 0. The caller polls all 256 codes every millisecond,
 * so the file is read again at most every 5 ms. */
unsigned char GetKeyState(unsigned char vk)
{
    struct timespec now;
    unsigned char res;
    pthread_mutex_lock(&lock);
    clock_gettime(CLOCK_MONOTONIC, &now);
    if ((now.tv_sec - last_read.tv_sec) * 1000 + (now.tv_nsec - last_read.tv_nsec) / 1000000 >= 5) {
        const char *path = getenv("HELD_KEYS");
        FILE *f = path ? fopen(path, "r") : NULL;
        int code;
        last_read = now;
        memset(held, 0, sizeof held);
        if (f) {
            while (fscanf(f, "%d", &code) == 1)
                if (code >= 0 && code < 256)
                    held[code] = 128;
            fclose(f);
        }
    }
    res = held[vk];
    pthread_mutex_unlock(&lock);
    return res;
}
