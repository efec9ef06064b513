/*
 * Stand-in for the few Windows kernel32 calls that Win32Interop.cs makes on this platform, done with
 * POSIX calls: CreateFile opens an existing path as a handle without following a link, CloseHandle
 * frees it, CreateHardLink makes a hard link, and DeviceIoControl turns an empty folder into a link
 * (FSCTL_SET_REPARSE_POINT) or reads where a link to a folder points (FSCTL_GET_REPARSE_POINT), both
 * as mount-point reparse buffers. Mono reaches it through the dllmap in SelneRo.dll.config.
 */
#include <iconv.h>
#include <limits.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

#define INVALID_HANDLE_VALUE ((intptr_t)-1)
#define FSCTL_SET_REPARSE_POINT 0x000900A4
#define FSCTL_GET_REPARSE_POINT 0x000900A8
#define IO_REPARSE_TAG_MOUNT_POINT 0xA0000003u
#define HEADER_SIZE 8   /* tag, ReparseDataLength, Reserved */
#define NAMES_SIZE 8    /* offsets and lengths of the two names */

/* A handle is the path it was opened with. */
typedef struct { char *path; } handle_t;

/* Converts len bytes of in from one encoding to another into out; returns the bytes written or -1. */
static long convert(const char *to, const char *from, const char *in, size_t len, char *out, size_t size)
{
    iconv_t cd = iconv_open(to, from);
    if (cd == (iconv_t)-1)
        return -1;
    char *src = (char *)in, *dst = out;
    size_t left = size;
    size_t r = iconv(cd, &src, &len, &dst, &left);
    iconv_close(cd);
    return r == (size_t)-1 ? -1 : (long)(size - left);
}

int CreateHardLink(const char *fileName, const char *existingFileName, void *securityAttributes)
{
    return link(existingFileName, fileName) == 0;
}

intptr_t CreateFile(const char *fileName, uint32_t access, uint32_t share, void *securityAttributes,
                    uint32_t disposition, uint32_t flags, void *templateFile)
{
    struct stat st;
    if (lstat(fileName, &st) != 0)
        return INVALID_HANDLE_VALUE;
    handle_t *h = malloc(sizeof *h);
    h->path = strdup(fileName);
    return (intptr_t)h;
}

int CloseHandle(intptr_t handle)
{
    if (handle == INVALID_HANDLE_VALUE || handle == 0)
        return 0;
    handle_t *h = (handle_t *)handle;
    free(h->path);
    free(h);
    return 1;
}

/* Turns the empty folder of the handle into a link to the print name of the buffer. */
static int set_mount_point(const char *path, const uint8_t *in, uint32_t inSize)
{
    uint32_t tag;
    uint16_t printOffset, printLength;
    char target[PATH_MAX];
    if (inSize < HEADER_SIZE + NAMES_SIZE)
        return 0;
    memcpy(&tag, in, 4);
    memcpy(&printOffset, in + 12, 2);
    memcpy(&printLength, in + 14, 2);
    if (tag != IO_REPARSE_TAG_MOUNT_POINT || HEADER_SIZE + NAMES_SIZE + printOffset + printLength > inSize)
        return 0;
    long n = convert("UTF-8", "UTF-16LE", (const char *)in + HEADER_SIZE + NAMES_SIZE + printOffset,
                     printLength, target, sizeof target - 1);
    if (n <= 0)
        return 0;
    target[n] = '\0';
    return rmdir(path) == 0 && symlink(target, path) == 0;
}

/* Fills out with a mount-point buffer for the link to a folder at path. */
static int get_mount_point(const char *path, uint8_t *out, uint32_t outSize, uint32_t *bytesReturned)
{
    char target[PATH_MAX], substitute[PATH_MAX + 8];
    struct stat st;
    ssize_t n = readlink(path, target, sizeof target - 1);
    if (n < 0 || stat(path, &st) != 0 || !S_ISDIR(st.st_mode))
        return 0;
    target[n] = '\0';
    strcpy(substitute, "\\??\\");
    strcat(substitute, target);
    strcat(substitute, "\\");

    uint8_t *names = out + HEADER_SIZE + NAMES_SIZE;
    long room = (long)outSize - HEADER_SIZE - NAMES_SIZE;
    if (room < 4)
        return 0;
    long subLength = convert("UTF-16LE", "UTF-8", substitute, strlen(substitute), (char *)names, room - 4);
    if (subLength < 0)
        return 0;
    long printLength = convert("UTF-16LE", "UTF-8", target, strlen(target),
                               (char *)names + subLength + 2, room - subLength - 4);
    if (printLength < 0)
        return 0;
    memset(names + subLength, 0, 2);
    memset(names + subLength + 2 + printLength, 0, 2);

    uint32_t tag = IO_REPARSE_TAG_MOUNT_POINT;
    uint16_t fields[6] = {
        (uint16_t)(NAMES_SIZE + subLength + 2 + printLength + 2), 0,
        0, (uint16_t)subLength, (uint16_t)(subLength + 2), (uint16_t)printLength
    };
    memcpy(out, &tag, 4);
    memcpy(out + 4, fields, sizeof fields);
    *bytesReturned = HEADER_SIZE + fields[0];
    return 1;
}

int DeviceIoControl(intptr_t handle, uint32_t ioControlCode, void *inBuffer, uint32_t inBufferSize,
                    void *outBuffer, uint32_t outBufferSize, uint32_t *bytesReturned, void *overlapped)
{
    if (handle == INVALID_HANDLE_VALUE || handle == 0)
        return 0;
    const char *path = ((handle_t *)handle)->path;
    *bytesReturned = 0;
    switch (ioControlCode)
    {
        case FSCTL_SET_REPARSE_POINT: return set_mount_point(path, inBuffer, inBufferSize);
        case FSCTL_GET_REPARSE_POINT: return get_mount_point(path, outBuffer, outBufferSize, bytesReturned);
        default: return 0;
    }
}
