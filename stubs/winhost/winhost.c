/*
 * Stand-in for the Windows host (not Windows itself): a library preloaded into USBSuite.exe
 * under Mono. It gives Windows path semantics to the file calls Mono makes, turning each "\"
 * of a path into "/" (a folder named like a drive, such as "E:", stands for the drive "E:\"),
 * and lets mkdir create missing parents as Windows' path walk allows. The PC's drives are the
 * folders named like drives in the working directory, the PC's folder: Mono lists its logical
 * drives from /proc/self/mountinfo, so that read is answered with their roots. It also exports the
 * functions that USB_Suite.Win32 imports: GetDiskFreeSpaceEx is computed from the file system
 * under the path given; RegisterDeviceNotification, UnregisterDeviceNotification and
 * GetLastError are plain stand-ins, as this machine has no device to report.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <fcntl.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/mman.h>
#include <sys/stat.h>
#include <sys/statvfs.h>
#include <sys/time.h>
#include <sys/types.h>
#include <unistd.h>
#include <dirent.h>
#include <utime.h>

#define FIX(p, buf) const char *p##_ = fix(p, buf)
#define REAL(name) static __typeof__(&name) real; if (!real) real = (__typeof__(&name))dlsym(RTLD_NEXT, #name)

static const char *fix(const char *p, char *buf)
{
    if (!p || !strchr(p, '\\') || strlen(p) >= 4096) return p;
    strcpy(buf, p);
    for (char *c = buf; *c; c++) if (*c == '\\') *c = '/';
    return buf;
}

static int make_parents(const char *path, mode_t mode)
{
    REAL(mkdir);
    char buf[4096];
    strncpy(buf, path, sizeof buf - 1); buf[sizeof buf - 1] = 0;
    for (char *c = buf + 1; *c; c++)
        if (*c == '/') { *c = 0; real(buf, mode); *c = '/'; }
    return real(path, mode);
}

int mkdir(const char *p, mode_t m) { char b[4096]; FIX(p, b); return make_parents(p_, m); }

/* A mount table listing the root "X:\" of each folder "X:" in the working directory, in order. */
static int drives(void)
{
    int fd = memfd_create("mountinfo", MFD_CLOEXEC);
    char name[3] = "A:";
    struct stat s;
    for (; name[0] <= 'Z'; name[0]++)
        if (stat(name, &s) == 0 && S_ISDIR(s.st_mode))
            dprintf(fd, "%d 0 8:%d / %s\\134 rw - ntfs /dev/sd%c1 rw\n", name[0], name[0], name, name[0] - 'A' + 'a');
    lseek(fd, 0, SEEK_SET);
    return fd;
}

#define OPEN(name) int name(const char *p, int f, ...) { \
    if (!strcmp(p, "/proc/self/mountinfo")) return drives(); \
    char b[4096]; FIX(p, b); REAL(name); \
    mode_t m = 0; if (f & (O_CREAT | O_TMPFILE)) { va_list a; va_start(a, f); m = va_arg(a, mode_t); va_end(a); } \
    return real(p_, f, m); }
OPEN(open)
OPEN(open64)

#define PATH1(name, ret, type) ret name(const char *p, type a) { \
    char b[4096]; FIX(p, b); REAL(name); return real(p_, a); }
PATH1(stat, int, struct stat *)
PATH1(lstat, int, struct stat *)
PATH1(stat64, int, struct stat64 *)
PATH1(lstat64, int, struct stat64 *)
PATH1(access, int, int)
PATH1(chmod, int, mode_t)
PATH1(utime, int, const struct utimbuf *)
PATH1(utimes, int, const struct timeval *)
PATH1(statvfs, int, struct statvfs *)

int rmdir(const char *p) { char b[4096]; FIX(p, b); REAL(rmdir); return real(p_); }
int unlink(const char *p) { char b[4096]; FIX(p, b); REAL(unlink); return real(p_); }
DIR *opendir(const char *p) { char b[4096]; FIX(p, b); REAL(opendir); return real(p_); }

int rename(const char *p, const char *q)
{
    char b[4096], c[4096]; FIX(p, b); FIX(q, c);
    REAL(rename);
    return real(p_, q_);
}

int execve(const char *p, char *const argv[], char *const envp[])
{
    char b[4096]; FIX(p, b);
    REAL(execve);
    return real(p_, argv, envp);
}

/* kernel32: the bytes free to the caller, in all and free on the file system holding the path. */
int GetDiskFreeSpaceEx(const char *p, uint64_t *toCaller, uint64_t *total, uint64_t *freeBytes)
{
    struct statvfs s;
    if (statvfs(p, &s) != 0) return 0;
    *toCaller = (uint64_t)s.f_bavail * s.f_frsize;
    *total = (uint64_t)s.f_blocks * s.f_frsize;
    *freeBytes = (uint64_t)s.f_bfree * s.f_frsize;
    return 1;
}

/* user32: there is no device to watch here, so a registration is a handle that is never used. */
void *RegisterDeviceNotification(void *recipient, void *filter, int flags) { return (void *)(intptr_t)1; }
int UnregisterDeviceNotification(void *handle) { return 1; }
int GetLastError(void) { return 0; }
