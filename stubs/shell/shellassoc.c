/*
 * Stand-in for the Windows shell's file associations (a document opened with its program).
 * Loaded with LD_PRELOAD=<this folder>/libshellassoc.so into mono. Mono 6.8's Process.Start of a
 * document path fails ("Access denied": it runs only files that access(X_OK) allows, and its
 * xdg-open fallback never runs). For an existing regular file that is not executable and whose
 * extension the stand-in associates (pictures: .tif .tiff .bmp .gif .jpg .jpeg .png; sound: .wav;
 * text: .txt), access(path, X_OK) answers 0, and the execve of that path in the forked child runs
 * this folder's xdg-open (the shell stand-in script) with the document as its first argument
 * instead. So Process.Start gives a real process that records what it was asked to open, and
 * WaitForExit waits for it. Every other call passes through untouched.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <limits.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <unistd.h>

static const char *const associated[] = { "tif", "tiff", "bmp", "gif", "jpg", "jpeg", "png", "wav", "txt", NULL };

static char opener[PATH_MAX];

/* The opener is the xdg-open beside this library. */
__attribute__((constructor)) static void find_opener(void)
{
	Dl_info info;
	const char *slash;

	if (dladdr((void *)find_opener, &info) && info.dli_fname && (slash = strrchr(info.dli_fname, '/'))
			&& (size_t)(slash - info.dli_fname) + sizeof("/xdg-open") <= sizeof(opener)) {
		memcpy(opener, info.dli_fname, slash - info.dli_fname);
		strcpy(opener + (slash - info.dli_fname), "/xdg-open");
	}
}

static int (*real_access(void))(const char *, int)
{
	static int (*fn)(const char *, int);
	if (!fn)
		fn = (int (*)(const char *, int))dlsym(RTLD_NEXT, "access");
	return fn;
}

/* An existing, non-executable regular file with an associated extension. */
static int is_document(const char *path)
{
	const char *dot, *slash;
	struct stat st;
	int i;

	if (!path || !opener[0])
		return 0;
	dot = strrchr(path, '.');
	slash = strrchr(path, '/');
	if (!dot || (slash && dot < slash))
		return 0;
	for (i = 0; associated[i]; i++)
		if (strcasecmp(dot + 1, associated[i]) == 0)
			break;
	if (!associated[i])
		return 0;
	if (stat(path, &st) != 0 || !S_ISREG(st.st_mode))
		return 0;
	return real_access()(path, X_OK) != 0;
}

int access(const char *path, int mode)
{
	int saved = errno;

	if ((mode & X_OK) && is_document(path)) {
		errno = saved;
		return real_access()(path, mode & ~X_OK);
	}
	errno = saved;
	return real_access()(path, mode);
}

int execve(const char *path, char *const argv[], char *const envp[])
{
	static int (*real)(const char *, char *const[], char *const[]);
	char *args[256];
	int n = 0, i;

	if (!real)
		real = (int (*)(const char *, char *const[], char *const[]))dlsym(RTLD_NEXT, "execve");
	if (is_document(path)) {
		args[n++] = opener;
		args[n++] = (char *)path;
		/* Any arguments given with the document follow it. */
		for (i = 1; argv[0] && argv[i] && n < 255; i++)
			args[n++] = argv[i];
		args[n] = NULL;
		return real(opener, args, envp);
	}
	return real(path, argv, envp);
}
