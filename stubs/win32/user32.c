/* Stand-in for user32.dll's window messages: RegisterWindowMessage, SendMessage, PostMessage and
 * SendMessageTimeout. A message for a Mono WinForms window is posted into its WndProc through
 * Mono's embedding API (System.Windows.Forms.XplatUI.PostMessage). The call client's messages go
 * to the call-client stand-in (stubs/callclient) over TCP on 127.0.0.1, port CALLCLIENT_STUB_PORT
 * (default 47800), as the user CALLCLIENT_STUB_USER (default $USER); both are read from the
 * environment when the window broadcasts the call client's DISCOVER message. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <time.h>
#include <unistd.h>
#include <arpa/inet.h>
#include <netinet/in.h>
#include <sys/socket.h>
#include "win32stub.h"

#define HWND_BROADCAST 0xFFFF
#define WM_COPYDATA 0x004A
#define ATTACH_SUCCESS 0
#define ATTACH_REFUSED 2
#define ATTACH_NOT_AVAILABLE 3
#define FIRST_CLIENT_HANDLE 0x7E000001
#define BLOCK_LIFETIME 60 /* seconds a posted WM_COPYDATA block is kept for WndProc to read */

/* ---- RegisterWindowMessage: one id from 0xC000 up per name, for the life of the process ---- */

static pthread_mutex_t names_lock = PTHREAD_MUTEX_INITIALIZER;
static char *names[0x4000];
static int name_count;

int RegisterWindowMessage(const char *name)
{
    int i, id = 0;
    if (name == NULL || *name == '\0')
        return 0;
    pthread_mutex_lock(&names_lock);
    for (i = 0; i < name_count; i++)
        if (strcasecmp(names[i], name) == 0)
            id = 0xC000 + i;
    if (id == 0 && name_count < 0x4000) {
        names[name_count] = strdup(name);
        id = 0xC000 + name_count++;
    }
    pthread_mutex_unlock(&names_lock);
    return id;
}

/* The id registered under a name ending in suffix, 0 when none was. */
static int registered_id(const char *suffix)
{
    int i, id = 0;
    size_t n = strlen(suffix);
    pthread_mutex_lock(&names_lock);
    for (i = 0; i < name_count; i++) {
        size_t len = strlen(names[i]);
        if (len >= n && strcasecmp(names[i] + len - n, suffix) == 0)
            id = 0xC000 + i;
    }
    pthread_mutex_unlock(&names_lock);
    return id;
}

/* ---- Posting into a WinForms window through the Mono runtime of this process ---- */

static struct {
    void *(*get_root_domain)(void);
    void *(*domain_get)(void);
    void *(*attach_coop)(void *, void **);
    void (*detach_coop)(void *, void **);
    void *(*image_loaded)(const char *);
    void *(*class_from_name)(void *, const char *, const char *);
    void *(*method_from_name)(void *, const char *, int);
    void *(*runtime_invoke)(void *, void *, void **, void **);
    void *(*object_unbox)(void *);
    int (*is_shutting_down)(void);
} mono;
static pthread_mutex_t mono_lock = PTHREAD_MUTEX_INITIALIZER;
static int mono_ready(void);
static void *window_domain; /* the application domain the windows' code last called from */

/* Called from the exported functions: managed callers run in the windows' domain, which need not
 * be the root domain (a test runner's domain, for example). */
static void note_domain(void)
{
    void *domain = mono_ready() ? mono.domain_get() : NULL;
    if (domain != NULL)
        window_domain = domain;
}

/* The runtime may be linked into the mono executable itself, so its functions are looked up in
 * the process rather than linked from a second copy of libmonosgen. */
static int mono_ready(void)
{
    pthread_mutex_lock(&mono_lock);
    if (mono.runtime_invoke == NULL) {
        mono.get_root_domain = dlsym(RTLD_DEFAULT, "mono_get_root_domain");
        mono.domain_get = dlsym(RTLD_DEFAULT, "mono_domain_get");
        mono.attach_coop = dlsym(RTLD_DEFAULT, "mono_threads_attach_coop");
        mono.detach_coop = dlsym(RTLD_DEFAULT, "mono_threads_detach_coop");
        mono.image_loaded = dlsym(RTLD_DEFAULT, "mono_image_loaded");
        mono.class_from_name = dlsym(RTLD_DEFAULT, "mono_class_from_name");
        mono.method_from_name = dlsym(RTLD_DEFAULT, "mono_class_get_method_from_name");
        mono.object_unbox = dlsym(RTLD_DEFAULT, "mono_object_unbox");
        mono.is_shutting_down = dlsym(RTLD_DEFAULT, "mono_runtime_is_shutting_down");
        if (mono.get_root_domain && mono.domain_get && mono.attach_coop && mono.detach_coop && mono.image_loaded && mono.class_from_name && mono.method_from_name && mono.object_unbox)
            mono.runtime_invoke = dlsym(RTLD_DEFAULT, "mono_runtime_invoke");
    }
    pthread_mutex_unlock(&mono_lock);
    return mono.runtime_invoke != NULL && mono.get_root_domain() != NULL;
}

/* At exit Mono aborts the threads it knows (a reader that posted is one) and waits for them. */
static int shutting_down(void)
{
    return mono_ready() && mono.is_shutting_down != NULL && mono.is_shutting_down();
}

void *stub_xplatui_method(const char *name, int argc)
{
    void *image, *klass;
    if (!mono_ready())
        return NULL;
    image = mono.image_loaded("System.Windows.Forms");
    klass = image ? mono.class_from_name(image, "System.Windows.Forms", "XplatUI") : NULL;
    return klass ? mono.method_from_name(klass, name, argc) : NULL;
}

int stub_xplatui_invoke(void *method, void **args, uint8_t *bool_result)
{
    void *exc = NULL, *ret, *domain, *cookie, *dummy;

    if (method == NULL || !mono_ready())
        return 0;
    domain = mono.domain_get();
    if (domain == NULL)
        domain = window_domain != NULL ? window_domain : mono.get_root_domain();
    /* Attaches a foreign thread (as a background thread) and enters GC-unsafe mode for the call,
     * then leaves it again, so a thread blocked later in native code never holds up the GC. */
    cookie = mono.attach_coop(domain, &dummy);
    ret = mono.runtime_invoke(method, NULL, args, &exc);
    if (bool_result != NULL)
        *bool_result = exc == NULL && ret != NULL && *(uint8_t *)mono.object_unbox(ret);
    mono.detach_coop(cookie, &dummy);
    return exc == NULL;
}

int stub_post_message(intptr_t hwnd, uint32_t msg, intptr_t wparam, intptr_t lparam)
{
    static void *post_method;
    int32_t message = (int32_t)msg;
    void *args[4] = { &hwnd, &message, &wparam, &lparam };
    uint8_t posted = 0;

    if (hwnd == 0)
        return 0;
    if (post_method == NULL)
        post_method = stub_xplatui_method("PostMessage", 4);
    return stub_xplatui_invoke(post_method, args, &posted) && posted;
}

/* Other messages to a window (WM_GETICON ...) are answered by capture.c when it is built in. */
__attribute__((weak)) intptr_t stub_window_message(intptr_t hwnd, uint32_t msg, intptr_t wparam, intptr_t lparam)
{
    return 0;
}

/* ---- The call client: one TCP connection per attached window ---- */

struct conn {
    intptr_t hwnd;          /* the window that broadcast DISCOVER */
    int32_t handle;         /* the handle standing for its call client */
    int fd;
    int closing;
    struct rbuf { char data[4096]; size_t pos, len; } in;
    struct conn *next;
};

static pthread_mutex_t conns_lock = PTHREAD_MUTEX_INITIALIZER;
static struct conn *conns;
static int32_t next_handle = FIRST_CLIENT_HANDLE;

/* WM_COPYDATA blocks handed to WndProc, freed once they are BLOCK_LIFETIME seconds old. */
struct block {
    struct block *next;
    time_t posted;
};
static pthread_mutex_t blocks_lock = PTHREAD_MUTEX_INITIALIZER;
static struct block *blocks, *blocks_tail;

/* Laid out as the project's CopyDataStruct: ID (char *), Length (int), Data (char *). */
struct copydata {
    char *id;
    int32_t length;
    char *data;
};

static void *new_block(size_t size)
{
    struct block *b = calloc(1, sizeof(struct block) + size), *old;
    time_t now = time(NULL);
    if (b == NULL)
        return NULL;
    b->posted = now;
    pthread_mutex_lock(&blocks_lock);
    while (blocks != NULL && now - blocks->posted > BLOCK_LIFETIME) {
        old = blocks;
        blocks = old->next;
        if (blocks == NULL)
            blocks_tail = NULL;
        free(old);
    }
    if (blocks_tail != NULL)
        blocks_tail->next = b;
    else
        blocks = b;
    blocks_tail = b;
    pthread_mutex_unlock(&blocks_lock);
    return b + 1;
}

static int write_all(int fd, const char *p, size_t n)
{
    while (n > 0) {
        ssize_t w = send(fd, p, n, MSG_NOSIGNAL);
        if (w < 0 && errno == EINTR) /* a signal (Mono's, a child's SIGCHLD) cut it short */
            continue;
        if (w <= 0)
            return 0;
        p += w;
        n -= (size_t)w;
    }
    return 1;
}

/* Sends one command line; backslash, CR and LF inside the text are escaped. */
static int send_line(int fd, const char *text, size_t n)
{
    char *line = malloc(n * 2 + 2), *q = line;
    size_t i;
    int ok;
    if (line == NULL)
        return 0;
    for (i = 0; i < n && text[i] != '\0'; i++) {
        if (text[i] == '\\' || text[i] == '\n' || text[i] == '\r') {
            *q++ = '\\';
            *q++ = text[i] == '\n' ? 'n' : text[i] == '\r' ? 'r' : '\\';
        } else {
            *q++ = text[i];
        }
    }
    *q++ = '\n';
    ok = write_all(fd, line, (size_t)(q - line));
    free(line);
    return ok;
}

/* Reads one line into buf (escapes undone), growing it; 0 at end of stream. */
static int read_line(int fd, struct rbuf *rb, char **buf, size_t *cap)
{
    size_t n = 0;
    int esc = 0;
    char c;
    for (;;) {
        if (rb->pos == rb->len) {
            ssize_t r = recv(fd, rb->data, sizeof rb->data, 0);
            /* A signal cut it short (reads with SO_RCVTIMEO are not restarted), unless it is Mono's
             * abort at exit: then the read ends, so the thread and the process can end. */
            if (r < 0 && errno == EINTR && !shutting_down())
                continue;
            if (r <= 0)
                return 0;
            rb->pos = 0;
            rb->len = (size_t)r;
        }
        c = rb->data[rb->pos++];
        if (c == '\n' && !esc)
            break;
        if (esc) {
            c = c == 'n' ? '\n' : c == 'r' ? '\r' : c;
            esc = 0;
        } else if (c == '\\') {
            esc = 1;
            continue;
        }
        if (n + 2 > *cap) {
            *cap = *cap ? *cap * 2 : 256;
            *buf = realloc(*buf, *cap);
        }
        (*buf)[n++] = c;
    }
    if (*buf == NULL) {
        *cap = 256;
        *buf = malloc(*cap);
    }
    (*buf)[n] = '\0';
    return 1;
}

static struct conn *find_conn(int32_t handle)
{
    struct conn *c;
    for (c = conns; c != NULL; c = c->next)
        if (c->handle == handle && !c->closing)
            return c;
    return NULL;
}

static void remove_conn(struct conn *gone)
{
    struct conn **p;
    pthread_mutex_lock(&conns_lock);
    for (p = &conns; *p != NULL; p = &(*p)->next)
        if (*p == gone) {
            *p = gone->next;
            break;
        }
    pthread_mutex_unlock(&conns_lock);
}

/* Posts every notification the stand-in sends to the window as WM_COPYDATA from the handle. */
static void *reader(void *arg)
{
    struct conn *c = arg;
    char *line = NULL;
    size_t cap = 0;

    while (read_line(c->fd, &c->in, &line, &cap)) {
        size_t len = strlen(line);
        struct copydata *cd = new_block(sizeof(struct copydata) + len + 3);
        if (cd == NULL)
            continue;
        cd->id = (char *)(cd + 1);
        strcpy(cd->id, "1");
        cd->data = cd->id + 2;
        memcpy(cd->data, line, len + 1);
        cd->length = (int32_t)len + 1;
        stub_post_message(c->hwnd, WM_COPYDATA, c->handle, (intptr_t)cd);
    }
    free(line);
    remove_conn(c);
    if (!c->closing && !shutting_down()) /* the stand-in went away */
        stub_post_message(c->hwnd, (uint32_t)registered_id("ControlAPIAttach"), 0, ATTACH_NOT_AVAILABLE);
    close(c->fd);
    free(c);
    return NULL;
}

/* DISCOVER from window hwnd: attaches it to the stand-in; 0 when no stand-in answers. */
static int discover(intptr_t hwnd)
{
    const char *user = getenv("CALLCLIENT_STUB_USER");
    const char *port = getenv("CALLCLIENT_STUB_PORT");
    struct sockaddr_in addr;
    struct timeval tv = { 5, 0 }, none = { 0, 0 };
    struct conn *c = calloc(1, sizeof *c), *old;
    char *reply = NULL;
    size_t cap = 0;
    int status = ATTACH_REFUSED;
    pthread_t th;
    pthread_attr_t attr;
    char hello[300];

    if (user == NULL || *user == '\0')
        user = getenv("USER");
    if (user == NULL || *user == '\0')
        user = "user";
    memset(&addr, 0, sizeof addr);
    addr.sin_family = AF_INET;
    addr.sin_port = htons((uint16_t)(port && *port ? atoi(port) : 47800));
    addr.sin_addr.s_addr = htonl(INADDR_LOOPBACK);

    if (c == NULL || (c->fd = socket(AF_INET, SOCK_STREAM, 0)) < 0) {
        free(c);
        return 0;
    }
    c->hwnd = hwnd;
    /* A window that attaches again leaves its earlier client, marked before the HELLO: the
     * stand-in closes it on the new HELLO, which is then no loss of the client to report. */
    pthread_mutex_lock(&conns_lock);
    for (old = conns; old != NULL; old = old->next)
        if (old->hwnd == hwnd)
            old->closing = 1;
    pthread_mutex_unlock(&conns_lock);
    setsockopt(c->fd, SOL_SOCKET, SO_RCVTIMEO, &tv, sizeof tv);
    snprintf(hello, sizeof hello, "HELLO %.256s", user);
    if (connect(c->fd, (struct sockaddr *)&addr, sizeof addr) != 0 || !send_line(c->fd, hello, strlen(hello))
        || !read_line(c->fd, &c->in, &reply, &cap)) {
        free(reply);
        close(c->fd);
        free(c);
        return 0;
    }
    setsockopt(c->fd, SOL_SOCKET, SO_RCVTIMEO, &none, sizeof none);
    if (strncmp(reply, "ATTACH ", 7) == 0)
        status = atoi(reply + 7);
    free(reply);

    pthread_mutex_lock(&conns_lock);
    for (old = conns; old != NULL; old = old->next)
        if (old->hwnd == hwnd)
            shutdown(old->fd, SHUT_RDWR);
    if (status == ATTACH_SUCCESS) {
        c->handle = next_handle++;
        c->next = conns;
        conns = c;
    }
    pthread_mutex_unlock(&conns_lock);
    if (status != ATTACH_SUCCESS) {
        close(c->fd);
        free(c);
        stub_post_message(hwnd, (uint32_t)registered_id("ControlAPIAttach"), 0, status);
        return 1;
    }
    stub_post_message(hwnd, (uint32_t)registered_id("ControlAPIAttach"), c->handle, ATTACH_SUCCESS);
    pthread_attr_init(&attr);
    pthread_attr_setdetachstate(&attr, PTHREAD_CREATE_DETACHED);
    if (pthread_create(&th, &attr, reader, c) != 0) {
        remove_conn(c);
        close(c->fd);
        free(c);
    }
    pthread_attr_destroy(&attr);
    return 1;
}

/* Sends command text to the client standing behind handle; 0 when it is not attached. */
static int to_client(int32_t handle, const char *text, size_t n)
{
    struct conn *c;
    int fd = -1;
    pthread_mutex_lock(&conns_lock);
    c = find_conn(handle);
    if (c != NULL)
        fd = c->fd;
    pthread_mutex_unlock(&conns_lock);
    return fd >= 0 && text != NULL && send_line(fd, text, n);
}

/* lParam is a COPYDATASTRUCT (dwData, cbData, lpData). */
int SendMessage(int32_t hwnd, uint32_t msg, int32_t wparam, void *lparam)
{
    note_domain();
    if (hwnd == HWND_BROADCAST) {
        int id = registered_id("ControlAPIDiscover");
        return id != 0 && msg == (uint32_t)id ? discover(wparam) : 0;
    }
    if (msg == WM_COPYDATA && lparam != NULL) {
        struct { void *dw; int32_t cb; char *data; } *cds = lparam;
        return to_client(hwnd, cds->data, (size_t)cds->cb);
    }
    return (int)stub_window_message(hwnd, msg, wparam, (intptr_t)lparam);
}

int PostMessage(int32_t hwnd, uint32_t msg, int32_t wparam, void *lparam)
{
    struct conn *c;
    note_domain();
    pthread_mutex_lock(&conns_lock);
    c = find_conn(hwnd);
    pthread_mutex_unlock(&conns_lock);
    if (c != NULL || hwnd == HWND_BROADCAST)
        return SendMessage(hwnd, msg, wparam, lparam) != 0;
    return stub_post_message(hwnd, msg, wparam, (intptr_t)lparam);
}

/* Declared both as (IntPtr wParam, ref CopyDataStruct lParam, out IntPtr result) for WM_COPYDATA
 * and as (int wParam, int lParam, out int result) for other messages: only WM_COPYDATA writes a
 * full pointer-sized result. */
intptr_t SendMessageTimeout(intptr_t hwnd, uint32_t msg, intptr_t wparam, intptr_t lparam,
                            uint32_t flags, uint32_t timeout, void *result)
{
    note_domain();
    if (msg == WM_COPYDATA) {
        /* As Windows does, the client gets the Length (cbData) bytes of the text, no more. */
        struct copydata *cd = (struct copydata *)lparam;
        intptr_t ok = cd != NULL && cd->data != NULL && cd->length > 0 && to_client((int32_t)hwnd, cd->data, (size_t)cd->length);
        if (result != NULL)
            *(intptr_t *)result = ok;
        return ok;
    }
    int32_t answer = (int32_t)stub_window_message(hwnd, msg, (int32_t)wparam, (int32_t)lparam);
    if (result != NULL)
        *(int32_t *)result = answer;
    return 1;
}
