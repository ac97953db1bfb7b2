/* Stand-in for the Windows advapi32.dll: the registry calls that Advapi32.cs declares, over the folder
   that REGISTRY_STORE names. A key is a folder under its root's folder (HKEY_CURRENT_USER,
   HKEY_LOCAL_MACHINE), a string value a file holding its text; an open key is its folder's path. */
#define _GNU_SOURCE
#include <stdio.h>
#include <stdlib.h>
#include <sys/stat.h>
#include "utf16.h"

#define HKEY_CURRENT_USER 0x80000001u
#define HKEY_LOCAL_MACHINE 0x80000002u

/* The path of name under key hkey, with backslashes turned into slashes. */
static char *key_path(uintptr_t hkey, const uint16_t *name)
{
  char sub[1024] = "", *path;
  if (name)
    to_utf8(name, sub, sizeof sub);
  if (hkey == HKEY_CURRENT_USER || hkey == HKEY_LOCAL_MACHINE)
    asprintf(&path, "%s/HKEY_%s/%s", getenv("REGISTRY_STORE"),
             hkey == HKEY_CURRENT_USER ? "CURRENT_USER" : "LOCAL_MACHINE", sub);
  else
    asprintf(&path, "%s/%s", (char *)hkey, sub);
  for (char *c = path; *c; c++)
    if (*c == '\\')
      *c = '/';
  return path;
}

int RegOpenKeyEx(uintptr_t hkey, const uint16_t *sub_key, int options, int sam, uintptr_t *result)
{
  char *path = key_path(hkey, sub_key);
  struct stat st;
  if (stat(path, &st) != 0 || !S_ISDIR(st.st_mode)) {
    free(path);
    return 2;
  }
  *result = (uintptr_t)path;
  return 0;
}

int RegQueryValueEx(uintptr_t hkey, const uint16_t *name, int reserved, unsigned *type, char *data,
                    unsigned *cb_data)
{
  char *path = key_path(hkey, name), text[4096], wide[8194];
  FILE *file = fopen(path, "rb");
  free(path);
  if (!file)
    return 2;
  size_t len = fread(text, 1, sizeof text, file);
  fclose(file);
  unsigned need = convert("UTF-16LE", "UTF-8", text, len, wide, sizeof wide) + 2;
  *type = 1; /* REG_SZ */
  if (data && *cb_data < need) {
    *cb_data = need;
    return 234;
  }
  if (data)
    memcpy(data, wide, need);
  *cb_data = need;
  return 0;
}

int RegCloseKey(uintptr_t hkey)
{
  if (hkey != HKEY_CURRENT_USER && hkey != HKEY_LOCAL_MACHINE)
    free((char *)hkey);
  return 0;
}
