/* Stand-in helper, not the real thing: an LD_PRELOAD library that lets Mono's SerialPort drive a
   pseudo-terminal as if it were the radio base's serial port. When the kernel refuses them
   (ENOTTY/EINVAL), it answers the modem-line ioctls (TIOCMGET/SET/BIS/BIC), the custom-baud ones
   (TIOCGSERIAL/TIOCSSERIAL) and tcsetattr with parity. Like a COM port on Windows, a
   pseudo-terminal open in this process is refused (EBUSY) to a second open; every other call
   passes through. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <string.h>
#include <fcntl.h>
#include <unistd.h>
#include <sys/ioctl.h>
#include <sys/stat.h>
#include <sys/sysmacros.h>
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

static dev_t held[1024];

/* Pseudo-terminal slaves have majors 136 to 143 */
static int exclusive(int fd)
{
    struct stat st;
    if (fd < 0 || fd >= 1024 || fstat(fd, &st) != 0 || !S_ISCHR(st.st_mode) || major(st.st_rdev) < 136 || major(st.st_rdev) > 143)
        return fd;
    for (int i = 0; i < 1024; i++) {
        if (held[i] == st.st_rdev) {
            close(fd);
            errno = EBUSY;
            return -1;
        }
    }
    held[fd] = st.st_rdev;
    return fd;
}

int open(const char *path, int flags, ...)
{
    static int (*real)(const char *, int, ...);
    mode_t mode = 0;
    if (flags & (O_CREAT | O_TMPFILE)) {
        va_list ap;
        va_start(ap, flags);
        mode = va_arg(ap, mode_t);
        va_end(ap);
    }
    if (!real)
        real = (int (*)(const char *, int, ...))dlsym(RTLD_NEXT, "open");
    return exclusive(real(path, flags, mode));
}

int close(int fd)
{
    static int (*real)(int);
    if (!real)
        real = (int (*)(int))dlsym(RTLD_NEXT, "close");
    if (fd >= 0 && fd < 1024)
        held[fd] = 0;
    return real(fd);
}
