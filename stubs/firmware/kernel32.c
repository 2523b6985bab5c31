/*
 * Stand-in for the firmware-variable API of Windows' kernel32.dll, for the tests on Linux: gcc
 * builds it into a shared object named kernel32.dll beside the test assembly, where .NET finds it
 * for Vanara's P/Invokes. Each variable is one file, <name>-<guid>, in the folder named by
 * FENVORIX_EFIVARS, holding the 4-byte attributes and then the data, as Linux's efivarfs lays
 * them out. Errors are left in errno, which Marshal.GetLastPInvokeError reads on Linux.
 */
#include <ctype.h>
#include <errno.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_ENVVAR_NOT_FOUND 203
#define MAX_DATA 4096

/* The GUID arrives in braces, as Guid.ToString("B") writes it; efivarfs names it bare, in lower case. */
static FILE *open_variable(const char *name, const char *guid, const char *mode)
{
    char path[4096];
    const char *folder = getenv("FENVORIX_EFIVARS");
    int length;

    if (folder == NULL)
        return NULL;
    length = snprintf(path, sizeof path, "%s/%s-", folder, name);
    if (length < 0 || length >= (int)sizeof path)
        return NULL;
    for (; *guid != '\0' && length < (int)sizeof path - 1; guid++)
        if (*guid != '{' && *guid != '}')
            path[length++] = (char)tolower((unsigned char)*guid);
    path[length] = '\0';
    return fopen(path, mode);
}

unsigned int GetFirmwareEnvironmentVariableEx(const char *name, const char *guid, void *buffer,
                                              unsigned int size, unsigned int *attributes)
{
    unsigned char data[MAX_DATA];
    size_t length;
    FILE *file = open_variable(name, guid, "rb");

    if (file == NULL || fread(attributes, sizeof *attributes, 1, file) != 1)
    {
        if (file != NULL)
            fclose(file);
        errno = ERROR_ENVVAR_NOT_FOUND;
        return 0;
    }
    length = fread(data, 1, sizeof data, file);
    fclose(file);
    if (length > size)
    {
        errno = ERROR_INSUFFICIENT_BUFFER;
        return 0;
    }
    memcpy(buffer, data, length);
    return (unsigned int)length;
}

int SetFirmwareEnvironmentVariableEx(const char *name, const char *guid, const void *value,
                                     unsigned int size, unsigned int attributes)
{
    FILE *file = open_variable(name, guid, "wb");

    if (file == NULL)
        return 0;
    fwrite(&attributes, sizeof attributes, 1, file);
    fwrite(value, 1, size, file);
    return fclose(file) == 0;
}
