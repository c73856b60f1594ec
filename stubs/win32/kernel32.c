/* Stand-in for kernel32.dll: the process and profile (INI) functions the project calls.
 *
 * GetPrivateProfileString and WritePrivateProfileString read and rewrite the named INI file the
 * Windows way: section and key names match without regard to letter case, a missing key gives
 * the default, a NULL key lists the keys of a section and a NULL section lists the sections (each
 * name followed by a NUL, the list by one more), a NULL value deletes the key and a NULL key the
 * whole section. Strings arrive as the P/Invoke's "A" strings (UTF-8 under Mono). A file name
 * without a directory is taken from the Windows directory, here $WIN32STUB_WINDIR (default
 * $HOME, else /tmp). Failing calls leave a Windows error code in errno, which Mono's
 * SetLastError reads. */
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define ERROR_FILE_NOT_FOUND 2
#define ERROR_PATH_NOT_FOUND 3
#define ERROR_INVALID_PARAMETER 87
#define ERROR_MORE_DATA 234

intptr_t GetCurrentProcess(void)
{
    return (intptr_t)-1;
}

/* The lines of one INI file, without their line ends. */
typedef struct {
    char **line;
    size_t count, cap;
    int crlf; /* the file used CR LF line ends (Windows' own); a new file gets them too */
} ini_t;

static char *ini_path(const char *name)
{
    const char *dir = "";
    char *path;
    size_t i;

    if (!strchr(name, '/') && !strchr(name, '\\')) {
        dir = getenv("WIN32STUB_WINDIR");
        if (!dir || !*dir)
            dir = getenv("HOME");
        if (!dir || !*dir)
            dir = "/tmp";
    }
    path = malloc(strlen(dir) + strlen(name) + 2);
    if (!path)
        return NULL;
    sprintf(path, *dir ? "%s/%s" : "%s%s", dir, name);
    for (i = 0; path[i]; i++)
        if (path[i] == '\\')
            path[i] = '/';
    return path;
}

static int ini_insert(ini_t *ini, size_t at, const char *text)
{
    char *copy = strdup(text);

    if (!copy)
        return 0;
    if (ini->count == ini->cap) {
        size_t cap = ini->cap ? ini->cap * 2 : 16;
        char **grown = realloc(ini->line, cap * sizeof(char *));
        if (!grown) {
            free(copy);
            return 0;
        }
        ini->line = grown;
        ini->cap = cap;
    }
    memmove(ini->line + at + 1, ini->line + at, (ini->count - at) * sizeof(char *));
    ini->line[at] = copy;
    ini->count++;
    return 1;
}

static void ini_remove(ini_t *ini, size_t from, size_t to)
{
    size_t i;

    for (i = from; i < to; i++)
        free(ini->line[i]);
    memmove(ini->line + from, ini->line + to, (ini->count - to) * sizeof(char *));
    ini->count -= to - from;
}

static void ini_free(ini_t *ini)
{
    ini_remove(ini, 0, ini->count);
    free(ini->line);
}

/* Reads the file; 1 when read, 0 when it does not exist, -1 on another error. */
static int ini_load(ini_t *ini, const char *path)
{
    FILE *f = fopen(path, "rb");
    char *text = NULL, *p, *end;
    size_t len = 0;
    int c;

    memset(ini, 0, sizeof(*ini));
    ini->crlf = 1;
    if (!f)
        return errno == ENOENT ? 0 : -1;
    {
        size_t cap = 0;
        while ((c = fgetc(f)) != EOF) {
            if (len + 1 >= cap) {
                char *grown = realloc(text, cap = cap ? cap * 2 : 4096);
                if (!grown) {
                    free(text);
                    fclose(f);
                    return -1;
                }
                text = grown;
            }
            text[len++] = (char)c;
        }
    }
    fclose(f);
    if (!text)
        return 1;
    text[len] = 0;
    ini->crlf = len == 0 || strchr(text, '\r') != NULL || strchr(text, '\n') == NULL;
    for (p = text; p < text + len; p = end + 1) {
        end = strchr(p, '\n');
        if (!end)
            end = text + len;
        *end = 0;
        if (end > p && end[-1] == '\r')
            end[-1] = 0;
        if (!ini_insert(ini, ini->count, p)) {
            free(text);
            return -1;
        }
    }
    free(text);
    return 1;
}

static int ini_save(const ini_t *ini, const char *path)
{
    FILE *f = fopen(path, "wb");
    size_t i;

    if (!f)
        return 0;
    for (i = 0; i < ini->count; i++)
        fprintf(f, "%s%s", ini->line[i], ini->crlf ? "\r\n" : "\n");
    return fclose(f) == 0;
}

static const char *skip_space(const char *s)
{
    while (*s == ' ' || *s == '\t')
        s++;
    return s;
}

static size_t trimmed_len(const char *s, size_t len)
{
    while (len > 0 && (s[len - 1] == ' ' || s[len - 1] == '\t'))
        len--;
    return len;
}

/* A "[name]" line: gives the name. */
static int line_section(const char *line, const char **name, size_t *len)
{
    const char *s = skip_space(line), *close;

    if (*s != '[')
        return 0;
    s = skip_space(s + 1);
    close = strchr(s, ']');
    *name = s;
    *len = trimmed_len(s, close ? (size_t)(close - s) : strlen(s));
    return 1;
}

/* A "key=value" line (or a bare "key"): gives the key and the value (NULL when no '='). Blank
 * lines and ';' comments are no keys. */
static int line_key(const char *line, const char **key, size_t *len, const char **value)
{
    const char *s = skip_space(line), *eq;

    if (!*s || *s == ';' || *s == '[')
        return 0;
    eq = strchr(s, '=');
    *key = s;
    *len = trimmed_len(s, eq ? (size_t)(eq - s) : strlen(s));
    *value = eq ? skip_space(eq + 1) : NULL;
    return 1;
}

static int same_name(const char *a, size_t len, const char *name)
{
    const char *n = skip_space(name);
    return trimmed_len(n, strlen(n)) == len && strncasecmp(a, n, len) == 0;
}

/* Finds section app: its header line and the line after its last one. */
static int find_section(const ini_t *ini, const char *app, size_t *head, size_t *end)
{
    size_t i;
    const char *name;
    size_t len;

    for (i = 0; i < ini->count; i++) {
        if (line_section(ini->line[i], &name, &len) && same_name(name, len, app)) {
            *head = i;
            for (i++; i < ini->count && !line_section(ini->line[i], &name, &len); i++)
                ;
            *end = i;
            return 1;
        }
    }
    return 0;
}

static int find_key(const ini_t *ini, size_t head, size_t end, const char *key, size_t *at,
                    const char **value)
{
    size_t i, len;
    const char *name;

    for (i = head + 1; i < end; i++) {
        if (line_key(ini->line[i], &name, &len, value) && same_name(name, len, key)) {
            *at = i;
            return 1;
        }
    }
    return 0;
}

/* Copies one value: at most size-1 characters and a NUL; gives the characters copied. */
static uint32_t copy_value(char *buf, uint32_t size, const char *s, size_t len)
{
    if (len > size - 1) {
        len = size - 1;
        errno = ERROR_MORE_DATA;
    }
    memcpy(buf, s, len);
    buf[len] = 0;
    return (uint32_t)len;
}

/* Appends one name of a list; a list that does not fit ends with its last name cut and two NULs,
 * and the count given is then size-2, as Windows does. */
static int list_add(char *buf, uint32_t size, uint32_t *used, const char *s, size_t len)
{
    if (*used + len + 2 > size) {
        size_t room = size - *used >= 2 ? size - *used - 2 : 0;
        memcpy(buf + *used, s, room);
        *used = size >= 2 ? size - 2 : 0;
        buf[*used] = 0;
        if (size >= 2)
            buf[*used + 1] = 0;
        errno = ERROR_MORE_DATA;
        return 0;
    }
    memcpy(buf + *used, s, len);
    *used += (uint32_t)len;
    buf[(*used)++] = 0;
    buf[*used] = 0;
    return 1;
}

uint32_t GetPrivateProfileString(const char *app, const char *key, const char *def, char *buf,
                                 uint32_t size, const char *file)
{
    ini_t ini;
    char *path;
    size_t head = 0, end = 0, at, i, len;
    const char *name, *value;
    uint32_t used = 0;
    int loaded;

    if (!buf || size == 0 || !file) {
        errno = ERROR_INVALID_PARAMETER;
        return 0;
    }
    buf[0] = 0;
    if (!def)
        def = "";
    path = ini_path(file);
    if (!path)
        return 0;
    loaded = ini_load(&ini, path);
    free(path);
    if (loaded <= 0)
        errno = ERROR_FILE_NOT_FOUND;

    if (!app) {
        for (i = 0; i < ini.count; i++)
            if (line_section(ini.line[i], &name, &len) && !list_add(buf, size, &used, name, len))
                break;
    } else if (!key) {
        if (find_section(&ini, app, &head, &end))
            for (i = head + 1; i < end; i++)
                if (line_key(ini.line[i], &name, &len, &value) &&
                    !list_add(buf, size, &used, name, len))
                    break;
        if (used == 0)
            used = copy_value(buf, size, def, trimmed_len(def, strlen(def)));
    } else if (find_section(&ini, app, &head, &end) && find_key(&ini, head, end, key, &at, &value)) {
        if (!value)
            value = "";
        len = trimmed_len(value, strlen(value));
        /* A value in matching quotes is given without them. */
        if (len >= 2 && (value[0] == '"' || value[0] == '\'') && value[len - 1] == value[0]) {
            value++;
            len -= 2;
        }
        used = copy_value(buf, size, value, len);
    } else {
        used = copy_value(buf, size, def, trimmed_len(def, strlen(def)));
    }
    ini_free(&ini);
    return used;
}

int32_t WritePrivateProfileString(const char *app, const char *key, const char *value,
                                  const char *file)
{
    ini_t ini;
    char *path, *line;
    size_t head, end, at, last;
    const char *old, *name;
    size_t name_len;
    int loaded, ok = 1, changed = 0;

    if (!app || !file) {
        /* With everything NULL Windows only flushes its cache. */
        if (!app && !key && !value)
            return 1;
        errno = ERROR_INVALID_PARAMETER;
        return 0;
    }
    path = ini_path(file);
    if (!path)
        return 0;
    loaded = ini_load(&ini, path);
    if (loaded < 0) {
        free(path);
        errno = ERROR_FILE_NOT_FOUND;
        return 0;
    }

    if (!key) {
        if (find_section(&ini, app, &head, &end)) {
            ini_remove(&ini, head, end);
            changed = 1;
        }
    } else if (!value) {
        if (find_section(&ini, app, &head, &end) && find_key(&ini, head, end, key, &at, &old)) {
            ini_remove(&ini, at, at + 1);
            changed = 1;
        }
    } else {
        if (!find_section(&ini, app, &head, &end)) {
            line = malloc(strlen(app) + 3);
            ok = line != NULL;
            if (ok) {
                sprintf(line, "[%s]", app);
                ok = ini_insert(&ini, ini.count, line);
                free(line);
            }
            head = ini.count - 1;
            end = ini.count;
        }
        if (ok && find_key(&ini, head, end, key, &at, &old)) {
            /* The key keeps the spelling it has in the file. */
            line_key(ini.line[at], &name, &name_len, &old);
            line = malloc(name_len + strlen(value) + 2);
            ok = line != NULL;
            if (ok) {
                sprintf(line, "%.*s=%s", (int)name_len, name, value);
                free(ini.line[at]);
                ini.line[at] = line;
            }
        } else if (ok) {
            /* A new key goes after the section's last non-blank line. */
            for (last = end; last > head + 1 && !*skip_space(ini.line[last - 1]); last--)
                ;
            line = malloc(strlen(key) + strlen(value) + 2);
            ok = line != NULL;
            if (ok) {
                sprintf(line, "%s=%s", key, value);
                ok = ini_insert(&ini, last, line);
                free(line);
            }
        }
        changed = ok;
    }
    if (ok && changed && !ini_save(&ini, path)) {
        errno = ERROR_PATH_NOT_FOUND;
        ok = 0;
    }
    ini_free(&ini);
    free(path);
    return ok;
}
