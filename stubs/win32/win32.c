/* Stand-in for the Windows DLLs (user32, kernel32, ...) that the client's programs call on their jobs'
 * paths, for running them under Mono on Linux. Built by the build into libwin32.so and mapped with
 * <dllmap> in the calling assembly's .config. Each function does the plain thing: a window call
 * succeeds; a call whose result a job uses (writing an INI value) does that work. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

typedef uint16_t wchar16;

/* UTF-16 (as Mono marshals CharSet.Unicode strings) to a new UTF-8 string; NULL stays NULL. */
static char *utf8(const wchar16 *s)
{
    size_t n = 0, i = 0, o = 0;
    char *r;
    if (!s) return NULL;
    while (s[n]) n++;
    r = malloc(n * 3 + 1);
    for (i = 0; i < n; i++) {
        unsigned c = s[i];
        if (c < 0x80) r[o++] = (char)c;
        else if (c < 0x800) { r[o++] = 0xC0 | (c >> 6); r[o++] = 0x80 | (c & 0x3F); }
        else { r[o++] = 0xE0 | (c >> 12); r[o++] = 0x80 | ((c >> 6) & 0x3F); r[o++] = 0x80 | (c & 0x3F); }
    }
    r[o] = 0;
    return r;
}

/* user32: ShowWindow succeeds (there is no window to show or hide). */
int ShowWindow(void *hwnd, int cmd) { return 1; }

/* kernel32: the console's output code page, UTF-8. */
unsigned GetConsoleOutputCP(void) { return 65001; }

/* kernel32: writes key=value into [section] of the INI file, adding the section or key when missing. */
static int64_t write_profile_string(const char *section, const char *key, const char *value, const char *file)
{
    char path[4096], *text = NULL, *out, *line, *next;
    size_t len = 0, cap;
    int in_section = 0, section_found = 0, written = 0;
    FILE *f;
    if (!section || !key || !value || !file) return 0;
    snprintf(path, sizeof path, "%s", file);
    for (char *p = path; *p; p++) if (*p == '\\') *p = '/';
    if ((f = fopen(path, "rb"))) {
        fseek(f, 0, SEEK_END); len = ftell(f); fseek(f, 0, SEEK_SET);
        text = calloc(len + 1, 1);
        if (fread(text, 1, len, f) != len) len = 0;
        text[len] = 0;
        fclose(f);
    }
    cap = len + strlen(section) + strlen(key) + strlen(value) + 16;
    out = calloc(cap, 1);
    for (line = text; line && *line; line = next) {
        size_t ll;
        next = strchr(line, '\n');
        next = next ? next + 1 : line + strlen(line);
        ll = next - line;
        if (line[0] == '[') {
            if (in_section && !written) { sprintf(out + strlen(out), "%s=%s\r\n", key, value); written = 1; }
            in_section = strncasecmp(line + 1, section, strlen(section)) == 0 && line[1 + strlen(section)] == ']';
            if (in_section) section_found = 1;
        } else if (in_section && !written && strncasecmp(line, key, strlen(key)) == 0 && line[strlen(key)] == '=') {
            sprintf(out + strlen(out), "%s=%s\r\n", key, value);
            written = 1;
            continue;
        }
        strncat(out, line, ll);
    }
    if (!written) {
        if (len && out[strlen(out) - 1] != '\n') strcat(out, "\r\n");
        if (!section_found) sprintf(out + strlen(out), "[%s]\r\n", section);
        sprintf(out + strlen(out), "%s=%s\r\n", key, value);
    }
    if (!(f = fopen(path, "wb"))) { free(text); free(out); return 0; }
    fwrite(out, 1, strlen(out), f);
    fclose(f);
    free(text);
    free(out);
    return 1;
}

int64_t WritePrivateProfileStringW(const wchar16 *section, const wchar16 *key, const wchar16 *value, const wchar16 *file)
{
    char *s = utf8(section), *k = utf8(key), *v = utf8(value), *p = utf8(file);
    int64_t r = write_profile_string(s, k, v, p);
    free(s); free(k); free(v); free(p);
    return r;
}

int64_t WritePrivateProfileString(const wchar16 *section, const wchar16 *key, const wchar16 *value, const wchar16 *file)
{
    return WritePrivateProfileStringW(section, key, value, file);
}

/* msi: the installer session calls a custom action makes, for a host (standing in for msiexec) that opens a
 * session, sets its properties and runs the action. Handles index a table of sessions (property lists) and
 * records (field lists); messages are written to the log file that MsiEnableLog names. */
typedef struct { int is_int, ival; wchar16 *s; } msi_field;
typedef struct { int kind, count; wchar16 **names, **values; msi_field *fields; } msi_object;
static msi_object *msi_handles[4096];
static char *msi_log_path;

static size_t wlen(const wchar16 *s) { size_t n = 0; while (s && s[n]) n++; return n; }
static wchar16 *wdup(const wchar16 *s)
{
    size_t n = wlen(s);
    wchar16 *r = malloc((n + 1) * sizeof *r);
    if (n) memcpy(r, s, n * sizeof *r);
    r[n] = 0;
    return r;
}
static int wequal(const wchar16 *a, const wchar16 *b) { size_t n = wlen(a); return n == wlen(b) && !memcmp(a, b, n * sizeof *a); }

static int msi_new(int kind, int count)
{
    for (int h = 1; h < 4096; h++)
        if (!msi_handles[h]) {
            msi_object *o = calloc(1, sizeof *o);
            o->kind = kind;
            o->count = count;
            if (kind == 2) o->fields = calloc(count + 1, sizeof *o->fields);
            msi_handles[h] = o;
            return h;
        }
    return 0;
}
static msi_object *msi_get(int h, int kind) { return h > 0 && h < 4096 && msi_handles[h] && msi_handles[h]->kind == kind ? msi_handles[h] : NULL; }

unsigned MsiSetProperty(int h, const wchar16 *name, const wchar16 *value)
{
    msi_object *o = msi_get(h, 1);
    int i;
    if (!o || !name) return 6; /* ERROR_INVALID_HANDLE */
    for (i = 0; i < o->count && !wequal(o->names[i], name); i++) ;
    if (i == o->count) {
        o->names = realloc(o->names, (o->count + 1) * sizeof *o->names);
        o->values = realloc(o->values, (o->count + 1) * sizeof *o->values);
        o->names[o->count++] = wdup(name);
    } else free(o->values[i]);
    o->values[i] = wdup(value);
    return 0;
}

/* Copies the value into buf (size *cch chars with the NUL); too small gives ERROR_MORE_DATA and the length. */
unsigned MsiGetProperty(int h, const wchar16 *name, wchar16 *buf, unsigned *cch)
{
    msi_object *o = msi_get(h, 1);
    const wchar16 *v = NULL;
    size_t n;
    if (!o || !name) return 6;
    for (int i = 0; i < o->count; i++) if (wequal(o->names[i], name)) v = o->values[i];
    n = wlen(v);
    if (buf && *cch) { size_t c = n < *cch ? n : *cch - 1; if (c) memcpy(buf, v, c * sizeof *buf); buf[c] = 0; }
    if (n >= *cch) { *cch = n; return 234; }
    *cch = n;
    return 0;
}

unsigned MsiOpenPackageEx(const wchar16 *path, unsigned options, int *h)
{
    static const wchar16 original[] = { 'O','r','i','g','i','n','a','l','D','a','t','a','b','a','s','e',0 };
    if (!(*h = msi_new(1, 0))) return 8; /* ERROR_NOT_ENOUGH_MEMORY */
    return MsiSetProperty(*h, original, path);
}

/* Only immediate actions run here: no script is scheduled, rolling back or committing. */
int MsiGetMode(int h, unsigned mode) { return 0; }

int MsiCreateRecord(unsigned count) { return msi_new(2, (int)count); }

unsigned MsiRecordGetFieldCount(int h) { msi_object *o = msi_get(h, 2); return o ? (unsigned)o->count : (unsigned)-1; }

unsigned MsiRecordSetString(int h, unsigned field, const wchar16 *value)
{
    msi_object *o = msi_get(h, 2);
    if (!o) return 6;
    if ((int)field > o->count) return 1627; /* ERROR_FUNCTION_FAILED */
    free(o->fields[field].s);
    o->fields[field].s = value ? wdup(value) : NULL;
    o->fields[field].is_int = 0;
    return 0;
}

unsigned MsiRecordSetInteger(int h, unsigned field, int value)
{
    msi_object *o = msi_get(h, 2);
    if (!o) return 6;
    if ((int)field > o->count) return 1627;
    free(o->fields[field].s);
    o->fields[field].s = NULL;
    o->fields[field].is_int = 1;
    o->fields[field].ival = value;
    return 0;
}

unsigned MsiCloseHandle(int h)
{
    msi_object *o = h > 0 && h < 4096 ? msi_handles[h] : NULL;
    if (!o) return 0;
    for (int i = 0; i < o->count; i++) if (o->kind == 1) { free(o->names[i]); free(o->values[i]); }
    for (int i = 0; o->kind == 2 && i <= o->count; i++) free(o->fields[i].s);
    free(o->names); free(o->values); free(o->fields); free(o);
    msi_handles[h] = NULL;
    return 0;
}

unsigned MsiEnableLog(unsigned mode, const wchar16 *file, unsigned attributes)
{
    FILE *f;
    free(msi_log_path);
    msi_log_path = utf8(file);
    if (msi_log_path && !(attributes & 1) && (f = fopen(msi_log_path, "w"))) fclose(f); /* 1: append */
    return 0;
}

/* A field as log text: its string, its number, or nothing. */
static void msi_field_text(msi_object *r, int i, FILE *f)
{
    char *s;
    if (i > r->count) return;
    if (r->fields[i].is_int) fprintf(f, "%d", r->fields[i].ival);
    else if ((s = utf8(r->fields[i].s))) { fputs(s, f); free(s); }
}

/* Logs a message as msiexec's log shows it: the format in field 0 with [n] filled from field n, an action
 * start as its name and description, progress not at all. Every message is answered IDOK. */
int MsiProcessMessage(int h, unsigned type, int record)
{
    msi_object *r = msi_get(record, 2);
    char *format;
    FILE *f;
    unsigned kind = type & 0xFF000000u;
    if (!msi_get(h, 1) || !r) return -1;
    if (kind == 0x0A000000u || !msi_log_path || !(f = fopen(msi_log_path, "a"))) return 1;
    if (kind == 0x08000000u) {
        fputs("Action start: ", f); msi_field_text(r, 1, f); fputs(". ", f); msi_field_text(r, 2, f);
    } else {
        if (kind == 0x01000000u) fputs("Error: ", f);
        if (kind == 0x02000000u) fputs("Warning: ", f);
        format = utf8(r->fields[0].s);
        for (char *p = format; p && *p; p++) {
            int n, used = 0;
            if (*p == '[' && sscanf(p, "[%d]%n", &n, &used) == 1 && used > 2) { msi_field_text(r, n, f); p += used - 1; }
            else fputc(*p, f);
        }
        for (int i = 1; !format && i <= r->count; i++) { fprintf(f, "%d: ", i); msi_field_text(r, i, f); fputc(' ', f); }
        free(format);
    }
    fputc('\n', f);
    fclose(f);
    return 1;
}

/* kernel32: Linux has no 8.3 names, so a path's short and long forms are the path itself. Copies the
 * path when it exists and fits in cch characters and returns its length; when it does not fit, returns
 * the size needed (terminator included); a path that does not exist gives 0 (ERROR_FILE_NOT_FOUND). */
#include <unistd.h>
#include <errno.h>
static unsigned same_path_name(const wchar16 *in, wchar16 *out, unsigned cch)
{
    size_t n = wlen(in);
    char *path = utf8(in);
    int found = path && access(path, F_OK) == 0;
    free(path);
    if (!found) { errno = 2; return 0; }
    if (n + 1 > cch) return (unsigned)(n + 1);
    memcpy(out, in, (n + 1) * sizeof *in);
    return (unsigned)n;
}
unsigned GetShortPathNameW(const wchar16 *in, wchar16 *out, unsigned cch) { return same_path_name(in, out, cch); }
unsigned GetShortPathName(const wchar16 *in, wchar16 *out, unsigned cch) { return same_path_name(in, out, cch); }
unsigned GetLongPathNameW(const wchar16 *in, wchar16 *out, unsigned cch) { return same_path_name(in, out, cch); }
unsigned GetLongPathName(const wchar16 *in, wchar16 *out, unsigned cch) { return same_path_name(in, out, cch); }

/* kernel32, for log4net's ColoredConsoleAppender: the console handle is the std handle number itself
 * (not NULL); the screen buffer info is all zeros (no colours to restore); setting colours succeeds. */
void *GetStdHandle(int std_handle) { return (void *)(intptr_t)std_handle; }
int GetConsoleScreenBufferInfo(void *console, void *info) { memset(info, 0, 22); return 1; }
int SetConsoleTextAttribute(void *console, unsigned short attributes) { return 1; }


/* kernel32 AttachConsole/FreeConsole (013 FlexApp's Main): a process here already has its terminal as
   its console, so attaching to the parent's fails as on Windows for an attached process; freeing succeeds. */
int AttachConsole(int process_id) { return 0; }
int FreeConsole(void) { return 1; }

/* user32/shell32 window and shell notifications (018 Refresh; also 012's modules): there are no windows
   or shell here to tell, so each call succeeds; SendMessageTimeout's result is 0. */
int SystemParametersInfoW(unsigned action, unsigned param, void *pv, unsigned ini) { return 1; }
int SystemParametersInfo(unsigned action, unsigned param, void *pv, unsigned ini) { return 1; }
void SHChangeNotify(unsigned event, unsigned flags, const void *item1, const void *item2) { }
intptr_t SendMessageTimeoutW(void *hwnd, unsigned msg, uintptr_t wparam, const void *lparam, unsigned flags, unsigned timeout, intptr_t *result) { if (result) *result = 0; return 1; }
intptr_t SendMessageTimeout(void *hwnd, unsigned msg, uintptr_t wparam, const void *lparam, unsigned flags, unsigned timeout, intptr_t *result) { if (result) *result = 0; return 1; }
