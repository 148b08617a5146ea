/*
 * Stand-in for the accelerometer device and its native COM server (HidAccelerometer), built as
 * libole32.so. Mono's COM interop imports CoCreateInstance from "ole32.dll" and finds this library
 * on LD_LIBRARY_PATH. It answers the two CLSIDs of 003's interop, AccelerometerClass and
 * MeterReadingClass, with native objects whose vtables follow the interop declarations' order.
 *
 * The device:
 *  - It is found only for VID 8086, PID 101b.
 *  - Samples come from the text file that HIDACCEL_SAMPLES names, one sample a line: "x y z" in g.
 *    Each reading takes the next line; when the file is used up the last sample repeats, and lines
 *    appended later are read on, so appending a line moves the device. Without samples the device
 *    lies at rest (0 0 1).
 *  - Raw values are RAW_ZERO + g * RAW_PER_G, clamped to 16 bits.
 *  - Calibration is kept in the file that HIDACCEL_CALIBRATION names (default:
 *    Accelerometer.dll.config in the current folder): the letters of the calibrated axes, such as
 *    "XYZ". Calibrate1 marks Z, Calibrate2 X and Calibrate3 Y.
 *  - After RegisterForMotion a thread takes a sample every SAMPLE_PERIOD_MS and fires Reading to
 *    every advised sink when the magnitude differs from 1 g by more than Insensitivity percent.
 * Members that nothing in the project calls answer E_NOTIMPL.
 */
#include <math.h>
#include <stddef.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

#define RAW_ZERO 2048.0
#define RAW_PER_G 1024.0
#define SAMPLE_PERIOD_MS 100
#define DEVICE_VID 0x8086
#define DEVICE_PID 0x101b
#define MAX_SINKS 32

typedef int32_t HRESULT;
typedef int16_t VARIANT_BOOL;
#define S_OK ((HRESULT)0)
#define E_NOTIMPL ((HRESULT)0x80004001)
#define E_NOINTERFACE ((HRESULT)0x80004002)
#define E_POINTER ((HRESULT)0x80004003)
#define E_OUTOFMEMORY ((HRESULT)0x8007000E)
#define CLASS_E_CLASSNOTAVAILABLE ((HRESULT)0x80040111)
#define CONNECT_E_NOCONNECTION ((HRESULT)0x80040200)
#define CONNECT_E_ADVISELIMIT ((HRESULT)0x80040201)
#define VARIANT_TRUE ((VARIANT_BOOL)-1)
#define VARIANT_FALSE ((VARIANT_BOOL)0)

typedef struct { uint32_t d1; uint16_t d2, d3; uint8_t d4[8]; } GUID;

static const GUID CLSID_AccelerometerClass = {0x1F86749E, 0xBDF3, 0x43AA, {0xB1, 0x0D, 0x05, 0x42, 0xB5, 0x8C, 0xE9, 0xBA}};
static const GUID CLSID_MeterReadingClass = {0x5852D616, 0x628A, 0x4061, {0xA3, 0x89, 0x1E, 0x89, 0x58, 0xEC, 0xCC, 0x0E}};
static const GUID IID_IAccelerometer = {0x6670CA25, 0xCFCE, 0x4D70, {0x93, 0xC8, 0x2D, 0x10, 0x04, 0xEB, 0x7F, 0xFA}};
static const GUID IID_IMeterReading = {0xE2759363, 0x9C79, 0x4A49, {0xA2, 0x00, 0x9E, 0xFF, 0xC6, 0x32, 0xD6, 0x82}};
static const GUID IID_IAccelerometerEvent = {0x1571B847, 0xBBB3, 0x4E37, {0x94, 0xD8, 0x47, 0xB4, 0xC6, 0xAD, 0xCB, 0x71}};
static const GUID IID_IUnknown = {0x00000000, 0x0000, 0x0000, {0xC0, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x46}};
static const GUID IID_IDispatch = {0x00020400, 0x0000, 0x0000, {0xC0, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x46}};
static const GUID IID_IConnectionPointContainer = {0xB196B284, 0xBAB4, 0x101A, {0xB6, 0x9C, 0x00, 0xAA, 0x00, 0x34, 0x1D, 0x07}};
static const GUID IID_IConnectionPoint = {0xB196B286, 0xBAB4, 0x101A, {0xB6, 0x9C, 0x00, 0xAA, 0x00, 0x34, 0x1D, 0x07}};

static int same(const GUID *a, const GUID *b) { return memcmp(a, b, sizeof(GUID)) == 0; }

/* Any COM interface pointer: a pointer to its vtable. */
typedef struct Unknown { void **vtbl; } Unknown;
typedef HRESULT (*QueryInterfaceFn)(void *, const GUID *, void **);
typedef uint32_t (*RefFn)(void *);
typedef HRESULT (*ReadingEventFn)(void *, void *);
#define UNK_QI(p, iid, out) (((QueryInterfaceFn)((Unknown *)(p))->vtbl[0])((p), (iid), (out)))
#define UNK_RELEASE(p) (((RefFn)((Unknown *)(p))->vtbl[2])(p))

static HRESULT notimpl(void) { return E_NOTIMPL; }

/* ---- one sample ---- */

typedef struct { double x, y, z; } Sample;

static double magnitude(Sample s) { return sqrt(s.x * s.x + s.y * s.y + s.z * s.z); }

static uint16_t raw(double g)
{
    double v = RAW_ZERO + g * RAW_PER_G;
    return (uint16_t)(v < 0 ? 0 : v > 65535 ? 65535 : v + 0.5);
}

/* ---- MeterReading ---- */

typedef struct {
    void **vtbl;
    uint32_t refs;
    Sample sample;
    int calibrated;
} Reading;

static HRESULT reading_qi(Reading *r, const GUID *iid, void **out)
{
    if (!out) return E_POINTER;
    if (same(iid, &IID_IUnknown) || same(iid, &IID_IDispatch) || same(iid, &IID_IMeterReading)) {
        __atomic_add_fetch(&r->refs, 1, __ATOMIC_SEQ_CST);
        *out = r;
        return S_OK;
    }
    *out = NULL;
    return E_NOINTERFACE;
}
static uint32_t reading_addref(Reading *r) { return __atomic_add_fetch(&r->refs, 1, __ATOMIC_SEQ_CST); }
static uint32_t reading_release(Reading *r)
{
    uint32_t left = __atomic_sub_fetch(&r->refs, 1, __ATOMIC_SEQ_CST);
    if (left == 0) free(r);
    return left;
}
static HRESULT reading_rawx(Reading *r, uint16_t *out) { *out = raw(r->sample.x); return S_OK; }
static HRESULT reading_rawy(Reading *r, uint16_t *out) { *out = raw(r->sample.y); return S_OK; }
static HRESULT reading_rawz(Reading *r, uint16_t *out) { *out = raw(r->sample.z); return S_OK; }
static HRESULT reading_iscalibrated(Reading *r, VARIANT_BOOL *out) { *out = r->calibrated ? VARIANT_TRUE : VARIANT_FALSE; return S_OK; }
static HRESULT reading_magnitude(Reading *r, float *out) { *out = (float)magnitude(r->sample); return S_OK; }

/* IMeterReading, in the interop's order: IUnknown, IDispatch, RawX, RawY, RawZ, IsCalibrated,
 * Magnitude, InitializeReading. */
static void *reading_vtbl[] = {
    reading_qi, reading_addref, reading_release,
    notimpl, notimpl, notimpl, notimpl,
    reading_rawx, reading_rawy, reading_rawz, reading_iscalibrated, reading_magnitude,
    notimpl,
};

static Reading *reading_new(Sample s, int calibrated)
{
    Reading *r = calloc(1, sizeof(Reading));
    if (!r) return NULL;
    r->vtbl = reading_vtbl;
    r->refs = 1;
    r->sample = s;
    r->calibrated = calibrated;
    return r;
}

/* ---- Accelerometer ---- */

typedef struct Accel {
    void **vtbl;            /* IAccelerometer */
    void **container_vtbl;  /* IConnectionPointContainer */
    void **point_vtbl;      /* IConnectionPoint */
    uint32_t refs;
    pthread_mutex_t lock;
    char samples[1024];
    char calibration[1024];
    long offset;            /* where the next sample line starts */
    Sample last;
    int insensitivity, wake_insensitivity;
    void *sinks[MAX_SINKS]; /* IAccelerometerEvent of each advised sink; the cookie is index + 1 */
    int registered, stopping;
    pthread_t thread;
} Accel;

#define FROM_CONTAINER(p) ((Accel *)((char *)(p) - offsetof(Accel, container_vtbl)))
#define FROM_POINT(p) ((Accel *)((char *)(p) - offsetof(Accel, point_vtbl)))

/* The next sample: the next complete line of the file, else the last one again. */
static Sample next_sample(Accel *a)
{
    FILE *f = a->samples[0] ? fopen(a->samples, "r") : NULL;
    if (f) {
        char line[256];
        Sample s;
        while (fseek(f, a->offset, SEEK_SET) == 0 && fgets(line, sizeof line, f)
               && line[strlen(line) - 1] == '\n') {
            a->offset += (long)strlen(line);
            if (sscanf(line, "%lf %lf %lf", &s.x, &s.y, &s.z) == 3) {
                a->last = s;
                break;
            }
        }
        fclose(f);
    }
    return a->last;
}

/* Calibrated axes as bits: X 1, Y 2, Z 4. */
static int read_calibration(Accel *a)
{
    int bits = 0, c;
    FILE *f = fopen(a->calibration, "r");
    if (!f) return 0;
    while ((c = fgetc(f)) != EOF) {
        if (c == 'X' || c == 'x') bits |= 1;
        if (c == 'Y' || c == 'y') bits |= 2;
        if (c == 'Z' || c == 'z') bits |= 4;
    }
    fclose(f);
    return bits;
}

static HRESULT mark_calibrated(Accel *a, int bit, VARIANT_BOOL *out)
{
    pthread_mutex_lock(&a->lock);
    int bits = read_calibration(a) | bit;
    FILE *f = fopen(a->calibration, "w");
    if (f) {
        fprintf(f, "%s%s%s\n", bits & 1 ? "X" : "", bits & 2 ? "Y" : "", bits & 4 ? "Z" : "");
        fclose(f);
    }
    pthread_mutex_unlock(&a->lock);
    *out = f ? VARIANT_TRUE : VARIANT_FALSE;
    return S_OK;
}

/* One round of events: Reading, each with its own reading, to every sink advised now. */
typedef struct { struct Accel *accel; Sample sample; int calibrated; } Round;

static void *deliver(void *arg)
{
    Round *round = arg;
    Accel *a = round->accel;
    void *sinks[MAX_SINKS];
    int n = 0;
    pthread_mutex_lock(&a->lock);
    for (int i = 0; i < MAX_SINKS; i++)
        if (a->sinks[i]) {
            ((RefFn)((Unknown *)a->sinks[i])->vtbl[1])(a->sinks[i]);
            sinks[n++] = a->sinks[i];
        }
    pthread_mutex_unlock(&a->lock);
    for (int i = 0; i < n; i++) {
        Reading *r = reading_new(round->sample, round->calibrated);
        if (r) {
            /* IAccelerometerEvent is dispatch-based: Reading is its first method, slot 7. */
            ((ReadingEventFn)((Unknown *)sinks[i])->vtbl[7])(sinks[i], r);
            reading_release(r);
        }
        UNK_RELEASE(sinks[i]);
    }
    return NULL;
}

/* Samples at a steady rate. Mono attaches a native thread that calls into a sink as a background
 * thread, and at exit waits for such a thread to come back into managed code, which a sleeping
 * device thread never does: so this thread touches no sink, and each round of events runs on a
 * thread of its own that ends with it. */
static void *motion_thread(void *arg)
{
    Accel *a = arg;
    for (;;) {
        usleep(SAMPLE_PERIOD_MS * 1000);
        pthread_mutex_lock(&a->lock);
        if (a->stopping) {  /* the object was released: the thread frees it */
            pthread_mutex_unlock(&a->lock);
            pthread_mutex_destroy(&a->lock);
            free(a);
            return NULL;
        }
        Round round = {a, next_sample(a), 0};
        int fire = fabs(magnitude(round.sample) - 1.0) * 100.0 > a->insensitivity;
        if (fire)
            round.calibrated = read_calibration(a) == 7;
        pthread_mutex_unlock(&a->lock);
        pthread_t delivery;
        if (fire && pthread_create(&delivery, NULL, deliver, &round) == 0)
            pthread_join(delivery, NULL);
    }
}

static HRESULT accel_qi(Accel *a, const GUID *iid, void **out)
{
    if (!out) return E_POINTER;
    if (same(iid, &IID_IUnknown) || same(iid, &IID_IDispatch) || same(iid, &IID_IAccelerometer))
        *out = &a->vtbl;
    else if (same(iid, &IID_IConnectionPointContainer))
        *out = &a->container_vtbl;
    else {
        *out = NULL;
        return E_NOINTERFACE;
    }
    __atomic_add_fetch(&a->refs, 1, __ATOMIC_SEQ_CST);
    return S_OK;
}
static uint32_t accel_addref(Accel *a) { return __atomic_add_fetch(&a->refs, 1, __ATOMIC_SEQ_CST); }
static uint32_t accel_release(Accel *a)
{
    uint32_t left = __atomic_sub_fetch(&a->refs, 1, __ATOMIC_SEQ_CST);
    if (left == 0) {
        for (int i = 0; i < MAX_SINKS; i++)
            if (a->sinks[i]) UNK_RELEASE(a->sinks[i]);
        pthread_mutex_lock(&a->lock);
        if (a->registered) {
            a->stopping = 1;
            pthread_detach(a->thread);
            pthread_mutex_unlock(&a->lock);
            return 0;
        }
        pthread_mutex_unlock(&a->lock);
        pthread_mutex_destroy(&a->lock);
        free(a);
    }
    return left;
}

static HRESULT accel_find(Accel *a, int32_t vid, int32_t pid, VARIANT_BOOL *out)
{
    (void)a;
    *out = (vid == DEVICE_VID && pid == DEVICE_PID) ? VARIANT_TRUE : VARIANT_FALSE;
    return S_OK;
}
static HRESULT accel_get_insens(Accel *a, int32_t *out) { *out = a->insensitivity; return S_OK; }
static HRESULT accel_put_insens(Accel *a, int32_t v) { a->insensitivity = v; return S_OK; }
static HRESULT accel_iscalibrated(Accel *a, VARIANT_BOOL *out)
{
    pthread_mutex_lock(&a->lock);
    *out = read_calibration(a) == 7 ? VARIANT_TRUE : VARIANT_FALSE;
    pthread_mutex_unlock(&a->lock);
    return S_OK;
}
static HRESULT accel_getreading(Accel *a, void **out)
{
    pthread_mutex_lock(&a->lock);
    Sample s = next_sample(a);
    int calibrated = read_calibration(a) == 7;
    pthread_mutex_unlock(&a->lock);
    *out = reading_new(s, calibrated);
    return *out ? S_OK : E_OUTOFMEMORY;
}
static HRESULT accel_calibrate1(Accel *a, VARIANT_BOOL *out) { return mark_calibrated(a, 4, out); }
static HRESULT accel_calibrate2(Accel *a, VARIANT_BOOL *out) { return mark_calibrated(a, 1, out); }
static HRESULT accel_calibrate3(Accel *a, VARIANT_BOOL *out) { return mark_calibrated(a, 2, out); }
static HRESULT accel_get_wake(Accel *a, int32_t *out) { *out = a->wake_insensitivity; return S_OK; }
static HRESULT accel_put_wake(Accel *a, int32_t v) { a->wake_insensitivity = v; return S_OK; }

/* A BSTR as Mono reads it: a 32-bit byte count, then UTF-16 code units, then a 0. */
static HRESULT accel_configfile(Accel *a, uint16_t **out)
{
    size_t n = strlen(a->calibration);
    uint32_t *block = malloc(4 + n * 2 + 2);
    if (!block) return E_OUTOFMEMORY;
    block[0] = (uint32_t)(n * 2);
    uint16_t *chars = (uint16_t *)(block + 1);
    for (size_t i = 0; i < n; i++) chars[i] = (unsigned char)a->calibration[i];
    chars[n] = 0;
    *out = chars;
    return S_OK;
}
static HRESULT accel_register(Accel *a, VARIANT_BOOL *out)
{
    pthread_mutex_lock(&a->lock);
    if (!a->registered && pthread_create(&a->thread, NULL, motion_thread, a) == 0)
        a->registered = 1;
    *out = a->registered ? VARIANT_TRUE : VARIANT_FALSE;
    pthread_mutex_unlock(&a->lock);
    return S_OK;
}

typedef struct { int32_t x, y, z; } CalibrationDetails; /* BOOL fields */
static HRESULT accel_details(Accel *a, CalibrationDetails *out)
{
    pthread_mutex_lock(&a->lock);
    int bits = read_calibration(a);
    pthread_mutex_unlock(&a->lock);
    out->x = (bits & 1) != 0;
    out->y = (bits & 2) != 0;
    out->z = (bits & 4) != 0;
    return S_OK;
}

/* IAccelerometer, in the interop's declaration order. */
static void *accel_vtbl[] = {
    accel_qi, accel_addref, accel_release,
    notimpl, notimpl, notimpl, notimpl,   /* IDispatch */
    accel_find,
    accel_get_insens, accel_put_insens,
    accel_iscalibrated,
    accel_getreading,
    accel_calibrate1, accel_calibrate2, accel_calibrate3,
    accel_get_wake, accel_put_wake,
    accel_configfile,
    accel_register,
    notimpl,                              /* UnregisterForMotion */
    notimpl,                              /* FireOnMotion */
    notimpl,                              /* FireOnHDProtection */
    notimpl,                              /* CalculateCalibratedValues */
    accel_details,
    notimpl,                              /* UpdateCalculationData */
};

/* IConnectionPointContainer */
static HRESULT container_qi(void *p, const GUID *iid, void **out) { return accel_qi(FROM_CONTAINER(p), iid, out); }
static uint32_t container_addref(void *p) { return accel_addref(FROM_CONTAINER(p)); }
static uint32_t container_release(void *p) { return accel_release(FROM_CONTAINER(p)); }
static HRESULT container_find(void *p, const GUID *iid, void **out)
{
    Accel *a = FROM_CONTAINER(p);
    if (!same(iid, &IID_IAccelerometerEvent)) {
        *out = NULL;
        return CONNECT_E_NOCONNECTION;
    }
    accel_addref(a);
    *out = &a->point_vtbl;
    return S_OK;
}
static void *container_vtbl[] = {
    container_qi, container_addref, container_release,
    notimpl,        /* EnumConnectionPoints */
    container_find,
};

/* IConnectionPoint for IAccelerometerEvent */
static HRESULT point_qi(void *p, const GUID *iid, void **out)
{
    Accel *a = FROM_POINT(p);
    if (same(iid, &IID_IUnknown) || same(iid, &IID_IConnectionPoint)) {
        accel_addref(a);
        *out = p;
        return S_OK;
    }
    *out = NULL;
    return E_NOINTERFACE;
}
static uint32_t point_addref(void *p) { return accel_addref(FROM_POINT(p)); }
static uint32_t point_release(void *p) { return accel_release(FROM_POINT(p)); }
static HRESULT point_advise(void *p, void *unknown, uint32_t *cookie)
{
    Accel *a = FROM_POINT(p);
    void *sink = NULL;
    if (!unknown || !cookie) return E_POINTER;
    HRESULT hr = UNK_QI(unknown, &IID_IAccelerometerEvent, &sink);
    if (hr != S_OK) return hr;
    pthread_mutex_lock(&a->lock);
    for (int i = 0; i < MAX_SINKS; i++)
        if (!a->sinks[i]) {
            a->sinks[i] = sink;
            *cookie = (uint32_t)i + 1;
            pthread_mutex_unlock(&a->lock);
            return S_OK;
        }
    pthread_mutex_unlock(&a->lock);
    UNK_RELEASE(sink);
    return CONNECT_E_ADVISELIMIT;
}
static HRESULT point_unadvise(void *p, uint32_t cookie)
{
    Accel *a = FROM_POINT(p);
    void *sink = NULL;
    pthread_mutex_lock(&a->lock);
    if (cookie >= 1 && cookie <= MAX_SINKS) {
        sink = a->sinks[cookie - 1];
        a->sinks[cookie - 1] = NULL;
    }
    pthread_mutex_unlock(&a->lock);
    if (!sink) return CONNECT_E_NOCONNECTION;
    UNK_RELEASE(sink);
    return S_OK;
}
static void *point_vtbl[] = {
    point_qi, point_addref, point_release,
    notimpl,        /* GetConnectionInterface */
    notimpl,        /* GetConnectionPointContainer */
    point_advise, point_unadvise,
    notimpl,        /* EnumConnections */
};

static Accel *accel_new(void)
{
    Accel *a = calloc(1, sizeof(Accel));
    if (!a) return NULL;
    a->vtbl = accel_vtbl;
    a->container_vtbl = container_vtbl;
    a->point_vtbl = point_vtbl;
    a->refs = 1;
    pthread_mutex_init(&a->lock, NULL);
    const char *samples = getenv("HIDACCEL_SAMPLES");
    const char *calibration = getenv("HIDACCEL_CALIBRATION");
    snprintf(a->samples, sizeof a->samples, "%s", samples ? samples : "");
    snprintf(a->calibration, sizeof a->calibration, "%s",
             calibration && *calibration ? calibration : "Accelerometer.dll.config");
    a->last.z = 1.0;
    return a;
}

HRESULT CoCreateInstance(const GUID *clsid, void *outer, uint32_t context, const GUID *iid, void **out)
{
    (void)outer;
    (void)context;
    if (!out) return E_POINTER;
    *out = NULL;
    Unknown *created;
    if (same(clsid, &CLSID_AccelerometerClass)) {
        created = (Unknown *)accel_new();
    } else if (same(clsid, &CLSID_MeterReadingClass)) {
        Sample rest = {0, 0, 1};
        created = (Unknown *)reading_new(rest, 0);
    } else {
        return CLASS_E_CLASSNOTAVAILABLE;
    }
    if (!created) return E_OUTOFMEMORY;
    HRESULT hr = UNK_QI(created, iid, out);
    UNK_RELEASE(created);
    return hr;
}
