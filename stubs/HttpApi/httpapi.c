/*
 * Stand-in for the Windows DLL httpapi.dll (HTTP Server API), its URL ACL part as
 * Lantedor.Installation.HttpSysHelper calls it: HttpInitialize, HttpTerminate,
 * HttpSetServiceConfiguration, HttpDeleteServiceConfiguration and HttpQueryServiceConfiguration
 * (exact query) with HttpServiceConfigUrlAclInfo. Windows keeps the URL reservations
 * machine-wide; here they are a text file beside Mono's emulated machine registry,
 * $MONO_REGISTRY_PATH/httpapi-urlacl.txt (Mono's default /etc/mono/registry when unset), one
 * "<url prefix><TAB><SDDL>" line (UTF-8) each.
 * Strings cross the boundary as UTF-16 (PWSTR) and the structures keep the Windows layout.
 * Build: gcc -shared -fPIC -o libhttpapi.so httpapi.c (Mono loads it for "httpapi.dll").
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

#define NO_ERROR 0
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_ACCESS_DENIED 5
#define ERROR_NOT_SUPPORTED 50
#define ERROR_INVALID_PARAMETER 87
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_ALREADY_EXISTS 183
#define ERROR_DLL_INIT_FAILED 1114

#define HTTP_INITIALIZE_SERVER 1
#define HTTP_INITIALIZE_CONFIG 2
#define HttpServiceConfigUrlAclInfo 2
#define HttpServiceConfigQueryExact 0

typedef uint16_t WCHAR;

typedef struct
{
    uint16_t HttpApiMajorVersion;
    uint16_t HttpApiMinorVersion;
} HTTPAPI_VERSION;

typedef struct
{
    WCHAR *pUrlPrefix;                  /* KeyDesc */
    WCHAR *pStringSecurityDescriptor;   /* ParamDesc */
} HTTP_SERVICE_CONFIG_URLACL_SET;

typedef struct
{
    int32_t QueryDesc;
    WCHAR *pUrlPrefix;                  /* KeyDesc */
    uint32_t dwToken;
} HTTP_SERVICE_CONFIG_URLACL_QUERY;

static int s_configInitialized;

/* The file of URL ACLs. */
static const char *AclFile(char *path, size_t size, int createFolder)
{
    const char *folder = getenv("MONO_REGISTRY_PATH");
    if (folder == NULL || *folder == 0)
    {
        folder = "/etc/mono/registry";
    }
    if (createFolder)
    {
        mkdir(folder, 0755);
    }
    snprintf(path, size, "%s/httpapi-urlacl.txt", folder);
    return path;
}

/* UTF-16 to UTF-8; NULL when it contains a tab or a line break (the file's separators). */
static char *ToUtf8(const WCHAR *text)
{
    size_t length = 0;
    while (text[length] != 0)
    {
        length++;
    }
    char *result = malloc(length * 3 + 1);
    char *out = result;
    for (size_t i = 0; i < length; i++)
    {
        uint32_t c = text[i];
        if (c == '\t' || c == '\n' || c == '\r')
        {
            free(result);
            return NULL;
        }
        if (c >= 0xD800 && c < 0xDC00 && text[i + 1] >= 0xDC00 && text[i + 1] < 0xE000)
        {
            c = 0x10000 + ((c - 0xD800) << 10) + (text[++i] - 0xDC00);
        }
        if (c < 0x80)
        {
            *out++ = (char)c;
        }
        else if (c < 0x800)
        {
            *out++ = (char)(0xC0 | c >> 6);
            *out++ = (char)(0x80 | (c & 0x3F));
        }
        else if (c < 0x10000)
        {
            *out++ = (char)(0xE0 | c >> 12);
            *out++ = (char)(0x80 | (c >> 6 & 0x3F));
            *out++ = (char)(0x80 | (c & 0x3F));
        }
        else
        {
            *out++ = (char)(0xF0 | c >> 18);
            *out++ = (char)(0x80 | (c >> 12 & 0x3F));
            *out++ = (char)(0x80 | (c >> 6 & 0x3F));
            *out++ = (char)(0x80 | (c & 0x3F));
        }
    }
    *out = 0;
    return result;
}

/* UTF-8 to UTF-16 into out (NULL: only count); returns the code units written, with the NUL. */
static size_t ToUtf16(const char *text, WCHAR *out)
{
    const unsigned char *s = (const unsigned char *)text;
    size_t count = 0;
    while (*s != 0)
    {
        uint32_t c = *s++;
        int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        c &= more == 3 ? 0x07 : more == 2 ? 0x0F : more == 1 ? 0x1F : 0x7F;
        while (more-- > 0 && (*s & 0xC0) == 0x80)
        {
            c = c << 6 | (*s++ & 0x3F);
        }
        if (c >= 0x10000)
        {
            if (out != NULL)
            {
                out[count] = (WCHAR)(0xD800 + ((c - 0x10000) >> 10));
                out[count + 1] = (WCHAR)(0xDC00 + (c & 0x3FF));
            }
            count += 2;
        }
        else
        {
            if (out != NULL)
            {
                out[count] = (WCHAR)c;
            }
            count++;
        }
    }
    if (out != NULL)
    {
        out[count] = 0;
    }
    return count + 1;
}

/* Finds the SDDL recorded for url; returns a malloc'd copy or NULL. */
static char *FindAcl(const char *url)
{
    char path[4096];
    FILE *file = fopen(AclFile(path, sizeof path, 0), "r");
    if (file == NULL)
    {
        return NULL;
    }
    char *found = NULL;
    char *line = NULL;
    size_t size = 0;
    while (found == NULL && getline(&line, &size, file) != -1)
    {
        line[strcspn(line, "\r\n")] = 0;
        char *tab = strchr(line, '\t');
        if (tab != NULL)
        {
            *tab = 0;
            if (strcmp(line, url) == 0)
            {
                found = strdup(tab + 1);
            }
        }
    }
    free(line);
    fclose(file);
    return found;
}

uint32_t HttpInitialize(HTTPAPI_VERSION version, uint32_t flags, void *reserved)
{
    if ((version.HttpApiMajorVersion != 1 && version.HttpApiMajorVersion != 2) || version.HttpApiMinorVersion != 0
        || reserved != NULL || flags == 0 || (flags & ~(HTTP_INITIALIZE_SERVER | HTTP_INITIALIZE_CONFIG)) != 0)
    {
        return ERROR_INVALID_PARAMETER;
    }
    if (flags & HTTP_INITIALIZE_CONFIG)
    {
        s_configInitialized++;
    }
    return NO_ERROR;
}

uint32_t HttpTerminate(uint32_t flags, void *reserved)
{
    if (reserved != NULL || (flags & ~(HTTP_INITIALIZE_SERVER | HTTP_INITIALIZE_CONFIG)) != 0)
    {
        return ERROR_INVALID_PARAMETER;
    }
    if ((flags & HTTP_INITIALIZE_CONFIG) && s_configInitialized > 0)
    {
        s_configInitialized--;
    }
    return NO_ERROR;
}

uint32_t HttpSetServiceConfiguration(void *serviceHandle, int32_t configId, void *configInformation,
                                     uint32_t configInformationLength, void *overlapped)
{
    if (s_configInitialized == 0)
    {
        return ERROR_DLL_INIT_FAILED;
    }
    if (configId != HttpServiceConfigUrlAclInfo)
    {
        return ERROR_NOT_SUPPORTED;
    }
    HTTP_SERVICE_CONFIG_URLACL_SET *set = configInformation;
    if (serviceHandle != NULL || overlapped != NULL || set == NULL || configInformationLength < sizeof *set
        || set->pUrlPrefix == NULL || set->pStringSecurityDescriptor == NULL)
    {
        return ERROR_INVALID_PARAMETER;
    }
    char *url = ToUtf8(set->pUrlPrefix);
    char *sddl = ToUtf8(set->pStringSecurityDescriptor);
    uint32_t result = NO_ERROR;
    char *existing = NULL;
    if (url == NULL || sddl == NULL || *url == 0 || *sddl == 0)
    {
        result = ERROR_INVALID_PARAMETER;
    }
    else if ((existing = FindAcl(url)) != NULL)
    {
        result = ERROR_ALREADY_EXISTS;
    }
    else
    {
        char path[4096];
        FILE *file = fopen(AclFile(path, sizeof path, 1), "a");
        if (file == NULL || fprintf(file, "%s\t%s\n", url, sddl) < 0)
        {
            result = ERROR_ACCESS_DENIED;
        }
        if (file != NULL && fclose(file) != 0)
        {
            result = ERROR_ACCESS_DENIED;
        }
    }
    free(existing);
    free(url);
    free(sddl);
    return result;
}

/* Deletes the reservation of the URL prefix, whatever its SDDL (as "netsh http delete urlacl"). */
uint32_t HttpDeleteServiceConfiguration(void *serviceHandle, int32_t configId, void *configInformation,
                                        uint32_t configInformationLength, void *overlapped)
{
    if (s_configInitialized == 0)
    {
        return ERROR_DLL_INIT_FAILED;
    }
    if (configId != HttpServiceConfigUrlAclInfo)
    {
        return ERROR_NOT_SUPPORTED;
    }
    HTTP_SERVICE_CONFIG_URLACL_SET *set = configInformation;
    if (serviceHandle != NULL || overlapped != NULL || set == NULL || configInformationLength < sizeof *set
        || set->pUrlPrefix == NULL)
    {
        return ERROR_INVALID_PARAMETER;
    }
    char *url = ToUtf8(set->pUrlPrefix);
    uint32_t result = ERROR_FILE_NOT_FOUND;
    /* One pass: the other lines are kept in memory, then written back over the file when the
       reservation was among them. */
    char path[4096];
    FILE *file = url != NULL ? fopen(AclFile(path, sizeof path, 0), "r") : NULL;
    char *kept = NULL;
    size_t keptSize = 0;
    FILE *out = open_memstream(&kept, &keptSize);
    char *line = NULL;
    size_t size = 0;
    size_t urlLength = url != NULL ? strlen(url) : 0;
    while (file != NULL && getline(&line, &size, file) != -1)
    {
        if (strncmp(line, url, urlLength) == 0 && line[urlLength] == '\t')
        {
            result = NO_ERROR;
        }
        else
        {
            fputs(line, out);
        }
    }
    free(line);
    if (file != NULL)
    {
        fclose(file);
    }
    fclose(out);
    if (result == NO_ERROR)
    {
        file = fopen(path, "w");
        if (file == NULL || fwrite(kept, 1, keptSize, file) != keptSize)
        {
            result = ERROR_ACCESS_DENIED;
        }
        if (file != NULL && fclose(file) != 0)
        {
            result = ERROR_ACCESS_DENIED;
        }
    }
    free(kept);
    free(url);
    return result;
}

uint32_t HttpQueryServiceConfiguration(void *serviceHandle, int32_t configId, void *input, uint32_t inputLength,
                                       void *output, uint32_t outputLength, uint32_t *returnLength, void *overlapped)
{
    if (s_configInitialized == 0)
    {
        return ERROR_DLL_INIT_FAILED;
    }
    if (configId != HttpServiceConfigUrlAclInfo)
    {
        return ERROR_NOT_SUPPORTED;
    }
    HTTP_SERVICE_CONFIG_URLACL_QUERY *query = input;
    if (serviceHandle != NULL || overlapped != NULL || query == NULL || inputLength < sizeof *query
        || query->QueryDesc != HttpServiceConfigQueryExact || query->pUrlPrefix == NULL)
    {
        return ERROR_INVALID_PARAMETER;
    }
    char *url = ToUtf8(query->pUrlPrefix);
    char *sddl = url != NULL ? FindAcl(url) : NULL;
    uint32_t result = NO_ERROR;
    if (sddl == NULL)
    {
        result = ERROR_FILE_NOT_FOUND;
    }
    else
    {
        /* The structure, then the two strings it points at. */
        size_t urlUnits = ToUtf16(url, NULL);
        size_t needed = sizeof(HTTP_SERVICE_CONFIG_URLACL_SET) + (urlUnits + ToUtf16(sddl, NULL)) * sizeof(WCHAR);
        if (returnLength != NULL)
        {
            *returnLength = (uint32_t)needed;
        }
        if (output == NULL || outputLength < needed)
        {
            result = ERROR_INSUFFICIENT_BUFFER;
        }
        else
        {
            HTTP_SERVICE_CONFIG_URLACL_SET *set = output;
            set->pUrlPrefix = (WCHAR *)(set + 1);
            set->pStringSecurityDescriptor = set->pUrlPrefix + urlUnits;
            ToUtf16(url, set->pUrlPrefix);
            ToUtf16(sddl, set->pStringSecurityDescriptor);
        }
    }
    free(url);
    free(sddl);
    return result;
}
