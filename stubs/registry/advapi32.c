/*
 * Stand-in for the Windows registry API (advapi32.dll) that RegistryHelper calls by P/Invoke,
 * so its reads and writes run under Mono on Linux. Only the functions RegistryHelper declares.
 *
 * Keys are folders and values are files ("<name>.val": a 4-byte little-endian type, then the
 * data) under the folder named by REGISTRY_STUB_ROOT (default /tmp/registry-stub), e.g.
 * $REGISTRY_STUB_ROOT/hkey_local_machine/software/zenleren/... Names are lower-cased, as the
 * registry ignores case. The 32/64-bit views are one and the same here.
 * Unicode entry points take UTF-16 names; ANSI ones take char names, and their string data is
 * widened to UTF-16 on write, as Windows does.
 * Built by gcc into libadvapi32stub.so; Mono loads it through the dllmap beside the library.
 */
#include <dirent.h>
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

#define ERROR_SUCCESS 0
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_ACCESS_DENIED 5
#define ERROR_MORE_DATA 234
#define MAX_PATH_LEN 4096

typedef struct { char path[MAX_PATH_LEN]; } key_t_;

static int is_predefined(intptr_t key) { return ((uint32_t)key & 0xFFFFFFF0u) == 0x80000000u; }

static void base_path(intptr_t key, char *out)
{
    if (is_predefined(key)) {
        const char *root = getenv("REGISTRY_STUB_ROOT");
        snprintf(out, MAX_PATH_LEN, "%s/hkey_%s", root && *root ? root : "/tmp/registry-stub",
                 (uint32_t)key == 0x80000002u ? "local_machine" : "other");
    } else {
        snprintf(out, MAX_PATH_LEN, "%s", ((key_t_ *)key)->path);
    }
}

/* Appends a name given as UTF-16 (wide) or char, lower-cased; '\\' separates components. */
static void append_name(char *path, const void *name, int wide)
{
    size_t len = strlen(path);
    int start = 1;
    for (size_t i = 0; name; i++) {
        unsigned c = wide ? ((const uint16_t *)name)[i] : ((const unsigned char *)name)[i];
        if (c == 0 || len + 2 >= MAX_PATH_LEN) break;
        if (c == '\\' || c == '/') { start = 1; continue; }
        if (start) { path[len++] = '/'; start = 0; }
        path[len++] = (c >= 'A' && c <= 'Z') ? (char)(c + 32) : (c < 128 ? (char)c : '_');
    }
    path[len] = 0;
}

static void value_path(intptr_t key, const void *name, int wide, char *out)
{
    base_path(key, out);
    size_t len = strlen(out);
    append_name(out, name, wide);
    if (strlen(out) == len) /* the default value */
        strncat(out, "/@", MAX_PATH_LEN - len - 1);
    strncat(out, ".val", MAX_PATH_LEN - strlen(out) - 1);
}

static intptr_t new_handle(const char *path)
{
    key_t_ *k = malloc(sizeof(key_t_));
    snprintf(k->path, MAX_PATH_LEN, "%s", path);
    return (intptr_t)k;
}

static int is_dir(const char *path)
{
    struct stat st;
    return stat(path, &st) == 0 && S_ISDIR(st.st_mode);
}

static void make_dirs(char *path)
{
    for (char *p = path + 1; *p; p++) {
        if (*p == '/') { *p = 0; mkdir(path, 0755); *p = '/'; }
    }
    mkdir(path, 0755);
}

int RegOpenKeyEx(intptr_t hKey, const uint16_t *lpSubKey, int ulOptions, int samDesired, intptr_t *phkResult)
{
    char path[MAX_PATH_LEN];
    base_path(hKey, path);
    append_name(path, lpSubKey, 1);
    if (!is_dir(path)) return ERROR_FILE_NOT_FOUND;
    *phkResult = new_handle(path);
    return ERROR_SUCCESS;
}

int RegCreateKeyEx(int32_t hKey, const char *lpSubKey, int reserved, const char *lpClass, int options,
                   int samDesired, void *securityAttributes, intptr_t *phkResult, int *disposition)
{
    char path[MAX_PATH_LEN];
    base_path((intptr_t)hKey, path);
    append_name(path, lpSubKey, 0);
    *disposition = is_dir(path) ? 2 : 1;
    make_dirs(path);
    if (!is_dir(path)) return ERROR_ACCESS_DENIED;
    *phkResult = new_handle(path);
    return ERROR_SUCCESS;
}

int RegQueryValueEx(intptr_t hKey, const uint16_t *lpValueName, void *reserved, int *lpType, uint8_t *lpData, int *lpcbData)
{
    char path[MAX_PATH_LEN];
    value_path(hKey, lpValueName, 1, path);
    FILE *f = fopen(path, "rb");
    if (!f) return ERROR_FILE_NOT_FOUND;
    uint8_t type[4] = {0};
    size_t got = fread(type, 1, 4, f);
    fseek(f, 0, SEEK_END);
    int size = (int)ftell(f) - 4;
    if (got != 4 || size < 0) { fclose(f); return ERROR_FILE_NOT_FOUND; }
    if (lpType) *lpType = type[0] | (type[1] << 8) | (type[2] << 16) | (type[3] << 24);
    int result = ERROR_SUCCESS;
    if (lpData && *lpcbData < size) {
        result = ERROR_MORE_DATA;
    } else if (lpData) {
        fseek(f, 4, SEEK_SET);
        if (fread(lpData, 1, (size_t)size, f) != (size_t)size) result = ERROR_ACCESS_DENIED;
    }
    *lpcbData = size;
    fclose(f);
    return result;
}

int RegSetValueEx(intptr_t hKey, const char *lpValueName, int reserved, int dwType, const uint8_t *lpData, int cbData)
{
    char path[MAX_PATH_LEN];
    value_path(hKey, lpValueName, 0, path);
    FILE *f = fopen(path, "wb");
    if (!f) return ERROR_ACCESS_DENIED;
    uint8_t type[4] = { (uint8_t)dwType, (uint8_t)(dwType >> 8), (uint8_t)(dwType >> 16), (uint8_t)(dwType >> 24) };
    fwrite(type, 1, 4, f);
    int is_string = dwType == 1 || dwType == 2 || dwType == 7;
    for (int i = 0; i < cbData; i++) {
        uint8_t wide[2] = { lpData[i], 0 };
        fwrite(is_string ? wide : &lpData[i], 1, is_string ? 2 : 1, f);
    }
    fclose(f);
    return ERROR_SUCCESS;
}

/* Deletes a key with its values; like Windows, not one that still has subkeys. */
int RegDeleteKey(intptr_t hKey, const char *lpSubKey)
{
    char path[MAX_PATH_LEN], file[MAX_PATH_LEN];
    base_path(hKey, path);
    append_name(path, lpSubKey, 0);
    DIR *dir = opendir(path);
    if (!dir) return ERROR_FILE_NOT_FOUND;
    for (struct dirent *e; (e = readdir(dir)) != NULL;) {
        size_t n = strlen(e->d_name);
        snprintf(file, MAX_PATH_LEN, "%s/%s", path, e->d_name);
        if (n > 4 && !strcmp(e->d_name + n - 4, ".val") && !is_dir(file)) unlink(file);
    }
    closedir(dir);
    return rmdir(path) == 0 ? ERROR_SUCCESS : ERROR_ACCESS_DENIED;
}

int RegCloseKey(intptr_t hKey)
{
    if (!is_predefined(hKey)) free((key_t_ *)hKey);
    return ERROR_SUCCESS;
}
