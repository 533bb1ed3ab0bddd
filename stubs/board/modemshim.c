/* Stand-in part of the 8051 board on a serial line: an LD_PRELOAD shim for Mono's SerialPort.
 * A pseudo-terminal has no modem lines, so the ioctls that read or set them (DTR, RTS, ...)
 * fail there and Mono refuses to open the port. This shim lets those calls succeed on a
 * pseudo-terminal, with every line read as off; every other ioctl goes through untouched. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *);
    va_list ap;
    void *arg;
    int r;

    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    r = real_ioctl(fd, request, arg);
    if (r == -1 && (errno == EINVAL || errno == ENOTTY) &&
        (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
        if (request == TIOCMGET && arg)
            *(int *)arg = 0;
        return 0;
    }
    return r;
}
