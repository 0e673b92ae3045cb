/* Stand-in for the VE simulation engine's native interface (modxapi.dll). The engine is a whole
 * program and is not rebuilt: this keeps a session, the units and the open model in memory, makes
 * the engine's model (<base>/<base>.mit) beside an opened gbXML, and prints one line a call so a
 * run can be read. The engine folder is the setting IXRARIX_VE_FOLDER. Paths come from the
 * add-in with backslashes, as on Windows; they are turned to '/' only to touch files. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

typedef uint16_t WCHAR;

static int session_open;
static short control_mode;
static short units = 1; /* 1 imperial, 0 metric */
static char model_path[4096]; /* the open .mit, as the add-in writes paths; "" when none */

static void report(const char *call, const char *arg, int result)
{
    printf("modxapi: %s%s%s -> %d\n", call, arg ? " " : "", arg ? arg : "", result);
    fflush(stdout);
}

/* A BSTR argument (UTF-16) as a UTF-8 string the caller frees; NULL stays NULL. */
static char *from_bstr(const WCHAR *s)
{
    if (!s)
        return NULL;
    size_t n = 0, o = 0;
    while (s[n])
        n++;
    char *out = malloc(n * 3 + 1);
    for (size_t i = 0; i < n; i++) {
        WCHAR c = s[i];
        if (c < 0x80) {
            out[o++] = (char)c;
        } else if (c < 0x800) {
            out[o++] = (char)(0xC0 | (c >> 6));
            out[o++] = (char)(0x80 | (c & 0x3F));
        } else {
            out[o++] = (char)(0xE0 | (c >> 12));
            out[o++] = (char)(0x80 | ((c >> 6) & 0x3F));
            out[o++] = (char)(0x80 | (c & 0x3F));
        }
    }
    out[o] = 0;
    return out;
}

/* A BSTR (length-prefixed UTF-16) holding a UTF-8 string; the caller's runtime frees it. */
static WCHAR *to_bstr(const char *s)
{
    size_t n = strlen(s), o = 0;
    uint32_t *block = malloc(sizeof(uint32_t) + (n + 1) * sizeof(WCHAR));
    WCHAR *out = (WCHAR *)(block + 1);
    for (size_t i = 0; i < n; o++) {
        unsigned char c = (unsigned char)s[i];
        if (c < 0x80) {
            out[o] = c;
            i += 1;
        } else if (c < 0xE0) {
            out[o] = (WCHAR)(((c & 0x1F) << 6) | (s[i + 1] & 0x3F));
            i += 2;
        } else {
            out[o] = (WCHAR)(((c & 0x0F) << 12) | ((s[i + 1] & 0x3F) << 6) | (s[i + 2] & 0x3F));
            i += 3;
        }
    }
    out[o] = 0;
    *block = (uint32_t)(o * sizeof(WCHAR));
    return out;
}

static char *local_path(const char *path)
{
    char *local = strdup(path);
    for (char *p = local; *p; p++)
        if (*p == '\\')
            *p = '/';
    return local;
}

static int file_exists(const char *path)
{
    struct stat st;
    char *local = local_path(path);
    int found = stat(local, &st) == 0 && S_ISREG(st.st_mode);
    free(local);
    return found;
}

int VECreate(void)
{
    session_open = 1;
    report("VECreate", NULL, 1);
    return 1;
}

void VEDestroy(void)
{
    session_open = 0;
    model_path[0] = 0;
    report("VEDestroy", NULL, 0);
}

WCHAR *GetFullVEPathname(void)
{
    const char *folder = getenv("IXRARIX_VE_FOLDER");
    char path[4096];
    snprintf(path, sizeof path, "%s", folder ? folder : "");
    size_t n = strlen(path);
    if (n > 0 && path[n - 1] != '/' && path[n - 1] != '\\' && n + 1 < sizeof path)
        strcat(path, "/");
    report("GetFullVEPathname", path, 1);
    return to_bstr(path);
}

void SetAuxiliaryControlMode(short mode)
{
    control_mode = mode;
    report("SetAuxiliaryControlMode", mode == 0 ? "0 (Revit plug-in)" : "other", mode);
}

/* -1 asks for the units; 0 (metric) or 1 (imperial) sets them. Answers the units now in force. */
short SetVEUnits(int param, void **callback, void **data)
{
    if (param == 0 || param == 1)
        units = (short)param;
    report("SetVEUnits", param == -1 ? "query" : (param ? "imperial" : "metric"), units);
    return units;
}

short OpenExistingProject(const WCHAR *project)
{
    char *path = from_bstr(project);
    int opened = path && file_exists(path);
    snprintf(model_path, sizeof model_path, "%s", opened ? path : "");
    report("OpenExistingProject", path, opened);
    free(path);
    return (short)opened;
}

/* Opens a gbXML: the engine's model is made beside it, in a folder named after the file's base
 * name, holding <base>.mit. A null path closes the open model. */
short OpenExistinggbXML(const WCHAR *gbxml)
{
    char *path = from_bstr(gbxml);
    int result = 1;
    model_path[0] = 0;
    if (path && !file_exists(path)) {
        result = 0;
    } else if (path) {
        char *slash = strrchr(path, '\\');
        char *name = slash ? slash + 1 : path;
        char *dot = strrchr(name, '.');
        int dir_len = slash ? (int)(slash - path) : 0;
        int base_len = dot ? (int)(dot - name) : (int)strlen(name);
        char folder[4096];
        snprintf(folder, sizeof folder, "%.*s%s%.*s", dir_len, path, slash ? "\\" : "", base_len, name);
        snprintf(model_path, sizeof model_path, "%s\\%.*s.mit", folder, base_len, name);
        char *local_folder = local_path(folder), *local_model = local_path(model_path);
        mkdir(local_folder, 0777);
        FILE *mit = fopen(local_model, "w");
        if (mit) {
            fprintf(mit, "%s\n", path);
            fclose(mit);
        } else {
            model_path[0] = 0;
            result = 0;
        }
        free(local_folder);
        free(local_model);
    }
    report("OpenExistinggbXML", path ? path : "(close)", result);
    free(path);
    return (short)result;
}

short DoVECalcs(short calc_type, void **callback, void **data)
{
    char arg[4200];
    snprintf(arg, sizeof arg, "%d on %s", calc_type, model_path[0] ? model_path : "(no model)");
    report("DoVECalcs", arg, model_path[0] != 0);
    return (short)(model_path[0] != 0);
}

char *GetModelPath(void)
{
    report("GetModelPath", model_path, model_path[0] != 0);
    return strdup(model_path);
}

short ShowSustainabilityToolkit(int custom_flags, int parent_window)
{
    report("ShowSustainabilityToolkit", model_path[0] ? model_path : "(no model)", model_path[0] != 0);
    return (short)(model_path[0] != 0);
}
