/* Stands in for Windows' kernel32.dll under Mono: FormatMessage, with the system's text for the
 * codes that the mpr.dll stand-in answers. */
#include <stdio.h>

unsigned FormatMessage(unsigned flags, const void *source, unsigned id, unsigned language, char *buffer, unsigned size, void *arguments)
{
    const char *text;
    switch (id) {
    case 0: text = "The operation completed successfully."; break;
    case 67: text = "The network name cannot be found."; break;
    case 85: text = "The local device name is already in use."; break;
    case 2250: text = "This network connection does not exist."; break;
    default: return 0;
    }
    int n = snprintf(buffer, size, "%s\r\n", text);
    return n < (int)size ? (unsigned)n : 0;
}
