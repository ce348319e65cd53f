/* Stand-in for the few Win32 kernel32 calls the program makes through P/Invoke
 * (OutputDebugString, RemoveDirectory, MoveFile, GetLastError), built as libkernel32.so so that
 * Mono finds it under the name "kernel32". Like Windows, it takes '\' as a path separator. */
#include <errno.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

static int last_error;

static char *unix_path(const char *path)
{
    char *p = strdup(path ? path : "");
    for (char *c = p; *c; c++)
        if (*c == '\\')
            *c = '/';
    return p;
}

void OutputDebugString(const char *text)
{
    fprintf(stderr, "%s\n", text ? text : "");
    fflush(stderr);
}

int RemoveDirectory(const char *path)
{
    char *p = unix_path(path);
    int ok = rmdir(p) == 0;
    last_error = ok ? 0 : errno;
    free(p);
    return ok;
}

int MoveFile(const char *from, const char *to)
{
    char *f = unix_path(from), *t = unix_path(to);
    /* MoveFile fails when the target exists; rename would replace an empty folder or a file. */
    int ok = access(t, F_OK) != 0 && rename(f, t) == 0;
    last_error = ok ? 0 : errno;
    free(f);
    free(t);
    return ok;
}

int GetLastError(void)
{
    return last_error;
}
