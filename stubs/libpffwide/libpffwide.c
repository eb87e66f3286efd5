/* Stand-in for the two Windows-only entry points of libpff.dll (the Windows build of libpff) that Debian's
 * libpff.so.1 lacks: libpff_check_file_signature_wide and libpff_file_open_wide take UTF-16 paths (as Mono
 * marshals CharSet.Unicode strings); they turn the path into UTF-8 and call the narrow libpff calls. Built as
 * libpffwide.so against libpff.so.1; ObleZo.exe.config maps libpff.dll to it, and every other libpff_* entry point
 * resolves through its dependency libpff.so.1. */
#include <stdint.h>
#include <stdlib.h>

typedef struct libpff_file libpff_file_t;
typedef struct libpff_error libpff_error_t;
int libpff_check_file_signature(const char *filename, libpff_error_t **error);
int libpff_file_open(libpff_file_t *file, const char *filename, int access_flags, libpff_error_t **error);

static char *utf16_to_utf8(const uint16_t *s)
{
	size_t n = 0, o = 0;
	while (s[n]) n++;
	char *out = malloc(n * 3 + 1);
	for (size_t i = 0; i < n; i++) {
		uint32_t c = s[i];
		if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
			c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
		if (c < 0x80) out[o++] = c;
		else if (c < 0x800) { out[o++] = 0xC0 | (c >> 6); out[o++] = 0x80 | (c & 0x3F); }
		else if (c < 0x10000) { out[o++] = 0xE0 | (c >> 12); out[o++] = 0x80 | ((c >> 6) & 0x3F); out[o++] = 0x80 | (c & 0x3F); }
		else { out[o++] = 0xF0 | (c >> 18); out[o++] = 0x80 | ((c >> 12) & 0x3F); out[o++] = 0x80 | ((c >> 6) & 0x3F); out[o++] = 0x80 | (c & 0x3F); }
	}
	out[o] = 0;
	return out;
}

int libpff_check_file_signature_wide(const uint16_t *filename, libpff_error_t **error)
{
	char *path = utf16_to_utf8(filename);
	int result = libpff_check_file_signature(path, error);
	free(path);
	return result;
}

int libpff_file_open_wide(libpff_file_t *file, const uint16_t *filename, int access_flags, libpff_error_t **error)
{
	char *path = utf16_to_utf8(filename);
	int result = libpff_file_open(file, path, access_flags, error);
	free(path);
	return result;
}
