/* Stand-in for a serial line's modem signals, for the stand-in display (display.py).
   Preloaded with LD_PRELOAD into the process that opens the port. Mono's SerialPort asks the line
   for its modem signals when it opens (ioctl TIOCMGET, then TIOCMSET); a Linux pseudo-terminal
   refuses both with ENOTTY. On a pseudo-terminal's slave end this answers them as a line with no
   signals raised; every other call goes on to the real ioctl unchanged. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <sys/stat.h>
#include <sys/sysmacros.h>

static int is_pty_slave(int fd)
{
    struct stat st;
    /* Unix98 pseudo-terminal slaves have majors 136 to 143. */
    return fstat(fd, &st) == 0 && S_ISCHR(st.st_mode) && major(st.st_rdev) >= 136 && major(st.st_rdev) <= 143;
}

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *);
    va_list ap;
    void *arg;

    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);
    if ((request == TIOCMGET || request == TIOCMSET) && is_pty_slave(fd)) {
        if (request == TIOCMGET)
            *(int *)arg = 0;
        return 0;
    }
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    return real_ioctl(fd, request, arg);
}
