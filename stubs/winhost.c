/* Stand-in for the Windows host under Mono (not Windows itself): the kernel32 and user32 calls the
 * programs make, and Windows' file-name rules (`\` as separator, case-insensitive names) for the
 * native file calls of Mono and libgdiplus and the program paths it starts; also the unlock call of
 * the tray's native AmUstkUn.dll, which is not in this repository. Loaded with LD_PRELOAD, and
 * beside the programs as libkernel32.so, libUser32.so, libUser32.DLL.so and libAmUstkUn.dll.so.
 * Build: gcc -shared -fPIC -O2 -o libkernel32.so stubs/winhost.c -ldl */
#define _GNU_SOURCE
#include <ctype.h>
#include <dirent.h>
#include <dlfcn.h>
#include <fcntl.h>
#include <limits.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <linux/fs.h>
#include <sys/ioctl.h>
#include <sys/stat.h>
#include <unistd.h>

#define REAL(name) static __typeof__(name) *real; if (!real) real = (__typeof__(name) *)dlsym(RTLD_NEXT, #name)

static int exists(const char *path)
{
    static int (*real_lstat)(const char *, struct stat *);
    struct stat st;
    if (!real_lstat) real_lstat = (int (*)(const char *, struct stat *))dlsym(RTLD_NEXT, "lstat");
    return real_lstat(path, &st) == 0;
}

/* Windows' rules: `\` is `/`, and a name that is not there as written is matched
 * case-insensitively, folder by folder. Returns path itself when nothing changes. */
static const char *winpath(const char *path, char *out)
{
    static DIR *(*real_opendir)(const char *);
    char name[PATH_MAX], *part, *save;
    size_t len;
    if (!path || strlen(path) >= PATH_MAX) return path;
    strcpy(name, path);
    for (char *c = name; *c; c++) if (*c == '\\') *c = '/';
    if (exists(name)) return strcmp(name, path) ? strcpy(out, name) : path;
    if (!real_opendir) real_opendir = (DIR *(*)(const char *))dlsym(RTLD_NEXT, "opendir");
    strcpy(out, name[0] == '/' ? "/" : "");
    for (part = strtok_r(name, "/", &save); part; part = strtok_r(NULL, "/", &save)) {
        len = strlen(out);
        if (len + strlen(part) + 2 >= PATH_MAX) return path;
        strcat(out, part);
        if (!exists(out)) {
            DIR *dir = real_opendir(len ? (out[len] = 0, out) : ".");
            struct dirent *entry;
            strcpy(out + len, part);
            while (dir && (entry = readdir(dir)))
                if (strcasecmp(entry->d_name, part) == 0) { strcpy(out + len, entry->d_name); break; }
            if (dir) closedir(dir);
        }
        strcat(out, "/");
    }
    len = strlen(out);
    if (len > 1 && (path[strlen(path) - 1] != '/' && path[strlen(path) - 1] != '\\')) out[len - 1] = 0;
    return out;
}

FILE *fopen(const char *path, const char *mode) { char buf[PATH_MAX]; REAL(fopen); return real(winpath(path, buf), mode); }
int open(const char *path, int flags, ...)
{
    char buf[PATH_MAX];
    va_list ap;
    mode_t mode;
    REAL(open);
    va_start(ap, flags);
    mode = (flags & (O_CREAT | O_TMPFILE)) ? va_arg(ap, mode_t) : 0;
    va_end(ap);
    return real(winpath(path, buf), flags, mode);
}
int stat(const char *path, struct stat *st) { char buf[PATH_MAX]; REAL(stat); return real(winpath(path, buf), st); }
int lstat(const char *path, struct stat *st) { char buf[PATH_MAX]; REAL(lstat); return real(winpath(path, buf), st); }
int access(const char *path, int how) { char buf[PATH_MAX]; REAL(access); return real(winpath(path, buf), how); }
DIR *opendir(const char *path) { char buf[PATH_MAX]; REAL(opendir); return real(winpath(path, buf)); }
int unlink(const char *path) { char buf[PATH_MAX]; REAL(unlink); return real(winpath(path, buf)); }
int chmod(const char *path, mode_t mode) { char buf[PATH_MAX]; REAL(chmod); return real(winpath(path, buf), mode); }
int mkdir(const char *path, mode_t mode) { char buf[PATH_MAX]; REAL(mkdir); return real(winpath(path, buf), mode); }
int rmdir(const char *path) { char buf[PATH_MAX]; REAL(rmdir); return real(winpath(path, buf)); }
int rename(const char *from, const char *to)
{
    char a[PATH_MAX], b[PATH_MAX];
    REAL(rename);
    return real(winpath(from, a), winpath(to, b));
}
int link(const char *from, const char *to)
{
    char a[PATH_MAX], b[PATH_MAX];
    REAL(link);
    return real(winpath(from, a), winpath(to, b));
}

/* A program path given with `\` (as the programs build them) reaches the new process as a real
 * path, so Mono finds the program's folder. */
int execve(const char *file, char *const argv[], char *const envp[])
{
    char buf[PATH_MAX], *args[256];
    int i, result;
    REAL(execve);
    for (i = 0; argv[i] && i < 255; i++) {
        args[i] = argv[i];
        if (strchr(argv[i], '\\')) {
            const char *fixed = winpath(argv[i], buf);
            if (fixed != argv[i] && exists(fixed)) args[i] = strdup(fixed);
        }
    }
    args[i] = NULL;
    result = real(winpath(file, buf), args, envp);
    for (i = 0; args[i]; i++) if (args[i] != argv[i]) free(args[i]);
    return result;
}

/* kernel32: the Windows folder is $windir; the system folder is its system32. */
static unsigned int answer(const char *value, char *buffer, unsigned int size)
{
    unsigned int len = strlen(value);
    if (len >= size) return len + 1;
    strcpy(buffer, value);
    return len;
}

static const char *windir(void)
{
    const char *dir = getenv("windir");
    return dir && *dir ? dir : "/windows";
}

unsigned int GetWindowsDirectory(char *buffer, unsigned int size) { return answer(windir(), buffer, size); }
unsigned int GetWindowsDirectoryA(char *buffer, unsigned int size) { return GetWindowsDirectory(buffer, size); }
unsigned int GetSystemDirectory(char *buffer, unsigned int size)
{
    char dir[PATH_MAX];
    snprintf(dir, sizeof dir, "%s/system32", windir());
    return answer(dir, buffer, size);
}
unsigned int GetSystemDirectoryA(char *buffer, unsigned int size) { return GetSystemDirectory(buffer, size); }

/* kernel32: this host runs no file work at its next start, so a delete put off until then (the
 * only move the programs ask for) cannot be queued, and the call fails. */
int MoveFileEx(const char *from, const char *to, int flags) { (void)from; (void)to; (void)flags; return 0; }

/* AmUstkUn.dll: here a file is locked against deletion by its immutable or append-only flag;
 * _tunlock clears both and answers 1 when the file then opens for writing, else 0. */
int _tunlock(const char *path)
{
    int fd = open(path, O_RDONLY | O_NONBLOCK), flags = 0;
    if (fd < 0) return 0;
    if (ioctl(fd, FS_IOC_GETFLAGS, &flags) == 0 && (flags & (FS_IMMUTABLE_FL | FS_APPEND_FL))) {
        flags &= ~(FS_IMMUTABLE_FL | FS_APPEND_FL);
        ioctl(fd, FS_IOC_SETFLAGS, &flags);
    }
    close(fd);
    fd = open(path, O_RDWR);
    if (fd < 0) return 0;
    close(fd);
    return 1;
}

/* INI files: [section] lines, key=value lines; names compare case-insensitively. */
static char *trim(char *s)
{
    char *end;
    while (isspace((unsigned char)*s)) s++;
    end = s + strlen(s);
    while (end > s && isspace((unsigned char)end[-1])) *--end = 0;
    return s;
}

static char *read_all(const char *file)
{
    FILE *f = fopen(file, "rb");
    char *text;
    long size;
    if (!f) return NULL;
    fseek(f, 0, SEEK_END);
    size = ftell(f);
    fseek(f, 0, SEEK_SET);
    text = calloc(size + 1, 1);
    if (fread(text, 1, size, f) != (size_t)size) size = 0;
    text[size] = 0;
    fclose(f);
    return text;
}

/* Finds key in section: sets *line to the key's line (or NULL) and *after to where a new key of
 * the section goes (or NULL when the section is missing). */
static void find_key(char *text, const char *section, const char *key, char **line, char **after)
{
    char *p = text, *next, copy[4096];
    int inside = 0;
    *line = *after = NULL;
    for (; p && *p; p = next) {
        next = strchr(p, '\n');
        next = next ? next + 1 : p + strlen(p);
        snprintf(copy, sizeof copy, "%.*s", (int)(next - p), p);
        char *t = trim(copy), *eq = strchr(t, '=');
        if (*t == '[') {
            char *close = strchr(t, ']');
            if (close) *close = 0;
            inside = strcasecmp(trim(t + 1), section) == 0;
            if (inside) *after = next;
        } else if (inside) {
            if (*t) *after = next;
            if (eq && key) {
                *eq = 0;
                if (strcasecmp(trim(t), key) == 0) { *line = p; return; }
            }
        }
    }
}

unsigned int GetPrivateProfileString(const char *section, const char *key, const char *def, char *buffer, unsigned int size, const char *file)
{
    char *text = read_all(file), *line, *after, value[4096] = "";
    unsigned int len;
    if (!size) return 0;
    snprintf(value, sizeof value, "%s", def ? def : "");
    if (text && section && key) {
        find_key(text, section, key, &line, &after);
        if (line) {
            char *end = strchr(line, '\n');
            snprintf(value, sizeof value, "%.*s", (int)(end ? end - line : (long)strlen(line)), line);
            char *v = trim(strchr(value, '=') + 1);
            memmove(value, v, strlen(v) + 1);
        }
    }
    free(text);
    len = strlen(value);
    if (len >= size) len = size - 1;
    memcpy(buffer, value, len);
    buffer[len] = 0;
    return len;
}
unsigned int GetPrivateProfileStringA(const char *s, const char *k, const char *d, char *b, unsigned int n, const char *f) { return GetPrivateProfileString(s, k, d, b, n, f); }

long WritePrivateProfileString(const char *section, const char *key, const char *value, const char *file)
{
    char *text = read_all(file), *line = NULL, *after = NULL, *rest;
    FILE *f;
    if (!section) { free(text); return 0; }
    if (!text) text = calloc(1, 1);
    find_key(text, section, key, &line, &after);
    f = fopen(file, "wb");
    if (!f) { free(text); return 0; }
    if (line) {
        rest = strchr(line, '\n');
        fwrite(text, 1, line - text, f);
        if (value) fprintf(f, "%s=%s\n", key, value);
        if (rest) fputs(rest + 1, f);
    } else if (after) {
        fwrite(text, 1, after - text, f);
        if (after > text && after[-1] != '\n') fputc('\n', f);
        if (key && value) fprintf(f, "%s=%s\n", key, value);
        fputs(after, f);
    } else {
        fputs(text, f);
        if (*text && text[strlen(text) - 1] != '\n') fputc('\n', f);
        fprintf(f, "[%s]\n", section);
        if (key && value) fprintf(f, "%s=%s\n", key, value);
    }
    fclose(f);
    free(text);
    return 1;
}
long WritePrivateProfileStringA(const char *s, const char *k, const char *v, const char *f) { return WritePrivateProfileString(s, k, v, f); }

/* user32: the window manager of this host raises windows itself; both calls succeed. */
int SetForegroundWindow(void *window) { (void)window; return 1; }
int ShowWindow(void *window, int command) { (void)window; (void)command; return 1; }
