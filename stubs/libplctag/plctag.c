/*
 * Stand-in for the native libplctag (no package registry serves it): the functions the Allen-Bradley plugin's
 * P/Invoke declarations name, over an in-memory data area. It does not talk to a PLC: a tag is a named buffer, made
 * on first use with the size its attributes give (elem_size * elem_count); a later tag of the same name with another
 * element size fails, one with more elements enlarges it. Reads and writes complete at once.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <pthread.h>

#define STATUS_OK 0
#define STATUS_PENDING 1
#define ERR_BAD_PARAM -7
#define ERR_BAD_SIZE -8
#define ERR_NOT_FOUND -19
#define ERR_OUT_OF_BOUNDS -27

typedef struct area { char *name; int elem_size; int size; uint8_t *data; struct area *next; } area;
typedef struct tag { int id; area *area; int size; uint8_t *data; int status; struct tag *next; } tag;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static area *areas;
static tag *tags;
static int next_id = 1;

/* the value of "key=" in the attribute string (key=value&key=value...), case-insensitive key; 0 when missing */
static char *attribute(const char *attributes, const char *key)
{
    size_t length = strlen(key);
    const char *p = attributes;
    while (p && *p) {
        if (strncasecmp(p, key, length) == 0 && p[length] == '=') {
            const char *start = p + length + 1, *end = strchr(start, '&');
            size_t n = end ? (size_t)(end - start) : strlen(start);
            char *value = malloc(n + 1);
            memcpy(value, start, n);
            value[n] = 0;
            return value;
        }
        p = strchr(p, '&');
        if (p) p++;
    }
    return 0;
}

static int int_attribute(const char *attributes, const char *key, int fallback)
{
    char *value = attribute(attributes, key);
    int result = value ? atoi(value) : fallback;
    free(value);
    return result;
}

static tag *find(int32_t id)
{
    for (tag *t = tags; t; t = t->next)
        if (t->id == id) return t;
    return 0;
}

int32_t plc_tag_create(const char *attributes, int32_t timeout)
{
    char *name = attributes ? attribute(attributes, "name") : 0;
    int elem_size = attributes ? int_attribute(attributes, "elem_size", 0) : 0;
    int elem_count = attributes ? int_attribute(attributes, "elem_count", 1) : 0;
    if (!name || elem_size <= 0 || elem_count <= 0) { free(name); return ERR_BAD_PARAM; }

    pthread_mutex_lock(&lock);
    area *a = areas;
    while (a && strcasecmp(a->name, name) != 0) a = a->next;
    int size = elem_size * elem_count;
    if (!a) {
        a = calloc(1, sizeof(area));
        a->name = name; a->elem_size = elem_size; a->size = size; a->data = calloc(size, 1);
        a->next = areas; areas = a;
    } else {
        free(name);
        if (a->elem_size != elem_size) { pthread_mutex_unlock(&lock); return ERR_BAD_SIZE; }
        if (a->size < size) { a->data = realloc(a->data, size); memset(a->data + a->size, 0, size - a->size); a->size = size; }
    }
    tag *t = calloc(1, sizeof(tag));
    t->id = next_id++; t->area = a; t->size = size; t->data = calloc(size, 1); t->status = STATUS_OK;
    t->next = tags; tags = t;
    int id = t->id;
    pthread_mutex_unlock(&lock);
    return id;
}

int32_t plc_tag_destroy(int32_t id)
{
    pthread_mutex_lock(&lock);
    for (tag **p = &tags; *p; p = &(*p)->next) {
        if ((*p)->id == id) {
            tag *t = *p; *p = t->next;
            free(t->data); free(t);
            pthread_mutex_unlock(&lock);
            return STATUS_OK;
        }
    }
    pthread_mutex_unlock(&lock);
    return ERR_NOT_FOUND;
}

void plc_tag_shutdown(void) { }

int32_t plc_tag_status(int32_t id) { tag *t = find(id); return t ? t->status : ERR_NOT_FOUND; }

int32_t plc_tag_abort(int32_t id) { return find(id) ? STATUS_OK : ERR_NOT_FOUND; }

int32_t plc_tag_get_size(int32_t id) { tag *t = find(id); return t ? t->size : ERR_NOT_FOUND; }

/* read: the area's bytes into the tag's buffer; write: the tag's buffer into the area */
int32_t plc_tag_read(int32_t id, int32_t timeout)
{
    pthread_mutex_lock(&lock);
    tag *t = find(id);
    if (t) memcpy(t->data, t->area->data, t->size);
    pthread_mutex_unlock(&lock);
    return t ? STATUS_OK : ERR_NOT_FOUND;
}

int32_t plc_tag_write(int32_t id, int32_t timeout)
{
    pthread_mutex_lock(&lock);
    tag *t = find(id);
    if (t) memcpy(t->area->data, t->data, t->size);
    pthread_mutex_unlock(&lock);
    return t ? STATUS_OK : ERR_NOT_FOUND;
}

const char *plc_tag_decode_error(int32_t code)
{
    switch (code) {
    case STATUS_OK: return "PLCTAG_STATUS_OK";
    case STATUS_PENDING: return "PLCTAG_STATUS_PENDING";
    case ERR_BAD_PARAM: return "PLCTAG_ERR_BAD_PARAM: the tag attributes lack a name, element size or count";
    case ERR_BAD_SIZE: return "PLCTAG_ERR_BAD_SIZE: the tag exists with another element size";
    case ERR_NOT_FOUND: return "PLCTAG_ERR_NOT_FOUND: no such tag handle";
    case ERR_OUT_OF_BOUNDS: return "PLCTAG_ERR_OUT_OF_BOUNDS: the offset is outside the tag";
    default: return "PLCTAG_ERR_UNKNOWN";
    }
}

int32_t plc_tag_register_callback(int32_t id, void (*callback)(int32_t, int32_t, int32_t)) { return find(id) ? STATUS_OK : ERR_NOT_FOUND; }
int32_t plc_tag_unregister_callback(int32_t id) { return find(id) ? STATUS_OK : ERR_NOT_FOUND; }
int32_t plc_tag_register_logger(void *callback) { return STATUS_OK; }
int32_t plc_tag_unregister_logger(void) { return STATUS_OK; }

/* typed access to the tag's buffer (little endian, as on the wire); a getter outside the tag gives 0 */
#define ACCESS(type, suffix) \
    type plc_tag_get_##suffix(int32_t id, int32_t offset) { \
        tag *t = find(id); type value = 0; \
        if (t && offset >= 0 && offset + (int)sizeof(type) <= t->size) memcpy(&value, t->data + offset, sizeof(type)); \
        return value; } \
    int32_t plc_tag_set_##suffix(int32_t id, int32_t offset, type value) { \
        tag *t = find(id); if (!t) return ERR_NOT_FOUND; \
        if (offset < 0 || offset + (int)sizeof(type) > t->size) return ERR_OUT_OF_BOUNDS; \
        memcpy(t->data + offset, &value, sizeof(type)); return STATUS_OK; }

ACCESS(uint64_t, uint64) ACCESS(int64_t, int64) ACCESS(double, float64)
ACCESS(uint32_t, uint32) ACCESS(int32_t, int32) ACCESS(float, float32)
ACCESS(uint16_t, uint16) ACCESS(int16_t, int16) ACCESS(uint8_t, uint8) ACCESS(int8_t, int8)

int32_t plc_tag_get_bit(int32_t id, int32_t bit)
{
    tag *t = find(id);
    if (!t || bit < 0 || bit / 8 >= t->size) return ERR_OUT_OF_BOUNDS;
    return (t->data[bit / 8] >> (bit % 8)) & 1;
}

int32_t plc_tag_set_bit(int32_t id, int32_t bit, int32_t value)
{
    tag *t = find(id);
    if (!t) return ERR_NOT_FOUND;
    if (bit < 0 || bit / 8 >= t->size) return ERR_OUT_OF_BOUNDS;
    if (value) t->data[bit / 8] |= (uint8_t)(1 << (bit % 8)); else t->data[bit / 8] &= (uint8_t)~(1 << (bit % 8));
    return STATUS_OK;
}
