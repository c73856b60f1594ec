/* Stand-in for kernel32.dll: the process and profile (INI) functions the project calls. */
#include <stdint.h>

intptr_t GetCurrentProcess(void)
{
    return (intptr_t)-1;
}
