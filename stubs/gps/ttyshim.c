/*
 * Stand-in for the modem lines (DTR, RTS, ...) of a serial port, preloaded into mono
 * (LD_PRELOAD=libttyshim.so) so that System.IO.Ports.SerialPort can open the GPS stand-in's
 * pseudo-terminal: a pseudo-terminal has no modem lines and refuses TIOCMBIS, TIOCMBIC, TIOCMGET
 * and TIOCMSET. When the real ioctl fails for just these requests, the lines are kept here per
 * descriptor and the call succeeds. Every other request is passed through unchanged.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdarg.h>
#include <sys/ioctl.h>

static int lines[1024];

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *);
    va_list ap;
    va_start(ap, request);
    int *arg = va_arg(ap, int *);
    va_end(ap);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    int r = real_ioctl(fd, request, arg);
    if (r == 0 || fd < 0 || fd >= 1024)
        return r;
    switch (request) {
    case TIOCMBIS: lines[fd] |= *arg; return 0;
    case TIOCMBIC: lines[fd] &= ~*arg; return 0;
    case TIOCMSET: lines[fd] = *arg; return 0;
    case TIOCMGET: *arg = lines[fd]; return 0;
    }
    return r;
}
