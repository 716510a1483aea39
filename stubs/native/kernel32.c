/* Stand-in for the two INI functions of Windows' kernel32 that ErpClient calls
 * (GetPrivateProfileString, WritePrivateProfileString), over real INI files.
 * Windows paths are taken as they come: backslashes are read as slashes. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <ctype.h>

static void unix_path(const char *in, char *out, size_t n)
{
    size_t i;
    for (i = 0; in[i] && i + 1 < n; i++) out[i] = in[i] == '\\' ? '/' : in[i];
    out[i] = 0;
}

static char *trim(char *s)
{
    char *e;
    while (isspace((unsigned char)*s)) s++;
    e = s + strlen(s);
    while (e > s && isspace((unsigned char)e[-1])) *--e = 0;
    return s;
}

/* Reads the whole file into lines; returns the count, or -1 when it can't be read. */
static int read_lines(const char *path, char ***lines)
{
    FILE *f = fopen(path, "rb");
    char buf[4096];
    int n = 0, cap = 16;
    if (!f) return -1;
    *lines = malloc(cap * sizeof(char *));
    while (fgets(buf, sizeof buf, f)) {
        if (n == cap) *lines = realloc(*lines, (cap *= 2) * sizeof(char *));
        (*lines)[n++] = strdup(buf);
    }
    fclose(f);
    return n;
}

/* Section name of a "[name]" line, or NULL. */
static char *section_of(char *line)
{
    char *s = trim(line), *e;
    /* trim only cuts trailing blanks, so a key line stays readable after this */
    if (!strncmp(s, "\xEF\xBB\xBF", 3)) s += 3;
    if (*s != '[' || !(e = strchr(s, ']'))) return NULL;
    *e = 0;
    return trim(s + 1);
}

/* Value of "key=value" when the line's key matches, or NULL. */
static char *value_of(char *line, const char *key)
{
    char *eq = strchr(line, '=');
    if (!eq) return NULL;
    *eq = 0;
    if (strcasecmp(trim(line), key)) return NULL;
    return trim(eq + 1);
}

int GetPrivateProfileString(const char *section, const char *key, const char *def, char *ret, int size, const char *file)
{
    char path[4096], **lines, *found = NULL;
    int n, i, in_section = 0;
    unix_path(file, path, sizeof path);
    n = read_lines(path, &lines);
    for (i = 0; i < n; i++) {
        char *copy = strdup(lines[i]), *name = section_of(copy), *v;
        if (name) in_section = !strcasecmp(name, section);
        else if (in_section && !found && (v = value_of(copy, key)) != NULL) found = strdup(v);
        free(copy);
    }
    for (i = 0; i < n; i++) free(lines[i]);
    if (n >= 0) free(lines);
    if (size <= 0) { free(found); return 0; }
    snprintf(ret, size, "%s", found ? found : (def ? def : ""));
    free(found);
    return (int)strlen(ret);
}

long WritePrivateProfileString(const char *section, const char *key, const char *val, const char *file)
{
    char path[4096], **lines = NULL;
    int n, i, in_section = 0, sec_end = -1, key_line = -1;
    FILE *f;
    unix_path(file, path, sizeof path);
    n = read_lines(path, &lines);
    if (n < 0) n = 0;
    for (i = 0; i < n; i++) {
        char *copy = strdup(lines[i]), *name = section_of(copy);
        if (name) in_section = !strcasecmp(name, section);
        else if (in_section && value_of(copy, key)) key_line = i;
        if (in_section) sec_end = i;
        free(copy);
    }
    if (!(f = fopen(path, "wb"))) return 0;
    for (i = 0; i < n; i++) {
        if (i == key_line) {
            if (val) fprintf(f, "%s=%s\r\n", key, val);
        } else {
            fputs(lines[i], f);
            if (lines[i][strlen(lines[i]) - 1] != '\n') fputs("\r\n", f);
        }
        if (i == sec_end && key_line < 0 && val) fprintf(f, "%s=%s\r\n", key, val);
        free(lines[i]);
    }
    if (sec_end < 0 && val) fprintf(f, "[%s]\r\n%s=%s\r\n", section, key, val);
    free(lines);
    fclose(f);
    return 1;
}
