/*
 * Stand-in for the serial (Bluetooth) GPS receiver that the program reads through
 * System.IO.Ports.SerialPort as COM<n> (Setting.gpsPortName). Built as gpssim beside the exe.
 *
 *   gpssim COM7 track.txt
 *
 * Opens a pseudo-terminal and links its slave under the port name given (in the working
 * directory, where the program opens "COM7"). The track's first line is the start latitude and
 * longitude in decimal degrees; each further line is "seconds speed_knots heading_degrees", held
 * from its time on (at rest before the first). About once a second one $GPRMC sentence with its
 * checksum is written, the position integrated from the track since the start. A sentence that
 * nobody has read by the next one is dropped, as a receiver's sentences are lost while the port
 * is closed. SIGTERM or SIGINT removes the link and ends the program.
 */
#define _GNU_SOURCE
#include <errno.h>
#include <fcntl.h>
#include <math.h>
#include <signal.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/ioctl.h>
#include <sys/stat.h>
#include <sys/time.h>
#include <termios.h>
#include <time.h>
#include <unistd.h>

#define EARTH_RADIUS 6371000.0
#define KNOT 0.514444 /* m/s */

struct leg { double t, knots, heading; };

static struct leg *legs;
static int nlegs;
static volatile sig_atomic_t stop;

static void on_signal(int sig) { (void)sig; stop = 1; }

/* Moves the position from time t0 to t1 (seconds of the track), leg by leg. */
static void advance(double *lat, double *lon, double t0, double t1)
{
    for (int i = 0; i < nlegs; i++) {
        double from = legs[i].t > t0 ? legs[i].t : t0;
        double to = i + 1 < nlegs && legs[i + 1].t < t1 ? legs[i + 1].t : t1;
        if (to <= from)
            continue;
        double d = legs[i].knots * KNOT * (to - from), h = legs[i].heading * M_PI / 180;
        *lat += d * cos(h) / EARTH_RADIUS * 180 / M_PI;
        *lon += d * sin(h) / (EARTH_RADIUS * cos(*lat * M_PI / 180)) * 180 / M_PI;
    }
}

/* The leg in force at time t, or NULL at rest before the first. */
static struct leg *leg_at(double t)
{
    struct leg *l = NULL;
    for (int i = 0; i < nlegs && legs[i].t <= t; i++)
        l = &legs[i];
    return l;
}

/* ddmm.mmmm (latitude) or dddmm.mmmm (longitude) and its hemisphere letter. */
static void nmea_angle(char *out, double deg, int lon)
{
    double a = fabs(deg);
    int d = (int)a;
    double m = (a - d) * 60;
    if (m >= 59.99995) { d++; m = 0; }
    sprintf(out, lon ? "%03d%07.4f,%c" : "%02d%07.4f,%c", d, m,
            lon ? (deg < 0 ? 'W' : 'E') : (deg < 0 ? 'S' : 'N'));
}

int main(int argc, char **argv)
{
    if (argc != 3) {
        fprintf(stderr, "usage: gpssim PORT TRACK\n");
        return 2;
    }
    FILE *f = fopen(argv[2], "r");
    double lat, lon;
    if (!f || fscanf(f, "%lf %lf", &lat, &lon) != 2) {
        fprintf(stderr, "gpssim: %s: first line must be: latitude longitude\n", argv[2]);
        return 2;
    }
    struct leg l;
    while (fscanf(f, "%lf %lf %lf", &l.t, &l.knots, &l.heading) == 3) {
        legs = realloc(legs, (nlegs + 1) * sizeof *legs);
        legs[nlegs++] = l;
    }
    fclose(f);

    int master = posix_openpt(O_RDWR | O_NOCTTY);
    if (master < 0 || grantpt(master) || unlockpt(master)) {
        perror("gpssim: pseudo-terminal");
        return 1;
    }
    char *slave_name = ptsname(master);
    /* The stand-in keeps the slave open too, so the line stays up while the program closes
       and reopens the port. Raw, as a serial line. */
    int slave = open(slave_name, O_RDWR | O_NOCTTY);
    struct termios tio;
    tcgetattr(slave, &tio);
    cfmakeraw(&tio);
    tcsetattr(slave, TCSANOW, &tio);
    fcntl(master, F_SETFL, O_NONBLOCK);

    struct stat st;
    if (lstat(argv[1], &st) == 0 && S_ISLNK(st.st_mode))
        unlink(argv[1]);
    if (symlink(slave_name, argv[1])) {
        perror("gpssim: link");
        return 1;
    }
    struct sigaction sa;
    memset(&sa, 0, sizeof sa);
    sa.sa_handler = on_signal;
    sigaction(SIGTERM, &sa, NULL);
    sigaction(SIGINT, &sa, NULL);
    sigaction(SIGHUP, &sa, NULL);
    signal(SIGPIPE, SIG_IGN);

    struct timespec start, next;
    clock_gettime(CLOCK_MONOTONIC, &start);
    char sentence[128], la[32], lo[32], discard[256];
    for (long n = 0; !stop; n++) {
        next = start;
        next.tv_sec += n;
        while (!stop && clock_nanosleep(CLOCK_MONOTONIC, TIMER_ABSTIME, &next, NULL) == EINTR)
            ;
        if (stop)
            break;
        if (n > 0)
            advance(&lat, &lon, n - 1, n);
        struct leg *now = leg_at(n);

        struct timeval tv;
        gettimeofday(&tv, NULL);
        struct tm utc;
        gmtime_r(&tv.tv_sec, &utc);
        nmea_angle(la, lat, 0);
        nmea_angle(lo, lon, 1);
        int len = sprintf(sentence, "$GPRMC,%02d%02d%02d.%02d,A,%s,%s,%.1f,%.1f,%02d%02d%02d,,,A",
                          utc.tm_hour, utc.tm_min, utc.tm_sec, (int)(tv.tv_usec / 10000), la, lo,
                          now ? now->knots : 0.0, now ? fmod(now->heading + 360, 360) : 0.0,
                          utc.tm_mday, utc.tm_mon + 1, utc.tm_year % 100);
        unsigned char sum = 0;
        for (int i = 1; i < len; i++)
            sum ^= (unsigned char)sentence[i];
        len += sprintf(sentence + len, "*%02X\r\n", sum);

        int unread = 0;
        if (ioctl(slave, FIONREAD, &unread) == 0 && unread > 0)
            tcflush(slave, TCIFLUSH);
        while (read(master, discard, sizeof discard) > 0)
            ; /* whatever the program sends is ignored */
        if (write(master, sentence, len) < 0 && errno != EAGAIN)
            break;
    }
    unlink(argv[1]);
    return 0;
}
