/* Stands in for Windows' mpr.dll under Mono: WNetAddConnection2 and WNetCancelConnection2, as
 * NetUse's Win32API.cs declares them. A drive letter is mapped to a WebDAV URL when that URL's
 * host and port accept a TCP connection; the mappings live in this process. */
#include <netdb.h>
#include <pthread.h>
#include <stdio.h>
#include <string.h>
#include <strings.h>
#include <sys/socket.h>
#include <unistd.h>

#define NO_ERROR 0
#define ERROR_BAD_NET_NAME 67
#define ERROR_ALREADY_ASSIGNED 85
#define ERROR_NOT_CONNECTED 2250

/* Laid out as Win32API.NETRESOURCE; Mono marshals its strings as UTF-8. */
typedef struct {
    int scope, type, display_type, usage;
    const char *local_name, *remote_name, *comment, *provider;
} NETRESOURCE;

static struct { char local[16]; char remote[1024]; } drives[26];
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static int find(const char *local)
{
    for (int i = 0; i < 26; i++)
        if (drives[i].local[0] && strcasecmp(drives[i].local, local) == 0)
            return i;
    return -1;
}

/* True when the host and port of an http://host:port/ URL accept a TCP connection. */
static int reachable(const char *url)
{
    char host[256], port[8] = "80";
    if (sscanf(url, "http://%255[^:/]:%7[0-9]", host, port) < 1)
        return 0;
    struct addrinfo hints = { .ai_socktype = SOCK_STREAM }, *list, *a;
    if (getaddrinfo(host, port, &hints, &list) != 0)
        return 0;
    int ok = 0;
    for (a = list; a && !ok; a = a->ai_next) {
        int s = socket(a->ai_family, a->ai_socktype, a->ai_protocol);
        if (s < 0)
            continue;
        ok = connect(s, a->ai_addr, a->ai_addrlen) == 0;
        close(s);
    }
    freeaddrinfo(list);
    return ok;
}

unsigned WNetAddConnection2(const NETRESOURCE *resource, const char *password, const char *username, unsigned flags)
{
    const char *local = resource->local_name ? resource->local_name : "";
    const char *remote = resource->remote_name ? resource->remote_name : "";
    if (!reachable(remote))
        return ERROR_BAD_NET_NAME;
    unsigned result = ERROR_ALREADY_ASSIGNED;
    pthread_mutex_lock(&lock);
    if (find(local) < 0) {
        for (int i = 0; i < 26; i++)
            if (!drives[i].local[0]) {
                snprintf(drives[i].local, sizeof drives[i].local, "%s", local);
                snprintf(drives[i].remote, sizeof drives[i].remote, "%s", remote);
                result = NO_ERROR;
                break;
            }
    }
    pthread_mutex_unlock(&lock);
    return result;
}

unsigned WNetCancelConnection2(const char *name, int flags, int force)
{
    pthread_mutex_lock(&lock);
    int i = find(name ? name : "");
    if (i >= 0)
        drives[i].local[0] = 0;
    pthread_mutex_unlock(&lock);
    return i >= 0 ? NO_ERROR : ERROR_NOT_CONNECTED;
}
