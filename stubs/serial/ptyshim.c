/* Stand-in for a serial port's modem lines (README, "Stand-ins"): an LD_PRELOAD shim that answers
 * the modem-control ioctls (TIOCMGET/SET/BIS/BIC) with success on a pty, where the kernel refuses
 * them, so that Mono's SerialPort can open the socat pty that stands in for a COM port.
 * Build: gcc -shared -fPIC -o libptyshim.so ptyshim.c -ldl */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long req, ...)
{
    static int (*real)(int, unsigned long, ...) = 0;
    if (!real)
        real = dlsym(RTLD_NEXT, "ioctl");
    va_list ap;
    va_start(ap, req);
    void *arg = va_arg(ap, void *);
    va_end(ap);
    int r = real(fd, req, arg);
    if (r == -1 && (errno == ENOTTY || errno == EINVAL) &&
        (req == TIOCMGET || req == TIOCMSET || req == TIOCMBIS || req == TIOCMBIC)) {
        if (req == TIOCMGET && arg)
            *(int *)arg = TIOCM_DSR | TIOCM_CTS | TIOCM_CD;
        errno = 0;
        return 0;
    }
    return r;
}
