/*
 * Stand-in for coredll.dll, the Windows CE system library, which cannot be had on Linux.
 * Built as libcoredll.so; the program's [DllImport("coredll.dll")] declarations find it.
 * This file: the performance counter (a monotonic clock), the speaker (PlaySound writes the
 * sound it would play to stderr) and the idle timer. The accelerometer card is in card.c.
 */
#include <stdint.h>
#include <stdio.h>
#include <time.h>

int QueryPerformanceFrequency(int64_t *frequency)
{
    *frequency = 1000000000LL;
    return 1;
}

int QueryPerformanceCounter(int64_t *counter)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    *counter = (int64_t)ts.tv_sec * 1000000000LL + ts.tv_nsec;
    return 1;
}

int PlaySound(const char *sound, void *module, int flags)
{
    fprintf(stderr, "PlaySound: %s\n", sound ? sound : "(none)");
    fflush(stderr);
    return 1;
}

void SystemIdleTimerReset(void)
{
}
