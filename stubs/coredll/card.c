/*
 * Stand-in for the accelerometer card "DAD1:" (a device, not to be had here), inside the
 * coredll stand-in.
 *
 * CreateFile("DAD1:") makes a FIFO named "DAD1:" in the working directory and a writer thread
 * that streams samples into it for the program's FileStream: 3 channels, 2 bytes each, low byte
 * first, 12-bit offset binary (2048 = 0 g). The writer keeps one sample waiting, so sample n is
 * the n-th one the program reads and stands for time n / 100 s.
 *
 * Environment:
 *   HP_CARD_PROFILE  file of lines "seconds g0 g1 g2" (card channels, in g), each held from its
 *                    time on. The file is read again when it changes, and its time restarts
 *                    then. Without it the card is at rest: "0 0 1 0" (channel 1 vertical).
 *   HP_CARD_NAME     the name the card reports (default "3-Axis Accelerometer 1.5/2/4/6g v1.0").
 *   HP_CARD_ABSENT   when set, there is no card: CreateFile fails.
 * The card EEPROM (256 bytes, 0xFF when blank) is kept in the file "DAD1_eeprom" beside the FIFO.
 */
#include <errno.h>
#include <fcntl.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/ioctl.h>
#include <sys/stat.h>
#include <unistd.h>

#define CARD_HANDLE ((void *)0x0DAD1)
#define INVALID_HANDLE ((void *)-1)
#define FIFO_NAME "DAD1:"
#define EEPROM_FILE "DAD1_eeprom"
#define CHANNELS 3
#define MAX_STEPS 4096

#define IOCTL_GET_NAME 0x0
#define IOCTL_GET_EEPROM 0x7
#define IOCTL_SET_AD_BYTE 0xA
#define IOCTL_SET_GAIN_1 0xB
#define IOCTL_SET_GAIN_2 0xC
#define IOCTL_SET_CHANNEL_COUNT 0xD
#define IOCTL_SET_VALUE 0xE
#define IOCTL_SET_EEPROM 0xF

struct step { double t; double g[CHANNELS]; };

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static int started;
static int fifo_fd = -1;
static unsigned char eeprom[256];
static const double ranges[] = { 1.5, 2.0, 4.0, 6.0 };
static volatile int range_index;

/* The card at rest: channel 1 vertical. */
static const struct step rest = { 0, { 0, 1, 0 } };
static struct step steps[MAX_STEPS];
static int step_count;
static struct timespec profile_mtime;

/* Reads the profile again when its file changed; returns 1 when it did. */
static int load_profile(void)
{
    const char *path = getenv("HP_CARD_PROFILE");
    struct stat st;
    FILE *f;
    char line[256];

    if (path == NULL || stat(path, &st) != 0) {
        /* No file: at rest, marked by a zero file time. */
        if (step_count == 1 && profile_mtime.tv_sec == 0 && profile_mtime.tv_nsec == 0)
            return 0;
        step_count = 1;
        steps[0] = rest;
        profile_mtime.tv_sec = profile_mtime.tv_nsec = 0;
        return 1;
    }
    if (st.st_mtim.tv_sec == profile_mtime.tv_sec && st.st_mtim.tv_nsec == profile_mtime.tv_nsec)
        return 0;
    f = fopen(path, "r");
    if (f == NULL)
        return 0;
    profile_mtime = st.st_mtim;
    step_count = 0;
    while (fgets(line, sizeof line, f) != NULL && step_count < MAX_STEPS) {
        struct step s;
        if (line[0] == '#')
            continue;
        if (sscanf(line, "%lf %lf %lf %lf", &s.t, &s.g[0], &s.g[1], &s.g[2]) == 4)
            steps[step_count++] = s;
    }
    fclose(f);
    return 1;
}

static int to_code(double g)
{
    /* Full scale of the chosen range spans 1.2 V of the 3.3 V reference, as the program's
       sensitivity 1.2 / range / 3.3 says; 4096 codes span the reference. */
    double counts_per_g = 4096.0 * 1.2 / (ranges[range_index] * 3.3);
    double code = 2048.0 + g * counts_per_g;
    code = code < 0 ? 0 : code > 4095 ? 4095 : code;
    return (int)(code + 0.5);
}

static void *writer(void *arg)
{
    long n = 0;
    int k = 0;
    for (;;) {
        int pending = 0;
        unsigned char buf[2 * CHANNELS];
        double t;
        int c;

        if (ioctl(fifo_fd, FIONREAD, &pending) == 0 && pending >= (int)sizeof buf) {
            usleep(100);
            continue;
        }
        if (load_profile()) {
            n = 0;
            k = 0;
        }
        t = n / 100.0;
        while (k + 1 < step_count && steps[k + 1].t <= t)
            k++;
        for (c = 0; c < CHANNELS; c++) {
            int code = to_code(step_count > 0 && steps[k].t <= t ? steps[k].g[c] : rest.g[c]);
            buf[2 * c] = code & 0xFF;
            buf[2 * c + 1] = (code >> 8) & 0xFF;
        }
        if (write(fifo_fd, buf, sizeof buf) != (ssize_t)sizeof buf && errno != EINTR)
            usleep(1000);
        n++;
    }
    return arg;
}

static void load_eeprom(void)
{
    FILE *f = fopen(EEPROM_FILE, "rb");
    memset(eeprom, 0xFF, sizeof eeprom);
    if (f != NULL) {
        if (fread(eeprom, 1, sizeof eeprom, f) == 0)
            memset(eeprom, 0xFF, sizeof eeprom);
        fclose(f);
    }
}

static int save_eeprom(void)
{
    FILE *f = fopen(EEPROM_FILE, "wb");
    int ok;
    if (f == NULL)
        return 0;
    ok = fwrite(eeprom, 1, sizeof eeprom, f) == sizeof eeprom;
    return fclose(f) == 0 && ok;
}

static int start_card(void)
{
    struct stat st;
    pthread_t thread;

    if (lstat(FIFO_NAME, &st) == 0 && !S_ISFIFO(st.st_mode))
        unlink(FIFO_NAME);
    if (mkfifo(FIFO_NAME, 0666) != 0 && errno != EEXIST)
        return 0;
    /* Held open for reading too, so the FIFO neither blocks on open nor breaks when the
       program closes and opens it again. */
    fifo_fd = open(FIFO_NAME, O_RDWR);
    if (fifo_fd < 0)
        return 0;
    load_eeprom();
    load_profile();
    if (pthread_create(&thread, NULL, writer, NULL) != 0)
        return 0;
    pthread_detach(thread);
    return 1;
}

void *CreateFile(const char *name, int access, int share, void *security, int disposition,
                 int flags, void *templ)
{
    void *handle = INVALID_HANDLE;
    if (name == NULL || strcmp(name, FIFO_NAME) != 0 || getenv("HP_CARD_ABSENT") != NULL)
        return INVALID_HANDLE;
    pthread_mutex_lock(&lock);
    if (started || (started = start_card()))
        handle = CARD_HANDLE;
    pthread_mutex_unlock(&lock);
    return handle;
}

int DeviceIoControl(void *device, int code, unsigned char *in, int in_size, unsigned char *out,
                    int out_size, int *returned, void *overlapped)
{
    int ok = 1;
    if (returned != NULL)
        *returned = 0;
    if (device != CARD_HANDLE)
        return 0;
    pthread_mutex_lock(&lock);
    switch (code) {
    case IOCTL_GET_NAME: {
        const char *name = getenv("HP_CARD_NAME");
        int len;
        if (name == NULL)
            name = "3-Axis Accelerometer 1.5/2/4/6g v1.0";
        len = (int)strlen(name);
        len = len < out_size ? len : out_size;
        memcpy(out, name, len);
        if (returned != NULL)
            *returned = len;
        break;
    }
    case IOCTL_GET_EEPROM:
        ok = in_size >= 1 && out_size >= 1;
        if (ok) {
            out[0] = eeprom[in[0]];
            if (returned != NULL)
                *returned = 1;
        }
        break;
    case IOCTL_SET_EEPROM:
        ok = in_size >= 2;
        if (ok) {
            eeprom[in[0]] = in[1];
            ok = save_eeprom();
        }
        break;
    case IOCTL_SET_VALUE:
        /* Byte 3 selects the measuring range (index into 1.5/2/4/6 g). */
        ok = in_size >= 4 && in[3] < sizeof ranges / sizeof ranges[0];
        if (ok)
            range_index = in[3];
        break;
    case IOCTL_SET_AD_BYTE:
    case IOCTL_SET_GAIN_1:
    case IOCTL_SET_GAIN_2:
    case IOCTL_SET_CHANNEL_COUNT:
        break;
    default:
        ok = 0;
    }
    pthread_mutex_unlock(&lock);
    return ok;
}
