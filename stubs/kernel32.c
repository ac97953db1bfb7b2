/* Stand-in for the Windows kernel32.dll: the entry points that Kernel32.cs declares, for Linux. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <fcntl.h>
#include <stdio.h>
#include <sys/syscall.h>
#include <unistd.h>
#include "utf16.h"

/* Points standard output and error at the terminal of process pid, or of the parent for -1. */
int AttachConsole(unsigned pid)
{
  char path[64];
  for (int fd = 0; fd < 3; fd++) {
    snprintf(path, sizeof path, "/proc/%d/fd/%d", pid == (unsigned)-1 ? getppid() : (int)pid, fd);
    int tty = open(path, O_WRONLY | O_NOCTTY);
    if (tty >= 0 && isatty(tty)) {
      dup2(tty, 1);
      dup2(tty, 2);
      close(tty);
      return 1;
    }
    if (tty >= 0)
      close(tty);
  }
  return 0;
}

void *LoadLibraryW(const uint16_t *name)
{
  char file[4096];
  to_utf8(name, file, sizeof file);
  return dlopen(file, RTLD_NOW);
}

void *GetProcAddress(void *module, const char *name)
{
  return dlsym(module, name);
}

unsigned GetCurrentThreadId(void)
{
  return syscall(SYS_gettid);
}
