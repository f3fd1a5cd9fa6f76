/*
 * Stand-in for Windows' user32.dll on Linux, where Mono can't find it: only GetKeyboardLayoutName, which
 * TSBClient's Natives.Keyboard calls. It writes the id of the US English layout. The test project builds it
 * with gcc into its output as libuser32.dll.so, the name Mono looks for.
 */
#include <string.h>

int GetKeyboardLayoutName(char *pwszKLID)
{
    strcpy(pwszKLID, "00000409");
    return 1;
}
