/* Stand-in for Windows' handle inheritance, which mono lacks: a process that mono starts loses every descriptor but
 * 0-2 (mono closes them in the child before it runs the program), so the pipe that ISitePACSViewer makes inheritable
 * for FoundationsISRViewer.exe never reaches it. Preloaded into mono (LD_PRELOAD), this keeps open, in a child, the
 * read ends of pipes that may be inherited (no FD_CLOEXEC), as Windows passes the reading end of such a pipe on; write
 * ends still close, so the child sees the end of its input. In the process that loaded it, close is not changed. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <fcntl.h>
#include <sys/stat.h>
#include <unistd.h>

static pid_t loader;

__attribute__((constructor)) static void remember_loader(void)
{
    loader = getpid();
}

int close(int fd)
{
    static int (*real_close)(int);
    struct stat status;
    int flags;
    if (!real_close)
        real_close = (int (*)(int))dlsym(RTLD_NEXT, "close");
    if (fd > 2 && getpid() != loader && (flags = fcntl(fd, F_GETFD)) >= 0 && !(flags & FD_CLOEXEC)
        && (fcntl(fd, F_GETFL) & O_ACCMODE) == O_RDONLY && fstat(fd, &status) == 0 && S_ISFIFO(status.st_mode))
        return 0;
    return real_close(fd);
}
