using allatro.component;

namespace allatro
{
    /// <summary>
    /// The program's two signals, played one at a time from the \Windows folder through
    /// Utility.playSoundSingleton: a beep when a step begins (zeroing done, countdown, trigger,
    /// clear) and a notification when sampling stops.
    /// </summary>
    class PlaySoundClass
    {
        const string beepSound = "beep.wav";
        const string notifySound = "notify.wav";

        public void playBeep()
        {
            Utility.playSoundSingleton(beepSound);
        }

        public void playNotify()
        {
            Utility.playSoundSingleton(notifySound);
        }
    }
}
