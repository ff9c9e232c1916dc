/* Stand-in for Windows' Kernel32.dll, built into libKernel32.so: only RtlMoveMemory, which
   FrmLayerStyle imports as CopyMemory, and which copies Length bytes like memmove. */
#include <string.h>

void RtlMoveMemory(void *Dest, const void *Src, int Length)
{
    memmove(Dest, Src, (size_t)Length);
}
