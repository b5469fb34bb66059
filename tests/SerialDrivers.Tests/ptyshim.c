/* Test stand-in, preloaded into the test host (LD_PRELOAD, see SerialDrivers.Tests.csproj): lets
 * Mono 6.8's System.IO.Ports.SerialPort open a pseudo-terminal, the serial port of the device
 * stand-ins. SerialPort.Open reads and sets the modem lines (DTR, RTS); a pseudo-terminal has none
 * and Linux answers those ioctls with ENOTTY, which that Mono takes as a failure to open. Here a
 * line without modem lines reads as all lines off and setting them does nothing. Every other
 * ioctl, and these on a real port, go through unchanged. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <asm/ioctls.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*next)(int, unsigned long, void *);
    va_list list;
    va_start(list, request);
    void *arg = va_arg(list, void *);
    va_end(list);
    if (!next)
        next = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    int result = next(fd, request, arg);
    if (result == -1 && errno == ENOTTY
        && (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC))
    {
        if (request == TIOCMGET)
            *(int *)arg = 0;
        result = 0;
    }
    return result;
}
