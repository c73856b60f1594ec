/* Stand-in for advapi32.dll's token privileges and system shutdown (OpenProcessToken,
 * LookupPrivilegeValue, AdjustTokenPrivileges, InitiateSystemShutdown, AbortSystemShutdown) and
 * for user32.dll's ExitWindowsEx.
 *
 * Nothing is ever shut down, restarted or logged off: each privilege change and each shutdown,
 * restart, log-off or cancel request is appended as one line to the record file named by
 * $WIN32STUB_SHUTDOWN_LOG (default /tmp/win32stub-shutdown-<uid>.log), where a test or a user
 * reads it:
 *   <UTC time> TAB <call> TAB machine=<name> TAB ... TAB pid=<pid>
 * The process holds one token with every well-known privilege, all disabled until
 * AdjustTokenPrivileges enables them. Calls fail the Windows way, with FALSE and the Windows
 * error code in errno (read by Mono's SetLastError): an unknown privilege name, a shutdown of
 * this machine without SeShutdownPrivilege enabled or of a named machine without
 * SeRemoteShutdownPrivilege, a machine name that does not resolve, a second shutdown while one is
 * pending for the machine, a cancel when none is pending. The pending shutdowns are read back from
 * the record file, so another process can cancel them. */
#define _GNU_SOURCE
#include <ctype.h>
#include <errno.h>
#include <fcntl.h>
#include <netdb.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/file.h>
#include <sys/socket.h>
#include <time.h>
#include <unistd.h>

#define ERROR_INVALID_HANDLE 6
#define ERROR_ACCESS_DENIED 5
#define ERROR_BAD_NETPATH 53
#define ERROR_INVALID_PARAMETER 87
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_SHUTDOWN_IN_PROGRESS 1115
#define ERROR_NO_SHUTDOWN_IN_PROGRESS 1116
#define ERROR_NOT_ALL_ASSIGNED 1300
#define ERROR_NO_SUCH_PRIVILEGE 1313
#define ERROR_PRIVILEGE_NOT_HELD 1314
#define RPC_S_SERVER_UNAVAILABLE 1722

#define TOKEN_ADJUST_PRIVILEGES 0x20
#define SE_PRIVILEGE_ENABLED 0x2
#define EWX_SHUTDOWN 0x1
#define EWX_REBOOT 0x2
#define EWX_FORCE 0x4
#define EWX_POWEROFF 0x8
#define EWX_FORCEIFHUNG 0x10

/* The well-known privileges with the LUIDs Windows gives them. */
static const char *const privilege_names[] = {
    NULL, NULL, "SeCreateTokenPrivilege", "SeAssignPrimaryTokenPrivilege",
    "SeLockMemoryPrivilege", "SeIncreaseQuotaPrivilege", "SeMachineAccountPrivilege",
    "SeTcbPrivilege", "SeSecurityPrivilege", "SeTakeOwnershipPrivilege", "SeLoadDriverPrivilege",
    "SeSystemProfilePrivilege", "SeSystemtimePrivilege", "SeProfileSingleProcessPrivilege",
    "SeIncreaseBasePriorityPrivilege", "SeCreatePagefilePrivilege", "SeCreatePermanentPrivilege",
    "SeBackupPrivilege", "SeRestorePrivilege", "SeShutdownPrivilege", "SeDebugPrivilege",
    "SeAuditPrivilege", "SeSystemEnvironmentPrivilege", "SeChangeNotifyPrivilege",
    "SeRemoteShutdownPrivilege", "SeUndockPrivilege", "SeSyncAgentPrivilege",
    "SeEnableDelegationPrivilege", "SeManageVolumePrivilege", "SeImpersonatePrivilege",
    "SeCreateGlobalPrivilege", "SeTrustedCredManAccessPrivilege", "SeRelabelPrivilege",
    "SeIncreaseWorkingSetPrivilege", "SeTimeZonePrivilege", "SeCreateSymbolicLinkPrivilege",
    "SeDelegateSessionUserImpersonatePrivilege",
};
#define PRIVILEGE_COUNT (sizeof(privilege_names) / sizeof(privilege_names[0]))
#define SE_SHUTDOWN_LUID 19
#define SE_REMOTE_SHUTDOWN_LUID 24

/* A token handle: the access it was opened with, on the process's one set of privileges. */
typedef struct {
    uint32_t magic;
    uint32_t access;
} token_t;
#define TOKEN_MAGIC 0x6e6b6f54u

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static uint64_t enabled_privileges;

static int fail(int code)
{
    errno = code;
    return 0;
}

static int privilege_enabled(int luid)
{
    int on;
    pthread_mutex_lock(&lock);
    on = (enabled_privileges >> luid) & 1;
    pthread_mutex_unlock(&lock);
    return on;
}

static const char *record_path(char *buf, size_t size)
{
    const char *path = getenv("WIN32STUB_SHUTDOWN_LOG");
    if (path && *path)
        return path;
    snprintf(buf, size, "/tmp/win32stub-shutdown-%u.log", (unsigned)getuid());
    return buf;
}

/* The machine a request is for: NULL or "" is this machine (named by its host name); "\\name"
 * loses its backslashes. Gives 1 for this machine, 0 for a named one that resolves, -1 for a name
 * that does not. */
static int machine_name(const char *name, char *out, size_t size)
{
    struct addrinfo hints, *found = NULL;
    size_t i;
    int rc;

    while (name && *name == '\\')
        name++;
    if (!name || !*name) {
        if (gethostname(out, size) != 0)
            snprintf(out, size, "localhost");
        out[size - 1] = 0;
        return 1;
    }
    snprintf(out, size, "%s", name);
    if (strlen(name) >= size)
        return -1;
    for (i = 0; out[i]; i++)
        if (!isalnum((unsigned char)out[i]) && out[i] != '-' && out[i] != '.' && out[i] != '_')
            return -1;
    {
        char host[256];
        if (gethostname(host, sizeof host) == 0 && strcasecmp(host, out) == 0)
            return 1;
    }
    memset(&hints, 0, sizeof hints);
    hints.ai_family = AF_UNSPEC;
    hints.ai_socktype = SOCK_STREAM;
    rc = getaddrinfo(out, NULL, &hints, &found);
    if (found)
        freeaddrinfo(found);
    return rc == 0 ? 0 : -1;
}

/* Appends "<time> TAB <call> TAB <fields> TAB pid=<pid>" to the record file. When check_pending
 * is 1 or 2 the line is written only if no shutdown is (1) / one is (2) pending for machine,
 * read from the earlier lines under the same file lock. Gives 0 or a Windows error code. */
static int record(const char *call, const char *machine, const char *fields, int check_pending)
{
    char pathbuf[64], stamp[32], *line = NULL;
    const char *path = record_path(pathbuf, sizeof pathbuf);
    time_t now = time(NULL);
    struct tm tm;
    int fd, result = 0;
    size_t len;

    fd = open(path, O_RDWR | O_CREAT | O_APPEND, 0644);
    if (fd < 0)
        return ERROR_ACCESS_DENIED;
    flock(fd, LOCK_EX);
    if (check_pending) {
        int dup_fd = dup(fd), pending = 0;
        FILE *f = dup_fd >= 0 ? fdopen(dup_fd, "r") : NULL;
        char buf[4096], want[300];
        snprintf(want, sizeof want, "\tmachine=%s\t", machine);
        while (f && fgets(buf, sizeof buf, f)) {
            struct tm at;
            char *timeout = strstr(buf, "\ttimeout="), *m = strcasestr(buf, want);
            memset(&at, 0, sizeof at);
            if (!m || !strptime(buf, "%Y-%m-%dT%H:%M:%SZ", &at))
                continue;
            if (strstr(buf, "\tInitiateSystemShutdown\t") && timeout)
                pending = timegm(&at) + atol(timeout + 9) > now;
            else if (strstr(buf, "\tAbortSystemShutdown\t"))
                pending = 0;
        }
        if (f)
            fclose(f);
        else if (dup_fd >= 0)
            close(dup_fd);
        if (check_pending == 1 && pending)
            result = ERROR_SHUTDOWN_IN_PROGRESS;
        if (check_pending == 2 && !pending)
            result = ERROR_NO_SHUTDOWN_IN_PROGRESS;
    }
    if (result == 0) {
        gmtime_r(&now, &tm);
        strftime(stamp, sizeof stamp, "%Y-%m-%dT%H:%M:%SZ", &tm);
        len = strlen(stamp) + strlen(call) + strlen(machine) + strlen(fields) + 64;
        line = malloc(len);
        if (!line)
            result = ERROR_ACCESS_DENIED;
        else {
            snprintf(line, len, "%s\t%s\tmachine=%s%s%s\tpid=%d\n", stamp, call, machine,
                     *fields ? "\t" : "", fields, (int)getpid());
            if (write(fd, line, strlen(line)) != (ssize_t)strlen(line))
                result = ERROR_ACCESS_DENIED;
            free(line);
        }
    }
    close(fd);
    return result;
}

/* The message with backslash, tab and line ends escaped, so it stays on its line. */
static char *escape(const char *s)
{
    char *out = malloc(2 * strlen(s ? s : "") + 1), *o = out;
    if (!out)
        return NULL;
    for (; s && *s; s++) {
        char c = *s == '\\' ? '\\' : *s == '\t' ? 't' : *s == '\n' ? 'n' : *s == '\r' ? 'r' : 0;
        if (c) {
            *o++ = '\\';
            *o++ = c;
        } else
            *o++ = *s;
    }
    *o = 0;
    return out;
}

int32_t OpenProcessToken(intptr_t process, int32_t access, intptr_t *token_handle)
{
    token_t *token;

    /* Mono's process handles are its own, so any handle but 0 is taken as this process. */
    if (process == 0)
        return fail(ERROR_INVALID_HANDLE);
    if (!token_handle)
        return fail(ERROR_INVALID_PARAMETER);
    token = malloc(sizeof *token);
    if (!token)
        return fail(ERROR_ACCESS_DENIED);
    token->magic = TOKEN_MAGIC;
    token->access = (uint32_t)access;
    *token_handle = (intptr_t)token;
    errno = 0;
    return 1;
}

int32_t LookupPrivilegeValue(const char *system, const char *name, int64_t *luid)
{
    char machine[256];
    size_t i;

    if (machine_name(system, machine, sizeof machine) < 0)
        return fail(RPC_S_SERVER_UNAVAILABLE);
    if (!name || !luid)
        return fail(ERROR_INVALID_PARAMETER);
    for (i = 0; i < PRIVILEGE_COUNT; i++) {
        if (privilege_names[i] && strcasecmp(privilege_names[i], name) == 0) {
            *luid = (int64_t)i;
            errno = 0;
            return 1;
        }
    }
    return fail(ERROR_NO_SUCH_PRIVILEGE);
}

/* TOKEN_PRIVILEGES: a DWORD count, then per privilege a LUID (two DWORDs) and DWORD attributes. */
int32_t AdjustTokenPrivileges(intptr_t token_handle, int32_t disable_all, const uint8_t *state,
                              uint32_t buffer_length, uint8_t *previous, uint32_t *return_length)
{
    token_t *token = (token_t *)token_handle;
    uint32_t count = 0, i, luid[2], attributes, required;
    int not_all = 0, code;
    char machine[256], fields[128];

    if (!token || token->magic != TOKEN_MAGIC)
        return fail(ERROR_INVALID_HANDLE);
    if (!(token->access & TOKEN_ADJUST_PRIVILEGES))
        return fail(ERROR_ACCESS_DENIED);
    if (!disable_all && !state)
        return fail(ERROR_INVALID_PARAMETER);
    machine_name(NULL, machine, sizeof machine);
    pthread_mutex_lock(&lock);
    if (previous) {
        /* The previous state of every privilege the call changes. */
        uint64_t changing = 0;
        if (disable_all)
            changing = enabled_privileges;
        else {
            memcpy(&count, state, 4);
            for (i = 0; i < count; i++) {
                memcpy(luid, state + 4 + 12 * i, 8);
                if (luid[1] == 0 && luid[0] < PRIVILEGE_COUNT && privilege_names[luid[0]])
                    changing |= 1ull << luid[0];
            }
        }
        required = 4 + 12 * (uint32_t)__builtin_popcountll(changing);
        if (return_length)
            *return_length = required;
        if (buffer_length < required) {
            pthread_mutex_unlock(&lock);
            return fail(ERROR_INSUFFICIENT_BUFFER);
        }
        count = 0;
        for (i = 0; i < 64; i++) {
            if (!((changing >> i) & 1))
                continue;
            luid[0] = i;
            luid[1] = 0;
            attributes = (enabled_privileges >> i) & 1 ? SE_PRIVILEGE_ENABLED : 0;
            memcpy(previous + 4 + 12 * count, luid, 8);
            memcpy(previous + 12 + 12 * count, &attributes, 4);
            count++;
        }
        memcpy(previous, &count, 4);
    }
    if (disable_all) {
        enabled_privileges = 0;
        pthread_mutex_unlock(&lock);
        code = record("AdjustTokenPrivileges", machine, "privilege=*\tenabled=0", 0);
        return code ? fail(code) : (errno = 0, 1);
    }
    memcpy(&count, state, 4);
    for (i = 0; i < count; i++) {
        memcpy(luid, state + 4 + 12 * i, 8);
        memcpy(&attributes, state + 12 + 12 * i, 4);
        if (luid[1] != 0 || luid[0] >= PRIVILEGE_COUNT || !privilege_names[luid[0]]) {
            not_all = 1;
            continue;
        }
        if (attributes & SE_PRIVILEGE_ENABLED)
            enabled_privileges |= 1ull << luid[0];
        else
            enabled_privileges &= ~(1ull << luid[0]);
        pthread_mutex_unlock(&lock);
        snprintf(fields, sizeof fields, "privilege=%s\tenabled=%d", privilege_names[luid[0]],
                 (attributes & SE_PRIVILEGE_ENABLED) ? 1 : 0);
        code = record("AdjustTokenPrivileges", machine, fields, 0);
        if (code)
            return fail(code);
        pthread_mutex_lock(&lock);
    }
    pthread_mutex_unlock(&lock);
    /* Like Windows: TRUE, with ERROR_NOT_ALL_ASSIGNED when a privilege was not there to enable. */
    errno = not_all ? ERROR_NOT_ALL_ASSIGNED : 0;
    return 1;
}

int32_t InitiateSystemShutdown(const char *machine_arg, const char *message, uint32_t timeout,
                               int32_t force, int32_t reboot)
{
    char machine[256], *text, *fields;
    int local = machine_name(machine_arg, machine, sizeof machine), code;

    if (local < 0)
        return fail(ERROR_BAD_NETPATH);
    if (!privilege_enabled(local ? SE_SHUTDOWN_LUID : SE_REMOTE_SHUTDOWN_LUID))
        return fail(local ? ERROR_PRIVILEGE_NOT_HELD : ERROR_ACCESS_DENIED);
    text = escape(message);
    fields = text ? malloc(strlen(text) + 96) : NULL;
    if (!fields) {
        free(text);
        return fail(ERROR_ACCESS_DENIED);
    }
    sprintf(fields, "message=%s\ttimeout=%u\tforce=%d\treboot=%d", text, timeout, force ? 1 : 0,
            reboot ? 1 : 0);
    code = record("InitiateSystemShutdown", machine, fields, 1);
    free(fields);
    free(text);
    return code ? fail(code) : (errno = 0, 1);
}

int32_t AbortSystemShutdown(const char *machine_arg)
{
    char machine[256];
    int local = machine_name(machine_arg, machine, sizeof machine), code;

    if (local < 0)
        return fail(ERROR_BAD_NETPATH);
    if (!privilege_enabled(local ? SE_SHUTDOWN_LUID : SE_REMOTE_SHUTDOWN_LUID))
        return fail(local ? ERROR_PRIVILEGE_NOT_HELD : ERROR_ACCESS_DENIED);
    code = record("AbortSystemShutdown", machine, "", 2);
    return code ? fail(code) : (errno = 0, 1);
}

/* user32's ExitWindowsEx: log off (flag 0), shut down, restart or power off this machine. */
int32_t ExitWindowsEx(uint32_t flags, uint32_t reason)
{
    char machine[256], fields[160];
    uint32_t action = flags & ~(uint32_t)(EWX_FORCE | EWX_FORCEIFHUNG);
    const char *name;
    int code;

    switch (action) {
    case 0: name = "logoff"; break;
    case EWX_SHUTDOWN: name = "shutdown"; break;
    case EWX_REBOOT: name = "reboot"; break;
    case EWX_POWEROFF:
    case EWX_SHUTDOWN | EWX_POWEROFF: name = "poweroff"; break;
    default: return fail(ERROR_INVALID_PARAMETER);
    }
    if (action != 0 && !privilege_enabled(SE_SHUTDOWN_LUID))
        return fail(ERROR_PRIVILEGE_NOT_HELD);
    machine_name(NULL, machine, sizeof machine);
    snprintf(fields, sizeof fields, "action=%s\tforce=%d\treboot=%d\tflags=0x%x\treason=0x%x", name,
             (flags & EWX_FORCE) ? 1 : 0, action == EWX_REBOOT ? 1 : 0, flags, reason);
    code = record("ExitWindowsEx", machine, fields, 0);
    return code ? fail(code) : (errno = 0, 1);
}
