/* Stand-in for the Windows shlwapi.dll: the entry point that Shlwapi.cs declares, for Linux. */
#include <string.h>

/* Fits path into cchMax characters with the null, cutting its head before the file name. */
int PathCompactPathEx(char *out, const char *path, int cchMax, int dwFlags)
{
  int len = strlen(path), room = cchMax - 1;
  if (dwFlags != 0 || room < 3)
    return 0;
  if (len <= room) {
    strcpy(out, path);
    return 1;
  }
  const char *name = path + len;
  while (name > path + 1 && name[-1] != '/' && name[-1] != '\\')
    name--;
  int head = room - 3 - (int)strlen(--name);
  if (head < 0) {
    memcpy(out, name, room - 3);
    strcpy(out + room - 3, "...");
    return 1;
  }
  memcpy(out, path, head);
  strcpy(out + head, "...");
  strcpy(out + head + 3, name);
  return 1;
}
