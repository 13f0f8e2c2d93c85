/* Stand-in for the serial hardware's modem lines, which a pseudo-terminal lacks.
   LD_PRELOAD library: where ioctl fails with ENOTTY for TIOCMGET, TIOCMSET, TIOCMBIS or TIOCMBIC,
   it keeps the line bits itself and returns 0; every other call passes through untouched.
   Build: gcc -shared -fPIC -o modemlines.so modemlines.c -ldl */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

static int lines;

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real)(int, unsigned long, void *);
    va_list ap;
    va_start(ap, request);
    int *bits = va_arg(ap, int *);
    va_end(ap);
    if (!real)
        real = (int (*)(int, unsigned long, void *)) dlsym(RTLD_NEXT, "ioctl");
    int rc = real(fd, request, bits);
    if (rc == 0 || errno != ENOTTY)
        return rc;
    switch (request)
    {
    case TIOCMGET: *bits = lines; return 0;
    case TIOCMSET: lines = *bits; return 0;
    case TIOCMBIS: lines |= *bits; return 0;
    case TIOCMBIC: lines &= ~*bits; return 0;
    }
    return rc;
}
