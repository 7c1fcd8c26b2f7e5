/*
 * Stand-in for the three Win32 entry points that SMBClient calls: WNetAddConnection2A and
 * WNetCancelConnection2A (mpr.dll) and FormatMessage (kernel32.dll), on Samba's libsmbclient.
 * DRADEVIO.CommonControl.dll.config maps both DLL names to this library for Mono.
 * A connection is a libsmbclient context that has opened smb://server/share with the
 * given user and password; the live ones are kept in a table by their \\server\share name.
 */
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <libsmbclient.h>

#define NO_ERROR 0
#define ERROR_BAD_NETPATH 53
#define ERROR_BAD_NET_NAME 67
#define ERROR_SESSION_CREDENTIAL_CONFLICT 1219
#define ERROR_LOGON_FAILURE 1326
#define ERROR_NOT_CONNECTED 2250
#define MAX_CONNECTIONS 64

typedef struct {
    uint32_t dwScope;
    uint32_t dwType;
    uint32_t dwDisplayType;
    uint32_t dwUsage;
    char *lpLocalName;
    char *lpRemoteName;
    char *lpComment;
    char *lpProvider;
} NETRESOURCEA;

typedef struct {
    char *name;
    char *user;
    SMBCCTX *ctx;
} CONNECTION;

typedef struct {
    const char *user;
    const char *password;
} CREDENTIALS;

static CONNECTION connections[MAX_CONNECTIONS];

static CONNECTION *find_connection(const char *name)
{
    for (int i = 0; i < MAX_CONNECTIONS; i++) {
        if (connections[i].name != NULL && strcasecmp(connections[i].name, name) == 0) {
            return &connections[i];
        }
    }
    return NULL;
}

static void give_credentials(SMBCCTX *ctx, const char *server, const char *share,
                             char *workgroup, int wgmaxlen, char *username, int unmaxlen,
                             char *password, int pwmaxlen)
{
    CREDENTIALS *creds = smbc_getOptionUserData(ctx);
    if (creds == NULL) {
        return;
    }
    snprintf(username, unmaxlen, "%s", creds->user != NULL ? creds->user : "");
    snprintf(password, pwmaxlen, "%s", creds->password != NULL ? creds->password : "");
}

static uint32_t error_from_errno(int err)
{
    switch (err) {
    case EACCES:
    case EPERM:
        return ERROR_LOGON_FAILURE;
    case ENOENT:
    case ENODEV:
        return ERROR_BAD_NET_NAME;
    default:
        return ERROR_BAD_NETPATH;
    }
}

uint32_t WNetAddConnection2A(NETRESOURCEA *resource, const char *password, const char *user, int32_t flags)
{
    const char *name = resource->lpRemoteName;
    CONNECTION *conn = find_connection(name);
    if (conn != NULL) {
        return strcasecmp(conn->user, user != NULL ? user : "") == 0 ? NO_ERROR : ERROR_SESSION_CREDENTIAL_CONFLICT;
    }
    for (conn = connections; conn < connections + MAX_CONNECTIONS && conn->name != NULL; conn++) {
    }
    if (conn == connections + MAX_CONNECTIONS) {
        return ERROR_BAD_NETPATH;
    }

    /* \\server\share -> smb://server/share */
    char url[1024];
    snprintf(url, sizeof url, "smb:%s", name);
    for (char *p = url; *p != '\0'; p++) {
        if (*p == '\\') {
            *p = '/';
        }
    }

    CREDENTIALS creds = { user, password };
    SMBCCTX *ctx = smbc_new_context();
    smbc_setOptionUserData(ctx, &creds);
    smbc_setFunctionAuthDataWithContext(ctx, give_credentials);
    smbc_setOptionNoAutoAnonymousLogin(ctx, 1);
    if (smbc_init_context(ctx) == NULL) {
        int err = errno;
        smbc_free_context(ctx, 1);
        return error_from_errno(err);
    }
    SMBCFILE *dir = smbc_getFunctionOpendir(ctx)(ctx, url);
    if (dir == NULL) {
        int err = errno;
        smbc_free_context(ctx, 1);
        return error_from_errno(err);
    }
    smbc_getFunctionClosedir(ctx)(ctx, dir);
    smbc_setOptionUserData(ctx, NULL);

    conn->name = strdup(name);
    conn->user = strdup(user != NULL ? user : "");
    conn->ctx = ctx;
    return NO_ERROR;
}

uint32_t WNetCancelConnection2A(const char *name, int32_t flags, int32_t force)
{
    CONNECTION *conn = find_connection(name);
    if (conn == NULL) {
        return ERROR_NOT_CONNECTED;
    }
    smbc_free_context(conn->ctx, 1);
    free(conn->name);
    free(conn->user);
    conn->name = NULL;
    conn->user = NULL;
    conn->ctx = NULL;
    return NO_ERROR;
}

uint32_t FormatMessage(uint32_t flags, void *source, uint32_t messageId, uint32_t languageId,
                       char *buffer, int32_t size, void *arguments)
{
    const char *text;
    switch (messageId) {
    case ERROR_BAD_NETPATH:
        text = "The network path was not found.";
        break;
    case ERROR_BAD_NET_NAME:
        text = "The network name cannot be found.";
        break;
    case ERROR_SESSION_CREDENTIAL_CONFLICT:
        text = "The share is already connected under another user name.";
        break;
    case ERROR_LOGON_FAILURE:
        text = "The user name or password is incorrect.";
        break;
    case ERROR_NOT_CONNECTED:
        text = "This network connection does not exist.";
        break;
    default:
        return 0;
    }
    snprintf(buffer, size, "%s\r\n", text);
    return (uint32_t)strlen(buffer);
}
