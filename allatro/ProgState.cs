namespace allatro
{
    enum AsyncActionEnum
    {
        SHOW_WAITBOX,
        DISMISS_WAITBOX,
        SHOW_MSGBOX,
        DISMISS_MSGBOX,
        WAIT_CURSOR,
        NORMAL_CURSOR,
        GPS_COLOR,
        GPS_DATA,
        ENABLE_GPS_BT,
    }

    /// <summary>
    /// Invoked on the UI thread by the worker threads: the GPS indicator colour and the queued
    /// user-interface actions.
    /// </summary>
    delegate void updateDelegate(System.Drawing.Color color);
    delegate void newUpdateDelegate(AsyncActionEnum action);

    enum VIEW
    {
        MAIN,
        SUMMARY,
        TABLE,
        BAR_GRAPH
    }

    enum STATE
    {
        SAMPLING,
        READY,
        PREPARE,
        STOPPED
    }

    public enum MODE
    {
        NONE,
        CONT,
        BRAKE,
        ACCE_AUTO_START,
        ACCE_COUNTDOWN_START,
        INCLINOMETER,
        CALIBRATION
    }

    enum ReasonForStopping
    {
        NONE,
        TIME_LIMIT_REACHED,
        DISTANCE_LIMIT_REACHED,
    }

    public enum DataStatus
    {
        NO_DATA,
        NOT_SAVED,
        SAVED,
        DIRTY,
        LOADED,
    }

    enum CURVE_TYPE
    {
        NONE, 
        TIME,
        G1,
	    SPEED,
	    DISTANCE,
	    G2,
    }

    /// <summary>
    /// Flags shared between threads. displayTimer_Tick clears afterGPSOpen, startAfterSave and
    /// justStopped before acting on them; readData clears justStarted and gpsReadData gpsJustStart.
    /// </summary>
    static class ProgState
    {
        /// <summary>
        /// Set when a run begins or is restarted. On the next SAMPLING pass, readData clears it and
        /// resets the sample count and start time.
        /// </summary>
        internal static bool justStarted;
        internal static bool justStopped;
        internal static bool gpsJustStart;
        internal static bool afterGPSOpen;
        internal static bool startAfterSave;

        internal static bool gpsOpen;
        
        readonly static string progStateLabel = "HandheldPerformance:ProgState";
        readonly static string progStateSep = ":";
        readonly static string progStateDeli = ";";

        readonly static string progStateBrakeLabel = "HandheldPerformance:ProgState:Brake";
       
        /// <summary>
        /// Always returns false, whatever file name is passed.
        /// </summary>
        internal static bool loadProgState(string saveDataFileName)
        {
            return false;
        }
    }
}
