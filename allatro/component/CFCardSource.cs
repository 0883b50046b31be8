/*
 * Reads multi-channel samples from a data-acquisition card through a device named "DAD1:", using a
 * coredll CreateFile/DeviceIoControl handle for control and a separate FileStream for sample data.
 * init_card opens the handle, asks the driver for the card name and matches it against the table
 * built by init_cardset, falling back to a two-channel simulator entry. It then opens the stream,
 * sizes the per-channel buffers, sends card-specific setup commands and loads calibration
 * coefficients from EEPROM. readData turns each frame into values through a per-model conversion,
 * sign adjustment, inverse calibration, a moving average and an optional scalar Kalman filter.
 * Almost all state is static, so every instance shares one device, one card and one filter
 * history, and init_card must run before readData, the EEPROM methods or the mode setters.
 */
using System;
using System.Text;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace allatro.component
{
    /// <summary>
    /// Designer component wrapping the card; the instance members are only scratch values and
    /// CTL_BYTES, while the device state lives in static fields.
    /// </summary>
    public class CFCardSource : System.ComponentModel.Component
    {

        /// <summary>
        /// Control codes passed unchanged as dwIoControlCode to DeviceIoControl; each call below
        /// pairs a code with its own payload layout.
        /// </summary>
        public const int IOCTL_GET_NAME   =  0x00;
        public const int IOCTL_GET_CHANNEL_COUNT  = 0x01;
        public const int IOCTL_GET_UPPER_LIMIT    = 0x02;
        public const int IOCTL_GET_LOWER_LIMIT    = 0x03;
        public const int IOCTL_GET_AD_BITS = 0x04;
        public const int IOCTL_GET_ID      = 0x05;
        public const int IOCTL_GET_BARO_WORD      = 0x06;
        public const int IOCTL_GET_EEPROM         = 0x07;
        public const int IOCTL_GET_POWER_COUNT    = 0x08;
        public const int IOCTL_SET_AD_BYTE        = 0x0A;
        public const int IOCTL_SET_GAIN_1         = 0x0B;
        public const int IOCTL_SET_CHANNEL_COUNT  = 0x0D;
        public const int IOCTL_SET_VALUE          = 0x0E;
        public const int IOCTL_SET_EEPROM         = 0x0F;
       
        /// <summary>
        /// Values for the share-mode and creation-disposition arguments of CreateFile.
        /// </summary>
        public const int FILE_SHARE_READ      = 1;
        public const int FILE_SHARE_WRITE     = 2;
        public const int CREATE_NEW           =1;
        public const int CREATE_ALWAYS        =2;
        public const int OPEN_EXISTING        =3;
        public const int OPEN_ALWAYS          =4;

        /// <summary>
        /// Convert a raw count to volts as count * 2.5 / 4096, so a count of 2048 gives 1.25 V.
        /// </summary>
        public const float VOLTAGE_REF = 2.5F;
        public const float RESOLUTION = 4096F;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// One A/D control byte per channel, sent with IOCTL_SET_AD_BYTE during init_card.
        /// </summary>
        private byte[] CTL_BYTES;

        /// <summary>
        /// Control handle: 0 before the first init_card, -1 after close or a failed open; init_card
        /// closes it first only when it is positive.
        /// </summary>
        private static IntPtr deviceDescriptor = (IntPtr)0;
        private static string _deviceName;
        /// <summary>
        /// Stream on the same device used for sample reads; init_card opens it only when the
        /// matched card is not the simulator.
        /// </summary>
        private static System.IO.Stream deviceStream;
        /// <summary>
        /// Set true at the start of init_card and cleared only when CreateFile fails, so it stays
        /// true after a fallback to the simulator.
        /// </summary>
        private static bool _ready = false;
        private static bool _applyKalmanFilter = true;
        private static bool _applyCalibration = true;
        private static int _movingAverageLength = 4;
        
        private static float km_Q = 0.00001F;
        private static float _kalmanR = 0.0005F;
        private static string _errMsg;

        /// <summary>
        /// _out is the single array readData fills and returns, so callers get the same array each
        /// time and it is overwritten by the next read.
        /// </summary>
        private static byte[] _readBuf;
        private static float[] _out;
        private static int _channelCount;
        /// <summary>
        /// smoothBuf is [window slot, channel]; adjustmentFactor holds per-channel sign
        /// multipliers, 1 except channels 0 and 2 of ACCE_3_V1.
        /// </summary>
        private static float[,] smoothBuf;
        private static float[] adjustmentFactor;
        
        /// <summary>
        /// Card chosen by init_card; the simulator is never in cardSet and is only reached as a
        /// fallback.
        /// </summary>
        private static CFCard _card;
        private static CFCard simulator;
        
        /// <summary>
        /// Counts readData frames across init_card calls and selects the moving-average slot;
        /// nothing resets it.
        /// </summary>
        private static long sampleCount=0;

        /// <summary>
        /// Per-channel mode flags, all true after init_card; setADCardMode turns them into control
        /// bits and readData uses _uniPolar for AD_V1.
        /// </summary>
        private static bool[] _singleEndded = null;
        private static bool[] _uniPolar=null;

        /// <summary>
        /// Bits cleared from a control byte for a differential or bipolar channel; clearing both
        /// from 0x98 gives 0x80.
        /// </summary>
        private byte SINGLE_ENDED = 0x10;
        private byte UNIPOLAR_MODE = 0x08;

        /// <summary>
        /// Per-channel scalar Kalman state: estimate and error variance, plus their predicted
        /// values and the gain; init_card starts each estimate at 0 and each variance at 1.
        /// </summary>
        private static float[] km_xHat;
        private static float[] km_xHatBar;
        private static float[] km_P;
        private static float[] km_PBar;
        private static float[] km_K;

        
        /// <summary>
        /// Calibration per channel: [i,0] is the scale A and [i,1] the offset B, read from EEPROM
        /// by loadCaliCoeff.
        /// </summary>
        public static float[,] coeff;

        /// <summary>
        /// Known cards, searched in order by init_card, so the first entry whose name matches wins.
        /// </summary>
        public static List<CFCard> cardSet = new List<CFCard>();

        /// <summary>
        /// Scratch values for readData, kept across calls only as leftovers.
        /// </summary>
        private float rawS, f;
        float sum;
        float avg;

        #region IMPORTS
        //// Get Library Functions from Windows
        [DllImport("coredll.dll", EntryPoint = "CreateFile", SetLastError = true)]
        public static extern IntPtr CreateFile(string lpFileName, int dwDesiredAccess, int dwShareMode, IntPtr lpSecurityAttributes, int dwCreationDisposition, int dwFlagsAndAttributes, IntPtr hTemplateFile);


        [DllImport("coredll.dll", EntryPoint = "DeviceIoControl", SetLastError = true)]
        static extern bool DeviceIoControl(IntPtr hDevice, int dwIoControlCode, 
            byte[] lpInBuffer, int nInBufferSize,byte[] lpOutBuffer,int nOutBufferSize,out int lpBytesReturned,IntPtr lpOverlapped);
        #endregion
       
        #region Component Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }
        #endregion


        /// <summary>
        /// Delegates to the container overload with no container.
        /// </summary>
        public CFCardSource()
            : this(null)
        {
        }

        public CFCardSource(System.ComponentModel.IContainer container)
        {
            InitializeComponent();
            
            if (container != null)
            {
                // Adding to the container makes the container dispose this component with it.
                container.Add(this);
            }

            // The length is static, so constructing any instance resets the shared window length
            // to 4.
            _movingAverageLength = 4;
        }

        /// <summary>
        /// Builds the simulator entry and appends the card table; the two A/D entries carry no
        /// sensitivity because readData converts those models without it.
        /// </summary>
        void init_cardset()
        {
            simulator = new CFCard();
            simulator.name = "Internal Signal Generator";
            simulator.model =  DEVICE_MODEL.SIMULATOR;
            simulator.channelCount = 2;
            simulator.unitNames = new string[] { "v", "v" };
            simulator.sensitivity = new float[] {1f,1f};
            simulator.yRange = 1.0F;
            simulator.maxSamplingRate = 100;

            CFCard aCard = new CFCard();
            aCard.name = "3-Axis Accelerometer 1.5/2/4/6g v1.0";
            aCard.model = DEVICE_MODEL.ACCE_3_V1;
            aCard.unitNames = new string[] {"g","g","g"};
            aCard.channelCount = 3;
            aCard.sensitivity = new float[] { 0.24242425F, 0.24242425F, 0.24242425F };
            aCard.yRange = 1.5F;
            aCard.maxSamplingRate = 60;
            // Indexed by setRange with range 0 to 3 to recompute the accelerometer sensitivities.
            aCard.meaRanges = new float[]{1.5F,2.0F,4.0F,6.0F};
            cardSet.Add(aCard);

            aCard = new CFCard();
            aCard.name = "2-Axis Accelerometer v1.1";
            aCard.model = DEVICE_MODEL.ACCE_2_V1;
            aCard.unitNames = new string[] {"g","g"};
            aCard.channelCount = 2;
            aCard.sensitivity =  new float[] { 0.33333334F, 0.33333334F};
            aCard.yRange = 1.2F;
            aCard.maxSamplingRate = 50;
            cardSet.Add(aCard);

            aCard = new CFCard();
            aCard.name = "3-Axis Mag/Accel v1.0";
            aCard.model = DEVICE_MODEL.ACCE3_MAG3;
            aCard.channelCount = 6;
            aCard.unitNames = new string[] { "g", "g", "g","gauss","gauss","gauss"};
            aCard.sensitivity = new float[] { 0.24242425F, 0.24242425F, 0.24242425F, 0.1F, 0.1F, 0.1F };
            // Per-channel minimum and maximum, in place of the single yRange the other entries
            // use.
            aCard.yRanges = new float[,]{{-1.5F,1.5F},{-1.5F,1.5F},{-1.5F,1.5F},
                                            {-5F,5F},{-5F,5F},{-5F,5F}};
            aCard.maxSamplingRate = 30;
            aCard.meaRanges = new float[]{1.5F,2.0F,4.0F,6.0F};
            cardSet.Add(aCard);

            aCard = new CFCard();
            aCard.name = "Temp/Hum Sensor Card v1.0";
            aCard.model = DEVICE_MODEL.TEMP_HUM;
            aCard.channelCount = 2;
            aCard.unitNames = new string[] { "", "%" };
            aCard.sensitivity = new float[] { 0.24242425F, 0.24242425F};
            aCard.yRanges = new float[,] { { 0.0F, 1.5F }, { 0.0F, 100F } };
            aCard.maxSamplingRate = 1;
            cardSet.Add(aCard);

            aCard = new CFCard();
            aCard.name = "2-Axis Magnetometer v1.0";
            aCard.model = DEVICE_MODEL.MAG_2_V1;
            aCard.unitNames = new string[] { "gauss","gauss" };
            aCard.channelCount = 2;
            aCard.sensitivity = new float[] { 0.1F, 0.1F };
            aCard.yRange = 5.0F;
            aCard.maxSamplingRate = 60;
            cardSet.Add(aCard);

            aCard = new CFCard();
            aCard.name = "2-Axis Magnetometer v1.1";
            aCard.model = DEVICE_MODEL.MAG_2_V1;
            aCard.unitNames = new string[] { "gauss", "gauss" };
            aCard.channelCount = 2;
            aCard.sensitivity = new float[] { 0.1F, 0.1F };
            aCard.yRange = 5.0F;
            aCard.maxSamplingRate = 60;
            cardSet.Add(aCard);

            aCard = new CFCard();
            aCard.name = "2-Axis Magnetometer v1.2";
            aCard.model = DEVICE_MODEL.MAG_2_V1;
            aCard.unitNames = new string[] { "gauss", "gauss" };
            aCard.channelCount = 2;
            aCard.sensitivity = new float[] { 0.1F, 0.1F };
            aCard.yRange = 5.0F;
            aCard.maxSamplingRate = 60;
            cardSet.Add(aCard);

            aCard = new CFCard();
            aCard.name = "2-Channel A/D with Amplifier v1.0";
            aCard.model = DEVICE_MODEL.AD_VAR_V1;
            aCard.unitNames = new string[] { "v", "v" };
            aCard.channelCount = 2;
            aCard.yRange = 1.25F ;
            aCard.maxSamplingRate = 100;
            cardSet.Add(aCard);

            aCard = new CFCard();
            aCard.name = "2-Channel A/D v1.0";
            aCard.model = DEVICE_MODEL.AD_V1;
            aCard.unitNames = new string[] { "v", "v" };
            aCard.channelCount = 2;
            aCard.yRange = VOLTAGE_REF;
            aCard.maxSamplingRate = 100;
            cardSet.Add(aCard);
        }

        /// <summary>
        /// Returns false only when CreateFile throws or yields -1; a failed name query, an
        /// unmatched name or a failed stream open each fall back to the simulator, set _errMsg and
        /// still return true.
        /// </summary>
        public bool init_card()
        {
            byte[] desc;
            byte[] desc2;
            int bytesread = 0;
            bool ret = false;
          
            init_cardset();

            _ready = true;

            // A handle from an earlier init_card (testCard calls it again) is closed first.
            if ((int)deviceDescriptor > 0)
                PInvoke.CloseHandle(deviceDescriptor);
            try
            {
                // Opened with access 0, so this handle serves only DeviceIoControl; samples come
                // through deviceStream.
                deviceDescriptor = CreateFile("DAD1:",
                                0, FILE_SHARE_READ,
                                IntPtr.Zero, OPEN_ALWAYS, 0, IntPtr.Zero);
            }
            catch 
            {
                _ready = false;
                _errMsg = "Unable to create device file.";
                return false;
            }

            // -1 is the invalid-handle value; this path returns before the buffers are sized and
            // before calibration is loaded.
            if ((int)deviceDescriptor == -1)
            {
                _card = simulator;
                _ready = false;
                _errMsg = "Unable to create device file.";
                return false;
            }

            desc = new byte[256];
            bytesread = 0;
            // The name comes back in the output buffer and bytesread gives its length, which
            // bounds the ASCII decode below.
            ret = DeviceIoControl(deviceDescriptor, IOCTL_GET_NAME, desc, 0, desc, 256, out bytesread, (IntPtr)0);
           
            if (!ret)
            {
                _card = simulator;
                _errMsg = "Unable to get device name.";
            }
            else
            {
                _deviceName = Encoding.ASCII.GetString(desc, 0, bytesread);

                //Here are devices names on the client side and their corresponding names
                //at the firmware side.
                _card = null;
                foreach (CFCard c in cardSet)
                {
                    // The driver name only has to be a prefix of the table name, ignoring case;
                    // for example "2-Axis Magnetometer" selects the v1.0 entry, the first one in
                    // cardSet.
                    if (c.name.StartsWith(_deviceName, StringComparison.CurrentCultureIgnoreCase)
                     
                        )
                    {
                        _card = c;
                        break;
                    }
                }

                // A name that matches nothing falls back to the simulator, also on a second init_card.
                if (_card == null)
                {
                    _errMsg = "Cannot find card with the specific name: " + _deviceName;
                    _card = simulator;
                }
                
            }

            if (_card.model != DEVICE_MODEL.SIMULATOR)
            {
                try
                {
                    // A failed open switches to the simulator after the name match, so the buffers
                    // below are sized for the simulator's two channels.
                    deviceStream = new System.IO.FileStream("DAD1:", System.IO.FileMode.Open);
                }
                catch (Exception e)
                {
                    _card = simulator;
                    _errMsg = "Unable to open file: " + e;
                }

                
            }

            // Every per-channel array is sized from the final _card, so a fallback gives two
            // channels whatever the driver reported.
            _channelCount=_card.channelCount;
            _readBuf = new byte[2 * _channelCount];
            _out = new float[_channelCount];
            _singleEndded = new bool[_channelCount];
            _uniPolar = new bool[_channelCount];
            adjustmentFactor = new float[_channelCount];
            km_xHat = new float[_channelCount];
            km_xHatBar = new float[_channelCount];            
            km_P = new float[_channelCount];
            km_PBar = new float[_channelCount];
            km_K = new float[_channelCount];

            for (int i = 0; i < _channelCount; i++)
            {
                km_xHat[i] = 0;
                km_P[i] = 1;

                _singleEndded[i] = true;
                _uniPolar[i] = true;

                adjustmentFactor[i] = 1;
                
            }


            
            // Resizing zeroes the averaging history, while sampleCount keeps counting from its old
            // value.
            smoothBuf = new float[_movingAverageLength, _channelCount];

            if (_card.model == DEVICE_MODEL.ACCE_3_V1)
            {
                // Four-byte SET_VALUE payload with byte 1 set to 1 and byte 3, the range index in
                // setRange's identical payload, left at 0.
                desc = new byte[4];
                desc[1] = 1;
                desc2 = desc;
            
                bytesread = 0;
                ret = DeviceIoControl(deviceDescriptor, IOCTL_SET_VALUE, desc, 4, desc, 0, out bytesread, (IntPtr)0);

                // Tells the driver how many channels to sample, as a single byte.
                desc = new byte[] { 3 };
                desc2 = desc;

                bytesread = 0;
                ret = DeviceIoControl(deviceDescriptor, IOCTL_SET_CHANNEL_COUNT, desc, 1, desc, 0, out bytesread, (IntPtr)0);

                // One control byte per channel; the length argument of the call matches the array
                // length.
                CTL_BYTES = new byte[] { 0x98, 0x99, 0x9A };

                bytesread = 0;
                ret = DeviceIoControl(deviceDescriptor, IOCTL_SET_AD_BYTE, CTL_BYTES, 3, desc, 0, out bytesread, (IntPtr)0);

                // Channels 0 and 2 are negated in readData, channel 1 is kept.
                adjustmentFactor[0] = -1;
                adjustmentFactor[1] = 1;
                adjustmentFactor[2] = -1;
                coeff = loadCaliCoeff();

            }

            else if (_card.model == DEVICE_MODEL.ACCE3_MAG3)
            {
                desc = new byte[4];
                desc[1] = 1;
                desc2 = desc;

                bytesread = 0;
                ret = DeviceIoControl(deviceDescriptor, IOCTL_SET_VALUE, desc, 4, desc, 0, out bytesread, (IntPtr)0);

                // Same three-step setup as the 3-axis card but for six channels, with no sign
                // flips.
                desc = new byte[] { 6 };
                desc2 = desc;

                bytesread = 0;
                ret = DeviceIoControl(deviceDescriptor, IOCTL_SET_CHANNEL_COUNT, desc, 1, desc, 0, out bytesread, (IntPtr)0);

                CTL_BYTES = new byte[] { 0x98, 0x99, 0x9A, 0x9B,0x9C,0x9D };

                bytesread = 0;
                ret = DeviceIoControl(deviceDescriptor, IOCTL_SET_AD_BYTE, CTL_BYTES, 6, desc, 0, out bytesread, (IntPtr)0);
                
                coeff = loadCaliCoeff();

            }
            else if (_card.model == DEVICE_MODEL.AD_V1)
            {
                // Same starting bytes that setADCardMode begins from before clearing mode bits.
                CTL_BYTES = new byte[] { 0x98, 0x9A };
                desc2 = new byte[0];
                bytesread = 0;
                ret = DeviceIoControl(deviceDescriptor, IOCTL_SET_AD_BYTE, CTL_BYTES, 2, desc2, 0, out bytesread, (IntPtr)0);
            }
            // Every other card keeps its calibration in the same EEPROM blocks, where Tools saves it.
            if (_card.model != DEVICE_MODEL.ACCE_3_V1 && _card.model != DEVICE_MODEL.ACCE3_MAG3)
                coeff = loadCaliCoeff();


            return true;
        }

     
        /// <summary>
        /// Reads one frame of two bytes per channel and returns the shared _out array with one
        /// filtered value per channel.
        /// </summary>
        public float[] readData()
        {

            deviceStream.Read(_readBuf, 0, 2 * _channelCount);

            for (int i = 0; i < _channelCount; i++)
            {

                // Low byte first: bytes 0x00, 0x08 give 2048.
                rawS = ((_readBuf[2 * i]) + 256 * (_readBuf[2 * i + 1]));

                if ((_card.model == DEVICE_MODEL.AD_V1))
                {
                    //Read unipolar mode, note that in unipolar mode, 
                    //the adc returns a non-negative value
                    if(_uniPolar[i])
                        f = (rawS) * VOLTAGE_REF / RESOLUTION;
                    else //Read bipolar mode
                    {
                        // Counts above 2047 are negative two's complement over 4096 counts: 4095
                        // gives about -0.0006 V and 2048 gives -1.25 V.
                        if (rawS <= 2047)
                            f = (rawS) * VOLTAGE_REF / RESOLUTION;
                        else
                            f = -(RESOLUTION - (rawS)) * VOLTAGE_REF  / RESOLUTION;
                    }

                }
                else if (_card.model == DEVICE_MODEL.AD_VAR_V1)
                {
                    // A count of 2048 gives 1.25 - 1.22 = 0.03.
                    f = (rawS) * VOLTAGE_REF / RESOLUTION - 1.22f;
                }

                else if (_card.model == DEVICE_MODEL.TEMP_HUM)
                {
                    if (i == 0)
                    {
                        // Channel 0 is linear in the raw count and channel 1 quadratic; a count of
                        // 2000 on channel 0 gives -3.35, and 1000 on channel 1 gives 33.7.
                        f = -39.35f + 0.018F * rawS;
                    }
                    else
                    {
                        f =  -4  + 0.0405F * rawS - 0.0000028F * rawS * rawS;
                    }

                }
                else
                {
                    // Centres the count at 2048, scales to a fraction of full scale and divides by
                    // sensitivity; with 0.24242425, a count of 2448 gives 400 / 4096 / 0.2424 ≈
                    // 0.403. The simulator also lands here, with sensitivity 1.
                    f = (rawS - 2048) / RESOLUTION / card.sensitivity[i];
                }
                
                //Now the adjustment factor is calculated by aligning the
                //reference direction (X2 in the manual)
                f *= adjustmentFactor[i];
                
                if (_applyCalibration)
                {
                    // Inverts the stored linear calibration measured = A*true + B. loadCaliCoeff
                    // never stores A = 0, and its defaults A=1, B=0 leave the value unchanged.
                    // init_card loads coeff for every card.
                    f = (f - coeff[i, 1]) / coeff[i, 0];
                }

                // Ring buffer indexed by the global sample count. Until it has filled, empty slots
                // count as zero, so the first few averages are pulled toward zero; e.g. with
                // length 4 the first sample is reported as f/4. Setting movingAverageLength
                // sizes it afresh.
                smoothBuf[sampleCount % _movingAverageLength, i] = f;

                // The sum always covers the whole window and divides by its full length, whether
                // or not every slot has been written.
                sum = 0;
                for (int j = 0; j < _movingAverageLength; j++)
                {
                    sum += smoothBuf[j, i];
                }

                avg = sum / _movingAverageLength;

                // With Q = 0.00001 and R = 0.0005 the first gain is about 0.9995, so the first
                // estimate almost equals the average; the gain then settles near 0.13, so each new
                // average moves the output by about 13% of the gap.
                if (_applyKalmanFilter)
                {
                    km_xHatBar[i] = km_xHat[i];
                    km_PBar[i] = km_P[i]+km_Q;

                    km_K[i] = km_PBar[i] / (km_PBar[i] + _kalmanR);
                    km_xHat[i] = km_xHatBar[i] + km_K[i] * (avg - km_xHatBar[i]);

                    km_P[i] = (1-km_K[i])*km_PBar[i];

                    _out[i] = km_xHat[i];

                }
                else
                {
                    _out[i] = avg;
                }
            }

            // Incremented once per frame after all channels, so every channel of one frame writes
            // the same ring slot.
            sampleCount++;
            return _out;
        }

        /// <summary>
        /// Reinitializes when the handle or stream is unusable, then tries one read; on an
        /// exception it closes the stream, reinitializes and retries once. The frame read is
        /// discarded and does not advance sampleCount or the filters.
        /// </summary>
        public bool testCard()
        {
            bool ret = true;
            // close sets the handle to -1 and a closed FileStream reports CanRead false, so a
            // closed card is reopened here.
            if ((int)deviceDescriptor < 0 || deviceStream == null || !deviceStream.CanRead)
            {
                init_card();
            }
            try
            {
                deviceStream.Read(_readBuf, 0, 2 * _channelCount);
            }
            catch
            {
                ret = false;
                try
                {
                    deviceStream.Close();
                    init_card();
                }
                catch 
                {
                    
                }
                
            }

            if (!ret)
            {
                ret = true;
                try
                {
                    deviceStream.Read(_readBuf, 0, 2 * _channelCount);
                }
                catch
                {
                    ret = false;
                }
                
            }

            return ret;
        }

        /// <summary>
        /// Each channel i owns a 16-byte EEPROM block at 0x10 * i: bytes 0-3 hold A and 4-7 hold B,
        /// fetched one byte per IOCTL and assembled by BitConverter in host byte order. Channel 2,
        /// for instance, reads A from 0x20-0x23 and B from 0x24-0x27.
        /// </summary>
        static public float[,] loadCaliCoeff()
        {
            byte[] buf = new byte[2];
            byte[] outBuf = new byte[1];
            byte[] caliByte = new byte[4];

            bool ret = true, ret1=true;
            int bytesread;

            float coeffA, coeffB;
            byte eepromStart;

            // Defaults A = 1, B = 0 stay for any channel whose reads fail or whose stored values
            // are rejected below.
            float[,] cali = new float[_channelCount, 2];
            for (int i = 0; i < _channelCount; ++i)
            {
                cali[i, 0] = 1;
                cali[i, 1] = 0;
            }

            for (int i = 0; i < _channelCount; ++i)
            {
                ret1 = true;
                eepromStart = (byte)(0x10 * i);

                for (byte ii = 0; ii < 4; ii++)
                {
                    buf[0] = (byte)(eepromStart + ii);
                    ret = DeviceIoControl(deviceDescriptor, IOCTL_GET_EEPROM, buf, 1, outBuf, 1, out bytesread, (IntPtr)0);
                    caliByte[ii] = outBuf[0];
                    ret1 = ret1 && ret;
                }
                coeffA = BitConverter.ToSingle(caliByte, 0);

                for (byte ii = 0; ii < 4; ii++)
                {
                    buf[0] = (byte)(eepromStart + 4  + ii);
                    ret = DeviceIoControl(deviceDescriptor, IOCTL_GET_EEPROM, buf, 1, outBuf, 1, out bytesread, (IntPtr)0);
                    caliByte[ii] = outBuf[0];
                    ret1 = ret1 && ret;
                }
                coeffB = BitConverter.ToSingle(caliByte, 0);
                
                // A channel is accepted only if all eight reads succeeded, neither value is NaN
                // and A is non-zero, since readData divides by A.
                if (ret1 && !Single.IsNaN(coeffA) && !Single.IsNaN(coeffB)&&coeffA!=0)
                {
                    cali[i, 0] = coeffA;
                    cali[i, 1] = coeffB;
                }

                
            }
            return cali;
        }

        /// <summary>
        /// Writes A and B into the channel's block with eight address/value IOCTLs, the layout
        /// loadCaliCoeff reads. The non-short-circuit &amp; lets every write run after a failure,
        /// and the result is true only if all succeeded. coeff in memory is untouched until
        /// reloadCaliCoeff.
        /// </summary>
        static public bool saveCaliCoeff(int channel, float coeffA, float coeffB)
        {
            byte[] buf = new byte[2];
            byte[] outBuf = new byte[1];
            int bytesread;
            bool ret = true, _ret;
            byte eepromStart;
            eepromStart = (byte)(0x10 * channel);
            byte[] coeffAbyte = System.BitConverter.GetBytes(coeffA);
            byte[] coeffBbyte = System.BitConverter.GetBytes(coeffB);

            for (byte ii = 0; ii < 4; ii++)
            {
                buf[0] = (byte)(eepromStart + ii);
                buf[1] = coeffAbyte[ii];
                
                _ret = DeviceIoControl(deviceDescriptor, IOCTL_SET_EEPROM, buf, 2, outBuf, 0, out bytesread, (IntPtr)0);
                ret = ret & _ret;
            }
            for (byte ii = 0; ii < 4; ii++)
            {
                buf[0] = (byte)(eepromStart + 4 + ii);
                buf[1] = coeffBbyte[ii];

                 _ret = DeviceIoControl(deviceDescriptor, IOCTL_SET_EEPROM, buf, 2, outBuf, 0, out bytesread, (IntPtr)0);
                ret = ret & _ret;
            }

            return ret;
        }

        /// <summary>
        /// Returns false only when closing the stream throws; the stream field is left set, and
        /// testCard detects the closed state through CanRead.
        /// </summary>
        public bool close()
        {
            // The control handle is opened afresh by the next init_card.
            PInvoke.CloseHandle(deviceDescriptor);
            deviceDescriptor = (IntPtr)(-1);
            if (deviceStream != null)
            {
                try
                {
                    deviceStream.Close();
                }
                catch { return false; }
            }
            return true;
        }

        /// <summary>
        /// Accepted only for the two accelerometer cards; sends the range index in byte 3 of the
        /// SET_VALUE payload and, on success, recomputes sensitivity as 1.2 / range / 3.3. Range 0
        /// (1.5) gives 0.2424, the table default, and range 3 (6.0) gives 0.0606.
        /// </summary>
        public bool setRange(byte range)
        {
            if ((_card.model != DEVICE_MODEL.ACCE_3_V1) && (_card.model != DEVICE_MODEL.ACCE3_MAG3))
                return false;
            if(range<0 ||range>3)
                return false;
            byte[] desc;
            int byteread;
            bool ret;
            desc = new byte[4];
            desc[1] = 1;
            desc[3] = range;
            ret = DeviceIoControl(deviceDescriptor, IOCTL_SET_VALUE, desc, 4, desc, 0, out byteread, (IntPtr)0);
            if (!ret)
                return ret;

            // Channels 0-2 are the accelerometer on both cards; the mag/accel card's magnetometer
            // channels keep their own sensitivity.
            for (int i = 0; i < 3; i++)
                card.sensitivity[i] = 1.2F / card.meaRanges[range] / 3.3F;
            return true;
        }

        /// <summary>
        /// Channel is counted from 1 here, so 1 to _channelCount is accepted; the payload is the
        /// gain index followed by the channel.
        /// </summary>
        public static bool setGain(byte channel, byte gain_index)
        {
            if (channel <= 0 || channel > _channelCount)
                return false;

            byte[] desc = new byte[2];
            byte[] desc2 = new byte[1];

            desc[0] = gain_index;
            desc[1] = channel;

            int byteread;
            return DeviceIoControl(deviceDescriptor, IOCTL_SET_GAIN_1, desc, 2, desc2, 0, out byteread, (IntPtr)0);
            
        }

        /// <summary>
        /// Starts from 0x98 and 0x9A on every call, so the result depends only on the current flags
        /// of channels 0 and 1; it returns true whatever the driver reports.
        /// </summary>
        public bool setADCardMode()
        {
            int bytesread;
            byte[] desc = new byte[2];
            byte[] desc2 = new byte[2];

            desc[0] = 0x98;
            desc[1] = 0x9A;

            for (int i = 0; i < 2; i++)
            {
                if (!_singleEndded[i])
                    desc[i] &= (byte)~SINGLE_ENDED;
                if (!_uniPolar[i])
                    desc[i] &= (byte)~UNIPOLAR_MODE;
            }
            DeviceIoControl(deviceDescriptor, IOCTL_SET_AD_BYTE , desc, 2, desc2, 0, out bytesread, (IntPtr)0);
            return true;
        }

        /// <summary>
        /// Needed after saveCaliCoeff for readData to use the new values.
        /// </summary>
        public void reloadCaliCoeff()
        {
            coeff = loadCaliCoeff();
        }

        #region Properties
        /// <summary>
        /// Reflects only whether the control handle opened, not whether a real card was found.
        /// </summary>
        public bool ready
        {
            get { return _ready; }
        }

        public string errMsg
        {
            get { return _errMsg; }
        }

        /// <summary>
        /// May be the simulator entry after any fallback in init_card.
        /// </summary>
        public CFCard card
        {
            get { return _card; }
        }

        public string deviceName
        {
            get { return _deviceName; }
        }

        /// <summary>
        /// Turning the filter off leaves its state untouched, so turning it back on resumes from
        /// the last estimate.
        /// </summary>
        public bool applyKalmanFilter
        {
            get { return _applyKalmanFilter; }
            set { _applyKalmanFilter = value; }
        }

        public bool applyCalibration
        {
            get { return _applyCalibration; }
            set { _applyCalibration = value; }
        }

        public int movingAverageLength
        {
            get { return _movingAverageLength; }
            // smoothBuf is sized afresh with the new length (and again at init_card).
            set { _movingAverageLength = value; smoothBuf = new float[_movingAverageLength, _channelCount]; }
        }

        /// <summary>
        /// A larger R lowers the Kalman gain, so the output becomes smoother but follows changes
        /// more slowly.
        /// </summary>
        public float kalmanR
        {
            get { return _kalmanR; }
            set { _kalmanR = value; }
        }

        /// <summary>
        /// Null is ignored; the array is kept by reference, so editing it later changes nothing on
        /// the card until the setter runs again.
        /// </summary>
        public bool[] singleEndded
        {
            get { return _singleEndded; }
            set
            {
                if (value == null)
                    return;
                _singleEndded = value;
                setADCardMode();
            }
        }

        /// <summary>
        /// Besides resending the control bytes, the flags change how readData converts AD_V1 counts
        /// from the next frame on.
        /// </summary>
        public bool[] uniPolar
        {
            get { return _uniPolar; }
            set
            {
                if (value == null)
                    return;
                _uniPolar = value;
                setADCardMode();
            }
        }
        #endregion
    }
}
