/* STAND-IN for kernel32.dll's WriteFile on Linux, where the connector's [DllImport("kernel32.dll")] finds it as
   libkernel32.dll.so. FileStream.Handle is there the file descriptor, so WriteFile is a write(2) to it. */
#include <stdint.h>
#include <unistd.h>

int WriteFile(intptr_t file, const void *buffer, int numberOfBytesToWrite, int *numberOfBytesWritten, void *overlapped)
{
    ssize_t written = write((int)file, buffer, (size_t)numberOfBytesToWrite);
    if (numberOfBytesWritten)
        *numberOfBytesWritten = written < 0 ? 0 : (int)written;
    return written == numberOfBytesToWrite;
}
