/* Stand-in for kernel32's CreateFile/ReadFile/WriteFile/CloseHandle, as PortControl calls them,
 * over POSIX open/read/write/close. The port name loses PortStream's "\\.\" prefix and is taken as
 * a path on this machine (a file or a FIFO). A handle is the descriptor plus one, so that a valid
 * handle is never 0 and -1 stays INVALID_HANDLE_VALUE. */
#include <fcntl.h>
#include <stdint.h>
#include <string.h>
#include <unistd.h>

#define GENERIC_READ 0x80000000u
#define GENERIC_WRITE 0x40000000u
#define CREATE_ALWAYS 2
#define OPEN_ALWAYS 4

intptr_t CreateFile(const char *name, uint32_t access, int share, int sec, int disposition, int flags, int tmpl)
{
    if (strncmp(name, "\\\\.\\", 4) == 0)
        name += 4;
    int mode = (access & GENERIC_READ) && (access & GENERIC_WRITE) ? O_RDWR | O_APPEND
             : (access & GENERIC_WRITE) ? O_WRONLY | O_APPEND : O_RDONLY;
    if (disposition == CREATE_ALWAYS || disposition == OPEN_ALWAYS)
        mode |= O_CREAT;
    int fd = open(name, mode, 0644);
    return fd < 0 ? -1 : fd + 1;
}

int ReadFile(intptr_t h, void *buf, int len, int *nread, int overlapped)
{
    ssize_t n = read((int)h - 1, buf, len);
    *nread = n < 0 ? 0 : (int)n;
    return n >= 0;
}

int WriteFile(intptr_t h, const void *buf, int len, int *nwritten, void *overlapped)
{
    int done = 0;
    while (done < len) {
        ssize_t n = write((int)h - 1, (const char *)buf + done, len - done);
        if (n <= 0)
            break;
        done += (int)n;
    }
    *nwritten = done;
    return done == len;
}

int CloseHandle(intptr_t h)
{
    return close((int)h - 1) == 0;
}
