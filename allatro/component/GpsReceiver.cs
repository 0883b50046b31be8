/*
 * Reads NMEA lines from a serial port on worker threads and turns GPRMC sentences into a latitude,
 * longitude and speed reading. Callers set port and callBackFunc, call init to detect the
 * Bluetooth stack, then call open, which powers up the Microsoft stack's radio and opens the port
 * on a new thread, and then start, which runs the read loop on another thread. Both threads report
 * progress through the callback with a GR_CALLBACKTYPE value. The loop writes gpsLastReading,
 * which the data property returns. stop ends the loop by clearing its flag and aborting the
 * thread, and close calls stop and then closes the port.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.ComponentModel;
using System.Globalization;

namespace allatro.component
{
    public class GpsReceiver : System.ComponentModel.Component
    {
        /// <summary>
        /// Index of the speed-over-ground field after a GPRMC line is split on commas, where index
        /// 0 holds the "$GPRMC" tag; a sentence needs more than this many fields to be parsed.
        /// </summary>
        private const int NMEA_RMC_SPEED = 7;

        private char[] commaSeperator = new char[] { ',' };

        private System.ComponentModel.IContainer components;

        private System.Threading.Thread gpsReaderThread;
        /// <summary>
        /// Set when the read loop begins, and cleared by stop or by a failed read; the loop keeps
        /// running only while it stays true.
        /// </summary>
        private bool _gpsThreadRunning;

        /// <summary>
        /// gpsStartReading takes the first parsed fix, captured while gpsSampleCount is still zero.
        /// </summary>
        private GpsReading gpsStartReading;
        private GpsReading gpsLastReading;

        private System.IO.Ports.SerialPort _port;

        /// <summary>
        /// Counts parsed fixes and is never reset, so calling start again after stop does not
        /// capture a new start reading.
        /// </summary>
        private long gpsSampleCount;

        private bool _isPortOpen;
        private GpsReceiverCallBack _callBackFunc;
        /// <summary>
        /// Filled in by init; until init runs it holds the enum's default value.
        /// </summary>
        private BT_STACK_TYPE _btType;

        //for bt types
        [DllImport("BthUtil.dll")]
        static extern int BthSetMode(BthRadioMode dwMode);
        [DllImport("BthUtil.dll")]
        static extern int BthGetMode(ref BthRadioMode dwMode);



        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing && components != null )
                components.Dispose();
            base.Dispose( disposing );
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
        #region Constructors
        /// <summary>
        /// constructor
        /// </summary>
        public GpsReceiver()
        {
            InitializeComponent();
        }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="container"></param>
        public GpsReceiver(IContainer container)
        {
            ///
            /// Required for Windows.Forms Class Composition Designer support
            ///
            container.Add(this);

            InitializeComponent();

        }
        #endregion
        public void init()
        {
            // init should run before open so that turnOnBT knows whether to skip the radio calls.
            _btType = bluetoothType();
        }
        private void turnOnBT()
        {
            // The radio mode calls come from BthUtil.dll, so on a Widcomm stack the radio is left
            // as it is.
            if (_btType == BT_STACK_TYPE.Widcomm)
                return;
            BthRadioMode BtMode = BthRadioMode.Off;
            // The return values of both native calls are ignored; if the get leaves BtMode at Off,
            // a switch to On is still attempted.
            BthGetMode(ref BtMode);
            if (BtMode != BthRadioMode.On)
            {
                BthSetMode(BthRadioMode.On);
            }
        }
        public static BT_STACK_TYPE bluetoothType()
        {
            // The only test is whether the Widcomm API library exists under \Windows; in every
            // other case the result is Microsoft.
            if (System.IO.File.Exists(@"\Windows\wbtapiCE.dll"))
            {
                return BT_STACK_TYPE.Widcomm;
            }
            else
            {
                return BT_STACK_TYPE.Microsoft;
            }
        }
        public void open()
        {
            // This unlocked test only avoids starting a thread; openPort repeats it under the
            // lock.
            if (_isPortOpen)
                return;
            turnOnBT();
            // The open runs on a foreground thread, so open returns at once and the result arrives
            // later through END_OPEN and isPortOpen.
            gpsReaderThread = new Thread(new ThreadStart(openPort));
            gpsReaderThread.IsBackground = false;
            gpsReaderThread.Priority = ThreadPriority.Normal;
            gpsReaderThread.Start();
        }
        private void openPort()
        {
            // Both callBackFunc and port are used directly on this thread, so both must be set
            // before open is called.
            _callBackFunc(GR_CALLBACKTYPE.START_OPEN, null);

            // The flag is tested and set under one lock before the open attempt, so a second open
            // thread returns early. It is cleared again if the open or the first line read fails.
            lock (this)
            {
                if (_isPortOpen)
                {
                    _callBackFunc(GR_CALLBACKTYPE.END_OPEN, null);
                    return;
                }
                _isPortOpen = true;
            }
            try
            {
                _port.Open();
                // Reading one whole line confirms that the device is sending data; ReadLine blocks
                // until a newline arrives or the port's read timeout expires.
                _port.ReadLine();
            }
            catch
            {
                try
                {
                    _port.Close();
                }
                catch
                {
                }
                _isPortOpen = false;
            }

            // END_OPEN is sent on success and on failure alike; callers tell the two apart by
            // reading isPortOpen.
            _callBackFunc(GR_CALLBACKTYPE.END_OPEN, null);
        }

        /// <summary>
        /// call this to close
        /// </summary>
        public void close()
        {
            if (_gpsThreadRunning)
                stop();
            try
            {
                // Errors from Close are swallowed so that the flag below is always cleared.
                _port.Close();
            }
            catch
            {
            }
            _isPortOpen = false;
        }

        /// <summary>
        /// start reading gps
        /// </summary>
        public void start()
        {
            // This returns silently if the open flag is not set, so no read thread starts.
            if (!_isPortOpen)
                return;
            gpsReaderThread = new System.Threading.Thread(new System.Threading.ThreadStart(gpsReadData));
            // A background thread, so the read loop does not keep the process alive at exit.
            gpsReaderThread.IsBackground = true;
            gpsReaderThread.Priority = System.Threading.ThreadPriority.Normal;
            gpsReaderThread.Start();
        }

        /// <summary>
        /// call to stop the reader when close too
        /// </summary>
        public void stop()
        {
            if (!_gpsThreadRunning)
                return;
            _gpsThreadRunning = false;
            try
            {
                // Abort also ends a ReadLine that is blocked waiting for data, which clearing the
                // flag alone cannot do.
                gpsReaderThread.Abort();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs on the thread created by start. Every line that is not GPRMC is read and dropped.
        /// </summary>
        public void gpsReadData()
        {
            string str = "";
            string[] parts;

            float speed = 0;
            float lat = 0;
            float lon = 0;

            if (!_isPortOpen)
                return;

            _gpsThreadRunning = true;
            // Drops data buffered since the port opened, so the first sentence parsed is current.
            _port.DiscardInBuffer();

            // NaN latitude marks the reading as having no fix until a valid sentence is parsed.
            gpsLastReading.latitude = float.NaN;

            while (_gpsThreadRunning)
            {
                try
                {
                    str = _port.ReadLine();
                }
                catch
                {
                    // A read error or timeout ends the loop: continue returns to the while test,
                    // which now fails.
                    _gpsThreadRunning = false;
                    continue;
                }
                if (str.StartsWith("$GPRMC"))
                {
                    parts = str.Split(commaSeperator);
                    // Latitude and longitude need at least ddmm.m, which is 6 characters, speed
                    // must be non-empty, and the status must be A: a receiver without a fix sends
                    // V with its last position.
                    if (parts.Length <= NMEA_RMC_SPEED || parts[2] != "A" || parts[NMEA_RMC_SPEED].Length == 0 || parts[3].Length < 6 || parts[5].Length < 6)
                    {
                        // This rejection passes null to the callback, while a parse failure below
                        // passes the raw line.
                        _callBackFunc(GR_CALLBACKTYPE.FORMAT_ERROR, null);
                        continue;
                    }
                    else
                    {
                        try
                        {
                            speed = float.Parse(parts[NMEA_RMC_SPEED], CultureInfo.InvariantCulture);
                            // A field with no dot, or with fewer than two digits before it, makes
                            // Substring throw, and the catch reports FORMAT_ERROR.
                            int pos = parts[3].IndexOf('.');
                            // NMEA uses (d)ddmm.mmmm. The two digits before the dot start the
                            // minutes. For example 4807.038 is 48 + 7.038/60 = 48.1173. South
                            // and west are negative.
                            lat = int.Parse(parts[3].Substring(0, pos - 2), CultureInfo.InvariantCulture) + float.Parse(parts[3].Substring(pos - 2), CultureInfo.InvariantCulture) / 60;
                            if (parts[4] == "S")
                                lat = -lat;

                            pos = parts[5].IndexOf('.');
                            // Longitude has three degree digits, but only the two before the dot
                            // are minutes, so the same split works: 01131.000 is 11 + 31/60 =
                            // 11.5167.
                            lon = int.Parse(parts[5].Substring(0, pos - 2), CultureInfo.InvariantCulture) + float.Parse(parts[5].Substring(pos - 2), CultureInfo.InvariantCulture) / 60;
                            if (parts[6] == "W")
                                lon = -lon;
                        }
                        catch
                        {
                            _callBackFunc(GR_CALLBACKTYPE.FORMAT_ERROR, str);
                            continue;
                        }

                        gpsLastReading.latitude = lat;
                        gpsLastReading.longitude = lon;
                        // RMC speed is in knots and is stored after conversion with
                        // CONSTANT.KNOT_TO_MS.
                        gpsLastReading.speed = speed * CONSTANT.KNOT_TO_MS;

                        if (gpsSampleCount == 0)
                        {
                            gpsStartReading.latitude = lat;
                            gpsStartReading.longitude = lon;
                            gpsStartReading.speed = speed * CONSTANT.KNOT_TO_MS;
                        }
                        gpsSampleCount++;

                        // DATA_UPDATE carries no payload; the callback reads the new values
                        // through data.
                        _callBackFunc(GR_CALLBACKTYPE.DATA_UPDATE, null);
                    }
                }
            }

        }
        /// <summary>
        /// method to compute distance between 2 positions
        /// lat and long need to be in degrees
        /// </summary>
        /// <param name="reading1"></param>
        /// <param name="lat2"></param>
        /// <param name="lon2"></param>
        /// <returns>meters</returns>
        private float gpsComputeDistance(GpsReading reading1, float lat2, float lon2)
        {
            // Flat-earth approximation: 69.1 miles per degree of latitude, and 57.3 turns degrees
            // into radians for the cosine, which shrinks longitude degrees at the latitude of
            // reading1. For example, 0.01 degree of latitude gives 0.691 miles.
            float deltaLat = 69.1f * (lat2 - reading1.latitude);
            float deltaLon = (float)(69.1f * (lon2 - reading1.longitude) * Math.Cos(reading1.latitude / 57.3f));

            return (float)(CONSTANT.MILE_TO_METER * Math.Sqrt(deltaLat * deltaLat + deltaLon * deltaLon));
        }
        #region Properties
        /// <summary>
        /// Write-only, and read by both worker threads without a null check.
        /// </summary>
        public GpsReceiverCallBack callBackFunc
        {
            set
            {
                _callBackFunc = value;
            }
        }

        public System.IO.Ports.SerialPort port
        {
            set
            {
                _port = value;
            }
        }
        public GpsReading data
        {
            get
            {
                // From the start of a read loop until its first valid fix, latitude here is NaN.
                return gpsLastReading;
            }
        }
        public bool isPortOpen
        {
            get
            {
                return _isPortOpen;
            }
        }
        public bool gpsThreadRunning
        {
            get
            {
                return _gpsThreadRunning;
            }
        }
        public BT_STACK_TYPE btType
        {
            get
            {
                return _btType;
            }
        }
        #endregion
    }

}
