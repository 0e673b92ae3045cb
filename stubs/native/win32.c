/* Stand-in for the Windows calls (kernel32.dll, shell32.dll) that the add-in makes, answered from
 * this system: the process id, the country code of the user's locale, the kind of drive behind a
 * root, and ShellExecute, which prints what it was asked to open. Each assembly that calls them
 * maps the Windows names to this library in its <name>.dll.config. */
#define _GNU_SOURCE
#include <langinfo.h>
#include <locale.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/vfs.h>
#include <unistd.h>

typedef uint16_t WCHAR;

#define LOCALE_ICOUNTRY 0x00000005
#define DRIVE_NO_ROOT_DIR 1
#define DRIVE_FIXED 3
#define DRIVE_REMOTE 4
#define DRIVE_CDROM 5
#define DRIVE_RAMDISK 6

uint32_t GetCurrentProcessId(void)
{
    return (uint32_t)getpid();
}

/* Only LOCALE_ICOUNTRY is known: the international dialling code of the user's locale (LC_ALL,
 * LC_TELEPHONE or LANG), "44" for en_GB. With no buffer it answers the length needed with the
 * terminator; a buffer too short answers 0, as on Windows. */
int GetLocaleInfo(int locale, int type, WCHAR *data, int count)
{
    if (type != LOCALE_ICOUNTRY)
        return 0;
    char country[16] = "1"; /* the POSIX locale names no country; Windows' invariant locale answers 1 */
    locale_t user = newlocale(LC_TELEPHONE_MASK, "", (locale_t)0);
    if (user) {
        const char *prefix = nl_langinfo_l(_NL_TELEPHONE_INT_PREFIX, user);
        if (prefix && *prefix)
            snprintf(country, sizeof country, "%s", prefix);
        freelocale(user);
    }
    int needed = (int)strlen(country) + 1;
    if (count == 0)
        return needed;
    if (!data || count < needed)
        return 0;
    for (int i = 0; i < needed; i++)
        data[i] = (WCHAR)country[i];
    return needed;
}

/* The kind of drive behind a root such as "C:\" or "\", read from the file system there. */
unsigned int GetDriveType(const char *root)
{
    char path[4096];
    struct statfs fs;
    snprintf(path, sizeof path, "%s", root ? root : "\\");
    for (char *p = path; *p; p++)
        if (*p == '\\')
            *p = '/';
    if (statfs(path, &fs) != 0)
        return DRIVE_NO_ROOT_DIR;
    switch ((unsigned long)fs.f_type) {
    case 0x6969:     /* NFS */
    case 0x517B:     /* SMB */
    case 0xFF534D42: /* CIFS */
    case 0xFE534D42: /* SMB2 */
        return DRIVE_REMOTE;
    case 0x9660:     /* ISO 9660 */
    case 0x15013346: /* UDF */
        return DRIVE_CDROM;
    case 0x01021994: /* tmpfs */
    case 0x858458F6: /* ramfs */
        return DRIVE_RAMDISK;
    }
    return DRIVE_FIXED;
}

void *ShellExecute(int window, const char *operation, const char *file, const char *parameters,
                   const char *directory, int show)
{
    printf("ShellExecute: %s %s%s%s\n", operation ? operation : "open", file ? file : "",
           parameters && *parameters ? " " : "", parameters ? parameters : "");
    fflush(stdout);
    return (void *)(intptr_t)42;
}
