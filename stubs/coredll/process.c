/*
 * Stand-in for CreateProcess and CloseHandle of coredll.dll (Windows CE), inside the coredll stand-in.
 * The program starts the device's browser with it (PInvoke.invokeBrowser): the image name is a
 * bare program name ("iexplore.exe"), found here on PATH, and the command line is handed to it
 * as its one argument, as Windows CE passes it without the program name. The process runs on
 * its own; a thread here reaps it when it ends. Returns 1 and fills the process information
 * (the handles are the process id), or 0 with errno set when the program cannot be started.
 */
#include <errno.h>
#include <pthread.h>
#include <spawn.h>
#include <stdint.h>
#include <sys/types.h>
#include <sys/wait.h>

extern char **environ;

/* PROCESS_INFORMATION, as the caller lays it out. */
struct process_info {
    void *process;
    void *thread;
    int process_id;
    int thread_id;
};

static void *reap(void *arg)
{
    waitpid((pid_t)(intptr_t)arg, NULL, 0);
    return NULL;
}

int CreateProcess(const char *image, const char *cmdline, void *process_attributes,
                  void *thread_attributes, int inherit_handles, int flags, void *environment,
                  const char *current_dir, void *startup_info, struct process_info *info)
{
    char *argv[] = { (char *)image, (char *)cmdline, NULL };
    pthread_t reaper;
    pid_t pid;
    int rc;

    if (image == NULL) {
        errno = EINVAL;
        return 0;
    }
    if (cmdline == NULL)
        argv[1] = NULL;
    rc = posix_spawnp(&pid, image, NULL, NULL, argv, environ);
    if (rc != 0) {
        errno = rc;
        return 0;
    }
    if (pthread_create(&reaper, NULL, reap, (void *)(intptr_t)pid) == 0)
        pthread_detach(reaper);
    if (info != NULL) {
        info->process = (void *)(intptr_t)pid;
        info->thread = (void *)(intptr_t)pid;
        info->process_id = pid;
        info->thread_id = pid;
    }
    return 1;
}

/*
 * CloseHandle: the handles this stand-in gives out (process ids, the card's fixed handle) hold
 * nothing that needs freeing, so closing one succeeds.
 */
int CloseHandle(void *handle)
{
    return 1;
}
