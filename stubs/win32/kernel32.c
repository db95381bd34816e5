/*
 * Stand-in for the kernel32.dll calls of both programs on Linux (Mono maps kernel32.dll here via App.config):
 * the named pipes of ClassPipe (CreateNamedPipe, ConnectNamedPipe, ReadFile, WriteFile, DisconnectNamedPipe,
 * CreateFile, CloseHandle) over Unix domain sockets, and SetSystemTime of ServerHeartDealer, which only logs.
 *
 * A pipe name maps to one socket file in $WIN32_PIPE_DIR (default /tmp/win32pipes): the lower-cased name with
 * every character other than [a-z0-9._-] turned into '_', cut to 60 characters, then '-' and a hash of the name.
 * Handles are small positive integers; INVALID_HANDLE_VALUE is -1.
 */
#define _GNU_SOURCE
#include <ctype.h>
#include <errno.h>
#include <poll.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <sys/stat.h>
#include <sys/un.h>
#include <unistd.h>

#define INVALID_HANDLE ((intptr_t)-1)
#define MAX_HANDLES 256
#define MAX_LISTENERS 32
#define ERROR_NO_DATA 232
#define ERROR_PIPE_CONNECTED 535

/* One listening socket per pipe name, shared by every CreateNamedPipe instance of that name. */
struct listener { char path[sizeof(((struct sockaddr_un *)0)->sun_path)]; int fd; int refs; ino_t ino; };
/* A server handle (fd = the connected client, or -1) or a client handle from CreateFile. */
struct handle { int used; int fd; struct listener *l; };

static struct listener listeners[MAX_LISTENERS];
static struct handle handles[MAX_HANDLES];
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static int pipe_addr(const char *name, struct sockaddr_un *a)
{
    const char *dir = getenv("WIN32_PIPE_DIR");
    char clean[61];
    uint64_t h = 1469598103934665603ULL;
    size_t i, n = 0;
    if (!dir || !*dir)
        dir = "/tmp/win32pipes";
    mkdir(dir, 0777);
    for (i = 0; name[i]; i++)
    {
        unsigned char c = (unsigned char)tolower((unsigned char)name[i]);
        h = (h ^ c) * 1099511628211ULL;
        if (n < sizeof(clean) - 1)
            clean[n++] = (isalnum(c) || c == '.' || c == '-' || c == '_') ? c : '_';
    }
    clean[n] = 0;
    memset(a, 0, sizeof(*a));
    a->sun_family = AF_UNIX;
    return snprintf(a->sun_path, sizeof(a->sun_path), "%s/%s-%016llx", dir, clean,
                    (unsigned long long)h) < (int)sizeof(a->sun_path) ? 0 : -1;
}

static intptr_t new_handle(int fd, struct listener *l)
{
    int i;
    for (i = 0; i < MAX_HANDLES; i++)
    {
        if (!handles[i].used)
        {
            handles[i].used = 1;
            handles[i].fd = fd;
            handles[i].l = l;
            return i + 1;
        }
    }
    return INVALID_HANDLE;
}

static struct handle *get_handle(intptr_t h)
{
    return (h >= 1 && h <= MAX_HANDLES && handles[h - 1].used) ? &handles[h - 1] : NULL;
}

intptr_t CreateNamedPipe(const char *name, uint32_t openMode, uint32_t pipeMode, uint32_t maxInstances,
                         uint32_t outSize, uint32_t inSize, uint32_t timeout, void *security)
{
    struct sockaddr_un a;
    struct listener *l = NULL;
    struct stat st;
    intptr_t h = INVALID_HANDLE;
    int i, fd;
    if (!name || pipe_addr(name, &a) < 0)
        return INVALID_HANDLE;
    pthread_mutex_lock(&lock);
    for (i = 0; i < MAX_LISTENERS && !l; i++)
        if (listeners[i].refs > 0 && strcmp(listeners[i].path, a.sun_path) == 0)
            l = &listeners[i];
    if (!l)
    {
        /* First instance of this name here: a socket file left by an earlier run is replaced. */
        for (i = 0; i < MAX_LISTENERS && !l; i++)
            if (listeners[i].refs == 0)
                l = &listeners[i];
        fd = l ? socket(AF_UNIX, SOCK_STREAM | SOCK_CLOEXEC, 0) : -1;
        if (fd >= 0)
            unlink(a.sun_path);
        if (fd < 0 || bind(fd, (struct sockaddr *)&a, sizeof(a)) < 0 || listen(fd, 16) < 0)
        {
            if (fd >= 0)
                close(fd);
            pthread_mutex_unlock(&lock);
            return INVALID_HANDLE;
        }
        strcpy(l->path, a.sun_path);
        l->fd = fd;
        l->ino = stat(a.sun_path, &st) == 0 ? st.st_ino : 0;
    }
    h = new_handle(-1, l);
    if (h != INVALID_HANDLE)
        l->refs++;
    else if (l->refs == 0)
        close(l->fd);
    pthread_mutex_unlock(&lock);
    return h;
}

/* As kernel32 with the Win32 code in errno (Mono's GetLastWin32Error): an instance still connected, or a client
 * that came before the call, fails with ERROR_PIPE_CONNECTED (ERROR_NO_DATA once that client has closed), the
 * connection standing. */
static int connected_before(int fd)
{
    struct pollfd q = { fd, POLLRDHUP, 0 };
    errno = poll(&q, 1, 0) > 0 && (q.revents & (POLLRDHUP | POLLHUP)) ? ERROR_NO_DATA : ERROR_PIPE_CONNECTED;
    return 0;
}

/* Blocks until one client connects to this instance. */
int ConnectNamedPipe(intptr_t h, void *overlapped)
{
    struct handle *p = get_handle(h);
    struct pollfd q;
    int fd, before;
    if (!p || !p->l)
        return 0;
    if (p->fd >= 0)
        return connected_before(p->fd);
    q.fd = p->l->fd;
    q.events = POLLIN;
    before = poll(&q, 1, 0) > 0;
    /* Not resumed after EINTR: Mono interrupts the call so that a background thread can end at exit. */
    fd = accept4(p->l->fd, NULL, NULL, SOCK_CLOEXEC);
    if (fd < 0)
        return 0;
    p->fd = fd;
    return before ? connected_before(fd) : 1;
}

/* Reads until n bytes have come or the peer has closed; fails only when nothing came at all. */
int ReadFile(intptr_t h, unsigned char *buf, uint32_t n, uint32_t *nread, void *overlapped)
{
    struct handle *p = get_handle(h);
    uint32_t got = 0;
    ssize_t r;
    if (nread)
        *nread = 0;
    if (!p || p->fd < 0)
        return 0;
    while (got < n)
    {
        r = recv(p->fd, buf + got, n - got, 0);
        if (r < 0 && errno == EINTR)
            continue;
        if (r <= 0)
            break;
        got += (uint32_t)r;
    }
    if (nread)
        *nread = got;
    return got > 0 || n == 0;
}

int WriteFile(intptr_t h, const unsigned char *buf, uint32_t n, uint32_t *nwritten, void *overlapped)
{
    struct handle *p = get_handle(h);
    uint32_t put = 0;
    ssize_t r;
    if (nwritten)
        *nwritten = 0;
    if (!p || p->fd < 0)
        return 0;
    while (put < n)
    {
        r = send(p->fd, buf + put, n - put, MSG_NOSIGNAL);
        if (r < 0 && errno == EINTR)
            continue;
        if (r <= 0)
            break;
        put += (uint32_t)r;
    }
    if (nwritten)
        *nwritten = put;
    return put == n;
}

int DisconnectNamedPipe(intptr_t h)
{
    struct handle *p = get_handle(h);
    if (!p || !p->l)
        return 0;
    if (p->fd >= 0)
        close(p->fd);
    p->fd = -1;
    return 1;
}

/* Opens the client end; -1 when nobody listens on that name. */
intptr_t CreateFile(const char *name, uint32_t access, uint32_t share, void *security, uint32_t disposition,
                    uint32_t flags, uint32_t templ)
{
    struct sockaddr_un a;
    intptr_t h;
    int fd;
    if (!name || pipe_addr(name, &a) < 0)
        return INVALID_HANDLE;
    fd = socket(AF_UNIX, SOCK_STREAM | SOCK_CLOEXEC, 0);
    if (fd < 0)
        return INVALID_HANDLE;
    if (connect(fd, (struct sockaddr *)&a, sizeof(a)) < 0)
    {
        close(fd);
        return INVALID_HANDLE;
    }
    pthread_mutex_lock(&lock);
    h = new_handle(fd, NULL);
    pthread_mutex_unlock(&lock);
    if (h == INVALID_HANDLE)
        close(fd);
    return h;
}

int CloseHandle(intptr_t h)
{
    struct handle *p;
    struct listener *l;
    struct stat st;
    pthread_mutex_lock(&lock);
    p = get_handle(h);
    if (!p)
    {
        pthread_mutex_unlock(&lock);
        return 0;
    }
    if (p->fd >= 0)
        close(p->fd);
    l = p->l;
    if (l && --l->refs == 0)
    {
        /* The last instance closes the listening socket (waking a blocked accept) and its file. */
        shutdown(l->fd, SHUT_RDWR);
        close(l->fd);
        if (stat(l->path, &st) == 0 && st.st_ino == l->ino)
            unlink(l->path);
    }
    p->used = 0;
    pthread_mutex_unlock(&lock);
    return 1;
}

/* SYSTEMTIME: these machines are shared, so the requested time is only logged. */
struct systemtime { uint16_t year, month, dayofweek, day, hour, minute, second, milliseconds; };

int SetSystemTime(const struct systemtime *st)
{
    if (st)
        fprintf(stderr, "SetSystemTime: asked for %04u-%02u-%02u %02u:%02u:%02u.%03u UTC, clock left unchanged\n",
                st->year, st->month, st->day, st->hour, st->minute, st->second, st->milliseconds);
    return 1;
}
