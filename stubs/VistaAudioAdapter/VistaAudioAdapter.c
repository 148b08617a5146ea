/*
 * Stand-in for VistaAudioAdapter, the native alarm player that 001's AudioAdapter imports, built as
 * libVistaAudioAdapter.so. It plays no sound: each call writes one line saying what the alarm does,
 * to the file that VISTAAUDIO_LOG names, else to standard output, so the alarm's state can be seen.
 * AlarmInit answers E_FILE_NOT_FOUND when the wave file does not exist; the alarm then sounds the
 * tone.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <unistd.h>

#define S_OK 0u
#define E_FILE_NOT_FOUND 0x80070002u

static char wave[4096]; /* the wave file that AlarmInit found, or "" for the tone */

static void say(const char *what)
{
    const char *log = getenv("VISTAAUDIO_LOG");
    FILE *out = log && *log ? fopen(log, "a") : stdout;
    if (!out) return;
    if (wave[0])
        fprintf(out, "VistaAudioAdapter: %s (wave file %s)\n", what, wave);
    else
        fprintf(out, "VistaAudioAdapter: %s (tone)\n", what);
    if (out == stdout) fflush(out);
    else fclose(out);
}

/* The wave file's name comes as a BSTR: UTF-16 code units, with the byte count before them. */
uint32_t AlarmInit(const uint16_t *bstrWaveFile)
{
    char name[sizeof wave];
    size_t n = 0;
    uint32_t units = bstrWaveFile ? ((const uint32_t *)bstrWaveFile)[-1] / 2 : 0;
    for (uint32_t i = 0; i < units && n + 4 < sizeof name; i++) {
        uint32_t c = bstrWaveFile[i];
        if (c < 0x80) {
            name[n++] = (char)c;
        } else if (c < 0x800) {
            name[n++] = (char)(0xC0 | c >> 6);
            name[n++] = (char)(0x80 | (c & 0x3F));
        } else {
            name[n++] = (char)(0xE0 | c >> 12);
            name[n++] = (char)(0x80 | (c >> 6 & 0x3F));
            name[n++] = (char)(0x80 | (c & 0x3F));
        }
    }
    name[n] = 0;
    if (n == 0 || access(name, R_OK) != 0) {
        wave[0] = 0;
        say("init failed, wave file not found");
        return E_FILE_NOT_FOUND;
    }
    snprintf(wave, sizeof wave, "%s", name);
    say("initialized");
    return S_OK;
}

uint32_t AlarmOn(void)
{
    say("alarm ON");
    return S_OK;
}

uint32_t AlarmOff(void)
{
    say("alarm OFF");
    return S_OK;
}

uint32_t AlarmClose(void)
{
    say("closed");
    return S_OK;
}
