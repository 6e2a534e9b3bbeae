/* Stand-in for strcpy_s of the Windows C runtime (msvcrt.dll), which Mono's libc lacks:
   Module1.ExportString calls it to hand text back to the host. */
#include <errno.h>
#include <string.h>

int strcpy_s(char *destination, unsigned int size, const char *source)
{
    size_t length;

    if (destination == NULL || size == 0)
    {
        return EINVAL;
    }
    length = strlen(source);
    if (length >= size)
    {
        destination[0] = '\0';
        return ERANGE;
    }
    memcpy(destination, source, length + 1);
    return 0;
}
