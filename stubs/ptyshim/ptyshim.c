/*
 * STAND-IN for the serial driver of the Windows CE device: preloaded into the program
 * (LD_PRELOAD=ptyshim.so) so that Mono's SerialPort works on a pseudo-terminal as COM2/COM4.
 *
 * 1. Mono's System.IO.Ports (libMonoPosixHelper) reads and sets the modem lines with
 *    TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC at Open and on DtrEnable/RtsEnable; a pty answers
 *    ENOTTY and Open throws "Inappropriate ioctl for device". Here those calls succeed on a
 *    terminal that refuses them: GET reports no lines set, the others do nothing.
 * Every other call goes through unchanged.
 *
 * Build: gcc -shared -fPIC -O2 -o ptyshim.so ptyshim.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <termios.h>
#include <unistd.h>

typedef int (*ioctl_fn)(int, unsigned long, ...);

static ioctl_fn real_ioctl(void)
{
    static ioctl_fn f;
    if (!f) f = (ioctl_fn)dlsym(RTLD_NEXT, "ioctl");
    return f;
}

static int is_modem_request(unsigned long req)
{
    switch (req) {
    case TIOCMGET: case TIOCMSET: case TIOCMBIS: case TIOCMBIC:
    case TIOCEXCL: case TIOCNXCL: case TIOCSBRK: case TIOCCBRK:
        return 1;
    }
    return 0;
}

int ioctl(int fd, unsigned long req, ...)
{
    va_list ap;
    void *arg;
    int rc, saved;

    va_start(ap, req);
    arg = va_arg(ap, void *);
    va_end(ap);

    rc = real_ioctl()(fd, req, arg);
    if (rc == 0 || !is_modem_request(req))
        return rc;
    saved = errno;
    if ((saved == ENOTTY || saved == EINVAL || saved == EIO) && isatty(fd)) {
        if (req == TIOCMGET && arg)
            *(int *)arg = 0;
        errno = 0;
        return 0;
    }
    errno = saved;
    return rc;
}
