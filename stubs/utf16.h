/* UTF-16 to and from UTF-8 through glibc's iconv, for the stand-ins whose callers pass UTF-16. */
#include <iconv.h>
#include <stdint.h>
#include <string.h>

/* Returns the bytes written to out, which also gets a two-byte null. */
static size_t convert(const char *to, const char *from, const char *in, size_t in_bytes, char *out,
                      size_t out_size)
{
  iconv_t cd = iconv_open(to, from);
  char *in_at = (char *)in, *out_at = out;
  size_t left = out_size - 2;
  iconv(cd, &in_at, &in_bytes, &out_at, &left);
  iconv_close(cd);
  memset(out_at, 0, 2);
  return out_at - out;
}

static void to_utf8(const uint16_t *wide, char *out, size_t out_size)
{
  size_t n = 0;
  while (wide[n])
    n++;
  convert("UTF-8", "UTF-16LE", (const char *)wide, 2 * n, out, out_size);
}
