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

/* An INI file's Windows path as this machine's (backslashes to '/'). */
static void ini_path(char *path, size_t size, const char *file)
{
    snprintf(path, size, "%s", file);
    for (char *p = path; *p; p++) if (*p == '\\') *p = '/';
}

/* Whether the line is the header "[section]" (the name in any case). */
static int is_section(const char *line, const char *section)
{
    return line[0] == '[' && strncasecmp(line + 1, section, strlen(section)) == 0 && line[1 + strlen(section)] == ']';
}

/* kernel32: writes key=value into [section] of the INI file, adding the section or key when missing. */
static int64_t write_profile_string(const char *section, const char *key, const char *value, const char *file)
{
    char path[4096], *text = NULL, *out, *line, *next;
    size_t len = 0, cap;
    int in_section = 0, section_found = 0, written = 0;
    FILE *f;
    if (!section || !key || !value || !file) return 0;
    ini_path(path, sizeof path, file);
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
            in_section = is_section(line, section);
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

/* kernel32: the key=value lines of [section] of the INI file into the buffer, each ended by '\0' and the list
 * by one more; gives the count written without that last '\0' (size - 2 when they do not fit). Mono marshals
 * this CharSet.Auto call's strings as UTF-8. */
unsigned GetPrivateProfileSection(const char *section, char *buffer, unsigned size, const char *file)
{
    char path[4096], line[4096];
    unsigned n = 0;
    int in_section = 0;
    FILE *f;
    if (!section || !file || size < 2) return 0;
    ini_path(path, sizeof path, file);
    if ((f = fopen(path, "rb"))) {
        while (fgets(line, sizeof line, f)) {
            size_t ll;
            line[strcspn(line, "\r\n")] = 0;
            if (line[0] == '[') { in_section = is_section(line, section); continue; }
            if (!in_section || !*line) continue;
            ll = strlen(line) + 1;
            if (n + ll > size - 2) { memcpy(buffer + n, line, size - 2 - n); n = size - 2; break; }
            memcpy(buffer + n, line, ll);
            n += ll;
        }
        fclose(f);
    }
    buffer[n] = buffer[n + 1] = 0;
    return n;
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

/* advapi32 registry reads (RegOpenKeyEx, RegEnumKeyEx, RegEnumValue, RegCloseKey; 007's .lbr export, used
   by 017 LouZip /export): they read the registry Mono keeps in files, a folder per key (names lower-cased)
   under $HOME/.mono/registry/<Hive> (LocalMachine etc.: $MONO_REGISTRY_PATH or /etc/mono/registry when it
   holds the hive) with the key's values in values.xml, and give each value as Windows stores it
   (REG_SZ UTF-16 with its terminator, REG_DWORD/REG_QWORD little-endian, REG_BINARY bytes, ...). */
#include <dirent.h>
#include <sys/stat.h>
#include <ctype.h>

typedef struct { char path[4096]; } reg_key;

static const char *reg_hive(unsigned root)
{
    switch (root) {
    case 0x80000000u: return "ClassesRoot";
    case 0x80000001u: return "CurrentUser";
    case 0x80000002u: return "LocalMachine";
    case 0x80000003u: return "Users";
    case 0x80000005u: return "CurrentConfig";
    default: return NULL;
    }
}

static int reg_is_dir(const char *path) { struct stat st; return stat(path, &st) == 0 && S_ISDIR(st.st_mode); }

int RegOpenKeyExW(unsigned root, const wchar16 *sub_key, int options, int sam, uintptr_t *result)
{
    const char *hive = reg_hive(root), *home = getenv("HOME"), *machine = getenv("MONO_REGISTRY_PATH");
    char base[2048], *sub, *p;
    reg_key *key;
    if (!hive) return 6; /* ERROR_INVALID_HANDLE */
    snprintf(base, sizeof base, "%s/%s", machine ? machine : "/etc/mono/registry", hive);
    if (root == 0x80000001u || !reg_is_dir(base)) snprintf(base, sizeof base, "%s/.mono/registry/%s", home ? home : "", hive);
    sub = utf8(sub_key);
    for (p = sub; p && *p; p++) *p = *p == '\\' ? '/' : (char)tolower((unsigned char)*p);
    key = malloc(sizeof *key);
    snprintf(key->path, sizeof key->path, "%s%s%s", base, sub && *sub ? "/" : "", sub ? sub : "");
    free(sub);
    if (!reg_is_dir(key->path)) { free(key); return 2; } /* ERROR_FILE_NOT_FOUND */
    *result = (uintptr_t)key;
    return 0;
}
int RegOpenKeyEx(unsigned root, const wchar16 *sub_key, int options, int sam, uintptr_t *result) { return RegOpenKeyExW(root, sub_key, options, sam, result); }

int RegCloseKey(uintptr_t key) { free((reg_key *)key); return 0; }

/* UTF-8 text into UTF-16 at out (when not NULL); returns the count of UTF-16 units. */
static size_t reg_utf16(const char *s, size_t n, wchar16 *out)
{
    size_t i = 0, o = 0;
    while (i < n) {
        unsigned char c = (unsigned char)s[i];
        unsigned u = c < 0x80 ? c : c < 0xE0 ? (c & 0x1F) : c < 0xF0 ? (c & 0x0F) : (c & 0x07);
        int extra = c < 0x80 ? 0 : c < 0xE0 ? 1 : c < 0xF0 ? 2 : 3;
        for (i++; extra-- > 0 && i < n; i++) u = (u << 6) | ((unsigned char)s[i] & 0x3F);
        if (u >= 0x10000) { if (out) { out[o] = 0xD800 | ((u - 0x10000) >> 10); out[o + 1] = 0xDC00 | ((u - 0x10000) & 0x3FF); } o += 2; }
        else { if (out) out[o] = (wchar16)u; o++; }
    }
    return o;
}

/* XML text (entities decoded) between s and e, as a new string. */
static char *reg_xml_text(const char *s, const char *e)
{
    char *r = malloc(e - s + 1), *o = r;
    while (s < e) {
        if (*s != '&') { *o++ = *s++; continue; }
        if (!strncmp(s, "&amp;", 5)) { *o++ = '&'; s += 5; }
        else if (!strncmp(s, "&lt;", 4)) { *o++ = '<'; s += 4; }
        else if (!strncmp(s, "&gt;", 4)) { *o++ = '>'; s += 4; }
        else if (!strncmp(s, "&quot;", 6)) { *o++ = '"'; s += 6; }
        else if (!strncmp(s, "&apos;", 6)) { *o++ = '\''; s += 6; }
        else if (s[1] == '#') {
            unsigned u = s[2] == 'x' ? (unsigned)strtoul(s + 3, NULL, 16) : (unsigned)strtoul(s + 2, NULL, 10);
            if (u < 0x80) *o++ = (char)u;
            else if (u < 0x800) { *o++ = 0xC0 | (u >> 6); *o++ = 0x80 | (u & 0x3F); }
            else { *o++ = 0xE0 | (u >> 12); *o++ = 0x80 | ((u >> 6) & 0x3F); *o++ = 0x80 | (u & 0x3F); }
            s = strchr(s, ';') ? strchr(s, ';') + 1 : e;
        }
        else *o++ = *s++;
    }
    *o = 0;
    return r;
}

static size_t reg_base64(const char *s, unsigned char *out)
{
    static const char *digits = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";
    unsigned bits = 0; int count = 0; size_t o = 0;
    for (; *s && *s != '='; s++) {
        const char *d = strchr(digits, *s);
        if (!d || !*s) continue;
        bits = (bits << 6) | (unsigned)(d - digits);
        if ((count += 6) >= 8) { count -= 8; if (out) out[o] = (unsigned char)(bits >> count); o++; }
    }
    return o;
}

/* The index-th value of the key's values.xml: its name, Windows type and data (data may be NULL to
   get the size). Returns 0, or 259 (ERROR_NO_MORE_ITEMS) past the last value. */
static int reg_value(const char *key_path, int index, char **name, unsigned *type, unsigned char *data, size_t *size)
{
    char file[4200], *xml, *p;
    long n;
    FILE *f;
    int i = 0, found = 0;
    snprintf(file, sizeof file, "%s/values.xml", key_path);
    if (!(f = fopen(file, "rb"))) return 259;
    fseek(f, 0, SEEK_END); n = ftell(f); fseek(f, 0, SEEK_SET);
    xml = malloc(n + 1); n = (long)fread(xml, 1, n, f); xml[n] = 0; fclose(f);
    for (p = strstr(xml, "<value "); p; p = strstr(p + 1, "<value "), i++) {
        char *q, *kind, *body, *end, *text;
        if (i != index) continue;
        found = 1;
        q = strstr(p, "name=\"") + 6;
        *name = reg_xml_text(q, strchr(q, '"'));
        q = strstr(p, "type=\"") + 6;
        kind = reg_xml_text(q, strchr(q, '"'));
        body = strchr(q, '>') + 1;
        end = strstr(body, "</value>");
        if (!end || body[-2] == '/') end = body; /* <value ... /> */
        *size = 0;
        if (!strcmp(kind, "int") || !strcmp(kind, "qword")) {
            long long v;
            text = reg_xml_text(body, end); v = strtoll(text, NULL, 10); free(text);
            *type = kind[0] == 'i' ? 4 : 11;
            *size = *type == 4 ? 4 : 8;
            if (data) memcpy(data, &v, *size); /* little-endian */
        } else if (!strcmp(kind, "bytearray")) {
            text = reg_xml_text(body, end);
            *type = 3; *size = reg_base64(text, data);
            free(text);
        } else if (!strcmp(kind, "string-array")) {
            char *s = body;
            *type = 7;
            while ((s = strstr(s, "<string>")) && s < end) {
                char *se = strstr(s, "</string>");
                text = reg_xml_text(s + 8, se);
                *size += 2 * reg_utf16(text, strlen(text), data ? (wchar16 *)(data + *size) : NULL);
                if (data) { data[*size] = 0; data[*size + 1] = 0; }
                *size += 2;
                free(text);
                s = se;
            }
            if (data) { data[*size] = 0; data[*size + 1] = 0; }
            *size += 2;
        } else {
            *type = !strcmp(kind, "expand") ? 2 : 1;
            text = reg_xml_text(body, end);
            *size = 2 * reg_utf16(text, strlen(text), data ? (wchar16 *)data : NULL);
            if (data) { data[*size] = 0; data[*size + 1] = 0; }
            *size += 2;
            free(text);
        }
        free(kind);
        break;
    }
    free(xml);
    return found ? 0 : 259;
}

int RegEnumValueW(uintptr_t key, int index, wchar16 *name, unsigned *name_length, void *reserved, unsigned *type, unsigned char *data, int *data_length)
{
    char *value_name = NULL;
    unsigned value_type = 0;
    size_t size = 0, units;
    unsigned char *bytes;
    int result = reg_value(((reg_key *)key)->path, index, &value_name, &value_type, NULL, &size);
    if (result) return result;
    units = reg_utf16(value_name, strlen(value_name), NULL);
    if (units + 1 > *name_length) { free(value_name); return 234; } /* ERROR_MORE_DATA */
    reg_utf16(value_name, strlen(value_name), name);
    name[units] = 0;
    *name_length = (unsigned)units;
    free(value_name);
    if (type) *type = value_type;
    if (data) {
        if ((size_t)*data_length < size) { *data_length = (int)size; return 234; }
        bytes = malloc(size + 2);
        reg_value(((reg_key *)key)->path, index, &value_name, &value_type, bytes, &size);
        memcpy(data, bytes, size);
        free(bytes); free(value_name);
    }
    *data_length = (int)size;
    return 0;
}
int RegEnumValue(uintptr_t key, int index, wchar16 *name, unsigned *name_length, void *reserved, unsigned *type, unsigned char *data, int *data_length) { return RegEnumValueW(key, index, name, name_length, reserved, type, data, data_length); }

static int reg_compare(const void *a, const void *b) { return strcmp(*(char * const *)a, *(char * const *)b); }

/* The index-th subkey in name order (the folder names, as Mono gives them). */
int RegEnumKeyExW(uintptr_t key, unsigned index, wchar16 *name, unsigned *name_length, void *reserved, void *class_name, void *class_length, int64_t *last_write)
{
    DIR *dir = opendir(((reg_key *)key)->path);
    struct dirent *entry;
    char *names[4096], full[8400];
    unsigned count = 0, i;
    int result = 259;
    if (!dir) return 259;
    while ((entry = readdir(dir)) && count < 4096) {
        snprintf(full, sizeof full, "%s/%s", ((reg_key *)key)->path, entry->d_name);
        if (entry->d_name[0] != '.' && reg_is_dir(full)) names[count++] = strdup(entry->d_name);
    }
    closedir(dir);
    qsort(names, count, sizeof *names, reg_compare);
    if (index < count) {
        size_t units = reg_utf16(names[index], strlen(names[index]), NULL);
        if (units + 1 > *name_length) result = 234;
        else { reg_utf16(names[index], strlen(names[index]), name); name[units] = 0; *name_length = (unsigned)units; result = 0; }
        if (last_write) *last_write = 0;
    }
    for (i = 0; i < count; i++) free(names[i]);
    return result;
}
int RegEnumKeyEx(uintptr_t key, unsigned index, wchar16 *name, unsigned *name_length, void *reserved, void *class_name, void *class_length, int64_t *last_write) { return RegEnumKeyExW(key, index, name, name_length, reserved, class_name, class_length, last_write); }

/* ---- services helper (015/028): trust, terminal sessions, tokens and processes ---- */
#include <errno.h>
#include <unistd.h>
#include <sys/wait.h>
#include <time.h>
#include <pwd.h>

/* wintrust: nothing here carries an Authenticode signature, so every file is TRUST_E_NOSIGNATURE. */
unsigned WinVerifyTrust(void *hwnd, void *action, void *data) { return 0x800B0100u; }

/* wtsapi32: this machine's own server, with no interactive Windows sessions to list or message. */
void *WTSOpenServer(const char *name) { return (void *)1; }
void WTSCloseServer(void *server) { }
int WTSEnumerateSessions(void *server, unsigned reserved, unsigned version, void **info, unsigned *count) { *info = NULL; *count = 0; return 1; }
void WTSFreeMemory(void *memory) { free(memory); }
/* A user session (any id but 0, the services' session) is this machine's one user: WTSUserName (5)
 * is the user running this process, WTSDomainName (7) the host name. */
int WTSQuerySessionInformation(void *server, int session, int info_class, char **buffer, unsigned *bytes)
{
    char text[256] = "";
    struct passwd *account = getpwuid(geteuid());
    *buffer = NULL; *bytes = 0;
    if (session == 0 || (info_class != 5 && info_class != 7)) { errno = 1; return 0; }
    if (info_class == 5) snprintf(text, sizeof text, "%s", account ? account->pw_name : "");
    else gethostname(text, sizeof text - 1);
    *buffer = strdup(text); *bytes = (unsigned)strlen(text) + 1;
    return 1;
}
int WTSSendMessage(void *server, int session, const char *title, unsigned title_length, const char *message, unsigned message_length, unsigned style, unsigned timeout, unsigned *response, int wait) { if (response) *response = 0; return 1; }

/* Handles: a token, process or thread is a tagged number; anything else is a file descriptor. */
#define TOKEN_TAG 0x10000000
#define THREAD_TAG 0x20000000
#define PROCESS_TAG 0x40000000
#define TAGS (TOKEN_TAG | THREAD_TAG | PROCESS_TAG)

/* A session's user token is the user running this process (there is one user here). */
int WTSQueryUserToken(unsigned session, intptr_t *token) { *token = TOKEN_TAG | (session & 0xFFFF); return 1; }
int OpenProcessToken(intptr_t process, unsigned access, intptr_t *token) { *token = TOKEN_TAG; return 1; }
int DuplicateTokenEx(intptr_t token, unsigned access, void *attributes, int level, int type, intptr_t *new_token) { *new_token = token; return 1; }
int SetTokenInformation(intptr_t token, int info_class, void *info, unsigned length) { return 1; }
/* The environment block is the process's own (NULL: the child inherits it). */
int CreateEnvironmentBlock(void **environment, intptr_t token, int inherit) { *environment = NULL; return 1; }
int DestroyEnvironmentBlock(void *environment) { return 1; }

int CreatePipe(intptr_t *read_handle, intptr_t *write_handle, void *attributes, unsigned size)
{
    int fds[2];
    if (pipe(fds) != 0) return 0;
    *read_handle = fds[0]; *write_handle = fds[1];
    return 1;
}
int SetHandleInformation(intptr_t handle, unsigned mask, unsigned flags) { return 1; }

int CloseHandle(intptr_t handle)
{
    if (handle & TAGS) return 1;
    return close((int)handle) == 0;
}

typedef struct {
    unsigned cb; void *reserved; void *desktop; void *title;
    unsigned x, y, x_size, y_size, x_chars, y_chars, fill, flags;
    unsigned short show_window, reserved2_size; void *reserved2;
    intptr_t std_input, std_output, std_error;
} startup_info;
typedef struct { intptr_t process, thread; unsigned process_id, thread_id; } process_information;

/* The command line's program exists (as written, or on PATH for a bare name)? */
static int program_exists(const char *cmd)
{
    char program[4096], full[8192];
    const char *end, *path;
    size_t n;
    if (*cmd == '"') { cmd++; end = strchr(cmd, '"'); } else end = strchr(cmd, ' ');
    n = end ? (size_t)(end - cmd) : strlen(cmd);
    if (n == 0 || n >= sizeof program) return 0;
    memcpy(program, cmd, n); program[n] = 0;
    if (strchr(program, '/')) return access(program, F_OK) == 0;
    for (path = getenv("PATH"); path && *path; path = end ? end + 1 : NULL) {
        end = strchr(path, ':');
        n = end ? (size_t)(end - path) : strlen(path);
        snprintf(full, sizeof full, "%.*s/%s", (int)n, path, program);
        if (access(full, F_OK) == 0) return 1;
        if (!end) break;
    }
    return access(program, F_OK) == 0;
}

/* Starts the command line with /bin/sh (a .exe program through mono), in the given folder, with
 * the startup info's std handles when STARTF_USESTDHANDLES is set. A missing program is
 * ERROR_FILE_NOT_FOUND, as on Windows. */
int CreateProcessAsUserW(intptr_t token, const wchar16 *application, const wchar16 *command_line, void *process_attributes, void *thread_attributes, int inherit, unsigned flags, void *environment, const wchar16 *directory, startup_info *si, process_information *pi)
{
    char *cmd = utf8(command_line ? command_line : application), *dir = utf8(directory), *shell;
    const char *first;
    size_t n;
    pid_t pid;
    int fd;
    if (!cmd || !program_exists(cmd)) { free(cmd); free(dir); errno = 2; return 0; }
    first = cmd[0] == '"' ? strchr(cmd + 1, '"') : strchr(cmd, ' ');
    n = first ? (size_t)(first - cmd) + (cmd[0] == '"') : strlen(cmd);
    shell = malloc(strlen(cmd) + 8);
    sprintf(shell, "%s%s", n > 4 && !strncasecmp(cmd + n - 4 - (cmd[0] == '"'), ".exe", 4) ? "mono " : "", cmd);
    pid = fork();
    if (pid == 0) {
        if (si && (si->flags & 0x100)) {
            if (si->std_input > 0 && !(si->std_input & TAGS)) dup2((int)si->std_input, 0);
            if (si->std_output > 0 && !(si->std_output & TAGS)) dup2((int)si->std_output, 1);
            if (si->std_error > 0 && !(si->std_error & TAGS)) dup2((int)si->std_error, 2);
        }
        for (fd = 3; fd < 1024; fd++) close(fd);
        if (dir && *dir && chdir(dir) != 0) _exit(267);
        execl("/bin/sh", "sh", "-c", shell, (char *)NULL);
        _exit(127);
    }
    free(cmd); free(dir); free(shell);
    if (pid < 0) return 0;
    pi->process = PROCESS_TAG | pid; pi->thread = THREAD_TAG | pid;
    pi->process_id = pi->thread_id = (unsigned)pid;
    return 1;
}
int CreateProcessAsUser(intptr_t token, const wchar16 *application, const wchar16 *command_line, void *process_attributes, void *thread_attributes, int inherit, unsigned flags, void *environment, const wchar16 *directory, startup_info *si, process_information *pi)
{ return CreateProcessAsUserW(token, application, command_line, process_attributes, thread_attributes, inherit, flags, environment, directory, si, pi); }

static struct { pid_t pid; unsigned code; } exited[256];
static int exited_count;

static int reap(pid_t pid, int block, unsigned *code)
{
    int i, status;
    for (i = 0; i < exited_count; i++) if (exited[i].pid == pid) { *code = exited[i].code; return 1; }
    if (waitpid(pid, &status, block ? 0 : WNOHANG) != pid) return 0;
    *code = WIFEXITED(status) ? (unsigned)WEXITSTATUS(status) : 1;
    exited[exited_count % 256].pid = pid; exited[exited_count % 256].code = *code;
    if (exited_count < 256) exited_count++;
    return 1;
}

/* WAIT_OBJECT_0 once the process has ended, WAIT_TIMEOUT (258) after the given milliseconds. */
unsigned WaitForSingleObject(intptr_t handle, unsigned milliseconds)
{
    unsigned code, waited = 0;
    struct timespec tick = { 0, 10000000 };
    if (!(handle & PROCESS_TAG)) return 0;
    while (!reap((pid_t)(handle & ~TAGS), 0, &code)) {
        if (milliseconds != 0xFFFFFFFFu && waited >= milliseconds) return 258;
        nanosleep(&tick, NULL); waited += 10;
    }
    return 0;
}

/* The exit code, or STILL_ACTIVE (259) while it runs. */
int GetExitCodeProcess(intptr_t handle, unsigned *code)
{
    if (!(handle & PROCESS_TAG)) return 0;
    if (!reap((pid_t)(handle & ~TAGS), 0, code)) *code = 259;
    return 1;
}
/* A process handle for OpenProcess is the tagged pid. */
intptr_t OpenProcess(unsigned access, int inherit, unsigned pid) { return PROCESS_TAG | pid; }

/* user32/kernel32 for 002 Startup.Update.exe's Main: the console window and its Z order (no windows here: a dummy handle, success). */
intptr_t GetConsoleWindow(void) { return 1; }
int SetWindowPos(intptr_t hwnd, intptr_t after, int x, int y, int cx, int cy, unsigned flags) { return 1; }

/* kernel32 CreateFile for 007's Win32FileManager (002 checks file:Zone.Identifier streams with it): opens the
 * file as named (a folder too) and gives its descriptor; CREATE_ALWAYS (2) creates or empties it. -1 on failure. */
#include <fcntl.h>
intptr_t CreateFileW(const wchar16 *name, unsigned access, unsigned share, void *attributes, unsigned disposition, unsigned flags, intptr_t template_file)
{
    char *path = utf8(name);
    int mode = (access & 0x40000000u) ? ((access & 0x80000000u) ? O_RDWR : O_WRONLY) : O_RDONLY;
    int fd = open(path, mode | (disposition == 2 ? O_CREAT | O_TRUNC : 0), 0644);
    free(path);
    return fd;
}
intptr_t CreateFile(const wchar16 *name, unsigned access, unsigned share, void *attributes, unsigned disposition, unsigned flags, intptr_t template_file) { return CreateFileW(name, access, share, attributes, disposition, flags, template_file); }

/* ---- portability helper (012): advapi32 registry writes (RegCreateKey, RegSetValueEx; 007's .lbr
   import, which 012's portability restore runs), into the files the registry reads above use: the key's
   folder is made, and the value goes into its values.xml in Mono's form (replacing one of the same name). */
static void reg_mkdirs(char *path)
{
    char *p;
    for (p = path + 1; *p; p++) if (*p == '/') { *p = 0; mkdir(path, 0755); *p = '/'; }
    mkdir(path, 0755);
}

int RegCreateKeyW(unsigned root, const wchar16 *sub_key, uintptr_t *result)
{
    const char *hive = reg_hive(root), *home = getenv("HOME"), *machine = getenv("MONO_REGISTRY_PATH");
    char path[4096], *sub, *p;
    if (!hive) return 6; /* ERROR_INVALID_HANDLE */
    snprintf(path, sizeof path, "%s/%s", machine ? machine : "/etc/mono/registry", hive);
    if (root == 0x80000001u || !reg_is_dir(path)) snprintf(path, sizeof path, "%s/.mono/registry/%s", home ? home : "", hive);
    sub = utf8(sub_key);
    for (p = sub; p && *p; p++) *p = *p == '\\' ? '/' : (char)tolower((unsigned char)*p);
    if (sub && *sub) { strncat(path, "/", sizeof path - strlen(path) - 1); strncat(path, sub, sizeof path - strlen(path) - 1); }
    free(sub);
    reg_mkdirs(path);
    return RegOpenKeyExW(root, sub_key, 0, 0, result);
}
int RegCreateKey(unsigned root, const wchar16 *sub_key, uintptr_t *result) { return RegCreateKeyW(root, sub_key, result); }

/* Appends text to the buffer *out (of *size bytes, grown as needed), XML-escaped when escape is set. */
static void reg_append(char **out, size_t *size, const char *text, int escape)
{
    for (; *text; text++) {
        const char *piece = !escape ? NULL : *text == '&' ? "&amp;" : *text == '<' ? "&lt;" : *text == '>' ? "&gt;" : *text == '"' ? "&quot;" : NULL;
        size_t n = piece ? strlen(piece) : 1, used = strlen(*out);
        if (used + n + 1 > *size) { *size = (*size + n) * 2; *out = realloc(*out, *size); }
        if (piece) strcpy(*out + used, piece); else { (*out)[used] = *text; (*out)[used + 1] = 0; }
    }
}

/* UTF-16 data of cb bytes (terminator or not) as a new UTF-8 string. */
static char *reg_data_text(const unsigned char *data, int cb)
{
    wchar16 *s = calloc(cb / 2 + 1, sizeof *s);
    char *r;
    if (data) memcpy(s, data, cb / 2 * 2);
    r = utf8(s);
    free(s);
    return r;
}

int RegSetValueExW(uintptr_t key, const wchar16 *value_name, int reserved, unsigned type, const unsigned char *data, int cb)
{
    static const char *digits = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";
    char file[4200], number[32], *name = utf8(value_name), *xml = NULL, *element = calloc(1, 256), *text, *p, *out;
    size_t element_size = 256, out_size;
    long n = 0;
    FILE *f;
    int i;
    if (!name) name = strdup("");
    reg_append(&element, &element_size, "  <value name=\"", 0);
    reg_append(&element, &element_size, name, 1);
    if (type == 1 || type == 2) {
        reg_append(&element, &element_size, type == 1 ? "\" type=\"string\">" : "\" type=\"expand\">", 0);
        text = reg_data_text(data, cb); reg_append(&element, &element_size, text, 1); free(text);
    } else if ((type == 4 && cb >= 4) || (type == 11 && cb >= 8)) {
        int32_t v32; int64_t v64;
        if (type == 4) { memcpy(&v32, data, 4); snprintf(number, sizeof number, "%d", v32); }
        else { memcpy(&v64, data, 8); snprintf(number, sizeof number, "%lld", (long long)v64); }
        reg_append(&element, &element_size, type == 4 ? "\" type=\"int\">" : "\" type=\"qword\">", 0);
        reg_append(&element, &element_size, number, 0);
    } else if (type == 7) {
        char *s;
        int units = cb / 2, at = 0;
        reg_append(&element, &element_size, "\" type=\"string-array\">", 0);
        while (at < units) {
            wchar16 *w = (wchar16 *)(data + at * 2);
            int len = 0;
            while (at + len < units && w[len]) len++;
            if (len == 0) break;
            s = reg_data_text((const unsigned char *)w, len * 2);
            reg_append(&element, &element_size, "<string>", 0); reg_append(&element, &element_size, s, 1); reg_append(&element, &element_size, "</string>", 0);
            free(s);
            at += len + 1;
        }
    } else {
        char chunk[5];
        reg_append(&element, &element_size, "\" type=\"bytearray\">", 0);
        for (i = 0; i < cb; i += 3) {
            unsigned v = data[i] << 16 | (i + 1 < cb ? data[i + 1] << 8 : 0) | (i + 2 < cb ? data[i + 2] : 0);
            chunk[0] = digits[v >> 18 & 63]; chunk[1] = digits[v >> 12 & 63];
            chunk[2] = i + 1 < cb ? digits[v >> 6 & 63] : '='; chunk[3] = i + 2 < cb ? digits[v & 63] : '='; chunk[4] = 0;
            reg_append(&element, &element_size, chunk, 0);
        }
    }
    reg_append(&element, &element_size, "</value>\n", 0);

    snprintf(file, sizeof file, "%s/values.xml", ((reg_key *)key)->path);
    if ((f = fopen(file, "rb"))) {
        fseek(f, 0, SEEK_END); n = ftell(f); fseek(f, 0, SEEK_SET);
        xml = malloc(n + 1); n = (long)fread(xml, 1, n, f); xml[n] = 0; fclose(f);
    }
    out_size = n + element_size + 32;
    out = calloc(1, out_size);
    reg_append(&out, &out_size, "<values>\n", 0);
    for (p = xml ? strstr(xml, "<value ") : NULL; p; p = strstr(p + 1, "<value ")) {
        char *q = strstr(p, "name=\"") + 6, *end = strstr(p, "</value>"), *self = strstr(p, "/>"), *other, *stop;
        char *this_name = reg_xml_text(q, strchr(q, '"'));
        stop = self && (!end || self < strchr(p, '>') + 1) ? self + 2 : end ? end + 8 : p + strlen(p);
        if (strcasecmp(this_name, name)) {
            other = strndup(p, stop - p);
            reg_append(&out, &out_size, "  ", 0); reg_append(&out, &out_size, other, 0); reg_append(&out, &out_size, "\n", 0);
            free(other);
        }
        free(this_name);
    }
    reg_append(&out, &out_size, element, 0);
    reg_append(&out, &out_size, "</values>\n", 0);
    if (!(f = fopen(file, "wb"))) { free(out); free(xml); free(element); free(name); return 5; } /* ERROR_ACCESS_DENIED */
    fputs(out, f);
    fclose(f);
    free(out); free(xml); free(element); free(name);
    return 0;
}
int RegSetValueEx(uintptr_t key, const wchar16 *value_name, int reserved, unsigned type, const unsigned char *data, int cb) { return RegSetValueExW(key, value_name, reserved, type, data, cb); }

/* mpr: network drive connections. The session's table of "local<TAB>remote" lines is kept in
 * $HOME/.mpr-connections; a connection with no local name (deviceless) is only accepted. */
typedef struct { unsigned scope, type, display_type, usage; char *local_name, *remote_name, *comment, *provider; } net_resource;
static void mpr_file(char *file, size_t size) { snprintf(file, size, "%s/.mpr-connections", getenv("HOME") ? getenv("HOME") : "."); }
/* Copies the table without the line of the local name into a new string; *found tells whether it was there. */
static char *mpr_without(const char *local_name, int *found, char **remote)
{
    char file[4096], line[8192], *out = calloc(1, 1);
    size_t size = 1, n = strlen(local_name);
    FILE *f;
    mpr_file(file, sizeof file);
    *found = 0;
    if (!(f = fopen(file, "r"))) return out;
    while (fgets(line, sizeof line, f)) {
        if (!strncasecmp(line, local_name, n) && line[n] == '\t') {
            *found = 1;
            if (remote) { *remote = strdup(line + n + 1); (*remote)[strcspn(*remote, "\n")] = 0; }
            continue;
        }
        out = realloc(out, size += strlen(line));
        strcat(out, line);
    }
    fclose(f);
    return out;
}
static void mpr_write(const char *text)
{
    char file[4096];
    FILE *f;
    mpr_file(file, sizeof file);
    if ((f = fopen(file, "w"))) { fputs(text, f); fclose(f); }
}
int WNetAddConnection2(net_resource *resource, const char *password, const char *user_name, unsigned flags)
{
    int found;
    char *text;
    if (!resource->local_name || !*resource->local_name) return 0;
    text = mpr_without(resource->local_name, &found, NULL);
    if (found) { free(text); return 85; } /* ERROR_ALREADY_ASSIGNED */
    text = realloc(text, strlen(text) + strlen(resource->local_name) + strlen(resource->remote_name) + 3);
    sprintf(text + strlen(text), "%s\t%s\n", resource->local_name, resource->remote_name);
    mpr_write(text);
    free(text);
    return 0;
}
int WNetCancelConnection2(const char *name, unsigned flags, int force)
{
    int found;
    char *text = mpr_without(name, &found, NULL);
    if (found) mpr_write(text);
    free(text);
    return found ? 0 : 2250; /* ERROR_NOT_CONNECTED */
}
/* Mono marshals the LPTStr strings of this call as UTF-8 on Linux. */
int WNetGetConnectionW(const char *local_name, char *remote_name, int *length)
{
    int found;
    char *remote = NULL;
    free(mpr_without(local_name, &found, &remote));
    if (!found) return 2250;
    if ((int)strlen(remote) + 1 > *length) { *length = (int)strlen(remote) + 1; free(remote); return 234; } /* ERROR_MORE_DATA */
    strcpy(remote_name, remote);
    free(remote);
    return 0;
}
int WNetGetConnection(const char *local_name, char *remote_name, int *length) { return WNetGetConnectionW(local_name, remote_name, length); }

/* winspool: the user's printer connections, one name a line in $HOME/.winspool-connections, and the
 * default printer in $HOME/.winspool-default. Mono marshals these CharSet.Auto strings as UTF-8. */
static void spool_file(char *file, size_t size, const char *name) { snprintf(file, size, "%s/.winspool-%s", getenv("HOME") ? getenv("HOME") : ".", name); }
int AddPrinterConnection(const char *name)
{
    char file[4096], line[4096];
    FILE *f;
    spool_file(file, sizeof file, "connections");
    if ((f = fopen(file, "r"))) {
        while (fgets(line, sizeof line, f)) { line[strcspn(line, "\n")] = 0; if (!strcasecmp(line, name)) { fclose(f); return 1; } }
        fclose(f);
    }
    if (!(f = fopen(file, "a"))) return 0;
    fprintf(f, "%s\n", name);
    fclose(f);
    return 1;
}
int AddPrinterConnectionA(const char *name) { return AddPrinterConnection(name); }
/* Level 2 (PRINTER_INFO_2: 13 pointers, then 8 DWORDs) of each connection: its name, and the server
 * and share of a \\server\share name; the strings follow the structures in the buffer. */
int EnumPrinters(unsigned flags, const char *name, unsigned level, unsigned char *buffer, unsigned size, unsigned *needed, unsigned *returned)
{
    enum { info_size = 13 * sizeof(void *) + 8 * 4 };
    char file[4096], line[4096], names[64][4096];
    unsigned count = 0, i, total;
    unsigned char *strings;
    FILE *f;
    spool_file(file, sizeof file, "connections");
    if ((f = fopen(file, "r"))) {
        while (count < 64 && fgets(line, sizeof line, f)) { line[strcspn(line, "\n")] = 0; if (*line) strcpy(names[count++], line); }
        fclose(f);
    }
    total = count * info_size;
    for (i = 0; i < count; i++) total += 2 * (strlen(names[i]) + 1);
    *needed = count ? total : 0;
    *returned = 0;
    if (!buffer || size < total) { errno = 122; return count == 0; } /* ERROR_INSUFFICIENT_BUFFER */
    memset(buffer, 0, total);
    strings = buffer + count * info_size;
    for (i = 0; i < count; i++) {
        char **info = (char **)(buffer + i * info_size), *share;
        strcpy((char *)strings, names[i]); info[1] = (char *)strings; strings += strlen(names[i]) + 1;
        strcpy((char *)strings, names[i]);
        share = names[i][0] == '\\' && names[i][1] == '\\' ? strchr((char *)strings + 2, '\\') : NULL;
        if (share) { *share = 0; info[0] = (char *)strings; info[2] = share + 1; }
        strings += strlen(names[i]) + 1;
    }
    *returned = count;
    return 1;
}
int EnumPrintersA(unsigned flags, const char *name, unsigned level, unsigned char *buffer, unsigned size, unsigned *needed, unsigned *returned) { return EnumPrinters(flags, name, level, buffer, size, needed, returned); }
int GetDefaultPrinter(char *buffer, int *size)
{
    char file[4096], name[4096] = "";
    FILE *f;
    spool_file(file, sizeof file, "default");
    if ((f = fopen(file, "r"))) { if (!fgets(name, sizeof name, f)) *name = 0; fclose(f); }
    name[strcspn(name, "\n")] = 0;
    if (!*name) { errno = 2; return 0; } /* ERROR_FILE_NOT_FOUND */
    if (!buffer || *size < (int)strlen(name) + 1) { *size = (int)strlen(name) + 1; errno = 122; return 0; }
    strcpy(buffer, name);
    *size = (int)strlen(name) + 1;
    return 1;
}
int GetDefaultPrinterA(char *buffer, int *size) { return GetDefaultPrinter(buffer, size); }
int SetDefaultPrinter(const char *name)
{
    char file[4096];
    FILE *f;
    spool_file(file, sizeof file, "default");
    if (!(f = fopen(file, "w"))) return 0;
    fprintf(f, "%s\n", name ? name : "");
    fclose(f);
    return 1;
}
int SetDefaultPrinterA(const char *name) { return SetDefaultPrinter(name); }
