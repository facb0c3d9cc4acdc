/* Stand-in for the Windows kernel32.dll INI file call that ScienceKit's IniFile.cs makes through
   DllImport("kernel32"): WritePrivateProfileString. Mono loads it as libkernel32.so from beside the
   assemblies. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

/* Strips blanks and the line end from both sides of s[0..n); returns the new length. */
static size_t trim(const char *s, size_t n, const char **start)
{
    while (n > 0 && (*s == ' ' || *s == '\t')) {
        s++;
        n--;
    }
    while (n > 0 && strchr(" \t\r\n", s[n - 1]))
        n--;
    *start = s;
    return n;
}

static int same_name(const char *s, size_t n, const char *name)
{
    return strlen(name) == n && strncasecmp(s, name, n) == 0;
}

/* Writes key=value into [section] as Windows does: an existing key (any case) is replaced, a new
   key goes after the last entry of its section, and a missing section or file is created. A NULL
   value removes the key, a NULL key the whole section. Returns 0 when the file cannot be written. */
int WritePrivateProfileString(const char *section, const char *key, const char *value, const char *file)
{
    char *text = NULL;
    long size = 0, i = 0, blank_start = -1;
    int in_section = 0, found = 0, written = 0;
    FILE *f = fopen(file, "rb");
    if (f) {
        fseek(f, 0, SEEK_END);
        size = ftell(f);
        rewind(f);
        text = malloc(size + 1);
        size = fread(text, 1, size, f);
        fclose(f);
    }
    f = fopen(file, "wb");
    if (!f) {
        free(text);
        return 0;
    }
    while (i <= size) {
        long begin = i;
        const char *s;
        size_t n;
        while (i < size && text[i] != '\n')
            i++;
        if (i < size)
            i++;
        n = trim(text + begin, i - begin, &s);
        if (begin == size || (n > 0 && s[0] == '[' && s[n - 1] == ']')) {
            /* End of the section: the new key goes before its trailing empty lines. */
            if (in_section && key && value && !written) {
                if (blank_start < 0 && begin == size && size > 0 && text[size - 1] != '\n')
                    fputs("\r\n", f);
                fprintf(f, "%s=%s\r\n", key, value);
                written = 1;
            }
            if (blank_start >= 0)
                fwrite(text + blank_start, 1, begin - blank_start, f);
            blank_start = -1;
            if (begin == size)
                break;
            n = trim(s + 1, n - 2, &s);
            in_section = same_name(s, n, section);
            found |= in_section;
            if (in_section && !key)
                continue;
        } else if (in_section) {
            const char *eq = memchr(s, '=', n), *name = s;
            size_t name_length = eq ? trim(s, eq - s, &name) : 0;
            if (!key)
                continue;
            if (n == 0) {
                if (blank_start < 0)
                    blank_start = begin;
                continue;
            }
            if (blank_start >= 0)
                fwrite(text + blank_start, 1, begin - blank_start, f);
            blank_start = -1;
            if (eq && same_name(name, name_length, key)) {
                if (value && !written)
                    fprintf(f, "%s=%s\r\n", key, value);
                written = 1;
                continue;
            }
        }
        fwrite(text + begin, 1, i - begin, f);
    }
    if (!found && key && value) {
        if (size > 0 && text[size - 1] != '\n')
            fputs("\r\n", f);
        fprintf(f, "[%s]\r\n%s=%s\r\n", section, key, value);
    }
    free(text);
    return fclose(f) == 0;
}
