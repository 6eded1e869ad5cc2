/*
 * Stand-in for the Windows DLL shfolder.dll: SHGetFolderPath as OptionsFilesUpgradeTo52,
 * OptionsFilesUpgradeTo53 and WinApi.Shell32 declare it (CharSet.Auto, which Mono on Linux
 * marshals as a UTF-8 char buffer of the StringBuilder's capacity, MAX_PATH here). The folder
 * they ask for, CSIDL_PROFILE (0x28), is the user's home folder, $HOME, as Mono's
 * Environment.SpecialFolder.UserProfile. Flag bits in nFolder (CSIDL_FLAG_*) and dwFlags
 * (current or default path) change nothing here.
 * Build: gcc -shared -fPIC -o libshfolder.so shfolder.c (Mono loads it for "shfolder.dll").
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define S_OK 0
#define E_FAIL ((int32_t)0x80004005)
#define E_INVALIDARG ((int32_t)0x80070057)
#define CSIDL_PROFILE 0x0028
#define CSIDL_FLAG_MASK 0xFF00
#define MAX_PATH 260

int32_t SHGetFolderPath(void *hwndOwner, int32_t nFolder, void *hToken, uint32_t dwFlags, char *pszPath)
{
    (void)hwndOwner;
    (void)dwFlags;
    if (pszPath == NULL || hToken != NULL || (nFolder & ~CSIDL_FLAG_MASK) != CSIDL_PROFILE)
    {
        return E_INVALIDARG;
    }
    pszPath[0] = 0;
    const char *home = getenv("HOME");
    if (home == NULL || *home == 0)
    {
        return E_FAIL;
    }
    size_t length = strlen(home);
    while (length > 1 && home[length - 1] == '/')
    {
        length--;
    }
    if (length >= MAX_PATH)
    {
        return E_FAIL;
    }
    memcpy(pszPath, home, length);
    pszPath[length] = 0;
    return S_OK;
}
