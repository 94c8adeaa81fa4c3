/*
 * Stand-in for PlaySoundW of Windows' winmm.dll, built as libwinmm.so so that Mono resolves
 * [DllImport("winmm.dll")] to it. Not Windows code. This machine has no sound device, so a sound
 * is played notionally: the WAV file's RIFF header is checked and a playback of the data's length
 * is kept (repeated with SND_LOOP until stopped). A NULL sound stops it. Only SND_FILENAME sounds
 * are known; anything else, and a missing or non-WAV file, gives FALSE.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <pthread.h>
#include <time.h>
#include <unistd.h>

#include "../utf16.h"

#define SND_ASYNC 0x0001
#define SND_LOOP 0x0008
#define SND_FILENAME 0x00020000

static pthread_mutex_t g_mx = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t g_cv = PTHREAD_COND_INITIALIZER;
static unsigned g_generation;   /* a new sound or a stop ends the playback of older generations */

static uint32_t le32(const unsigned char *p) { return p[0] | p[1] << 8 | p[2] << 16 | (uint32_t)p[3] << 24; }

/* the length in ms of a WAV file's data, or -1 when it isn't one */
static long wav_length(const char *path)
{
    FILE *f = fopen(path, "rb");
    if (!f) return -1;
    unsigned char h[12], c[8], fmt[16];
    long ms = -1;
    uint32_t byteRate = 0;
    if (fread(h, 1, 12, f) == 12 && !memcmp(h, "RIFF", 4) && !memcmp(h + 8, "WAVE", 4)) {
        while (fread(c, 1, 8, f) == 8) {
            uint32_t size = le32(c + 4);
            if (!memcmp(c, "fmt ", 4) && size >= 16 && fread(fmt, 1, 16, f) == 16) {
                byteRate = le32(fmt + 8);
                fseek(f, (long)(size - 16 + (size & 1)), SEEK_CUR);
            } else if (!memcmp(c, "data", 4)) {
                if (byteRate) ms = (long)((uint64_t)size * 1000 / byteRate);
                break;
            } else {
                fseek(f, (long)(size + (size & 1)), SEEK_CUR);
            }
        }
    }
    fclose(f);
    return ms;
}

/* plays one notional sound until its length is over, it is stopped, or (looping) forever */
static void play(unsigned generation, long ms, int loop)
{
    pthread_mutex_lock(&g_mx);
    do {
        struct timespec until;
        clock_gettime(CLOCK_REALTIME, &until);
        until.tv_sec += ms / 1000;
        until.tv_nsec += (ms % 1000) * 1000000L;
        if (until.tv_nsec >= 1000000000L) { until.tv_sec++; until.tv_nsec -= 1000000000L; }
        while (g_generation == generation && pthread_cond_timedwait(&g_cv, &g_mx, &until) == 0)
            ;
    } while (loop && g_generation == generation);
    pthread_mutex_unlock(&g_mx);
}

typedef struct { unsigned generation; long ms; int loop; } job_t;

static void *play_thread(void *arg)
{
    job_t *job = arg;
    play(job->generation, job->ms, job->loop);
    free(job);
    return NULL;
}

int PlaySoundW(const uint16_t *sound, void *hmod, uint32_t flags)
{
    (void)hmod;
    pthread_mutex_lock(&g_mx);
    unsigned generation = ++g_generation;   /* stops what plays */
    pthread_cond_broadcast(&g_cv);
    pthread_mutex_unlock(&g_mx);
    if (!sound) return 1;
    if (!(flags & SND_FILENAME)) return 0;

    char path[4096];
    w2u(sound, path, sizeof(path));
    long ms = wav_length(path);
    if (ms < 0) return 0;
    if (ms == 0) ms = 1;

    if (flags & SND_ASYNC) {
        job_t *job = malloc(sizeof(job_t));
        job->generation = generation;
        job->ms = ms;
        job->loop = (flags & SND_LOOP) != 0;
        pthread_t t;
        pthread_create(&t, NULL, play_thread, job);
        pthread_detach(t);
    } else {
        play(generation, ms, 0);
    }
    return 1;
}
