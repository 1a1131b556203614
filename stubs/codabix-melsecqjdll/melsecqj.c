/*
 * Stand-in for the native codabix-melsecqjdll (the maker's own library, absent; no package registry serves it): the
 * functions the Melsec plugin's P/Invoke declarations name (MelsecQjSession.NativeMethods), over an in-memory device
 * memory. It does not talk to a PLC: MQJOpen opens the station "ip:port" (made on first open, kept for the process),
 * whose devices (X, Y, M, D, W, R, T, C, L ...) are word areas; a bit device's point n is bit n%16 of word n/16, and
 * word access to a bit device starts at a multiple of 16. Functions return 0 (MQJOpen: a handle > 0) or -1 with the
 * handle's last error code set: 1 no such handle, 2 unknown device, 3 address out of range, 4 access the device does
 * not allow, 5 bad argument.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <stdio.h>
#include <pthread.h>

#define ERR_HANDLE 1
#define ERR_DEVICE 2
#define ERR_RANGE 3
#define ERR_ACCESS 4
#define ERR_ARGUMENT 5

typedef struct { int code; int bit; int points; } device;

/* the device codes of the plugin's DeviceCode enum: whether it is a bit device, and its points */
static const device devices[] = {
    { 'X', 1, 8192 }, { 'Y', 1, 8192 }, { 'B', 1, 8192 }, { 'M', 1, 8192 }, { 'm', 1, 2048 }, { 'L', 1, 8192 },
    { 'T', 1, 2048 }, { 't', 1, 2048 }, { 'S', 1, 2048 }, { 's', 1, 2048 }, { 'C', 1, 1024 }, { 'c', 1, 1024 },
    { 'D', 0, 12288 }, { 'W', 0, 8192 }, { 'R', 0, 32768 }, { 'w', 0, 2048 }, { 'I', 0, 2048 }, { 'i', 0, 2048 },
    { 'J', 0, 1024 },
};
#define DEVICE_COUNT (int)(sizeof(devices) / sizeof(devices[0]))

typedef struct station { char *name; uint16_t *areas[DEVICE_COUNT]; struct station *next; } station;
typedef struct session { int id; station *station; int last_error; struct session *next; } session;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static station *stations;
static session *sessions;
static int next_id = 1, open_error;

static session *find(int handle)
{
    for (session *s = sessions; s; s = s->next)
        if (s->id == handle) return s;
    return 0;
}

int MQJOpen(const char *ip, int port, int options, int command_message, int timeout, int connect_timeout, int read_timeout, int write_timeout)
{
    if (!ip || !*ip || port <= 0 || port > 65535) { open_error = ERR_ARGUMENT; return -1; }
    char name[300];
    snprintf(name, sizeof name, "%s:%d", ip, port);
    pthread_mutex_lock(&lock);
    station *st = stations;
    while (st && strcmp(st->name, name) != 0) st = st->next;
    if (!st) {
        st = calloc(1, sizeof(station));
        st->name = strdup(name);
        for (int i = 0; i < DEVICE_COUNT; i++)
            st->areas[i] = calloc(devices[i].bit ? devices[i].points / 16 : devices[i].points, sizeof(uint16_t));
        st->next = stations; stations = st;
    }
    session *s = calloc(1, sizeof(session));
    s->id = next_id++; s->station = st; s->next = sessions; sessions = s;
    int id = s->id;
    pthread_mutex_unlock(&lock);
    return id;
}

int MQJClose(int handle)
{
    pthread_mutex_lock(&lock);
    for (session **p = &sessions; *p; p = &(*p)->next)
        if ((*p)->id == handle) {
            session *s = *p; *p = s->next; free(s);
            pthread_mutex_unlock(&lock);
            return 0;
        }
    pthread_mutex_unlock(&lock);
    return -1;
}

/* one access: bits (one byte a point) or words of width 1 (int16) / 2 (int32, float) at address, count elements */
static int access(int handle, int code, int address, int count, int bits, int width, void *buffer, int write)
{
    pthread_mutex_lock(&lock);
    session *s = find(handle);
    int error = 0;
    if (!s) { pthread_mutex_unlock(&lock); return -1; }
    int d = 0;
    while (d < DEVICE_COUNT && devices[d].code != code) d++;
    if (d == DEVICE_COUNT) error = ERR_DEVICE;
    else if (count <= 0 || !buffer) error = ERR_ARGUMENT;
    else if (bits && !devices[d].bit) error = ERR_ACCESS;
    else if (!bits && devices[d].bit && address % 16 != 0) error = ERR_ACCESS;
    else if (address < 0 || address + (long)count * (bits ? 1 : width * (devices[d].bit ? 16 : 1)) > devices[d].points) error = ERR_RANGE;
    if (!error) {
        uint16_t *area = s->station->areas[d];
        if (bits) {
            uint8_t *points = buffer;
            for (int i = 0; i < count; i++) {
                int n = address + i;
                if (write) area[n / 16] = points[i] ? area[n / 16] | 1 << n % 16 : area[n / 16] & ~(1 << n % 16);
                else points[i] = area[n / 16] >> n % 16 & 1;
            }
        } else {
            uint16_t *words = area + (devices[d].bit ? address / 16 : address);
            if (write) memcpy(words, buffer, (size_t)count * width * 2);
            else memcpy(buffer, words, (size_t)count * width * 2);
        }
    }
    s->last_error = error;
    pthread_mutex_unlock(&lock);
    return error ? -1 : 0;
}

int MQJRdW(int h, int code, int address, int count, void *buffer) { return access(h, code, address, count, 0, 1, buffer, 0); }
int MQJWrW(int h, int code, int address, int count, void *buffer) { return access(h, code, address, count, 0, 1, buffer, 1); }
int MQJRdDW(int h, int code, int address, int count, void *buffer) { return access(h, code, address, count, 0, 2, buffer, 0); }
int MQJWrDW(int h, int code, int address, int count, void *buffer) { return access(h, code, address, count, 0, 2, buffer, 1); }
int MQJRdReal(int h, int code, int address, int count, void *buffer) { return access(h, code, address, count, 0, 2, buffer, 0); }
int MQJWrReal(int h, int code, int address, int count, void *buffer) { return access(h, code, address, count, 0, 2, buffer, 1); }
int MQJRdBit(int h, int code, int address, int count, void *buffer) { return access(h, code, address, count, 1, 0, buffer, 0); }
int MQJWrBit(int h, int code, int address, int count, void *buffer) { return access(h, code, address, count, 1, 0, buffer, 1); }

int MQJGetLastErrCode(int handle)
{
    pthread_mutex_lock(&lock);
    session *s = find(handle);
    int error = s ? s->last_error : handle < 0 ? open_error : ERR_HANDLE;
    pthread_mutex_unlock(&lock);
    return error;
}

/* no socket here */
int MQJGetSockErr(int handle) { return 0; }

/* the station's name ("ip:port"), zero-terminated, into a buffer of 64 bytes */
int MQJGetSystemInfo(int handle, char *buffer)
{
    pthread_mutex_lock(&lock);
    session *s = find(handle);
    if (s) { snprintf(buffer, 64, "%s", s->station->name); s->last_error = 0; }
    pthread_mutex_unlock(&lock);
    return s ? 0 : -1;
}
