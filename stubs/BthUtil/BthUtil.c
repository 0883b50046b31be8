/*
 * Stand-in for BthUtil.dll, the Windows Mobile Bluetooth utility library (not to be had here).
 * Built as libBthUtil.so. The radio mode (0 off, 1 on, 2 discoverable) is kept in memory.
 */
static int radio_mode;

int BthGetMode(int *mode)
{
    *mode = radio_mode;
    return 0;
}

int BthSetMode(int mode)
{
    radio_mode = mode;
    return 0;
}
