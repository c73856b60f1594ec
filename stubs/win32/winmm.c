/* Stand-in for winmm.dll's mixer functions (mixerGetNumDevs, mixerGetDevCaps, mixerOpen,
 * mixerClose, mixerGetLineInfo, mixerGetLineControls, mixerGetControlDetails,
 * mixerSetControlDetails): one plain mixer device.
 *
 * Destination 0 is the speakers (Volume and Mute controls). Destination 1 is the recording
 * (WAVEIN) line, whose MUX control chooses the recording source among Microphone, Line In,
 * CD Audio and Stereo Mix, each a source line with its component type; Microphone is selected
 * until mixerSetControlDetails selects another. The values live in the process; when
 * $WIN32STUB_MIXER_STATE names a file they are also kept there, so other processes see them.
 * The structures are read as the callers (FenvoBex Mixer.cs) declare them for 64-bit Mono:
 * MIXERLINE packed to 2 bytes (172), MIXERLINECONTROLS with its pointer at offset 20, and
 * MIXERCONTROLDETAILS packed to 1 byte as Windows lays it out in a 64-bit process (its
 * pointer-wide union at 12, cbDetails at 20, paDetails at 24), strings as one byte per character. Errors are the MMSYSERR_ and MIXERR_
 * codes Windows gives. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <pthread.h>

#define MMSYSERR_NOERROR 0
#define MMSYSERR_BADDEVICEID 2
#define MMSYSERR_INVALHANDLE 5
#define MMSYSERR_NOMEM 7
#define MMSYSERR_NOTSUPPORTED 8
#define MMSYSERR_INVALFLAG 10
#define MMSYSERR_INVALPARAM 11
#define MIXERR_INVALLINE 1024
#define MIXERR_INVALCONTROL 1025
#define MIXERR_INVALVALUE 1026

#define MIXER_OBJECTF_HANDLE 0x80000000u
#define MIXER_OBJECTF_TYPEMASK 0x70000000u
#define MIXER_OBJECTF_MIXER 0x00000000u
#define MIXER_OBJECTF_WAVEOUT 0x10000000u
#define MIXER_OBJECTF_WAVEIN 0x20000000u

#define MIXERLINE_LINEF_ACTIVE 0x1u
#define MIXERLINE_LINEF_SOURCE 0x80000000u
#define MIXERCONTROL_CONTROLF_UNIFORM 0x1u
#define MIXERCONTROL_CONTROLF_MULTIPLE 0x2u
#define CT_MUTE 0x20010002u
#define CT_VOLUME 0x50030001u
#define CT_MUX 0x70010001u

#define DST_SPEAKERS 4
#define DST_WAVEIN 7
#define SRC_LINE 0x1002
#define SRC_MICROPHONE 0x1003
#define SRC_COMPACTDISC 0x1005
#define SRC_ANALOG 0x100A
#define TARGETTYPE_WAVEOUT 1
#define TARGETTYPE_WAVEIN 2

#define PRODUCT "Win32 Stand-in Mixer"

#pragma pack(push, 2)
typedef struct {
    uint32_t cbStruct, dwDestination, dwSource, dwLineID, fdwLine;
    uint64_t dwUser;
    uint32_t dwComponentType, cChannels, cConnections, cControls;
    char szShortName[16], szName[64];
    struct {
        uint32_t dwType, dwDeviceID;
        uint16_t wMid, wPid;
        uint32_t vDriverVersion;
        char szPname[32];
    } Target;
} MIXERLINE;
#pragma pack(pop)

typedef struct {
    uint16_t wMid, wPid;
    uint32_t vDriverVersion;
    char szPname[32];
    uint32_t fdwSupport, cDestinations;
} MIXERCAPS;

typedef struct {
    uint32_t cbStruct, dwControlID, dwControlType, fdwControl, cMultipleItems;
    char szShortName[16], szName[64];
    uint32_t Bounds[6], Metrics[6];
} MIXERCONTROL;

typedef struct {
    uint32_t dwParam1, dwParam2;
    char szName[64];
} MIXERCONTROLDETAILS_LISTTEXT;

_Static_assert(sizeof(MIXERLINE) == 172, "MIXERLINE as Mixer.cs declares it");
_Static_assert(sizeof(MIXERCAPS) == 48, "MIXERCAPS");
_Static_assert(sizeof(MIXERCONTROL) == 148, "MIXERCONTROL");
_Static_assert(sizeof(MIXERCONTROLDETAILS_LISTTEXT) == 72, "MIXERCONTROLDETAILS_LISTTEXT");

/* MIXERLINECONTROLS as Mixer.cs lays it out (explicit offsets); MIXERCONTROLDETAILS packed. */
#define MLC_SIZE 28
#define MCD_SIZE 32

typedef struct {
    uint32_t dest, source; /* source ~0u for a destination line */
    uint32_t component, channels, target;
    const char *short_name, *name;
} line_t;

typedef struct {
    uint32_t id, type, flags, items, line_id, maximum, steps;
    const char *short_name, *name;
} control_t;

#define SOURCE_LINE(s, d) (((uint32_t)(s) << 16) | (d))
#define DEST_LINE(d) (0xFFFF0000u | (d))

static const line_t lines[] = {
    {0, ~0u, DST_SPEAKERS, 2, TARGETTYPE_WAVEOUT, "Volume", "Master Volume"},
    {1, ~0u, DST_WAVEIN, 2, TARGETTYPE_WAVEIN, "Recording", "Recording Control"},
    {1, 0, SRC_MICROPHONE, 1, TARGETTYPE_WAVEIN, "Microphone", "Microphone"},
    {1, 1, SRC_LINE, 2, TARGETTYPE_WAVEIN, "Line In", "Line In"},
    {1, 2, SRC_COMPACTDISC, 2, TARGETTYPE_WAVEIN, "CD Audio", "CD Audio"},
    {1, 3, SRC_ANALOG, 2, TARGETTYPE_WAVEIN, "Stereo Mix", "Stereo Mix"},
};
#define LINE_COUNT (sizeof(lines) / sizeof(lines[0]))
#define DESTINATIONS 2
#define MUX_ITEMS 4

static const control_t controls[] = {
    {1, CT_VOLUME, MIXERCONTROL_CONTROLF_UNIFORM, 0, DEST_LINE(0), 65535, 192, "Volume", "Master Volume"},
    {2, CT_MUTE, MIXERCONTROL_CONTROLF_UNIFORM, 0, DEST_LINE(0), 1, 0, "Mute", "Master Mute"},
    {3, CT_MUX, MIXERCONTROL_CONTROLF_UNIFORM | MIXERCONTROL_CONTROLF_MULTIPLE, MUX_ITEMS,
     DEST_LINE(1), 1, 0, "Source", "Recording Source"},
};
#define CONTROL_COUNT (sizeof(controls) / sizeof(controls[0]))

/* The values: volume, mute, and the index of the selected recording source. */
static uint32_t volume = 49152, mute, selected;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

/* Open handles are the addresses of these slots. */
static int open_slots[64];

static uint32_t line_id(const line_t *l)
{
    return l->source == ~0u ? DEST_LINE(l->dest) : SOURCE_LINE(l->source, l->dest);
}

static uint32_t connections(uint32_t dest)
{
    uint32_t i, n = 0;
    for (i = 0; i < LINE_COUNT; i++)
        if (lines[i].dest == dest && lines[i].source != ~0u)
            n++;
    return n;
}

static uint32_t line_controls(uint32_t id)
{
    uint32_t i, n = 0;
    for (i = 0; i < CONTROL_COUNT; i++)
        if (controls[i].line_id == id)
            n++;
    return n;
}

static void load_state(void)
{
    const char *path = getenv("WIN32STUB_MIXER_STATE");
    FILE *f = path && *path ? fopen(path, "r") : NULL;
    unsigned v, m, s;

    if (!f)
        return;
    if (fscanf(f, "volume=%u mute=%u recording=%u", &v, &m, &s) == 3 && s < MUX_ITEMS) {
        volume = v > 65535 ? 65535 : v;
        mute = m != 0;
        selected = s;
    }
    fclose(f);
}

static void save_state(void)
{
    const char *path = getenv("WIN32STUB_MIXER_STATE");
    FILE *f = path && *path ? fopen(path, "w") : NULL;

    if (!f)
        return;
    fprintf(f, "volume=%u\nmute=%u\nrecording=%u\n", volume, mute, selected);
    fclose(f);
}

static int is_open_handle(uintptr_t h)
{
    uintptr_t first = (uintptr_t)&open_slots[0];
    if (h < first || h >= (uintptr_t)&open_slots[64] || (h - first) % sizeof(int))
        return 0;
    return *(int *)h;
}

/* The device an object names: an open mixer handle, a mixer ID, or the ID of the wave device
 * the mixer belongs to. The one device is 0. */
static int get_device(uintptr_t obj, uint32_t flags)
{
    uint32_t type = flags & MIXER_OBJECTF_TYPEMASK;

    if (flags & MIXER_OBJECTF_HANDLE) {
        if (type == MIXER_OBJECTF_MIXER && (is_open_handle(obj) || obj == 0))
            return MMSYSERR_NOERROR; /* like Windows, an HMIXER may also be a mixer ID */
        return MMSYSERR_INVALHANDLE;
    }
    if (type != MIXER_OBJECTF_MIXER && type != MIXER_OBJECTF_WAVEOUT &&
        type != MIXER_OBJECTF_WAVEIN)
        return MMSYSERR_BADDEVICEID;
    return obj == 0 ? MMSYSERR_NOERROR : MMSYSERR_BADDEVICEID;
}

uint32_t mixerGetNumDevs(void)
{
    return 1;
}

uint32_t mixerGetDevCaps(uint32_t id, MIXERCAPS *caps, uint32_t size)
{
    MIXERCAPS c;

    if (!caps)
        return MMSYSERR_INVALPARAM;
    if (id != 0)
        return MMSYSERR_BADDEVICEID;
    memset(&c, 0, sizeof c);
    c.wMid = 1;
    c.wPid = 1;
    c.vDriverVersion = 0x0100;
    snprintf(c.szPname, sizeof c.szPname, "%s", PRODUCT);
    c.cDestinations = DESTINATIONS;
    memcpy(caps, &c, size < sizeof c ? size : sizeof c);
    return MMSYSERR_NOERROR;
}

uint32_t mixerOpen(uintptr_t *handle, uintptr_t id, uintptr_t callback, uintptr_t instance,
                   uint32_t flags)
{
    int rc, i;

    (void)callback;
    (void)instance;
    if (!handle)
        return MMSYSERR_INVALPARAM;
    *handle = 0;
    rc = get_device(id, flags & (MIXER_OBJECTF_HANDLE | MIXER_OBJECTF_TYPEMASK));
    if (rc)
        return rc;
    pthread_mutex_lock(&lock);
    for (i = 0; i < 64 && open_slots[i]; i++)
        ;
    if (i < 64) {
        open_slots[i] = 1;
        *handle = (uintptr_t)&open_slots[i];
    }
    load_state();
    pthread_mutex_unlock(&lock);
    return i < 64 ? MMSYSERR_NOERROR : MMSYSERR_NOMEM;
}

uint32_t mixerClose(uintptr_t handle)
{
    if (!is_open_handle(handle))
        return MMSYSERR_INVALHANDLE;
    *(int *)handle = 0;
    return MMSYSERR_NOERROR;
}

static void fill_line(MIXERLINE *ml, const line_t *l)
{
    uint32_t size = ml->cbStruct;

    memset(ml, 0, sizeof *ml);
    ml->cbStruct = size;
    ml->dwDestination = l->dest;
    ml->dwSource = l->source == ~0u ? 0 : l->source;
    ml->dwLineID = line_id(l);
    ml->fdwLine = MIXERLINE_LINEF_ACTIVE | (l->source == ~0u ? 0 : MIXERLINE_LINEF_SOURCE);
    ml->dwComponentType = l->component;
    ml->cChannels = l->channels;
    ml->cConnections = l->source == ~0u ? connections(l->dest) : 0;
    ml->cControls = line_controls(ml->dwLineID);
    snprintf(ml->szShortName, sizeof ml->szShortName, "%s", l->short_name);
    snprintf(ml->szName, sizeof ml->szName, "%s", l->name);
    ml->Target.dwType = l->target;
    ml->Target.wMid = 1;
    ml->Target.wPid = 1;
    ml->Target.vDriverVersion = 0x0100;
    snprintf(ml->Target.szPname, sizeof ml->Target.szPname, "%s", PRODUCT);
}

uint32_t mixerGetLineInfo(uintptr_t obj, MIXERLINE *ml, uint32_t flags)
{
    uint32_t i;
    int rc;

    if (!ml || ml->cbStruct < sizeof(MIXERLINE))
        return MMSYSERR_INVALPARAM;
    rc = get_device(obj, flags & (MIXER_OBJECTF_HANDLE | MIXER_OBJECTF_TYPEMASK));
    if (rc)
        return rc;
    for (i = 0; i < LINE_COUNT; i++) {
        const line_t *l = &lines[i];
        int match;
        switch (flags & 0xF) {
        case 0: /* DESTINATION */
            match = l->source == ~0u && l->dest == ml->dwDestination;
            break;
        case 1: /* SOURCE */
            match = l->source != ~0u && l->dest == ml->dwDestination && l->source == ml->dwSource;
            break;
        case 2: /* LINEID */
            match = line_id(l) == ml->dwLineID;
            break;
        case 3: /* COMPONENTTYPE */
            match = l->component == ml->dwComponentType;
            break;
        case 4: /* TARGETTYPE */
            match = l->source == ~0u && l->target == ml->Target.dwType;
            break;
        default:
            return MMSYSERR_INVALFLAG;
        }
        if (match) {
            fill_line(ml, l);
            return MMSYSERR_NOERROR;
        }
    }
    return (flags & 0xF) == 0 || (flags & 0xF) == 1 ? MMSYSERR_INVALPARAM : MIXERR_INVALLINE;
}

static void fill_control(uint8_t *at, const control_t *c)
{
    MIXERCONTROL mc;

    memset(&mc, 0, sizeof mc);
    mc.cbStruct = sizeof mc;
    mc.dwControlID = c->id;
    mc.dwControlType = c->type;
    mc.fdwControl = c->flags;
    mc.cMultipleItems = c->items;
    snprintf(mc.szShortName, sizeof mc.szShortName, "%s", c->short_name);
    snprintf(mc.szName, sizeof mc.szName, "%s", c->name);
    mc.Bounds[1] = c->maximum;
    mc.Metrics[0] = c->steps;
    memcpy(at, &mc, sizeof mc);
}

static const control_t *find_control(uint32_t id)
{
    uint32_t i;
    for (i = 0; i < CONTROL_COUNT; i++)
        if (controls[i].id == id)
            return &controls[i];
    return NULL;
}

static int known_line(uint32_t id)
{
    uint32_t i;
    for (i = 0; i < LINE_COUNT; i++)
        if (line_id(&lines[i]) == id)
            return 1;
    return 0;
}

uint32_t mixerGetLineControls(uintptr_t obj, uint8_t *mlc, uint32_t flags)
{
    uint32_t size, line, id_or_type, count, cb, i, n = 0;
    uint8_t *out;
    int rc;

    if (!mlc)
        return MMSYSERR_INVALPARAM;
    memcpy(&size, mlc, 4);
    memcpy(&line, mlc + 4, 4);
    memcpy(&id_or_type, mlc + 8, 4);
    memcpy(&count, mlc + 12, 4);
    memcpy(&cb, mlc + 16, 4);
    memcpy(&out, mlc + 20, sizeof out);
    if (size < MLC_SIZE)
        return MMSYSERR_INVALPARAM;
    rc = get_device(obj, flags & (MIXER_OBJECTF_HANDLE | MIXER_OBJECTF_TYPEMASK));
    if (rc)
        return rc;
    if (!out || cb < sizeof(MIXERCONTROL))
        return MMSYSERR_INVALPARAM;
    switch (flags & 0xF) {
    case 0: /* ALL */
        if (!known_line(line))
            return MIXERR_INVALLINE;
        if (count != line_controls(line) || count == 0)
            return MMSYSERR_INVALPARAM;
        for (i = 0; i < CONTROL_COUNT; i++)
            if (controls[i].line_id == line)
                fill_control(out + (size_t)cb * n++, &controls[i]);
        return MMSYSERR_NOERROR;
    case 1: /* ONEBYID */
        if (!find_control(id_or_type))
            return MIXERR_INVALCONTROL;
        fill_control(out, find_control(id_or_type));
        memcpy(mlc + 4, &find_control(id_or_type)->line_id, 4);
        return MMSYSERR_NOERROR;
    case 2: /* ONEBYTYPE */
        if (!known_line(line))
            return MIXERR_INVALLINE;
        for (i = 0; i < CONTROL_COUNT; i++) {
            if (controls[i].line_id == line && controls[i].type == id_or_type) {
                fill_control(out, &controls[i]);
                return MMSYSERR_NOERROR;
            }
        }
        return MIXERR_INVALCONTROL;
    default:
        return MMSYSERR_INVALFLAG;
    }
}

/* Checks a MIXERCONTROLDETAILS against its control; gives the control and the details. */
static int details(uintptr_t obj, const uint8_t *mcd, uint32_t flags, const control_t **control,
                   uint32_t *channels, uint32_t *items, uint32_t *cb, uint8_t **out)
{
    uint32_t size, id;
    int rc;

    if (!mcd)
        return MMSYSERR_INVALPARAM;
    memcpy(&size, mcd, 4);
    memcpy(&id, mcd + 4, 4);
    memcpy(channels, mcd + 8, 4);
    memcpy(items, mcd + 12, 4);
    memcpy(cb, mcd + 20, 4);
    memcpy(out, mcd + 24, sizeof *out);
    if (size < MCD_SIZE)
        return MMSYSERR_INVALPARAM;
    rc = get_device(obj, flags & (MIXER_OBJECTF_HANDLE | MIXER_OBJECTF_TYPEMASK));
    if (rc)
        return rc;
    *control = find_control(id);
    if (!*control)
        return MIXERR_INVALCONTROL;
    if (*channels == 0 || *channels > 2 || !*out)
        return MMSYSERR_INVALPARAM;
    if ((*control)->flags & MIXERCONTROL_CONTROLF_MULTIPLE ? *items != (*control)->items : *items != 0)
        return MMSYSERR_INVALPARAM;
    if (*items == 0)
        *items = 1;
    return MMSYSERR_NOERROR;
}

static uint32_t *value_of(const control_t *c)
{
    return c->type == CT_VOLUME ? &volume : &mute;
}

uint32_t mixerGetControlDetails(uintptr_t obj, uint8_t *mcd, uint32_t flags)
{
    const control_t *c;
    uint32_t channels, items, cb, ch, i, v;
    uint8_t *out;
    int rc = details(obj, mcd, flags, &c, &channels, &items, &cb, &out);

    if (rc)
        return rc;
    pthread_mutex_lock(&lock);
    load_state();
    for (ch = 0; ch < channels; ch++) {
        for (i = 0; i < items; i++) {
            uint8_t *at = out + (size_t)cb * (ch * items + i);
            if ((flags & 0xF) == 1) { /* LISTTEXT */
                MIXERCONTROLDETAILS_LISTTEXT t;
                const line_t *src = &lines[2 + i];
                if (c->type != CT_MUX || cb < sizeof t) {
                    pthread_mutex_unlock(&lock);
                    return MMSYSERR_INVALPARAM;
                }
                memset(&t, 0, sizeof t);
                t.dwParam1 = line_id(src);
                t.dwParam2 = src->component;
                snprintf(t.szName, sizeof t.szName, "%s", src->name);
                memcpy(at, &t, sizeof t);
            } else if ((flags & 0xF) == 0) { /* VALUE */
                if (cb < 4) {
                    pthread_mutex_unlock(&lock);
                    return MMSYSERR_INVALPARAM;
                }
                v = c->type == CT_MUX ? i == selected : *value_of(c);
                memcpy(at, &v, 4);
            } else {
                pthread_mutex_unlock(&lock);
                return MMSYSERR_INVALFLAG;
            }
        }
    }
    pthread_mutex_unlock(&lock);
    return MMSYSERR_NOERROR;
}

uint32_t mixerSetControlDetails(uintptr_t obj, uint8_t *mcd, uint32_t flags)
{
    const control_t *c;
    uint32_t channels, items, cb, i, v, chosen = ~0u, set = 0;
    uint8_t *in;
    int rc = details(obj, mcd, flags, &c, &channels, &items, &cb, &in);

    if (rc)
        return rc;
    if ((flags & 0xF) == 1) /* CUSTOM: only for custom controls */
        return MMSYSERR_NOTSUPPORTED;
    if ((flags & 0xF) != 0)
        return MMSYSERR_INVALFLAG;
    if (cb < 4)
        return MMSYSERR_INVALPARAM;
    pthread_mutex_lock(&lock);
    load_state();
    if (c->type == CT_MUX) {
        /* A MUX records from exactly one source. */
        for (i = 0; i < items; i++) {
            memcpy(&v, in + (size_t)cb * i, 4);
            if (v) {
                chosen = i;
                set++;
            }
        }
        if (set != 1) {
            pthread_mutex_unlock(&lock);
            return MIXERR_INVALVALUE;
        }
        selected = chosen;
    } else {
        memcpy(&v, in, 4);
        if (v > c->maximum) {
            pthread_mutex_unlock(&lock);
            return MIXERR_INVALVALUE;
        }
        *value_of(c) = v;
    }
    save_state();
    pthread_mutex_unlock(&lock);
    return MMSYSERR_NOERROR;
}
