/* Stand-in helper, not the real thing: an LD_PRELOAD library that lets Mono's SerialPort drive a
   pseudo-terminal as if it were the radio base's serial port. When the kernel refuses them
   (ENOTTY/EINVAL), it answers the modem-line ioctls (TIOCMGET/SET/BIS/BIC), the custom-baud ones
   (TIOCGSERIAL/TIOCSSERIAL) and tcsetattr with parity; every other call passes through. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <string.h>
#include <sys/ioctl.h>
#include <termios.h>
#include <linux/serial.h>

static int lines[1024];

static int *line_of(int fd)
{
    static int other;
    return fd >= 0 && fd < 1024 ? &lines[fd] : &other;
}

int ioctl(int fd, unsigned long req, ...)
{
    static int (*real)(int, unsigned long, ...);
    va_list ap;
    va_start(ap, req);
    void *arg = va_arg(ap, void *);
    va_end(ap);
    if (!real)
        real = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    int rc = real(fd, req, arg);
    if (rc == 0 || (errno != ENOTTY && errno != EINVAL))
        return rc;
    switch (req) {
    case TIOCMGET: *(int *)arg = *line_of(fd); return 0;
    case TIOCMSET: *line_of(fd) = *(int *)arg; return 0;
    case TIOCMBIS: *line_of(fd) |= *(int *)arg; return 0;
    case TIOCMBIC: *line_of(fd) &= ~*(int *)arg; return 0;
    case TIOCGSERIAL: memset(arg, 0, sizeof(struct serial_struct)); ((struct serial_struct *)arg)->baud_base = 24000000; return 0;
    case TIOCSSERIAL: return 0;
    }
    return rc;
}

int tcsetattr(int fd, int act, const struct termios *t)
{
    static int (*real)(int, int, const struct termios *);
    if (!real)
        real = (int (*)(int, int, const struct termios *))dlsym(RTLD_NEXT, "tcsetattr");
    int rc = real(fd, act, t);
    if (rc == 0 || (errno != ENOTTY && errno != EINVAL) || !(t->c_cflag & PARENB))
        return rc;
    struct termios plain = *t;
    plain.c_cflag &= ~(PARENB | PARODD);
    return real(fd, act, &plain);
}
