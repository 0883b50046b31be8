/*
 * Holds every option of the program in static fields behind static properties, so other code reads
 * them without a form instance, and lets the user edit them on a tabbed Windows CE form.
 * getAllSettings copies the controls into those fields, converting weight, speed and distance into
 * kg, m/s and metres, and setAllSettings pushes the fields back into the controls in the chosen
 * units. The constructor, Load, closing and Save Now call getAllSettings, while Load Now reloads
 * the fields from file and then calls setAllSettings. The GPS tab maps combo positions onto fixed
 * serial tables and can test a port, and the calibration tab computes linear coefficients and
 * reads or writes them on the card through device I/O calls. Some check boxes write their config
 * line as soon as they change.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Runtime.InteropServices;
using System.IO.Ports;
using Microsoft.WindowsCE.Forms;
using allatro.component;

namespace allatro
{
	/// <summary>
	/// A form whose instances only edit shared state: all settings live in static fields, so they
	/// outlive a closed form and every instance sees the same values.
	/// </summary>
	public class Setting : System.Windows.Forms.Form
	{
        private System.ComponentModel.Container components = null;
        private System.Windows.Forms.TabControl settingTabs;
		private System.Windows.Forms.TabPage generalTab_1;
		private System.Windows.Forms.Label label16;
		private System.Windows.Forms.RadioButton unitMetricRB;
		private System.Windows.Forms.RadioButton unitEnglishRB;
		private System.Windows.Forms.TextBox vehicleIdTB;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.CheckBox autoSaveCB;
		private System.Windows.Forms.Button browseBT;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox settingDefaultDir;
		private System.Windows.Forms.TabPage limitTab;
		private System.Windows.Forms.Label label15;
		private System.Windows.Forms.Label speedUnitLabel;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.TextBox limitTimeTB;
		private System.Windows.Forms.TextBox limitDistTB;
		private System.Windows.Forms.TextBox limitSpeedTB;
		private System.Windows.Forms.Label label14;
		private System.Windows.Forms.Label label13;
		private System.Windows.Forms.Label label12;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.TabPage compTab;
		private System.Windows.Forms.TextBox rollFactorTB;
		private System.Windows.Forms.TextBox customPitchTB;
		private System.Windows.Forms.Label label19;
		private System.Windows.Forms.Label label50;
		private System.Windows.Forms.TabPage gpsTab;
		private System.Windows.Forms.ComboBox serialStopBitCB;
		private System.Windows.Forms.ComboBox serialDataBitCB;
		private System.Windows.Forms.ComboBox serialParityCB;
		private System.Windows.Forms.ComboBox serialRateCB;
		private System.Windows.Forms.ComboBox serialPortCB;
		private System.Windows.Forms.Button gpsTestBT;
		private System.Windows.Forms.Label label25;
		private System.Windows.Forms.Label label24;
		private System.Windows.Forms.Label label23;
		private System.Windows.Forms.Label label22;
		private System.Windows.Forms.Label label21;
		private Microsoft.WindowsCE.Forms.InputPanel inputPanel1;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.TabPage triggerTab;
		private System.Windows.Forms.TextBox acceTriggerTB;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label27;
		private System.Windows.Forms.CheckBox allowAdvCB;
		private System.Windows.Forms.TabPage advancedTab;
		private System.Windows.Forms.Label label30;
		private System.Windows.Forms.Label label31;
		private System.Windows.Forms.CheckBox useAccelCB;
		private System.Windows.Forms.TextBox advancedRTB;
		private System.Windows.Forms.Label label18;
		private System.Windows.Forms.TabPage caliTab;
		private System.Windows.Forms.Label label39;
		private System.Windows.Forms.Button retrieveBtn;
		private System.Windows.Forms.TextBox coeffBTB;
		private System.Windows.Forms.Label label33;
		private System.Windows.Forms.Label label34;
		private System.Windows.Forms.TextBox coeffATB;
		private System.Windows.Forms.Button saveBtn;
		private System.Windows.Forms.Label label35;
		private System.Windows.Forms.Label label36;
		private System.Windows.Forms.ComboBox channelCB;
		private System.Windows.Forms.Label label37;
		private System.Windows.Forms.Label label38;
		private System.Windows.Forms.TextBox maxTB;
		private System.Windows.Forms.TextBox minTB;
		private System.Windows.Forms.Button computeBtn;
		private System.Windows.Forms.Label label40;
		private System.Windows.Forms.CheckBox noCaliCB;
		private System.Windows.Forms.Label label42;
		private System.Windows.Forms.Label label41;
		private System.Windows.Forms.CheckBox noFilterCB;
		private System.Windows.Forms.Label label43;
        private System.Windows.Forms.Label label44;
		private System.Windows.Forms.CheckBox noZeroingCB;
		private System.Windows.Forms.ComboBox distUnitCB;
		private System.Windows.Forms.Label weightUnitLabel;
		private System.Windows.Forms.TextBox vehicleWeightTB;
		private System.Windows.Forms.Label label11;
		private System.Windows.Forms.Label label26;
		private System.Windows.Forms.TextBox gpsKickinTB;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.ComboBox rangeAcceCB;
		private System.Windows.Forms.TabPage outputTab;
		private System.Windows.Forms.ComboBox pitchFactorCB;
		private System.Windows.Forms.Label label28;
		private System.Windows.Forms.TabPage generalTab_2;
		private System.Windows.Forms.CheckBox promptAfterZeroingCB;
		private System.Windows.Forms.LinkLabel compHelpLink;
		private System.Windows.Forms.Label label51;
		private System.Windows.Forms.Label label53;
		private System.Windows.Forms.Label label52;
		private System.Windows.Forms.TextBox customBrakingTriggerTB;
		private System.Windows.Forms.LinkLabel gsp1HelpLink;
		private System.Windows.Forms.LinkLabel limitHelpLink;
		private System.Windows.Forms.LinkLabel triggerHelpLink;
		private System.Windows.Forms.LinkLabel outputHelpLink;
		private System.Windows.Forms.LinkLabel gsp2HelpLink;
		private System.Windows.Forms.LinkLabel gpsHelpLink;
		private System.Windows.Forms.LinkLabel advancedHelpLink;
		private System.Windows.Forms.LinkLabel caliHelpLink;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.Label label20;
		private System.Windows.Forms.CheckBox outputRawDataCB;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.CheckBox doNotUseYCB;
		private System.Windows.Forms.CheckBox useYCB;
		private System.Windows.Forms.Label label32;
		private System.Windows.Forms.Label label29;
		private System.Windows.Forms.CheckBox loadConfigOnStartCB;
		private System.Windows.Forms.CheckBox saveConfigOnExitCB;
		private System.Windows.Forms.Button saveNowBT;
		private System.Windows.Forms.CheckBox promptOnLoadingCB;
		private System.Windows.Forms.CheckBox promptOnSavingCB;
		private System.Windows.Forms.Button loadNowBT;
		private System.Windows.Forms.CheckBox noPromptOnExitCB;
		private System.Windows.Forms.TabPage generalTab_3;
		private System.Windows.Forms.LinkLabel gsp3HelpLink;
		private System.Windows.Forms.TextBox noteTB;
		private System.Windows.Forms.Label label46;
		private System.Windows.Forms.Label label17;
		private System.Windows.Forms.CheckBox outputGPSCB;
		private System.Windows.Forms.ComboBox gpsModelCB;
		private System.Windows.Forms.Label label45;
		private System.Windows.Forms.Label label47;
		private System.Windows.Forms.ComboBox brakingTriggerCB;
		private System.Windows.Forms.Label label49;
		private System.Windows.Forms.Label label48;

		/// <summary>
		/// Created on the first Browse click and then reused by every instance, so the selector
		/// keeps its last directory between dialogs.
		/// </summary>
		private static DirSelector dirSelector;

		#region old setting
		/// <summary>
		/// Written only through oldFileFolder. formClosing puts this value back when the user
		/// declines to create a missing folder.
		/// </summary>
		private static string _oldFileFolder;
		/// <summary>
		/// Uses backslashes, while the designer text uses forward slashes. The constructor
		/// overwrites the text box with this value.
		/// </summary>
		private static string _fileFolder = "\\My Documents\\Personal";

		/// <summary>
		/// Win32 CreateFile from coredll. retrieveValue opens the card's device with it and keeps
		/// the handle in deviceDescriptor. A result of -1 means the open failed.
		/// </summary>
		[DllImport("coredll.dll")]
		public static extern IntPtr
			CreateFile(
			string lpFileName,
			int dwDesiredAccess,
			int dwShareMode,
			IntPtr lpSecurityAttributes,
			int dwCreationDisposition,
			int dwFlagsAndAttributes,
			IntPtr hTemplateFile);
		/// <summary>
		/// Win32 DeviceIoControl. retrieveValue uses it to read one EEPROM byte per call.
		/// </summary>
		[DllImport("coredll.dll", SetLastError=true)]
		private static extern bool DeviceIoControl(
			IntPtr hDevice,
			int dwIoControlCode,
			byte[] lpInBuffer,
			int nInBufferSize,
			byte[] lpOutBuffer,
			int nOutBufferSize,
			out Int32 lpBytesReturned,
			IntPtr lpOverlapped);
		/// <summary>
		/// Win32 share-mode and creation-disposition values passed to CreateFile.
		/// </summary>
		private const int FILE_SHARE_READ = 1;
		private const int FILE_SHARE_WRITE = 2;
		private const int CREATE_NEW = 1;
		private const int CREATE_ALWAYS = 2;
		private const int OPEN_EXISTING = 3;
		private const int OPEN_ALWAYS = 4;
		/// <summary>
		/// Bounds both the port combo, filled with COM0 to COM9, and the first digit accepted by
		/// the gpsPort setter, so a port index fits in one character.
		/// </summary>
		private const int MAX_SERIAL_PORT = 10;
		/// <summary>
		/// The -1 here marks "not opened yet" and matches the failure value of CreateFile, so
		/// retrieveValue uses one test for both cases.
		/// </summary>
		static IntPtr deviceDescriptor = (IntPtr)(-1);

		private static string _vehicleId;
		/// <summary>
		/// Kilograms, or -1 when the weight box was left empty.
		/// </summary>
		private static float _vehicleWeight;
		/// <summary>
		/// Seconds, taken as typed. formClosing replaces a value of zero or less with 40.
		/// </summary>
		private static float _timeLimit;
		/// <summary>
		/// Metres per second, whatever unit the user typed in.
		/// </summary>
		private static float _speedLimit;
		/// <summary>
		/// Metres, whatever unit the user typed in.
		/// </summary>
		private static float _distLimit;
		private static bool _promptAfterZeroing;
        private static bool _noPromptOnExit;
        private static bool _saveConfigOnExit;
        private static bool _loadConfigOnStart;
        private static bool _promptOnSaving;
        private static bool _promptOnLoading;
		private static bool _outputRawData;
        private static bool _noYInBrakeMode;
        private static bool _useYInAllMode;
		private static bool _outputGps;
		/// <summary>
		/// Read from the advanced S/N ratio box and shown again with five decimals.
		/// </summary>
		private static float _kalmanR;
		/// <summary>
		/// These five indices are positions in the tables below. The serial combos are filled from
		/// the same tables in the same order, so a combo's SelectedIndex can be stored directly.
		/// </summary>
		private static int _gpsPortIndex;
		private static int _gpsBaudIndex;
		private static int _gpsDataBitIndex;
		private static int _gpsParityIndex;
		private static int _gpsStopBitIndex;
		/// <summary>
		/// Whole seconds. getAllSettings falls back to 20 when the box is empty or does not parse.
		/// </summary>
		private static int _gpsKickinThreshold;
		/// <summary>
		/// Eight rates, so the highest index is 7 and still fits in one digit of the gpsPort
		/// string.
		/// </summary>
		private static int[] baudRateSet =
			new int[]{ 2400, 4800, 9600, 19200, 38400, 57600, 76800, 115200 };
		/// <summary>
		/// The order here, not the enum's own order, gives a stored parity index its meaning.
		/// Reordering the entries would change what saved gpsPort strings select.
		/// </summary>
		private static Parity[] paritySet =
			new Parity[]{ Parity.None, Parity.Even, Parity.Mark, Parity.Odd, Parity.Space };
		/// <summary>
		/// Index 0 is StopBits.None, so a stored stop-bit digit of 0 selects None rather than One.
		/// </summary>
		private static StopBits[] stopBitSet =
			new StopBits[]{ StopBits.None, StopBits.One, StopBits.OnePointFive, StopBits.Two };
		/// <summary>
		/// Index 3 selects 8 data bits, which is the value both GPS presets use.
		/// </summary>
		private static int[] dataBitSet =
			new int[]{ 5, 6, 7, 8 };
		private static bool _isEnglishUnit = true;
		private static bool _isAutoSave;
		private static bool _noFilter;
		private static bool _useAccelInGPS;
		private static bool _noCali;
		private static bool _noZeroing;
		/// <summary>
		/// This form only ever sets the flag to true, in saveBtn_Click. Other code reads it through
		/// reloadCaliCoeff.
		/// </summary>
		private static bool _reloadCaliCoeff;
		/// <summary>
		/// An index into rangeAcceCB, whose entries are 1.5, 2.0, 4.0 and 6.0 g.
		/// </summary>
		private static int _gRangeIndex;
		private static float _pitchFactor;
		private static float _rollFactor;
		/// <summary>
		/// The five presets match the first five pitchFactorCB entries. The sixth entry, at index 5
		/// (equal to Length), means a custom value.
		/// </summary>
		private static float[] pitchFactors =
			new float[]{ 1.00f, 0.97f, 0.94f, 0.91f, 0.88f };
		/// <summary>
		/// The three presets match the first three brakingTriggerCB entries. The fourth entry, at
		/// index 3, means a custom value.
		/// </summary>
		private static float[] brakingTriggerValues =
			new float[]{ -0.01f, -0.05f, -0.10f };
        /// <summary>
        /// These defaults last only until the first form is built. The constructor's getAllSettings
        /// replaces them with 0.10 from acceTriggerTB and -0.05 from braking combo index 1.
        /// </summary>
        private static float _acceTrigger = HandheldPerformer.ACCE_TRIGGER_DEFAULT;
		private static float _brakingTrigger = HandheldPerformer.BRAKE_TRIGGER_DEFAULT;
		private static string _note;

		/// <summary>
		/// Written into the limit boxes by refreshUnit whenever the unit changes. Speed is in km/h
		/// or mph, and distance in metres or feet.
		/// </summary>
		private const float speedMaxMetric = 200;
		private const float distMaxMetric = 150;
		private const float speedMaxEnglish = 120;
		private const float distMaxEnglish = 500;
        /// <summary>
        /// Read once, when the constructor selects the first distance-unit entry.
        /// </summary>
        private static int distUnitIndex = 0;

		// Temporary
		private static bool _justLoadData;

		#endregion

		#region setting
		/// <summary>
		/// Browse and formClosing assign _fileFolder directly, so a new folder can take effect
		/// without going through this setter.
		/// </summary>
		public static string fileFolder
		{
			get{ return _fileFolder; }
			set{ _fileFolder = value; }
		}
		/// <summary>
		/// Write-only. The value set here is the folder that formClosing restores when the user
		/// declines to create a missing directory.
		/// </summary>
		public static string oldFileFolder
		{
			set{ _oldFileFolder = value; }
		}
		public static string vehicleId
		{
			get { return _vehicleId; }
			set { _vehicleId = value; }
		}
		public static float vehicleWeight
		{
			get { return _vehicleWeight; }
			set { _vehicleWeight = value; }
		}
		public static float timeLimit
		{
			get { return _timeLimit; }
			set { _timeLimit = value; }
		}
		public static float speedLimit
		{
			get { return _speedLimit; }
			set { _speedLimit = value; }
		}
		public static float distLimit
		{
			get { return _distLimit; }
			set { _distLimit = value; }
		}
		public static bool isEnglishUnit
		{
			get { return _isEnglishUnit; }
			set { _isEnglishUnit = value; }
		}
		/// <summary>
		/// The setter compares without case, so "english" or "ENGLISH" selects English units. Any
		/// other string, null included, selects Metric.
		/// </summary>
		public static string unitName
		{
			get { return (_isEnglishUnit ? "English" : "Metric"); }
			set 
			{
				_isEnglishUnit = "English".Equals(value, StringComparison.CurrentCultureIgnoreCase);
			}
		}
		public static bool promptAfterZeroing
		{
			get { return _promptAfterZeroing; }
			set { _promptAfterZeroing = value; }
		}
		public static bool noPromptOnExit
		{
			get{ return _noPromptOnExit; }
			set{ _noPromptOnExit = value; }
		}
		public static bool saveConfigOnExit
		{
			get{ return _saveConfigOnExit; }
			set{ _saveConfigOnExit = value; }
		}
		public static bool loadConfigOnStart
		{
			get{ return _loadConfigOnStart; }
			set{ _loadConfigOnStart = value; }
		}
		public static bool promptOnSaving
		{
			get{ return _promptOnSaving; }
			set{ _promptOnSaving = value; }
		}
		public static bool promptOnLoading
		{
			get{ return _promptOnLoading; }
			set{ _promptOnLoading = value; }
		}
		public static float kalmanR
		{
			get{ return _kalmanR; }
			set{ _kalmanR = value; }
		}
		public static string gpsPortName
		{
			// The name is built from the index, so index 7 gives "COM7". This matches the combo
			// list built in the constructor.
			get { return "COM" + _gpsPortIndex; }
		}
		/// <summary>
		/// Looks the rate up in baudRateSet, so a stored index of 5 gives 57600.
		/// </summary>
		public static int gpsBaudRate
		{
			get { return baudRateSet[_gpsBaudIndex]; }
		}
		public static int gpsDataBit
		{
			get { return dataBitSet[_gpsDataBitIndex]; }
		}
		/// <summary>
		/// The table order is None, Even, Mark, Odd, Space, so a stored index of 3 gives
		/// Parity.Odd.
		/// </summary>
		public static Parity gpsParity
		{
			get{ return paritySet[_gpsParityIndex]; }
		}
		/// <summary>
		/// A stored index of 1 gives StopBits.One, which both GPS presets select.
		/// </summary>
		public static StopBits gpsStopBit
		{
			get{ return stopBitSet[_gpsStopBitIndex]; }
		}
		public static int gpsKickinThreshold
		{
			get { return _gpsKickinThreshold; }
			set { _gpsKickinThreshold = value; }
		}
		public static float acceTrigger
		{
			get{ return _acceTrigger; }
			set{ _acceTrigger = value; }
		}
		public static float brakingTrigger
		{
			get { return _brakingTrigger; }
			set { _brakingTrigger = value; }
		}
		public static bool isAutoSave
		{
			get{ return _isAutoSave; }
			set{ _isAutoSave = value; }
		}
		public static bool isNoFilter
		{
			get{ return _noFilter; }
			set{ _noFilter = value; }
		}
		public static bool useAccelInGPS
		{
			get{ return _useAccelInGPS; }
			set{ _useAccelInGPS = value; }
		}
		public static bool isNoCali
		{
			get{ return _noCali; }
			set{ _noCali = value; }
		}
		public static bool isNoZeroing
		{
			get{ return _noZeroing; }
			set{ _noZeroing = value; }
		}
		/// <summary>
		/// Raised by saveBtn_Click after coefficients are written to the card.
		/// </summary>
		public static bool reloadCaliCoeff
		{
			get { return _reloadCaliCoeff; }
			set{ _reloadCaliCoeff = value; }
		}
		public static int gRangeIndex
		{
			get { return _gRangeIndex; }
			set{ _gRangeIndex = value; }
		}
		public static float pitchFactor
		{
			get { return _pitchFactor; }
			set { _pitchFactor = value; }
		}
		public static float rollFactor
		{
			get { return _rollFactor; }
			set { _rollFactor = value; }
		}
		public static string note
		{
			get{ return _note; }
			set{ _note = value; }
		}
		public static bool outputRawData
		{
			get{ return _outputRawData; }
			set{ _outputRawData = value; }
		}
		public static bool noYInBrakeMode
		{
			get{ return _noYInBrakeMode; }
			set{ _noYInBrakeMode = value; }
		}
		public static bool useYInAllMode
		{
			get{ return _useYInAllMode; }
			set { _useYInAllMode = value; }
		}
		public static bool outputGps
		{
			get { return _outputGps; }
			set { _outputGps = value; }
		}

		/// <summary>
		/// Packs the five serial settings as one digit each, in the order port, baud, parity, data
		/// bits, stop bits. For example, "75031" means COM7, 57600 baud, Parity.None, 8 data bits
		/// and StopBits.One.
		/// </summary>
		public static string gpsPort
		{
			// string.Concat writes each int in decimal with no separator. That is why the setter
			// can read the five settings from fixed positions 0 to 4.
			get
			{
				return string.Concat(
					_gpsPortIndex,
					_gpsBaudIndex,
					_gpsParityIndex,
					_gpsDataBitIndex,
					_gpsStopBitIndex);
			}
			set
			{
				// Strings shorter than five characters leave every index unchanged. Each digit is
				// applied only if it falls within its own table, so one bad digit does not block
				// the others.
				if( value.Length < 5) return;

				// Subtracting '0' maps a digit character to its value. A non-digit falls outside
				// the range and is skipped; 'A' gives 17, for example, so "7A031" still sets port
				// 7 but keeps the old baud index.
				if( (int)value[0]-(int)'0' >= 0 &&  (int)value[0]-(int)'0' < MAX_SERIAL_PORT)
					_gpsPortIndex = (int)value[0]-(int)'0';
				if( (int)value[1]-(int)'0' >= 0 &&  (int)value[1]-(int)'0' < baudRateSet.Length)
					_gpsBaudIndex = (int)value[1]-(int)'0';
				if( (int)value[2]-(int)'0' >= 0 &&  (int)value[2]-(int)'0' < paritySet.Length)
					_gpsParityIndex = (int)value[2]-(int)'0';
				if( (int)value[3]-(int)'0' >= 0 &&  (int)value[3]-(int)'0' < dataBitSet.Length)
					_gpsDataBitIndex = (int)value[3]-(int)'0';
				if( (int)value[4]-(int)'0' >= 0 &&  (int)value[4]-(int)'0' < stopBitSet.Length)
					_gpsStopBitIndex = (int)value[4]-(int)'0';
			}
		}
		/// <summary>
		/// Write-only. radioButtonWorkAround clears the same field.
		/// </summary>
		public static bool justLoadData
		{
			set{ _justLoadData = value; }
		}
		#endregion

		/// <summary>
		/// The program's entry point starts HandheldPerformer as the main form. Application.Run
		/// returns only when that form closes.
		/// </summary>
		static void Main()
		{
			Application.Run(new HandheldPerformer());
		}

		/// <summary>
		/// The order matters: controls exist before handlers are hooked, serial combos are filled
		/// before a GPS preset selects into them, and refreshUnit puts parseable text in the limit
		/// boxes before getAllSettings reads them.
		/// </summary>
		public Setting()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// The Activated handler does nothing, so returning to the form does not refresh the
			// controls.
			this.Activated += new EventHandler(formActivated);
			this.Closing += new System.ComponentModel.CancelEventHandler(formClosing);

			// register handler
			KeyPressEventHandler handler = new KeyPressEventHandler(numericTB_OnKeyPress);
			// Used only for gpsKickinTB, whose value is parsed with int.Parse.
			KeyPressEventHandler integerhandler = new KeyPressEventHandler(integerTB_OnKeyPress);

			// Every box read with float.Parse gets the numeric filter, which allows '.' and '-'.
			vehicleWeightTB.KeyPress += handler;
			acceTriggerTB.KeyPress += handler;
			customBrakingTriggerTB.KeyPress += handler;
			limitTimeTB.KeyPress += handler;
			limitSpeedTB.KeyPress += handler;
			limitDistTB.KeyPress += handler;
			customPitchTB.KeyPress += handler;
			rollFactorTB.KeyPress += handler;
			advancedRTB.KeyPress += handler;
			minTB.KeyPress += handler;
			maxTB.KeyPress += handler;
			coeffATB.KeyPress += handler;
			coeffBTB.KeyPress += handler;
			gpsKickinTB.KeyPress += integerhandler;

			// textbox gotfocus event handler
			EventHandler inputHandler = new EventHandler(input_GotFocus);

			// Every text box, numeric or not, brings up the soft keyboard when it gets focus.
			vehicleWeightTB.GotFocus	+= inputHandler;
			settingDefaultDir.GotFocus	+= inputHandler;
			acceTriggerTB.GotFocus		+= inputHandler;
			customBrakingTriggerTB.GotFocus += inputHandler;
			vehicleIdTB.GotFocus		+= inputHandler;
			limitTimeTB.GotFocus		+= inputHandler;
			limitSpeedTB.GotFocus		+= inputHandler;
			limitDistTB.GotFocus		+= inputHandler;
			customPitchTB.GotFocus		+= inputHandler;
			rollFactorTB.GotFocus		+= inputHandler;
			advancedRTB.GotFocus		+= inputHandler;
			gpsKickinTB.GotFocus		+= inputHandler;
			minTB.GotFocus				+= inputHandler;
			maxTB.GotFocus				+= inputHandler;
			coeffATB.GotFocus			+= inputHandler;
			coeffBTB.GotFocus			+= inputHandler;
			noteTB.GotFocus				+= inputHandler;


			// initial set
			advancedRTB.Enabled = allowAdvCB.Checked;
            noFilterCB.Enabled = allowAdvCB.Checked;
            useAccelCB.Enabled = allowAdvCB.Checked;
            noCaliCB.Enabled = allowAdvCB.Checked;
            noZeroingCB.Enabled = allowAdvCB.Checked;
            saveBtn.Enabled = allowAdvCB.Checked;
			// Moving from no selection to 0 fires channelCB_SelectedIndexChanged. That handler
			// calls retrieveValue(false), so building the form already opens the card device and
			// loads the X-axis coefficients, or shows "cannot open file".
			channelCB.SelectedIndex = 0;
            // The combo holds a single entry until refreshUnit replaces its items.
            distUnitCB.SelectedIndex = distUnitIndex;
            // This fires rangeAcceCB_SelectedIndexChanged. With _gRangeIndex still 0 it returns at
            // once; with any other stored index it shows the range confirmation.
            rangeAcceCB.SelectedIndex = 0;
            // Index 1 is the 0.97 preset. The handler disables the custom box, and the next line
            // disables it again.
            pitchFactorCB.SelectedIndex = 1;
			// Index 1 is the -0.05 g preset. The handler keeps the custom braking box disabled.
			brakingTriggerCB.SelectedIndex = 1;
            customPitchTB.Enabled = false;
            
            // Since this may change even by the file loading at the startup.
            settingDefaultDir.Text = _fileFolder;

			// Initialize serial combo box
			for( int i = 0; i < MAX_SERIAL_PORT; i++ )
			{
				serialPortCB.Items.Add("COM"+i);
			}
			foreach( Parity parity in paritySet )
			{
				serialParityCB.Items.Add(parity);
			}
			foreach( int rate in baudRateSet )
			{
				serialRateCB.Items.Add(rate);
			}
			foreach( StopBits stopbit in stopBitSet )
			{
				serialStopBitCB.Items.Add(stopbit);
			}
			foreach( int rate in dataBitSet )
			{
				serialDataBitCB.Items.Add(rate);
			}
			// Must come after the fill loops. Selecting model 1 runs
			// gpsModelCB_SelectedIndexChanged, which sets the serial combos to preset positions
			// such as port 7 and rate 5, and those items must already exist.
			gpsModelCB.SelectedIndex = 1;

			// Starts in English units. refreshUnit fills in the default speed and distance limits
			// before getAllSettings reads every box into the static fields.
			_isEnglishUnit = true;
			// The designer sets unitEnglishRB.Checked before it hooks that button's handler, and
			// it leaves non-numeric text in the speed and distance boxes. Without this call, the
			// float.Parse calls in getAllSettings would throw.
			refreshUnit();

			// Every static field read here, which is all but the folder fields, is overwritten
			// from the controls as the designer and the lines above left them.
			getAllSettings();
		}

		/// <summary>
		/// base.Dispose releases the child controls. components is disposed only on an explicit
		/// dispose and only if it exists.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Several handlers hooked here, such as those on the combos and the unit radio button,
		/// fire later whenever code sets SelectedIndex or Checked. This is not only on user input.
		/// </summary>
		private void InitializeComponent()
		{
			this.settingTabs = new System.Windows.Forms.TabControl();
			this.generalTab_1 = new System.Windows.Forms.TabPage();
			this.gsp1HelpLink = new System.Windows.Forms.LinkLabel();
			this.weightUnitLabel = new System.Windows.Forms.Label();
			this.vehicleWeightTB = new System.Windows.Forms.TextBox();
			this.label11 = new System.Windows.Forms.Label();
			this.label42 = new System.Windows.Forms.Label();
			this.label41 = new System.Windows.Forms.Label();
			this.allowAdvCB = new System.Windows.Forms.CheckBox();
			this.label16 = new System.Windows.Forms.Label();
			this.unitMetricRB = new System.Windows.Forms.RadioButton();
			this.unitEnglishRB = new System.Windows.Forms.RadioButton();
			this.vehicleIdTB = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.autoSaveCB = new System.Windows.Forms.CheckBox();
			this.browseBT = new System.Windows.Forms.Button();
			this.label4 = new System.Windows.Forms.Label();
			this.settingDefaultDir = new System.Windows.Forms.TextBox();
			this.generalTab_2 = new System.Windows.Forms.TabPage();
			this.noPromptOnExitCB = new System.Windows.Forms.CheckBox();
			this.loadNowBT = new System.Windows.Forms.Button();
			this.promptOnLoadingCB = new System.Windows.Forms.CheckBox();
			this.promptOnSavingCB = new System.Windows.Forms.CheckBox();
			this.saveNowBT = new System.Windows.Forms.Button();
			this.loadConfigOnStartCB = new System.Windows.Forms.CheckBox();
			this.saveConfigOnExitCB = new System.Windows.Forms.CheckBox();
			this.gsp2HelpLink = new System.Windows.Forms.LinkLabel();
			this.promptAfterZeroingCB = new System.Windows.Forms.CheckBox();
			this.generalTab_3 = new System.Windows.Forms.TabPage();
			this.gsp3HelpLink = new System.Windows.Forms.LinkLabel();
			this.noteTB = new System.Windows.Forms.TextBox();
			this.label46 = new System.Windows.Forms.Label();
			this.limitTab = new System.Windows.Forms.TabPage();
			this.limitHelpLink = new System.Windows.Forms.LinkLabel();
			this.rangeAcceCB = new System.Windows.Forms.ComboBox();
			this.distUnitCB = new System.Windows.Forms.ComboBox();
			this.label15 = new System.Windows.Forms.Label();
			this.speedUnitLabel = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.limitTimeTB = new System.Windows.Forms.TextBox();
			this.limitDistTB = new System.Windows.Forms.TextBox();
			this.limitSpeedTB = new System.Windows.Forms.TextBox();
			this.label14 = new System.Windows.Forms.Label();
			this.label13 = new System.Windows.Forms.Label();
			this.label12 = new System.Windows.Forms.Label();
			this.label10 = new System.Windows.Forms.Label();
			this.label9 = new System.Windows.Forms.Label();
			this.triggerTab = new System.Windows.Forms.TabPage();
			this.label47 = new System.Windows.Forms.Label();
			this.brakingTriggerCB = new System.Windows.Forms.ComboBox();
			this.triggerHelpLink = new System.Windows.Forms.LinkLabel();
			this.label53 = new System.Windows.Forms.Label();
			this.label52 = new System.Windows.Forms.Label();
			this.customBrakingTriggerTB = new System.Windows.Forms.TextBox();
			this.label51 = new System.Windows.Forms.Label();
			this.label27 = new System.Windows.Forms.Label();
			this.acceTriggerTB = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.outputTab = new System.Windows.Forms.TabPage();
			this.label17 = new System.Windows.Forms.Label();
			this.outputGPSCB = new System.Windows.Forms.CheckBox();
			this.label32 = new System.Windows.Forms.Label();
			this.label29 = new System.Windows.Forms.Label();
			this.useYCB = new System.Windows.Forms.CheckBox();
			this.label1 = new System.Windows.Forms.Label();
			this.doNotUseYCB = new System.Windows.Forms.CheckBox();
			this.label20 = new System.Windows.Forms.Label();
			this.outputRawDataCB = new System.Windows.Forms.CheckBox();
			this.outputHelpLink = new System.Windows.Forms.LinkLabel();
			this.compTab = new System.Windows.Forms.TabPage();
			this.label8 = new System.Windows.Forms.Label();
			this.compHelpLink = new System.Windows.Forms.LinkLabel();
			this.pitchFactorCB = new System.Windows.Forms.ComboBox();
			this.label28 = new System.Windows.Forms.Label();
			this.rollFactorTB = new System.Windows.Forms.TextBox();
			this.customPitchTB = new System.Windows.Forms.TextBox();
			this.label19 = new System.Windows.Forms.Label();
			this.label50 = new System.Windows.Forms.Label();
			this.gpsTab = new System.Windows.Forms.TabPage();
			this.label45 = new System.Windows.Forms.Label();
			this.gpsModelCB = new System.Windows.Forms.ComboBox();
			this.gpsHelpLink = new System.Windows.Forms.LinkLabel();
			this.label26 = new System.Windows.Forms.Label();
			this.gpsKickinTB = new System.Windows.Forms.TextBox();
			this.label7 = new System.Windows.Forms.Label();
			this.serialStopBitCB = new System.Windows.Forms.ComboBox();
			this.serialDataBitCB = new System.Windows.Forms.ComboBox();
			this.serialParityCB = new System.Windows.Forms.ComboBox();
			this.serialRateCB = new System.Windows.Forms.ComboBox();
			this.serialPortCB = new System.Windows.Forms.ComboBox();
			this.gpsTestBT = new System.Windows.Forms.Button();
			this.label25 = new System.Windows.Forms.Label();
			this.label24 = new System.Windows.Forms.Label();
			this.label23 = new System.Windows.Forms.Label();
			this.label22 = new System.Windows.Forms.Label();
			this.label21 = new System.Windows.Forms.Label();
			this.advancedTab = new System.Windows.Forms.TabPage();
			this.advancedHelpLink = new System.Windows.Forms.LinkLabel();
			this.noZeroingCB = new System.Windows.Forms.CheckBox();
			this.label44 = new System.Windows.Forms.Label();
			this.noFilterCB = new System.Windows.Forms.CheckBox();
			this.label43 = new System.Windows.Forms.Label();
			this.label40 = new System.Windows.Forms.Label();
			this.noCaliCB = new System.Windows.Forms.CheckBox();
			this.label31 = new System.Windows.Forms.Label();
			this.useAccelCB = new System.Windows.Forms.CheckBox();
			this.advancedRTB = new System.Windows.Forms.TextBox();
			this.label18 = new System.Windows.Forms.Label();
			this.label30 = new System.Windows.Forms.Label();
			this.caliTab = new System.Windows.Forms.TabPage();
			this.caliHelpLink = new System.Windows.Forms.LinkLabel();
			this.label39 = new System.Windows.Forms.Label();
			this.retrieveBtn = new System.Windows.Forms.Button();
			this.coeffBTB = new System.Windows.Forms.TextBox();
			this.label33 = new System.Windows.Forms.Label();
			this.label34 = new System.Windows.Forms.Label();
			this.coeffATB = new System.Windows.Forms.TextBox();
			this.saveBtn = new System.Windows.Forms.Button();
			this.label35 = new System.Windows.Forms.Label();
			this.label36 = new System.Windows.Forms.Label();
			this.channelCB = new System.Windows.Forms.ComboBox();
			this.label37 = new System.Windows.Forms.Label();
			this.label38 = new System.Windows.Forms.Label();
			this.maxTB = new System.Windows.Forms.TextBox();
			this.minTB = new System.Windows.Forms.TextBox();
			this.computeBtn = new System.Windows.Forms.Button();
			this.inputPanel1 = new Microsoft.WindowsCE.Forms.InputPanel();
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.label48 = new System.Windows.Forms.Label();
			this.label49 = new System.Windows.Forms.Label();
			this.settingTabs.SuspendLayout();
			this.generalTab_1.SuspendLayout();
			this.generalTab_2.SuspendLayout();
			this.generalTab_3.SuspendLayout();
			this.limitTab.SuspendLayout();
			this.triggerTab.SuspendLayout();
			this.outputTab.SuspendLayout();
			this.compTab.SuspendLayout();
			this.gpsTab.SuspendLayout();
			this.advancedTab.SuspendLayout();
			this.caliTab.SuspendLayout();
			this.SuspendLayout();
			// 
			// settingTabs
			// 
			this.settingTabs.Controls.Add(this.generalTab_1);
			this.settingTabs.Controls.Add(this.generalTab_2);
			this.settingTabs.Controls.Add(this.generalTab_3);
			this.settingTabs.Controls.Add(this.limitTab);
			this.settingTabs.Controls.Add(this.triggerTab);
			this.settingTabs.Controls.Add(this.outputTab);
			this.settingTabs.Controls.Add(this.compTab);
			this.settingTabs.Controls.Add(this.gpsTab);
			this.settingTabs.Controls.Add(this.advancedTab);
			this.settingTabs.Controls.Add(this.caliTab);
			this.settingTabs.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular);
			this.settingTabs.Location = new System.Drawing.Point(0, 0);
			this.settingTabs.Name = "settingTabs";
			this.settingTabs.SelectedIndex = 0;
			this.settingTabs.Size = new System.Drawing.Size(240, 269);
			this.settingTabs.TabIndex = 2;
			// 
			// generalTab_1
			// 
			this.generalTab_1.Controls.Add(this.label49);
			this.generalTab_1.Controls.Add(this.label48);
			this.generalTab_1.Controls.Add(this.gsp1HelpLink);
			this.generalTab_1.Controls.Add(this.weightUnitLabel);
			this.generalTab_1.Controls.Add(this.vehicleWeightTB);
			this.generalTab_1.Controls.Add(this.label11);
			this.generalTab_1.Controls.Add(this.label42);
			this.generalTab_1.Controls.Add(this.label41);
			this.generalTab_1.Controls.Add(this.allowAdvCB);
			this.generalTab_1.Controls.Add(this.label16);
			this.generalTab_1.Controls.Add(this.unitMetricRB);
			this.generalTab_1.Controls.Add(this.unitEnglishRB);
			this.generalTab_1.Controls.Add(this.vehicleIdTB);
			this.generalTab_1.Controls.Add(this.label3);
			this.generalTab_1.Controls.Add(this.autoSaveCB);
			this.generalTab_1.Controls.Add(this.browseBT);
			this.generalTab_1.Controls.Add(this.label4);
			this.generalTab_1.Controls.Add(this.settingDefaultDir);
			this.generalTab_1.Location = new System.Drawing.Point(0, 0);
			this.generalTab_1.Name = "generalTab_1";
			this.generalTab_1.Size = new System.Drawing.Size(240, 246);
			this.generalTab_1.Text = "GP1";
			// 
			// gsp1HelpLink
			// 
			this.gsp1HelpLink.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Underline);
			this.gsp1HelpLink.Location = new System.Drawing.Point(20, 4);
			this.gsp1HelpLink.Name = "gsp1HelpLink";
			this.gsp1HelpLink.Size = new System.Drawing.Size(198, 20);
			this.gsp1HelpLink.TabIndex = 27;
			this.gsp1HelpLink.Text = "General Settings Page 1";
			this.gsp1HelpLink.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.gsp1HelpLink.Click += new System.EventHandler(this.gsp1HelpLink_Click);
			// 
			// weightUnitLabel
			// 
			this.weightUnitLabel.Location = new System.Drawing.Point(176, 66);
			this.weightUnitLabel.Name = "weightUnitLabel";
			this.weightUnitLabel.Size = new System.Drawing.Size(51, 20);
			this.weightUnitLabel.Text = "(pound)";
			// 
			// vehicleWeightTB
			// 
			this.vehicleWeightTB.Location = new System.Drawing.Point(109, 65);
			this.vehicleWeightTB.Name = "vehicleWeightTB";
			this.vehicleWeightTB.Size = new System.Drawing.Size(51, 21);
			this.vehicleWeightTB.TabIndex = 20;
			// 
			// label11
			// 
			this.label11.Location = new System.Drawing.Point(3, 66);
			this.label11.Name = "label11";
			this.label11.Size = new System.Drawing.Size(100, 20);
			this.label11.Text = "Vehicle Weight:";
			// 
			// label42
			// 
			this.label42.Location = new System.Drawing.Point(30, 209);
			this.label42.Name = "label42";
			this.label42.Size = new System.Drawing.Size(203, 35);
			this.label42.Text = "Allow changing advanced settings and calibration coefficients in card";
			// 
			// label41
			// 
			this.label41.Location = new System.Drawing.Point(30, 185);
			this.label41.Name = "label41";
			this.label41.Size = new System.Drawing.Size(210, 20);
			this.label41.Text = "Auto save data when start sampling";
			// 
			// allowAdvCB
			// 
			this.allowAdvCB.Location = new System.Drawing.Point(6, 209);
			this.allowAdvCB.Name = "allowAdvCB";
			this.allowAdvCB.Size = new System.Drawing.Size(22, 20);
			this.allowAdvCB.TabIndex = 14;
			this.allowAdvCB.CheckStateChanged += new System.EventHandler(this.allowAdvCB_CheckStateChanged);
			// 
			// label16
			// 
			this.label16.Location = new System.Drawing.Point(8, 157);
			this.label16.Name = "label16";
			this.label16.Size = new System.Drawing.Size(37, 20);
			this.label16.Text = "Unit:";
			// 
			// unitMetricRB
			// 
			this.unitMetricRB.Location = new System.Drawing.Point(126, 157);
			this.unitMetricRB.Name = "unitMetricRB";
			this.unitMetricRB.Size = new System.Drawing.Size(64, 20);
			this.unitMetricRB.TabIndex = 10;
			this.unitMetricRB.TabStop = false;
			this.unitMetricRB.Text = "Metric";
			this.unitMetricRB.CheckedChanged += new System.EventHandler(this.unitMetricRB_CheckedChanged);
			// 
			// unitEnglishRB
			// 
			this.unitEnglishRB.Checked = true;
			this.unitEnglishRB.Location = new System.Drawing.Point(51, 157);
			this.unitEnglishRB.Name = "unitEnglishRB";
			this.unitEnglishRB.Size = new System.Drawing.Size(69, 20);
			this.unitEnglishRB.TabIndex = 9;
			this.unitEnglishRB.Text = "English";
			this.unitEnglishRB.CheckedChanged += new System.EventHandler(this.unitEnglishRB_CheckedChanged);
			// 
			// vehicleIdTB
			// 
			this.vehicleIdTB.Location = new System.Drawing.Point(77, 31);
			this.vehicleIdTB.Name = "vehicleIdTB";
			this.vehicleIdTB.Size = new System.Drawing.Size(150, 21);
			this.vehicleIdTB.TabIndex = 0;
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(3, 26);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(68, 18);
			this.label3.Text = "Vehicle ID:";
			// 
			// autoSaveCB
			// 
			this.autoSaveCB.Enabled = false;
			this.autoSaveCB.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.autoSaveCB.Location = new System.Drawing.Point(6, 183);
			this.autoSaveCB.Name = "autoSaveCB";
			this.autoSaveCB.Size = new System.Drawing.Size(23, 20);
			this.autoSaveCB.TabIndex = 3;
			// 
			// browseBT
			// 
			this.browseBT.Location = new System.Drawing.Point(182, 121);
			this.browseBT.Name = "browseBT";
			this.browseBT.Size = new System.Drawing.Size(52, 18);
			this.browseBT.TabIndex = 5;
			this.browseBT.Text = "Browse";
			this.browseBT.Click += new System.EventHandler(this.browseBT_Click);
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(7, 103);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(189, 15);
			this.label4.Text = "Default Directory to Save Files:";
			// 
			// settingDefaultDir
			// 
			this.settingDefaultDir.Location = new System.Drawing.Point(7, 121);
			this.settingDefaultDir.Name = "settingDefaultDir";
			this.settingDefaultDir.Size = new System.Drawing.Size(169, 21);
			this.settingDefaultDir.TabIndex = 7;
			this.settingDefaultDir.Text = "/My Documents/Personal";
			// 
			// generalTab_2
			// 
			this.generalTab_2.Controls.Add(this.noPromptOnExitCB);
			this.generalTab_2.Controls.Add(this.loadNowBT);
			this.generalTab_2.Controls.Add(this.promptOnLoadingCB);
			this.generalTab_2.Controls.Add(this.promptOnSavingCB);
			this.generalTab_2.Controls.Add(this.saveNowBT);
			this.generalTab_2.Controls.Add(this.loadConfigOnStartCB);
			this.generalTab_2.Controls.Add(this.saveConfigOnExitCB);
			this.generalTab_2.Controls.Add(this.gsp2HelpLink);
			this.generalTab_2.Controls.Add(this.promptAfterZeroingCB);
			this.generalTab_2.Location = new System.Drawing.Point(0, 0);
			this.generalTab_2.Name = "generalTab_2";
			this.generalTab_2.Size = new System.Drawing.Size(240, 246);
			this.generalTab_2.Text = "GP2";
			// 
			// noPromptOnExitCB
			// 
			this.noPromptOnExitCB.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.noPromptOnExitCB.Location = new System.Drawing.Point(3, 48);
			this.noPromptOnExitCB.Name = "noPromptOnExitCB";
			this.noPromptOnExitCB.Size = new System.Drawing.Size(237, 20);
			this.noPromptOnExitCB.TabIndex = 15;
			this.noPromptOnExitCB.Text = "Do NOT Prompt Confirmation When Exit";
			this.noPromptOnExitCB.CheckStateChanged += new System.EventHandler(this.noPromptOnExitCB_CheckStateChanged);
			// 
			// loadNowBT
			// 
			this.loadNowBT.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
			this.loadNowBT.Location = new System.Drawing.Point(167, 135);
			this.loadNowBT.Name = "loadNowBT";
			this.loadNowBT.Size = new System.Drawing.Size(64, 20);
			this.loadNowBT.TabIndex = 14;
			this.loadNowBT.Text = "Load Now";
			this.loadNowBT.Click += new System.EventHandler(this.loadNowBT_Click);
			// 
			// promptOnLoadingCB
			// 
			this.promptOnLoadingCB.Enabled = false;
			this.promptOnLoadingCB.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.promptOnLoadingCB.Location = new System.Drawing.Point(21, 153);
			this.promptOnLoadingCB.Name = "promptOnLoadingCB";
			this.promptOnLoadingCB.Size = new System.Drawing.Size(164, 20);
			this.promptOnLoadingCB.TabIndex = 12;
			this.promptOnLoadingCB.Text = "Prompt on Loading Settings";
			this.promptOnLoadingCB.CheckStateChanged += new System.EventHandler(this.promptOnLoadingCB_CheckStateChanged);
			// 
			// promptOnSavingCB
			// 
			this.promptOnSavingCB.Enabled = false;
			this.promptOnSavingCB.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.promptOnSavingCB.Location = new System.Drawing.Point(21, 105);
			this.promptOnSavingCB.Name = "promptOnSavingCB";
			this.promptOnSavingCB.Size = new System.Drawing.Size(164, 20);
			this.promptOnSavingCB.TabIndex = 11;
			this.promptOnSavingCB.Text = "Prompt on Saving Settings";
			this.promptOnSavingCB.CheckStateChanged += new System.EventHandler(this.promptOnSavingCB_CheckStateChanged);
			// 
			// saveNowBT
			// 
			this.saveNowBT.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
			this.saveNowBT.Location = new System.Drawing.Point(166, 83);
			this.saveNowBT.Name = "saveNowBT";
			this.saveNowBT.Size = new System.Drawing.Size(64, 20);
			this.saveNowBT.TabIndex = 10;
			this.saveNowBT.Text = "Save Now";
			this.saveNowBT.Click += new System.EventHandler(this.saveNowBT_Click);
			// 
			// loadConfigOnStartCB
			// 
			this.loadConfigOnStartCB.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.loadConfigOnStartCB.Location = new System.Drawing.Point(3, 131);
			this.loadConfigOnStartCB.Name = "loadConfigOnStartCB";
			this.loadConfigOnStartCB.Size = new System.Drawing.Size(205, 20);
			this.loadConfigOnStartCB.TabIndex = 9;
			this.loadConfigOnStartCB.Text = "Load Settings on Startup";
			this.loadConfigOnStartCB.CheckStateChanged += new System.EventHandler(this.loadConfigOnStartCB_CheckStateChanged);
			// 
			// saveConfigOnExitCB
			// 
			this.saveConfigOnExitCB.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.saveConfigOnExitCB.Location = new System.Drawing.Point(3, 83);
			this.saveConfigOnExitCB.Name = "saveConfigOnExitCB";
			this.saveConfigOnExitCB.Size = new System.Drawing.Size(139, 20);
			this.saveConfigOnExitCB.TabIndex = 8;
			this.saveConfigOnExitCB.Text = "Save Settings on Exit";
			this.saveConfigOnExitCB.CheckStateChanged += new System.EventHandler(this.saveConfigOnExitCB_CheckStateChanged);
			// 
			// gsp2HelpLink
			// 
			this.gsp2HelpLink.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Underline);
			this.gsp2HelpLink.Location = new System.Drawing.Point(43, 4);
			this.gsp2HelpLink.Name = "gsp2HelpLink";
			this.gsp2HelpLink.Size = new System.Drawing.Size(169, 18);
			this.gsp2HelpLink.TabIndex = 6;
			this.gsp2HelpLink.Text = "General Settings Page 2";
			this.gsp2HelpLink.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.gsp2HelpLink.Click += new System.EventHandler(this.gsp2HelpLink_Click);
			// 
			// promptAfterZeroingCB
			// 
			this.promptAfterZeroingCB.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.promptAfterZeroingCB.Location = new System.Drawing.Point(3, 22);
			this.promptAfterZeroingCB.Name = "promptAfterZeroingCB";
			this.promptAfterZeroingCB.Size = new System.Drawing.Size(232, 20);
			this.promptAfterZeroingCB.TabIndex = 1;
			this.promptAfterZeroingCB.Text = "Prompt for User Ready after Zeroing";
			// 
			// generalTab_3
			// 
			this.generalTab_3.Controls.Add(this.gsp3HelpLink);
			this.generalTab_3.Controls.Add(this.noteTB);
			this.generalTab_3.Controls.Add(this.label46);
			this.generalTab_3.Location = new System.Drawing.Point(0, 0);
			this.generalTab_3.Name = "generalTab_3";
			this.generalTab_3.Size = new System.Drawing.Size(240, 246);
			this.generalTab_3.Text = "GP3";
			// 
			// gsp3HelpLink
			// 
			this.gsp3HelpLink.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Underline);
			this.gsp3HelpLink.Location = new System.Drawing.Point(43, 11);
			this.gsp3HelpLink.Name = "gsp3HelpLink";
			this.gsp3HelpLink.Size = new System.Drawing.Size(169, 24);
			this.gsp3HelpLink.TabIndex = 9;
			this.gsp3HelpLink.Text = "General Settings Page 3";
			this.gsp3HelpLink.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.gsp3HelpLink.Click += new System.EventHandler(this.gsp3HelpLink_Click);
			// 
			// noteTB
			// 
			this.noteTB.Location = new System.Drawing.Point(7, 68);
			this.noteTB.Multiline = true;
			this.noteTB.Name = "noteTB";
			this.noteTB.Size = new System.Drawing.Size(226, 60);
			this.noteTB.TabIndex = 8;
			// 
			// label46
			// 
			this.label46.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.label46.Location = new System.Drawing.Point(11, 35);
			this.label46.Name = "label46";
			this.label46.Size = new System.Drawing.Size(226, 30);
			this.label46.Text = "Additional Note (optional. will be saved with data):";
			// 
			// limitTab
			// 
			this.limitTab.Controls.Add(this.limitHelpLink);
			this.limitTab.Controls.Add(this.rangeAcceCB);
			this.limitTab.Controls.Add(this.distUnitCB);
			this.limitTab.Controls.Add(this.label15);
			this.limitTab.Controls.Add(this.speedUnitLabel);
			this.limitTab.Controls.Add(this.label6);
			this.limitTab.Controls.Add(this.label5);
			this.limitTab.Controls.Add(this.limitTimeTB);
			this.limitTab.Controls.Add(this.limitDistTB);
			this.limitTab.Controls.Add(this.limitSpeedTB);
			this.limitTab.Controls.Add(this.label14);
			this.limitTab.Controls.Add(this.label13);
			this.limitTab.Controls.Add(this.label12);
			this.limitTab.Controls.Add(this.label10);
			this.limitTab.Controls.Add(this.label9);
			this.limitTab.Location = new System.Drawing.Point(0, 0);
			this.limitTab.Name = "limitTab";
			this.limitTab.Size = new System.Drawing.Size(232, 243);
			this.limitTab.Text = "Limit";
			// 
			// limitHelpLink
			// 
			this.limitHelpLink.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Underline);
			this.limitHelpLink.Location = new System.Drawing.Point(37, 4);
			this.limitHelpLink.Name = "limitHelpLink";
			this.limitHelpLink.Size = new System.Drawing.Size(159, 18);
			this.limitHelpLink.TabIndex = 35;
			this.limitHelpLink.Text = "Limit/Range Settings";
			this.limitHelpLink.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.limitHelpLink.Click += new System.EventHandler(this.limitHelpLink_Click);
			// 
			// rangeAcceCB
			// 
			this.rangeAcceCB.Items.Add("1.5");
			this.rangeAcceCB.Items.Add("2.0");
			this.rangeAcceCB.Items.Add("4.0");
			this.rangeAcceCB.Items.Add("6.0");
			this.rangeAcceCB.Location = new System.Drawing.Point(138, 191);
			this.rangeAcceCB.Name = "rangeAcceCB";
			this.rangeAcceCB.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.rangeAcceCB.Size = new System.Drawing.Size(48, 22);
			this.rangeAcceCB.TabIndex = 25;
			this.rangeAcceCB.SelectedIndexChanged += new System.EventHandler(this.rangeAcceCB_SelectedIndexChanged);
			// 
			// distUnitCB
			// 
			this.distUnitCB.Items.Add("ByCode");
			this.distUnitCB.Location = new System.Drawing.Point(150, 97);
			this.distUnitCB.Name = "distUnitCB";
			this.distUnitCB.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.distUnitCB.Size = new System.Drawing.Size(60, 22);
			this.distUnitCB.TabIndex = 14;
			// 
			// label15
			// 
			this.label15.Location = new System.Drawing.Point(6, 32);
			this.label15.Name = "label15";
			this.label15.Size = new System.Drawing.Size(234, 35);
			this.label15.Text = "Stopping Limits: system will stop when one of the following limits is reached.";
			// 
			// speedUnitLabel
			// 
			this.speedUnitLabel.Location = new System.Drawing.Point(190, 165);
			this.speedUnitLabel.Name = "speedUnitLabel";
			this.speedUnitLabel.Size = new System.Drawing.Size(43, 20);
			this.speedUnitLabel.Text = "(mph)";
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(192, 193);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(25, 20);
			this.label6.Text = "(g)";
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(150, 71);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(54, 20);
			this.label5.Text = "(second)";
			// 
			// limitTimeTB
			// 
			this.limitTimeTB.Location = new System.Drawing.Point(105, 70);
			this.limitTimeTB.Name = "limitTimeTB";
			this.limitTimeTB.Size = new System.Drawing.Size(39, 21);
			this.limitTimeTB.TabIndex = 4;
			this.limitTimeTB.Text = "40";
			// 
			// limitDistTB
			// 
			this.limitDistTB.Location = new System.Drawing.Point(105, 97);
			this.limitDistTB.Name = "limitDistTB";
			this.limitDistTB.Size = new System.Drawing.Size(39, 21);
			this.limitDistTB.TabIndex = 5;
			this.limitDistTB.Text = "code";
			// 
			// limitSpeedTB
			// 
			this.limitSpeedTB.Location = new System.Drawing.Point(138, 164);
			this.limitSpeedTB.Name = "limitSpeedTB";
			this.limitSpeedTB.Size = new System.Drawing.Size(39, 21);
			this.limitSpeedTB.TabIndex = 6;
			this.limitSpeedTB.Text = "code";
			// 
			// label14
			// 
			this.label14.Location = new System.Drawing.Point(11, 97);
			this.label14.Name = "label14";
			this.label14.Size = new System.Drawing.Size(96, 21);
			this.label14.Text = "Distance Limit:";
			// 
			// label13
			// 
			this.label13.Location = new System.Drawing.Point(7, 169);
			this.label13.Name = "label13";
			this.label13.Size = new System.Drawing.Size(77, 16);
			this.label13.Text = "Speed:";
			// 
			// label12
			// 
			this.label12.Location = new System.Drawing.Point(6, 193);
			this.label12.Name = "label12";
			this.label12.Size = new System.Drawing.Size(116, 20);
			this.label12.Text = "Acceleration Range:";
			// 
			// label10
			// 
			this.label10.Location = new System.Drawing.Point(11, 70);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(77, 16);
			this.label10.Text = "Time Limit:";
			// 
			// label9
			// 
			this.label9.Location = new System.Drawing.Point(6, 131);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(225, 30);
			this.label9.Text = "Range Settings: affect the range of the sensor and graphs.";
			// 
			// triggerTab
			// 
			this.triggerTab.Controls.Add(this.label47);
			this.triggerTab.Controls.Add(this.brakingTriggerCB);
			this.triggerTab.Controls.Add(this.triggerHelpLink);
			this.triggerTab.Controls.Add(this.label53);
			this.triggerTab.Controls.Add(this.label52);
			this.triggerTab.Controls.Add(this.customBrakingTriggerTB);
			this.triggerTab.Controls.Add(this.label51);
			this.triggerTab.Controls.Add(this.label27);
			this.triggerTab.Controls.Add(this.acceTriggerTB);
			this.triggerTab.Controls.Add(this.label2);
			this.triggerTab.Location = new System.Drawing.Point(0, 0);
			this.triggerTab.Name = "triggerTab";
			this.triggerTab.Size = new System.Drawing.Size(232, 243);
			this.triggerTab.Text = "Trigger";
			// 
			// label47
			// 
			this.label47.Location = new System.Drawing.Point(36, 157);
			this.label47.Name = "label47";
			this.label47.Size = new System.Drawing.Size(96, 20);
			this.label47.Text = "custom number:";
			this.label47.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// brakingTriggerCB
			// 
			this.brakingTriggerCB.Items.Add("-0.01g (smooth road surface)");
			this.brakingTriggerCB.Items.Add("-0.05g (normal road surface)");
			this.brakingTriggerCB.Items.Add("-0.10g (rough road surface)");
			this.brakingTriggerCB.Items.Add("custom number");
			this.brakingTriggerCB.Location = new System.Drawing.Point(21, 123);
			this.brakingTriggerCB.Name = "brakingTriggerCB";
			this.brakingTriggerCB.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.brakingTriggerCB.Size = new System.Drawing.Size(201, 22);
			this.brakingTriggerCB.TabIndex = 16;
			this.brakingTriggerCB.SelectedIndexChanged += new System.EventHandler(this.triggerBrakingCB_SelectedIndexChanged);
			// 
			// triggerHelpLink
			// 
			this.triggerHelpLink.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Underline);
			this.triggerHelpLink.Location = new System.Drawing.Point(45, 4);
			this.triggerHelpLink.Name = "triggerHelpLink";
			this.triggerHelpLink.Size = new System.Drawing.Size(148, 20);
			this.triggerHelpLink.TabIndex = 10;
			this.triggerHelpLink.Text = "Trigger Settings";
			this.triggerHelpLink.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.triggerHelpLink.Click += new System.EventHandler(this.triggerHelpLink_Click);
			// 
			// label53
			// 
			this.label53.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular);
			this.label53.Location = new System.Drawing.Point(138, 157);
			this.label53.Name = "label53";
			this.label53.Size = new System.Drawing.Size(16, 20);
			this.label53.Text = "-";
			this.label53.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// label52
			// 
			this.label52.Location = new System.Drawing.Point(197, 157);
			this.label52.Name = "label52";
			this.label52.Size = new System.Drawing.Size(23, 20);
			this.label52.Text = "(g)";
			// 
			// customBrakingTriggerTB
			// 
			this.customBrakingTriggerTB.Enabled = false;
			this.customBrakingTriggerTB.Location = new System.Drawing.Point(155, 157);
			this.customBrakingTriggerTB.Name = "customBrakingTriggerTB";
			this.customBrakingTriggerTB.Size = new System.Drawing.Size(36, 21);
			this.customBrakingTriggerTB.TabIndex = 6;
			this.customBrakingTriggerTB.Text = "0.05";
			// 
			// label51
			// 
			this.label51.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.label51.Location = new System.Drawing.Point(7, 78);
			this.label51.Name = "label51";
			this.label51.Size = new System.Drawing.Size(134, 42);
			this.label51.Text = "Braking Mode Deceleration G Trigger Value (negative number):";
			// 
			// label27
			// 
			this.label27.Location = new System.Drawing.Point(199, 46);
			this.label27.Name = "label27";
			this.label27.Size = new System.Drawing.Size(23, 20);
			this.label27.Text = "(g)";
			// 
			// acceTriggerTB
			// 
			this.acceTriggerTB.Location = new System.Drawing.Point(157, 45);
			this.acceTriggerTB.Name = "acceTriggerTB";
			this.acceTriggerTB.Size = new System.Drawing.Size(36, 21);
			this.acceTriggerTB.TabIndex = 2;
			this.acceTriggerTB.Text = "0.10";
			// 
			// label2
			// 
			this.label2.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.label2.Location = new System.Drawing.Point(7, 37);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(144, 29);
			this.label2.Text = "Acceleration Mode Auto \r\nStart G Trigger Value: ";
			// 
			// outputTab
			// 
			this.outputTab.Controls.Add(this.label17);
			this.outputTab.Controls.Add(this.outputGPSCB);
			this.outputTab.Controls.Add(this.label32);
			this.outputTab.Controls.Add(this.label29);
			this.outputTab.Controls.Add(this.useYCB);
			this.outputTab.Controls.Add(this.label1);
			this.outputTab.Controls.Add(this.doNotUseYCB);
			this.outputTab.Controls.Add(this.label20);
			this.outputTab.Controls.Add(this.outputRawDataCB);
			this.outputTab.Controls.Add(this.outputHelpLink);
			this.outputTab.Location = new System.Drawing.Point(0, 0);
			this.outputTab.Name = "outputTab";
			this.outputTab.Size = new System.Drawing.Size(232, 243);
			this.outputTab.Text = "Output";
			// 
			// label17
			// 
			this.label17.Location = new System.Drawing.Point(36, 188);
			this.label17.Name = "label17";
			this.label17.Size = new System.Drawing.Size(191, 43);
			this.label17.Text = "Generate GPS location and speed output. (Warning: required memory size will be double.)";
			// 
			// outputGPSCB
			// 
			this.outputGPSCB.Location = new System.Drawing.Point(7, 188);
			this.outputGPSCB.Name = "outputGPSCB";
			this.outputGPSCB.Size = new System.Drawing.Size(23, 20);
			this.outputGPSCB.TabIndex = 16;
			// 
			// label32
			// 
			this.label32.Location = new System.Drawing.Point(7, 31);
			this.label32.Name = "label32";
			this.label32.Size = new System.Drawing.Size(220, 32);
			this.label32.Text = "Please consult document for those settings.";
			// 
			// label29
			// 
			this.label29.Location = new System.Drawing.Point(36, 100);
			this.label29.Name = "label29";
			this.label29.Size = new System.Drawing.Size(191, 36);
			this.label29.Text = "Use lateral acceleration for computation in all modes.";
			// 
			// useYCB
			// 
			this.useYCB.Location = new System.Drawing.Point(7, 100);
			this.useYCB.Name = "useYCB";
			this.useYCB.Size = new System.Drawing.Size(23, 20);
			this.useYCB.TabIndex = 12;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(36, 66);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(197, 34);
			this.label1.Text = "Do NOT use lateral acceleration for computation in braking mode";
			// 
			// doNotUseYCB
			// 
			this.doNotUseYCB.Location = new System.Drawing.Point(7, 66);
			this.doNotUseYCB.Name = "doNotUseYCB";
			this.doNotUseYCB.Size = new System.Drawing.Size(23, 24);
			this.doNotUseYCB.TabIndex = 10;
			// 
			// label20
			// 
			this.label20.Location = new System.Drawing.Point(36, 136);
			this.label20.Name = "label20";
			this.label20.Size = new System.Drawing.Size(191, 43);
			this.label20.Text = "Include X/Y/Z acceleration data in output data files. (Warning: file size will be almost doubled.)";
			// 
			// outputRawDataCB
			// 
			this.outputRawDataCB.Location = new System.Drawing.Point(7, 136);
			this.outputRawDataCB.Name = "outputRawDataCB";
			this.outputRawDataCB.Size = new System.Drawing.Size(23, 20);
			this.outputRawDataCB.TabIndex = 9;
			// 
			// outputHelpLink
			// 
			this.outputHelpLink.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Underline);
			this.outputHelpLink.Location = new System.Drawing.Point(25, 11);
			this.outputHelpLink.Name = "outputHelpLink";
			this.outputHelpLink.Size = new System.Drawing.Size(191, 20);
			this.outputHelpLink.TabIndex = 6;
			this.outputHelpLink.Text = "Output Settings";
			this.outputHelpLink.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.outputHelpLink.Click += new System.EventHandler(this.outputHelpLink_Click);
			// 
			// compTab
			// 
			this.compTab.Controls.Add(this.label8);
			this.compTab.Controls.Add(this.compHelpLink);
			this.compTab.Controls.Add(this.pitchFactorCB);
			this.compTab.Controls.Add(this.label28);
			this.compTab.Controls.Add(this.rollFactorTB);
			this.compTab.Controls.Add(this.customPitchTB);
			this.compTab.Controls.Add(this.label19);
			this.compTab.Controls.Add(this.label50);
			this.compTab.Location = new System.Drawing.Point(0, 0);
			this.compTab.Name = "compTab";
			this.compTab.Size = new System.Drawing.Size(232, 243);
			this.compTab.Text = "Comp";
			// 
			// label8
			// 
			this.label8.Location = new System.Drawing.Point(7, 164);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(226, 51);
			this.label8.Text = "Note: those factors are applied to all except the Raw Data and Calibration modes.";
			// 
			// compHelpLink
			// 
			this.compHelpLink.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Underline);
			this.compHelpLink.Location = new System.Drawing.Point(18, 12);
			this.compHelpLink.Name = "compHelpLink";
			this.compHelpLink.Size = new System.Drawing.Size(215, 20);
			this.compHelpLink.TabIndex = 10;
			this.compHelpLink.Text = "Compensation Settings";
			this.compHelpLink.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.compHelpLink.Click += new System.EventHandler(this.compHelpLink_Click);
			// 
			// pitchFactorCB
			// 
			this.pitchFactorCB.Items.Add("Low, No Suspension (1.000)");
			this.pitchFactorCB.Items.Add("Normal (0.970)");
			this.pitchFactorCB.Items.Add("High   (0.940)");
			this.pitchFactorCB.Items.Add("Very High (0.910)");
			this.pitchFactorCB.Items.Add("Extrerme High (0.880)");
			this.pitchFactorCB.Items.Add("Use Custom Number Below");
			this.pitchFactorCB.Location = new System.Drawing.Point(18, 55);
			this.pitchFactorCB.Name = "pitchFactorCB";
			this.pitchFactorCB.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.pitchFactorCB.Size = new System.Drawing.Size(215, 22);
			this.pitchFactorCB.TabIndex = 9;
			this.pitchFactorCB.SelectedIndexChanged += new System.EventHandler(this.pitchFactorCB_SelectedIndexChanged);
			// 
			// label28
			// 
			this.label28.Location = new System.Drawing.Point(90, 93);
			this.label28.Name = "label28";
			this.label28.Size = new System.Drawing.Size(100, 20);
			this.label28.Text = "Custom Number:";
			// 
			// rollFactorTB
			// 
			this.rollFactorTB.Location = new System.Drawing.Point(90, 129);
			this.rollFactorTB.Name = "rollFactorTB";
			this.rollFactorTB.Size = new System.Drawing.Size(37, 21);
			this.rollFactorTB.TabIndex = 4;
			this.rollFactorTB.Text = "1.00";
			// 
			// customPitchTB
			// 
			this.customPitchTB.Location = new System.Drawing.Point(196, 92);
			this.customPitchTB.Name = "customPitchTB";
			this.customPitchTB.Size = new System.Drawing.Size(37, 21);
			this.customPitchTB.TabIndex = 3;
			this.customPitchTB.Text = "0.97";
			// 
			// label19
			// 
			this.label19.Location = new System.Drawing.Point(7, 130);
			this.label19.Name = "label19";
			this.label19.Size = new System.Drawing.Size(80, 20);
			this.label19.Text = "Roll Factor:";
			// 
			// label50
			// 
			this.label50.Location = new System.Drawing.Point(7, 32);
			this.label50.Name = "label50";
			this.label50.Size = new System.Drawing.Size(101, 20);
			this.label50.Text = "Pitch Factor:";
			// 
			// gpsTab
			// 
			this.gpsTab.Controls.Add(this.label45);
			this.gpsTab.Controls.Add(this.gpsModelCB);
			this.gpsTab.Controls.Add(this.gpsHelpLink);
			this.gpsTab.Controls.Add(this.label26);
			this.gpsTab.Controls.Add(this.gpsKickinTB);
			this.gpsTab.Controls.Add(this.label7);
			this.gpsTab.Controls.Add(this.serialStopBitCB);
			this.gpsTab.Controls.Add(this.serialDataBitCB);
			this.gpsTab.Controls.Add(this.serialParityCB);
			this.gpsTab.Controls.Add(this.serialRateCB);
			this.gpsTab.Controls.Add(this.serialPortCB);
			this.gpsTab.Controls.Add(this.gpsTestBT);
			this.gpsTab.Controls.Add(this.label25);
			this.gpsTab.Controls.Add(this.label24);
			this.gpsTab.Controls.Add(this.label23);
			this.gpsTab.Controls.Add(this.label22);
			this.gpsTab.Controls.Add(this.label21);
			this.gpsTab.Location = new System.Drawing.Point(0, 0);
			this.gpsTab.Name = "gpsTab";
			this.gpsTab.Size = new System.Drawing.Size(232, 243);
			this.gpsTab.Text = "GPS";
			// 
			// label45
			// 
			this.label45.Location = new System.Drawing.Point(8, 30);
			this.label45.Name = "label45";
			this.label45.Size = new System.Drawing.Size(70, 20);
			this.label45.Text = "GPS Model:";
			// 
			// gpsModelCB
			// 
			this.gpsModelCB.Items.Add("Holux GPSlim236");
			this.gpsModelCB.Items.Add("GRays I WBT300");
			this.gpsModelCB.Items.Add("Other");
			this.gpsModelCB.Location = new System.Drawing.Point(84, 28);
			this.gpsModelCB.Name = "gpsModelCB";
			this.gpsModelCB.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.gpsModelCB.Size = new System.Drawing.Size(149, 22);
			this.gpsModelCB.TabIndex = 49;
			this.gpsModelCB.SelectedIndexChanged += new System.EventHandler(this.gpsModelCB_SelectedIndexChanged);
			// 
			// gpsHelpLink
			// 
			this.gpsHelpLink.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Underline);
			this.gpsHelpLink.Location = new System.Drawing.Point(44, 4);
			this.gpsHelpLink.Name = "gpsHelpLink";
			this.gpsHelpLink.Size = new System.Drawing.Size(160, 20);
			this.gpsHelpLink.TabIndex = 41;
			this.gpsHelpLink.Text = "GPS Receiver Settings";
			this.gpsHelpLink.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.gpsHelpLink.Click += new System.EventHandler(this.gpsHelpLink_Click);
			// 
			// label26
			// 
			this.label26.Location = new System.Drawing.Point(162, 195);
			this.label26.Name = "label26";
			this.label26.Size = new System.Drawing.Size(53, 20);
			this.label26.Text = "seconds";
			// 
			// gpsKickinTB
			// 
			this.gpsKickinTB.Location = new System.Drawing.Point(118, 195);
			this.gpsKickinTB.MaxLength = 3;
			this.gpsKickinTB.Name = "gpsKickinTB";
			this.gpsKickinTB.Size = new System.Drawing.Size(38, 21);
			this.gpsKickinTB.TabIndex = 34;
			this.gpsKickinTB.Text = "20";
			// 
			// label7
			// 
			this.label7.Location = new System.Drawing.Point(7, 195);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(116, 20);
			this.label7.Text = "GPS Kicks In After";
			// 
			// serialStopBitCB
			// 
			this.serialStopBitCB.Location = new System.Drawing.Point(73, 167);
			this.serialStopBitCB.Name = "serialStopBitCB";
			this.serialStopBitCB.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.serialStopBitCB.Size = new System.Drawing.Size(71, 22);
			this.serialStopBitCB.TabIndex = 12;
			// 
			// serialDataBitCB
			// 
			this.serialDataBitCB.Location = new System.Drawing.Point(73, 139);
			this.serialDataBitCB.Name = "serialDataBitCB";
			this.serialDataBitCB.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.serialDataBitCB.Size = new System.Drawing.Size(71, 22);
			this.serialDataBitCB.TabIndex = 11;
			// 
			// serialParityCB
			// 
			this.serialParityCB.Location = new System.Drawing.Point(73, 112);
			this.serialParityCB.Name = "serialParityCB";
			this.serialParityCB.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.serialParityCB.Size = new System.Drawing.Size(71, 22);
			this.serialParityCB.TabIndex = 10;
			// 
			// serialRateCB
			// 
			this.serialRateCB.Location = new System.Drawing.Point(73, 84);
			this.serialRateCB.Name = "serialRateCB";
			this.serialRateCB.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.serialRateCB.Size = new System.Drawing.Size(71, 22);
			this.serialRateCB.TabIndex = 9;
			// 
			// serialPortCB
			// 
			this.serialPortCB.Location = new System.Drawing.Point(73, 56);
			this.serialPortCB.Name = "serialPortCB";
			this.serialPortCB.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.serialPortCB.Size = new System.Drawing.Size(71, 22);
			this.serialPortCB.TabIndex = 8;
			// 
			// gpsTestBT
			// 
			this.gpsTestBT.Location = new System.Drawing.Point(8, 221);
			this.gpsTestBT.Name = "gpsTestBT";
			this.gpsTestBT.Size = new System.Drawing.Size(70, 22);
			this.gpsTestBT.TabIndex = 7;
			this.gpsTestBT.Text = "Test GPS";
			this.gpsTestBT.Click += new System.EventHandler(this.gpsTestBT_Click);
			// 
			// label25
			// 
			this.label25.Location = new System.Drawing.Point(8, 169);
			this.label25.Name = "label25";
			this.label25.Size = new System.Drawing.Size(59, 20);
			this.label25.Text = "Stop Bits:";
			// 
			// label24
			// 
			this.label24.Location = new System.Drawing.Point(8, 86);
			this.label24.Name = "label24";
			this.label24.Size = new System.Drawing.Size(70, 20);
			this.label24.Text = "Baud Rate:";
			// 
			// label23
			// 
			this.label23.Location = new System.Drawing.Point(8, 115);
			this.label23.Name = "label23";
			this.label23.Size = new System.Drawing.Size(60, 19);
			this.label23.Text = "Parity:";
			// 
			// label22
			// 
			this.label22.Location = new System.Drawing.Point(8, 141);
			this.label22.Name = "label22";
			this.label22.Size = new System.Drawing.Size(63, 20);
			this.label22.Text = "Data Bits:";
			// 
			// label21
			// 
			this.label21.Location = new System.Drawing.Point(8, 58);
			this.label21.Name = "label21";
			this.label21.Size = new System.Drawing.Size(60, 20);
			this.label21.Text = "GPS Port:";
			// 
			// advancedTab
			// 
			this.advancedTab.Controls.Add(this.advancedHelpLink);
			this.advancedTab.Controls.Add(this.noZeroingCB);
			this.advancedTab.Controls.Add(this.label44);
			this.advancedTab.Controls.Add(this.noFilterCB);
			this.advancedTab.Controls.Add(this.label43);
			this.advancedTab.Controls.Add(this.label40);
			this.advancedTab.Controls.Add(this.noCaliCB);
			this.advancedTab.Controls.Add(this.label31);
			this.advancedTab.Controls.Add(this.useAccelCB);
			this.advancedTab.Controls.Add(this.advancedRTB);
			this.advancedTab.Controls.Add(this.label18);
			this.advancedTab.Controls.Add(this.label30);
			this.advancedTab.Location = new System.Drawing.Point(0, 0);
			this.advancedTab.Name = "advancedTab";
			this.advancedTab.Size = new System.Drawing.Size(232, 243);
			this.advancedTab.Text = "Advanced";
			// 
			// advancedHelpLink
			// 
			this.advancedHelpLink.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Underline);
			this.advancedHelpLink.Location = new System.Drawing.Point(44, 4);
			this.advancedHelpLink.Name = "advancedHelpLink";
			this.advancedHelpLink.Size = new System.Drawing.Size(159, 20);
			this.advancedHelpLink.TabIndex = 29;
			this.advancedHelpLink.Text = "Advanced Settings";
			this.advancedHelpLink.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.advancedHelpLink.Click += new System.EventHandler(this.advancedHelpLink_Click);
			// 
			// noZeroingCB
			// 
			this.noZeroingCB.Location = new System.Drawing.Point(209, 216);
			this.noZeroingCB.Name = "noZeroingCB";
			this.noZeroingCB.Size = new System.Drawing.Size(26, 20);
			this.noZeroingCB.TabIndex = 22;
			// 
			// label44
			// 
			this.label44.Location = new System.Drawing.Point(7, 205);
			this.label44.Name = "label44";
			this.label44.Size = new System.Drawing.Size(196, 31);
			this.label44.Text = "No zero adjustment in continuous or raw data mode:";
			// 
			// noFilterCB
			// 
			this.noFilterCB.Location = new System.Drawing.Point(209, 84);
			this.noFilterCB.Name = "noFilterCB";
			this.noFilterCB.Size = new System.Drawing.Size(24, 20);
			this.noFilterCB.TabIndex = 14;
			// 
			// label43
			// 
			this.label43.Location = new System.Drawing.Point(7, 84);
			this.label43.Name = "label43";
			this.label43.Size = new System.Drawing.Size(166, 20);
			this.label43.Text = "Do not use digital filter:";
			// 
			// label40
			// 
			this.label40.Location = new System.Drawing.Point(7, 170);
			this.label40.Name = "label40";
			this.label40.Size = new System.Drawing.Size(196, 26);
			this.label40.Text = "No calibration in continuous or raw data mode:";
			// 
			// noCaliCB
			// 
			this.noCaliCB.Location = new System.Drawing.Point(209, 176);
			this.noCaliCB.Name = "noCaliCB";
			this.noCaliCB.Size = new System.Drawing.Size(24, 20);
			this.noCaliCB.TabIndex = 8;
			// 
			// label31
			// 
			this.label31.Location = new System.Drawing.Point(7, 137);
			this.label31.Name = "label31";
			this.label31.Size = new System.Drawing.Size(200, 33);
			this.label31.Text = "Use acceleration for speed interpolation when GPS is engaged:";
			// 
			// useAccelCB
			// 
			this.useAccelCB.Location = new System.Drawing.Point(209, 140);
			this.useAccelCB.Name = "useAccelCB";
			this.useAccelCB.Size = new System.Drawing.Size(24, 24);
			this.useAccelCB.TabIndex = 4;
			// 
			// advancedRTB
			// 
			this.advancedRTB.Location = new System.Drawing.Point(184, 110);
			this.advancedRTB.Name = "advancedRTB";
			this.advancedRTB.Size = new System.Drawing.Size(49, 21);
			this.advancedRTB.TabIndex = 3;
			this.advancedRTB.Text = "0.0005";
			// 
			// label18
			// 
			this.label18.Location = new System.Drawing.Point(7, 112);
			this.label18.Name = "label18";
			this.label18.Size = new System.Drawing.Size(180, 20);
			this.label18.Text = "S/N ratio for digital filter:";
			// 
			// label30
			// 
			this.label30.ForeColor = System.Drawing.Color.Red;
			this.label30.Location = new System.Drawing.Point(7, 24);
			this.label30.Name = "label30";
			this.label30.Size = new System.Drawing.Size(226, 48);
			this.label30.Text = "Those settings are for advanced users only. In normal use they do not need to be changed.";
			// 
			// caliTab
			// 
			this.caliTab.Controls.Add(this.caliHelpLink);
			this.caliTab.Controls.Add(this.label39);
			this.caliTab.Controls.Add(this.retrieveBtn);
			this.caliTab.Controls.Add(this.coeffBTB);
			this.caliTab.Controls.Add(this.label33);
			this.caliTab.Controls.Add(this.label34);
			this.caliTab.Controls.Add(this.coeffATB);
			this.caliTab.Controls.Add(this.saveBtn);
			this.caliTab.Controls.Add(this.label35);
			this.caliTab.Controls.Add(this.label36);
			this.caliTab.Controls.Add(this.channelCB);
			this.caliTab.Controls.Add(this.label37);
			this.caliTab.Controls.Add(this.label38);
			this.caliTab.Controls.Add(this.maxTB);
			this.caliTab.Controls.Add(this.minTB);
			this.caliTab.Controls.Add(this.computeBtn);
			this.caliTab.Location = new System.Drawing.Point(0, 0);
			this.caliTab.Name = "caliTab";
			this.caliTab.Size = new System.Drawing.Size(232, 243);
			this.caliTab.Text = "Cali";
			// 
			// caliHelpLink
			// 
			this.caliHelpLink.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Underline);
			this.caliHelpLink.Location = new System.Drawing.Point(39, 4);
			this.caliHelpLink.Name = "caliHelpLink";
			this.caliHelpLink.Size = new System.Drawing.Size(170, 20);
			this.caliHelpLink.TabIndex = 42;
			this.caliHelpLink.Text = "Calibration Settings";
			this.caliHelpLink.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.caliHelpLink.Click += new System.EventHandler(this.caliHelpLink_Click);
			// 
			// label39
			// 
			this.label39.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.label39.ForeColor = System.Drawing.Color.Red;
			this.label39.Location = new System.Drawing.Point(3, 21);
			this.label39.Name = "label39";
			this.label39.Size = new System.Drawing.Size(237, 20);
			this.label39.Text = "Warning: Please read document first!";
			// 
			// retrieveBtn
			// 
			this.retrieveBtn.Location = new System.Drawing.Point(5, 197);
			this.retrieveBtn.Name = "retrieveBtn";
			this.retrieveBtn.Size = new System.Drawing.Size(185, 20);
			this.retrieveBtn.TabIndex = 35;
			this.retrieveBtn.Text = "Retrieve Coeff's from Card";
			this.retrieveBtn.Click += new System.EventHandler(this.retrieveBtn_Click);
			// 
			// coeffBTB
			// 
			this.coeffBTB.Location = new System.Drawing.Point(109, 136);
			this.coeffBTB.Name = "coeffBTB";
			this.coeffBTB.Size = new System.Drawing.Size(40, 21);
			this.coeffBTB.TabIndex = 34;
			this.coeffBTB.Text = "0.000";
			// 
			// label33
			// 
			this.label33.Location = new System.Drawing.Point(90, 136);
			this.label33.Name = "label33";
			this.label33.Size = new System.Drawing.Size(23, 20);
			this.label33.Text = "B=";
			// 
			// label34
			// 
			this.label34.Location = new System.Drawing.Point(5, 112);
			this.label34.Name = "label34";
			this.label34.Size = new System.Drawing.Size(204, 20);
			this.label34.Text = "Linear Calibration: s = A * t + B";
			// 
			// coeffATB
			// 
			this.coeffATB.Location = new System.Drawing.Point(27, 135);
			this.coeffATB.Name = "coeffATB";
			this.coeffATB.Size = new System.Drawing.Size(43, 21);
			this.coeffATB.TabIndex = 33;
			this.coeffATB.Text = "1.000";
			// 
			// saveBtn
			// 
			this.saveBtn.Location = new System.Drawing.Point(5, 222);
			this.saveBtn.Name = "saveBtn";
			this.saveBtn.Size = new System.Drawing.Size(185, 20);
			this.saveBtn.TabIndex = 32;
			this.saveBtn.Text = "Save Coefficients to Card";
			this.saveBtn.Click += new System.EventHandler(this.saveBtn_Click);
			// 
			// label35
			// 
			this.label35.Location = new System.Drawing.Point(5, 136);
			this.label35.Name = "label35";
			this.label35.Size = new System.Drawing.Size(26, 20);
			this.label35.Text = "A=";
			// 
			// label36
			// 
			this.label36.Location = new System.Drawing.Point(5, 51);
			this.label36.Name = "label36";
			this.label36.Size = new System.Drawing.Size(58, 20);
			this.label36.Text = "Channel:";
			// 
			// channelCB
			// 
			this.channelCB.Items.Add("X-Axis (longitudinal)");
			this.channelCB.Items.Add("Y-Axis (lateral)");
			this.channelCB.Items.Add("Z-Axis (vertical)");
			this.channelCB.Location = new System.Drawing.Point(69, 49);
			this.channelCB.Name = "channelCB";
			this.channelCB.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.channelCB.Size = new System.Drawing.Size(146, 22);
			this.channelCB.TabIndex = 31;
			this.channelCB.SelectedIndexChanged += new System.EventHandler(this.channelCB_SelectedIndexChanged);
			// 
			// label37
			// 
			this.label37.Location = new System.Drawing.Point(126, 83);
			this.label37.Name = "label37";
			this.label37.Size = new System.Drawing.Size(31, 21);
			this.label37.Text = "Max:";
			// 
			// label38
			// 
			this.label38.Location = new System.Drawing.Point(5, 83);
			this.label38.Name = "label38";
			this.label38.Size = new System.Drawing.Size(28, 20);
			this.label38.Text = "Min:";
			// 
			// maxTB
			// 
			this.maxTB.Location = new System.Drawing.Point(163, 83);
			this.maxTB.Name = "maxTB";
			this.maxTB.Size = new System.Drawing.Size(52, 21);
			this.maxTB.TabIndex = 30;
			this.maxTB.Text = "1.000";
			// 
			// minTB
			// 
			this.minTB.Location = new System.Drawing.Point(39, 83);
			this.minTB.Name = "minTB";
			this.minTB.Size = new System.Drawing.Size(52, 21);
			this.minTB.TabIndex = 29;
			this.minTB.Text = "-1.000";
			// 
			// computeBtn
			// 
			this.computeBtn.Location = new System.Drawing.Point(5, 171);
			this.computeBtn.Name = "computeBtn";
			this.computeBtn.Size = new System.Drawing.Size(185, 20);
			this.computeBtn.TabIndex = 28;
			this.computeBtn.Text = "Compute Coefficients";
			this.computeBtn.Click += new System.EventHandler(this.computeBtn_Click);
			// 
			// label48
			// 
			this.label48.Location = new System.Drawing.Point(3, 44);
			this.label48.Name = "label48";
			this.label48.Size = new System.Drawing.Size(68, 20);
			this.label48.Text = "(Optional)";
			// 
			// label49
			// 
			this.label49.Location = new System.Drawing.Point(3, 82);
			this.label49.Name = "label49";
			this.label49.Size = new System.Drawing.Size(68, 20);
			this.label49.Text = "(Optional)";
			// 
			// Setting
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.settingTabs);
			this.Menu = this.mainMenu1;
			this.Name = "Setting";
			this.Text = "Handheld Performer";
			this.Load += new System.EventHandler(this.Setting_load);
			this.settingTabs.ResumeLayout(false);
			this.generalTab_1.ResumeLayout(false);
			this.generalTab_2.ResumeLayout(false);
			this.generalTab_3.ResumeLayout(false);
			this.limitTab.ResumeLayout(false);
			this.triggerTab.ResumeLayout(false);
			this.outputTab.ResumeLayout(false);
			this.compTab.ResumeLayout(false);
			this.gpsTab.ResumeLayout(false);
			this.advancedTab.ResumeLayout(false);
			this.caliTab.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Reads the controls again at load time. The controls are not refreshed from the stored
		/// values here.
		/// </summary>
		private void Setting_load(object sender, System.EventArgs e)
		{
			// we keep loadED config. but not apply to the GUI.
			getAllSettings();
		}

		/// <summary>
		/// Filters characters for every float box. Setting Handled tells the text box to drop the
		/// key.
		/// </summary>
		private void numericTB_OnKeyPress( object sender, KeyPressEventArgs e )
		{
			// Allows digits, backspace (8), enter (13), '.' and '-'. The check is per key, so text
			// such as "1-.-" can still reach float.Parse.
			if(!char.IsDigit(e.KeyChar)
				&& e.KeyChar != 8
				&& e.KeyChar != 13
				&& e.KeyChar != '.'
				&& e.KeyChar != '-')
			{
				// The key is rejected, so typing 'a' or '+' leaves the text unchanged.
				e.Handled = true;
			}

			// Passes the same arguments to the form's KeyPress event, so form-level handlers also
			// see the key and its Handled flag.
			base.OnKeyPress(e);
		}

		private void integerTB_OnKeyPress( object sender, KeyPressEventArgs e )
		{
			// Only digits, backspace (8) and enter (13) are allowed, so the kick-in time cannot be
			// negative or fractional.
			if(!char.IsDigit(e.KeyChar)
				&& e.KeyChar != 8
				&& e.KeyChar != 13
				)
			{
				// Drops the key, so '-' or '.' never reaches gpsKickinTB.
				e.Handled = true;
			}

			base.OnKeyPress(e);
		}

		/// <summary>
		/// Shows the soft keyboard. The help links, computeBtn and formClosing hide it again.
		/// </summary>
		private void input_GotFocus( object sender, EventArgs e )
		{
			inputPanel1.Enabled = true;
		}

		private void formActivated( object sender, EventArgs e )
		{
			// we keep loadED config. but not apply to the GUI.
		}

		/// <summary>
		/// Runs in this order: hide the keyboard, read every control (cancelling the close on bad
		/// input), repair the time limit, then check or create the default folder.
		/// </summary>
		private void formClosing( object sender, System.ComponentModel.CancelEventArgs e )
		{
			inputPanel1.Enabled = false;

			// Reads the UI into the static fields before the folder checks, so the settings are
			// kept even if the folder prompt is declined. A box without a number keeps the
			// dialog open.
			try
			{
				getAllSettings();
			}
			catch( FormatException )
			{
				MessageBox.Show("Please enter a number in every numeric box.");
				// Cancelling keeps the dialog open so the user can correct the box. Fields parsed
				// before the bad one keep their new values.
				e.Cancel = true;
				return;
			}

			// safe guard.
			if( _timeLimit <= 0 )
				timeLimit = 40;
			// The text is used exactly as typed. A missing path gives Exists false and leads to
			// the create-or-restore prompt.
			DirectoryInfo di = new DirectoryInfo(settingDefaultDir.Text);
			if( !di.Exists )
			{
				// The second button, No, is the default, so pressing Enter takes the restore path
				// below.
				DialogResult result =
				MessageBox.Show(string.Format("The file directory \n\n{0}\n\nyou specified does not exist. Do you want to create it?", settingDefaultDir.Text), "Confirmation",
				MessageBoxButtons.YesNo,MessageBoxIcon.Warning,MessageBoxDefaultButton.Button2);
				if( result == DialogResult.Yes )
				{
					// If Create fails, _fileFolder stays as it was and the text box keeps the
					// typed path. The close still goes ahead, because nothing sets e.Cancel on
					// this path.
					bool failed = false;
					try
					{
						di.Create();
					}
					catch( Exception ex )
					{
						MessageBox.Show("Can't create directory: " + ex );
						failed = true;
					}
					if(!failed)
					{
						_fileFolder = settingDefaultDir.Text;
					}

				}else // back off
				{
					// Declining restores both the text box and the stored folder to the old
					// folder.
					settingDefaultDir.Text = _fileFolder = _oldFileFolder;
				}

				// The keyboard is hidden again after the message boxes.
				inputPanel1.Enabled = false;
			}
			else
				_fileFolder = settingDefaultDir.Text;

		}

		/// <summary>
		/// Reads the controls top to bottom into the static fields. A float.Parse failure throws
		/// FormatException partway through: with an empty limitTimeTB, for example, the ID and
		/// weight are already updated and every later field keeps its old value.
		/// </summary>
		private void getAllSettings()
		{
			_vehicleId =  vehicleIdTB.Text;
			
			// An empty weight is stored as -1, and setAllSettings shows any negative or NaN weight
			// as an empty box. Weight is stored in kg: 2000 lb times 0.45359236 gives 907.2 kg.
			if( vehicleWeightTB.Text.Trim().Length == 0)
				_vehicleWeight = -1f;
			else
				_vehicleWeight = (_isEnglishUnit?CONSTANT.POUND_TO_KG:1) * float.Parse(vehicleWeightTB.Text);
			// Stored in seconds, with no conversion.
			_timeLimit = float.Parse(limitTimeTB.Text);
			// The weight above is converted using the unit flag as it stood before this line.
			// unitEnglishRB_CheckedChanged normally keeps the flag in step with the radio button
			// already.
			_isEnglishUnit = unitEnglishRB.Checked;

			// Speed is stored in m/s. For example, 120 mph times 0.4470409 gives 53.6 m/s, and 200
			// km/h times 0.2777778 gives 55.6 m/s.
			_speedLimit = float.Parse(limitSpeedTB.Text) * (_isEnglishUnit?CONSTANT.MPH_TO_MS:CONSTANT.KPH_TO_MS);
			// Distance is stored in metres. For example, 500 ft times 0.304801 gives 152.4 m,
			// while metric input is kept as typed.
			_distLimit = float.Parse(limitDistTB.Text) * (_isEnglishUnit?CONSTANT.FEET_TO_METER:1);
			// _fileFolder is set by Browse or by the folder check on closing.
			_isAutoSave = autoSaveCB.Checked;
			_promptAfterZeroing = promptAfterZeroingCB.Checked;
            _noPromptOnExit = noPromptOnExitCB.Checked;
            _saveConfigOnExit = saveConfigOnExitCB.Checked;
            _loadConfigOnStart = loadConfigOnStartCB.Checked;
            _promptOnSaving = promptOnSavingCB.Checked;
            _promptOnLoading = promptOnLoadingCB.Checked;
			_kalmanR = float.Parse(advancedRTB.Text);
			// The combo position is copied as the table index. This works because the constructor
			// filled each combo from its table in table order.
			_gpsPortIndex = serialPortCB.SelectedIndex;
			_gpsBaudIndex = serialRateCB.SelectedIndex;
			_gpsParityIndex = serialParityCB.SelectedIndex;
			_gpsDataBitIndex = serialDataBitCB.SelectedIndex;
			_gpsStopBitIndex = serialStopBitCB.SelectedIndex;
			// An empty kick-in box is reset to 20 seconds. Text that will not parse also falls
			// back to 20, without touching the box.
			if( gpsKickinTB.Text == null || gpsKickinTB.Text.Length == 0)
			{
				// The fallback is written back into the box, so the user sees 20 the next time.
				gpsKickinTB.Text = "20";
			}
			try
			{
				// With MaxLength 3 and digit-only keys, typed values fall between 0 and 999. 0 is
				// accepted.
				_gpsKickinThreshold = int.Parse(gpsKickinTB.Text);
			}
			catch
			{
				_gpsKickinThreshold = 20;
			}
			_acceTrigger = float.Parse(acceTriggerTB.Text);

			// Index 0 gives -0.01, 1 gives -0.05, 2 gives -0.10, and 3 takes the custom box.
			int index = brakingTriggerCB.SelectedIndex;
			// The last combo entry, whose index equals the table length, means custom. The custom
			// box holds a positive magnitude, which is negated here, so typing 0.07 stores -0.07.
			_brakingTrigger = 
				index == brakingTriggerValues.Length ?
				-float.Parse(customBrakingTriggerTB.Text) :
				brakingTriggerValues[index];

			_noFilter = noFilterCB.Checked;
			_useAccelInGPS = useAccelCB.Checked;
			_noCali = noCaliCB.Checked;
			_noZeroing = noZeroingCB.Checked;
			// Copied without the confirmation, which rangeAcceCB_SelectedIndexChanged has already
			// handled.
			_gRangeIndex = rangeAcceCB.SelectedIndex;
			//pitchfactor
			_rollFactor = float.Parse(rollFactorTB.Text);
			index = pitchFactorCB.SelectedIndex;
			// The last combo entry means custom, and the typed factor is used without a range
			// check.
			_pitchFactor = 
				index == pitchFactors.Length ?
				float.Parse(customPitchTB.Text) :
				pitchFactors[index];
			// Free text, stored as is and possibly empty.
			_note = noteTB.Text;
			_outputRawData = outputRawDataCB.Checked;
            _noYInBrakeMode = doNotUseYCB.Checked;
            _useYInAllMode = useYCB.Checked;
            _outputGps = outputGPSCB.Checked;

		}

		/// <summary>
		/// The reverse of getAllSettings. It converts the stored SI values back into the current
		/// display unit and selects combo entries that match stored preset values.
		/// </summary>
		public void setAllSettings()
		{
			vehicleIdTB.Text = _vehicleId;
			
			// Changing the radio button fires unitEnglishRB_CheckedChanged, and refreshUnit resets
			// the speed and distance boxes to their maxima. The limit boxes are therefore filled
			// after this line, so the stored limits win.
			unitEnglishRB.Checked = _isEnglishUnit;
			unitMetricRB.Checked = !_isEnglishUnit;

			// 907.2 kg is shown as 2000 in English units. -1 or NaN gives an empty box, which
			// getAllSettings reads back as -1.
			vehicleWeightTB.Text = (_vehicleWeight<0||float.IsNaN(_vehicleWeight))?"":
				string.Format("{0:0}",(_isEnglishUnit?CONSTANT.KG_TO_POUND:1)*_vehicleWeight);

			// The custom format "{0:.0}" has no leading digit, so 40 shows as "40.0" and 0.5 shows
			// as ".5". Both parse back with float.Parse.
			limitTimeTB.Text = string.Format("{0:.0}",_timeLimit);
			noteTB.Text = _note;
			// Converts back from m/s for display: 53.6 m/s times 2.2369318 gives 120 mph.
			limitSpeedTB.Text =	string.Format("{0:0}",_speedLimit * (_isEnglishUnit?CONSTANT.MS_TO_MPH:CONSTANT.MS_TO_KPH));
			// The property reads the same flag as the field on the line above.
			limitDistTB.Text = string.Format("{0:0}",_distLimit * (isEnglishUnit?CONSTANT.METER_TO_FEET:1));
			promptAfterZeroingCB.Checked = _promptAfterZeroing;

			autoSaveCB.Checked = _isAutoSave;
            noPromptOnExitCB.Checked = _noPromptOnExit;
            saveConfigOnExitCB.Checked = _saveConfigOnExit;
            loadConfigOnStartCB.Checked = _loadConfigOnStart;
            promptOnSavingCB.Checked = _promptOnSaving;
            promptOnLoadingCB.Checked = _promptOnLoading;            

			// Setting the model index fires gpsModelCB_SelectedIndexChanged, which loads that
			// model's preset. The port lines that follow overwrite the preset with the stored
			// indices, so this order must stay.
			gpsModelCB.SelectedIndex = 1;
			// Each combo gets the stored table index, overriding the preset just applied.
			serialPortCB.SelectedIndex = _gpsPortIndex;
			serialRateCB.SelectedIndex = _gpsBaudIndex;
			serialDataBitCB.SelectedIndex = _gpsDataBitIndex;
			serialParityCB.SelectedIndex = _gpsParityIndex;
			serialStopBitCB.SelectedIndex = _gpsStopBitIndex;

			// Shown as a plain integer, such as "20".
			gpsKickinTB.Text = string.Format("{0}",_gpsKickinThreshold);

			// Enabled acts as a "no preset matched" marker for the loop. A match turns it off, and
			// a miss leaves it on for the check after the loop.
			customPitchTB.Enabled = true;
			// Two decimals, so a stored 0.97 shows "0.97" even when a preset is then selected.
			customPitchTB.Text = string.Format("{0:0.00}",_pitchFactor);
			// Preset selection relies on exact float equality with the table, so a loaded 0.97
			// selects "Normal" only if it round-trips exactly. Any other value leaves the custom
			// box enabled, and the last (custom) entry is selected.
			for( int i = 0; i < pitchFactors.Length; i++ )
			{
				if( _pitchFactor == pitchFactors[i] )
				{
					pitchFactorCB.SelectedIndex = i;
					customPitchTB.Enabled = false;
					break;
				}
			}
			// Index 5 is the custom entry. Its handler sets Enabled to true, which matches the
			// state left by the loop.
			if( customPitchTB.Enabled ) pitchFactorCB.SelectedIndex = pitchFactors.Length;
			rollFactorTB.Text = string.Format("{0:0.00}",_rollFactor);

			acceTriggerTB.Text = string.Format("{0:0.00}",_acceTrigger);

			// The same marker scheme as the pitch loop above.
			customBrakingTriggerTB.Enabled = true;
			// The box shows the magnitude, the negation of the stored negative trigger.
			customBrakingTriggerTB.Text = string.Format("{0:0.00}",-_brakingTrigger);
			// Same exact-match rule as the pitch presets: a value not in brakingTriggerValues
			// selects the custom entry.
			for( int i = 0; i < brakingTriggerValues.Length; i++ )
			{
				if( _brakingTrigger == brakingTriggerValues[i] )
				{
					brakingTriggerCB.SelectedIndex = i;
					customBrakingTriggerTB.Enabled = false;
					break;
				}
			}
			// Index 3 is the custom entry, and its handler keeps the custom box enabled.
			if( customBrakingTriggerTB.Enabled ) brakingTriggerCB.SelectedIndex = brakingTriggerValues.Length;

			// This fires rangeAcceCB_SelectedIndexChanged, which sees the stored index unchanged
			// and returns without a prompt.
			rangeAcceCB.SelectedIndex = _gRangeIndex;

			outputRawDataCB.Checked = _outputRawData;
            doNotUseYCB.Checked = _noYInBrakeMode;
            useYCB.Checked = _useYInAllMode;
            outputGPSCB.Checked = _outputGps;
			noFilterCB.Checked = _noFilter;
			useAccelCB.Checked = _useAccelInGPS;
			noCaliCB.Checked = _noCali;
			noZeroingCB.Checked = _noZeroing;
			// Five decimals, so 0.0005 shows as "0.00050".
			advancedRTB.Text = string.Format("{0:0.00000}",_kalmanR);
			// Redraws the tabs after the many control updates above.
			settingTabs.Refresh();
		}

		private void limitBrowseBT_Click(object sender, System.EventArgs e)
		{
			if( dirSelector == null )
			{
				dirSelector = new DirSelector();
			}

			dirSelector.ShowDialog();
		}

		/// <summary>
		/// Tests the serial settings shown on the tab with a private SerialPort. The UI thread is
		/// blocked for up to about 66 seconds: 11 reads of up to 5 s each, each followed by a 1 s
		/// pause.
		/// </summary>
		private void gpsTestBT_Click(object sender, System.EventArgs e)
		{
			bool sawSentence = false;
			bool sawRMCSentence = false;
			int tryTime = 0;
			string temp = "";

			// Just in case
			if( HandheldPerformer.gpsPort != null && HandheldPerformer.gpsPort.IsOpen )
			{
				// Returns before anything is disabled or opened, so the port in use stays
				// untouched.
				MessageBox.Show("GPS port is already openned. Please close (stop) it first on the main screen");
				return;
			}

			// The tab is disabled during the test so the combos cannot change. Every exit path
			// below re-enables it and restores the cursor.
			Cursor.Current = Cursors.WaitCursor;
			gpsTab.Enabled = false;
			// A local port, separate from HandheldPerformer.gpsPort. It is closed on each exit
			// path after a successful Open.
			SerialPort gpsPort = new SerialPort();

			try
			{
				// The port is tested as the tab shows it; closing the dialog stores it.
				gpsPort.PortName = "COM" + serialPortCB.SelectedIndex;
				gpsPort.DataBits = dataBitSet[serialDataBitCB.SelectedIndex];
				gpsPort.StopBits = stopBitSet[serialStopBitCB.SelectedIndex];
				gpsPort.BaudRate = baudRateSet[serialRateCB.SelectedIndex];
				gpsPort.Parity = paritySet[serialParityCB.SelectedIndex];

				// ReadLine throws after 5000 ms of silence instead of blocking forever.
				gpsPort.ReadTimeout = 5000;

				gpsPort.Open();
			}
			catch
			{
				// This also catches a combo with no selection, since a table lookup at index -1
				// throws inside the same try.
				MessageBox.Show("GPS test failed: cannot open port. Please check port settings.", "GPS Test Failed.");
				gpsTestBT.Enabled = true;
				gpsTab.Enabled = true;
				Cursor.Current = Cursors.Default;
				return;
			}

			// Tries up to 11 reads, each with a 5 s timeout followed by a 1 s pause. When a read
			// times out, temp keeps the previous line.
			do
			{
				try
				{
					// The empty catch swallows timeouts, and the loop simply tries again.
					temp = gpsPort.ReadLine();
				}
				catch
				{
				}

				// Stops at the first line starting with "$". The RMC check therefore passes only
				// if that same line was an RMC sentence.
				sawSentence |= temp.StartsWith("$");
				sawRMCSentence |= temp.StartsWith("$GPRMC");

				if( sawSentence ) break;
				System.Threading.Thread.Sleep(1000);

			} while( tryTime++ < 10 );
			// No line starting with "$" arrived in any try.
			if( !sawSentence )
			{
				gpsPort.Close();
				MessageBox.Show("GPS Read Failed. Make sure GPS Receiver has been setup correctly.", "GPS Test Failed");
				gpsTestBT.Enabled = true;
				gpsTab.Enabled = true;
				Cursor.Current = Cursors.Default;
				return;
			}
			// A sentence arrived but it was not an RMC sentence, so the test fails even though the
			// port works.
			if( !sawRMCSentence )
			{
				gpsPort.Close();
				MessageBox.Show("Can read from GPS but not able to find required $GPRMC sentence. Check your GPS configuration.", "GPS Test Failed");
				gpsTestBT.Enabled = true;
				gpsTab.Enabled = true;
				Cursor.Current = Cursors.Default;
				return;
			}

			// A failed close is reported as a test failure even after a good read.
			if( gpsPort.IsOpen )
			{
				try
				{
					gpsPort.Close();
				}
				catch
				{
					MessageBox.Show("GPS Close Failed: cannot close port. Make sure GPS receiver has been setup correctly.", "GPS Test Failed");
					gpsTestBT.Enabled = true;
					gpsTab.Enabled = true;
					Cursor.Current = Cursors.Default;
					return;
				}
			}

			gpsTab.Enabled = true;
			gpsTestBT.Enabled = true;
			Cursor.Current = Cursors.Default;

			// Success is reported only after the port has closed and the UI has been restored.
			MessageBox.Show("GPS Test Succeeded!", "GPS Test OK");

		}


		/// <summary>
		/// Sets the five serial combos to a preset when a model is picked. It also runs when code
		/// sets SelectedIndex, as in the constructor and setAllSettings.
		/// </summary>
		private void gpsModelCB_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			switch( gpsModelCB.SelectedIndex )
			{
				case 0: // Holux GPSlim236
					// Index 7 is "COM7". Rate index 1 is 4800 baud, parity 0 is None, stop bit 1
					// is One, and data bit 3 is 8.
					serialPortCB.SelectedIndex = 7;
					serialParityCB.SelectedIndex = 0;
					serialRateCB.SelectedIndex = 1;
					serialStopBitCB.SelectedIndex = 1;
					serialDataBitCB.SelectedIndex = 3;
					break;

				case 1: // GRays I WBT300
					serialPortCB.SelectedIndex = 7;
					serialParityCB.SelectedIndex = 0;
					// Rate index 5 is 57600 baud. The other fields match the preset above.
					serialRateCB.SelectedIndex = 5;
					serialStopBitCB.SelectedIndex = 1;
					serialDataBitCB.SelectedIndex = 3;
					break;

				// "Other" leaves the combos as they are, for manual entry.
				default:
				case 2:	// Other
					break;
			}
		}

		/// <summary>
		/// Hands the current folder to the shared selector and takes back its choice.
		/// </summary>
		private void browseBT_Click(object sender, System.EventArgs e)
		{
			if( dirSelector == null )
			{
				dirSelector = new DirSelector();
			}
			// The selector walks paths with '/' separators.
			dirSelector.dir = settingDefaultDir.Text.Replace('\\', '/');
			dirSelector.ShowDialog();
			// A non-null choice replaces both the text box and _fileFolder at once, before any
			// existence check on closing.
			if( dirSelector.dir != null )
			{
				settingDefaultDir.Text = _fileFolder = dirSelector.dir;
			}
		}

		/// <summary>
		/// Each help link hides the soft keyboard, then opens the browser at its own anchor in
		/// Settings.htm under HandheldPerformer.docBase.
		/// </summary>
		private void gsp1HelpLink_Click(object sender, System.EventArgs e)
		{
			inputPanel1.Enabled = false;
			PInvoke.invokeBrowser(HandheldPerformer.docBase+"Settings.htm#gsp1",null);
		}

		private void gsp2HelpLink_Click(object sender, System.EventArgs e)
		{
			inputPanel1.Enabled = false;
			PInvoke.invokeBrowser(HandheldPerformer.docBase+"Settings.htm#gsp2",null);
		}

		private void gsp3HelpLink_Click(object sender, System.EventArgs e)
		{
			inputPanel1.Enabled = false;
			PInvoke.invokeBrowser(HandheldPerformer.docBase+"Settings.htm#gsp3",null);
		}

		private void limitHelpLink_Click(object sender, System.EventArgs e)
		{
			inputPanel1.Enabled = false;
			PInvoke.invokeBrowser(HandheldPerformer.docBase+"Settings.htm#limit",null);
		}

		private void triggerHelpLink_Click(object sender, System.EventArgs e)
		{
			inputPanel1.Enabled = false;
			PInvoke.invokeBrowser(HandheldPerformer.docBase+"Settings.htm#trigger",null);
		}

		private void outputHelpLink_Click(object sender, System.EventArgs e)
		{
			inputPanel1.Enabled = false;
			PInvoke.invokeBrowser(HandheldPerformer.docBase+"Settings.htm#output",null);
		}

		private void compHelpLink_Click(object sender, System.EventArgs e)
		{
			inputPanel1.Enabled = false;
			PInvoke.invokeBrowser(HandheldPerformer.docBase+"Settings.htm#compensation",null);
		}

		private void gpsHelpLink_Click(object sender, System.EventArgs e)
		{
			inputPanel1.Enabled = false;
			PInvoke.invokeBrowser(HandheldPerformer.docBase+"Settings.htm#gps",null);
		}

		private void advancedHelpLink_Click(object sender, System.EventArgs e)
		{
			inputPanel1.Enabled = false;
			PInvoke.invokeBrowser(HandheldPerformer.docBase+"Settings.htm#advanced",null);
		}

		private void caliHelpLink_Click(object sender, System.EventArgs e)
		{
			inputPanel1.Enabled = false;
			PInvoke.invokeBrowser(HandheldPerformer.docBase+"Settings.htm#calibration",null);
		}

		/// <summary>
		/// Toggles the same six controls that the constructor initialises, so the two lists must
		/// change together.
		/// </summary>
		private void allowAdvCB_CheckStateChanged(object sender, System.EventArgs e)
		{
			advancedRTB.Enabled = allowAdvCB.Checked;

			noFilterCB.Enabled = allowAdvCB.Checked;

			useAccelCB.Enabled = allowAdvCB.Checked;

			noCaliCB.Enabled = allowAdvCB.Checked;

			noZeroingCB.Enabled = allowAdvCB.Checked;

			saveBtn.Enabled = allowAdvCB.Checked;

		}

		/// <summary>
		/// A non-numeric min or max throws from float.Parse before either coefficient box is
		/// written.
		/// </summary>
		private void computeBtn_Click(object sender, System.EventArgs e)
		{
			float minValue = -1;
			float maxValue = 1;
			float min = float.Parse(minTB.Text);
			float max = float.Parse(maxTB.Text);

			// Fits s = A * t + B through (t=-1, s=min) and (t=1, s=max). For example, min -0.98
			// and max 1.02 give A = 1.000 and B = 0.020. With the defaults -1 and 1, A is 1 and B
			// is 0.
			float coeffA = (max - min)/(maxValue - minValue);
			// With minValue -1 and maxValue 1, B reduces to (min + max) / 2 and A to (max - min) /
			// 2.
			float coeffB = (min*maxValue - max*minValue)/(maxValue - minValue);

			// The ".000" format drops the leading zero, so 0.02 shows as ".020".
			coeffATB.Text = string.Format("{0:.000}", coeffA );
			coeffBTB.Text = string.Format("{0:.000}", coeffB );

			inputPanel1.Enabled = false;
		}

		/// <summary>
		/// Writes the A and B boxes to the card slot of the selected channel, after a consistency
		/// check against min and max. Bad text in any of the four boxes throws before anything is
		/// written.
		/// </summary>
		private void saveBtn_Click(object sender, System.EventArgs e)
		{
			int index = channelCB.SelectedIndex;
			float coeffA, coeffB, min, max;
			bool okay = true;

			// Maps the channel list position to the card's channel slot: list 0 (X) goes to slot
			// 2, list 1 (Y) to slot 0, and list 2 (Z) to slot 1. retrieveValue uses the same
			// mapping, so both must change together.
			index = index == 0 ? 2 : index == 1 ? 0 : 1;

			// All four boxes are parsed before the check. Min and max take part only in the
			// consistency test, not in the write.
			coeffA = float.Parse(coeffATB.Text);
			coeffB = float.Parse(coeffBTB.Text);
			min = float.Parse(minTB.Text);
			max = float.Parse(maxTB.Text);

			// Checks the coefficients against the min/max fields: min must equal B - A and max
			// must equal B + A, each within 0.001. Otherwise the user must confirm before the
			// write goes ahead.
			if( Math.Abs(min + coeffA - coeffB) > 0.001 ||
				Math.Abs(max -coeffA - coeffB) > 0.001 )
			{
				string msg = "Coefficients are not consistent with the min/max values.\r\n\r\n";
				msg += "Click OK to use the coefficients anyway (disregard the min/max values). ";
				msg += "Click Cancel to cancel action. The \"Compute Coefficient\" button updates the coefficients by using the max/min values.";
				DialogResult result = MessageBox.Show( msg, "Inconsistent Data", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2 );
				if( result == DialogResult.Cancel )
				{
					return;
				}
					

			}

			// Set before the write, so the flag is raised even when saveCaliCoeff reports failure.
			_reloadCaliCoeff = true;

			Cursor.Current = Cursors.WaitCursor;
			// The slot number, not the list position, goes to the card.
			okay = CFCardSource.saveCaliCoeff(index,coeffA,coeffB);
			Cursor.Current = Cursors.Default;
			if( okay )
			{
				MessageBox.Show( "Coefficients have been saved to the card's memory.", "OK" );
			}
			else
			{
				MessageBox.Show( "One or more of the operatings was not completed. Data may not have been saved.", "Error" );
			}
		}

		private void retrieveBtn_Click(object sender, System.EventArgs e)
		{
			retrieveValue(true);
		}
		/// <summary>
		/// Reads coefficient A and then B for the selected channel, eight single-byte reads in all,
		/// and fills the four calibration boxes. The button calls it with a message; a channel
		/// change calls it silently.
		/// </summary>
		private void retrieveValue( bool showMsg )
		{
			// ioByte carries the byte address. outByte receives one byte per call.
			byte[] ioByte = new byte[2];
			byte[] outByte = new byte[1];
			float coeffA, coeffB;
			byte[] coeffByte = new byte[4];
			int outCount;

			bool okay = true;
			bool thisOK = true;

			int index = channelCB.SelectedIndex;
			// Uses the same list-to-slot mapping as saveBtn_Click. Each slot takes 0x10 bytes, so
			// slot 2 starts at 0x20.
			index = index == 0 ? 2 : index == 1 ? 0 : 1;
			// Within a slot, bytes 0..3 hold coefficient A and bytes 4..7 hold B, each as a 4-byte
			// float.
			byte offset = (byte) (0x10 * index);

			// The device handle is static and opened only once. Later calls and other instances of
			// this form reuse it while it is not -1.
			if( (int) deviceDescriptor == -1 )
			{
				// Opens the named device with no access rights requested (0) and read sharing.
				// Only DeviceIoControl calls follow.
				deviceDescriptor = Setting.CreateFile(
					"DAD1:",
					0,
					FILE_SHARE_READ,
					IntPtr.Zero,
					OPEN_ALWAYS,
					0,
					IntPtr.Zero);

				if( (int)deviceDescriptor == -1 )
				{
					// The handle stays -1, so the next call tries to open again. The boxes keep
					// their previous text.
					MessageBox.Show( "cannot open file", "error" );
					return;
				}
			}

			// Reads one byte per call, passing the byte address as a single input byte. Any failed
			// read clears okay, but the byte is still copied into coeffByte.
			for ( byte i = 0; i < 4; i++ )
			{
				// For example, slot 2 (X) byte 1 is address 0x21.
				ioByte[0] = (byte)(offset + i );
				// The returned byte count is not checked. Only the call's bool result affects
				// okay.
				thisOK = DeviceIoControl(
					deviceDescriptor,
					HandheldPerformer.IOCTL_GET_EEPROM,
					ioByte,
					1,
					outByte,
					1,
					out outCount,
					IntPtr.Zero );
				coeffByte[i] = outByte[0];
				okay &= thisOK;
			}
			// The four bytes are reassembled in the machine's byte order. The same coeffByte
			// buffer is then reused for B.
			coeffA = BitConverter.ToSingle( coeffByte, 0 );
			// Display uses the same ".000" format as computeBtn_Click.
			coeffATB.Text = String.Format("{0:.000}",coeffA);

			for ( byte i = 0; i < 4; i++ )
			{
				ioByte[0] = (byte)(offset + 4 + i );
				thisOK = DeviceIoControl(
					deviceDescriptor,
					HandheldPerformer.IOCTL_GET_EEPROM,
					ioByte,
					1,
					outByte,
					1,
					out outCount,
					IntPtr.Zero );
				coeffByte[i] = outByte[0];
				okay &= thisOK;
			}
			// Reads the B bytes written into the same buffer, at offset 0.
			coeffB = BitConverter.ToSingle( coeffByte, 0 );
			coeffBTB.Text = String.Format("{0:.000}",coeffB);

			// Inverts s = A * t + B at t = -1 and t = 1. For example, A = 1.0 and B = 0.02 give
			// min -0.980 and max 1.020.
			minTB.Text = String.Format("{0:.000}",-1*coeffA+coeffB);
			maxTB.Text = String.Format("{0:.000}",1*coeffA+coeffB);

			if( showMsg )
			{
				if( okay )
				{
					MessageBox.Show( "Coefficients have been retrieved from the card's memory.", "OK" );
				}
				else
				{
					MessageBox.Show( "One or more of the operatings was not completed. Data may not be reliable.", "Error" );
				}
			}

		}

		/// <summary>
		/// A new channel loads its stored coefficients without a message box.
		/// </summary>
		private void channelCB_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			retrieveValue(false);
		}

		/// <summary>
		/// Setting Checked on either radio button fires this handler. Any unit change also rewrites
		/// the limit boxes through refreshUnit.
		/// </summary>
		private void unitEnglishRB_CheckedChanged(object sender, System.EventArgs e)
		{
			_isEnglishUnit = unitEnglishRB.Checked;
			refreshUnit();
		}

		private void unitMetricRB_CheckedChanged(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// Sets the unit labels and the distance-unit entry for the current flag, and overwrites
		/// the speed and distance boxes with that system's maximum.
		/// </summary>
		private void refreshUnit()
		{
			if( _isEnglishUnit )
			{
				weightUnitLabel.Text = "(pound)";
				speedUnitLabel.Text = "(mph)";
				// Changing units resets the speed and distance limits to that system's maxima, so
				// values typed earlier are discarded.
				limitSpeedTB.Text = string.Format("{0}",speedMaxEnglish);
				limitDistTB.Text = string.Format("{0}",distMaxEnglish);

				// Replaces the designer's placeholder item with a single entry. distUnitCB has no
				// selection handler, so the entry only labels the unit.
				distUnitCB.Items.Clear();
				distUnitCB.Items.Add("Feet");
				distUnitCB.SelectedIndex = 0;
			}else
			{
				weightUnitLabel.Text = "(kg)";
				speedUnitLabel.Text = "(km/h)";
				limitSpeedTB.Text = string.Format("{0}",speedMaxMetric);
				limitDistTB.Text = string.Format("{0}",distMaxMetric);

				distUnitCB.Items.Clear();
				distUnitCB.Items.Add("Meter");
				distUnitCB.SelectedIndex = 0;
			}
		}

		private void settingCompYZRB_Click(object sender, System.EventArgs e)
		{
			radioButtonWorkAround();
		}

		private void settingCompYRB_Click(object sender, System.EventArgs e)
		{
			radioButtonWorkAround();
		}

		private void settingCompZRB_Click(object sender, System.EventArgs e)
		{
			radioButtonWorkAround();
		}

		/// <summary>
		/// Only clears _justLoadData, which the caller sets before this runs.
		/// </summary>
		private void radioButtonWorkAround()
		{
			// _justLoadData is set by caller.
			_justLoadData = false;
		}

        /// <summary>
        /// Selecting a range other than the stored one asks for confirmation.
        /// </summary>
        private void rangeAcceCB_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // didn't change?
            if( _gRangeIndex == rangeAcceCB.SelectedIndex ) return;

            string msg = "This device was factory calibrated at the 1.5g range. If you switch to another range, ";
			msg += "re-calibration at that range is usually necessary. The 1.5g range is appropriate for most applications.";

			DialogResult result = MessageBox.Show( msg, "Confirmation", 
                MessageBoxButtons.OKCancel,MessageBoxIcon.Question,MessageBoxDefaultButton.Button2);
			if( result == DialogResult.Cancel )
			{
				// Putting the old index back fires this handler again, and it returns at once
				// because the values now match.
				rangeAcceCB.SelectedIndex = _gRangeIndex;
			}else
			{
				// Only a confirmed change updates the stored index.
				_gRangeIndex = rangeAcceCB.SelectedIndex;
			}

        }

		/// <summary>
		/// The custom braking box is usable only for the last entry, index 3.
		/// </summary>
		private void triggerBrakingCB_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			customBrakingTriggerTB.Enabled = brakingTriggerCB.SelectedIndex == brakingTriggerValues.Length;
		}

		/// <summary>
		/// The custom pitch box is usable only for the last entry, index 5.
		/// </summary>
		private void pitchFactorCB_SelectedIndexChanged(object sender, System.EventArgs e)
		{
            customPitchTB.Enabled = pitchFactorCB.SelectedIndex == pitchFactors.Length;
		}

        private void noPromptOnExitCB_CheckStateChanged(object sender, System.EventArgs e)
        {
            // Returns early when the value is unchanged, so setAllSettings pushing the stored
            // value back does not rewrite the config line.
            if( _noPromptOnExit == noPromptOnExitCB.Checked )
                return;

            _noPromptOnExit = noPromptOnExitCB.Checked;

            // Writes "yes" when the exit confirmation is turned off, otherwise "no".
            HandheldPerformer.updateConfigLine( "NoExitConfirm", _noPromptOnExit ? "yes" : "no" );
        }

        private void saveConfigOnExitCB_CheckStateChanged(object sender, System.EventArgs e)
        {
            // Turning save-on-exit off also clears prompt-on-saving, so "prompt" is never written
            // without saving being on.
            bool changed = _saveConfigOnExit != saveConfigOnExitCB.Checked;
            _saveConfigOnExit = saveConfigOnExitCB.Checked;
            promptOnSavingCB.Enabled = _saveConfigOnExit;
            if( _saveConfigOnExit )
            {
                // Putting back the remembered prompt state fires
                // promptOnSavingCB_CheckStateChanged. That handler returns early because the field
                // already matches.
                promptOnSavingCB.Checked = _promptOnSaving;
            }else
            {
                _promptOnSaving = false;
                // This fires the prompt handler too, but _promptOnSaving is already false, so only
                // the single Autosave write below happens.
                promptOnSavingCB.Checked = false;                
            }

            if( changed )
            {
                // Writes three states: "prompt" when prompting (which implies saving), otherwise
                // "yes" or "no".
                HandheldPerformer.updateConfigLine( "Autosave", _promptOnSaving ? "prompt" : ( _saveConfigOnExit ? "yes" : "no" ) );
            }
        }

        /// <summary>
        /// Keeps _promptOnSaving in step with its box. With saving on, checking it writes "prompt"
        /// and unchecking it writes "yes".
        /// </summary>
        private void promptOnSavingCB_CheckStateChanged(object sender, System.EventArgs e)
        {
            if( _promptOnSaving == promptOnSavingCB.Checked )
                return;

            _promptOnSaving = promptOnSavingCB.Checked;

            HandheldPerformer.updateConfigLine( "Autosave", _promptOnSaving ? "prompt" : ( _saveConfigOnExit ? "yes" : "no" ) );
        }

        /// <summary>
        /// With loading off, prompt-on-loading is cleared and disabled. Re-enabling restores its
        /// remembered state, which is false after a clear.
        /// </summary>
        private void loadConfigOnStartCB_CheckStateChanged(object sender, System.EventArgs e)
        {
            // Same scheme as saving: with load-on-start off, prompt-on-loading is cleared and
            // disabled.
            bool changed = _loadConfigOnStart != loadConfigOnStartCB.Checked;
            _loadConfigOnStart = loadConfigOnStartCB.Checked;
            promptOnLoadingCB.Enabled = _loadConfigOnStart;
            if( _loadConfigOnStart )
            {
                // The restored value matches the field, so promptOnLoadingCB_CheckStateChanged
                // returns early.
                promptOnLoadingCB.Checked = _promptOnLoading;
            }else
            {
                _promptOnLoading = false;
                promptOnLoadingCB.Checked = false;                
            }

            if( changed )
            {
                // Writes three states: "prompt", otherwise "yes" or "no".
                HandheldPerformer.updateConfigLine( "Autoload", _promptOnLoading ? "prompt" : ( _loadConfigOnStart ? "yes" : "no" ) );
            }
         }

        /// <summary>
        /// With loading on, checking the box writes "prompt" and unchecking it writes "yes".
        /// </summary>
        private void promptOnLoadingCB_CheckStateChanged(object sender, System.EventArgs e)
        {
            if( _promptOnLoading == promptOnLoadingCB.Checked )
                return;

            _promptOnLoading = promptOnLoadingCB.Checked;

            HandheldPerformer.updateConfigLine( "Autoload", _promptOnLoading ? "prompt" : ( _loadConfigOnStart ? "yes" : "no" ) );           
        }

        private void saveNowBT_Click(object sender, System.EventArgs e)
        {
            // Reads the UI into the static fields first, so the file gets what is on screen.
            try
            {
                getAllSettings();
            }
            catch( FormatException )
            {
                MessageBox.Show("Please enter a number in every numeric box.");
                return;
            }
            // Called only after every box has parsed, so the file never gets a half-updated set.
            HandheldPerformer.saveSettingOnly();
            MessageBox.Show( "Settings have been saved to the file system of your PDA.");
            
        }

        /// <summary>
        /// Reloads the static fields from file and redraws every control from them.
        /// </summary>
        private void loadNowBT_Click(object sender, System.EventArgs e)
        {
            // Loads into the static fields, then pushes them into the controls.
            HandheldPerformer.loadSettingFromFile();
            // setAllSettings re-selects the stored range and GPS indices without prompts, because
            // each handler sees an unchanged value.
            setAllSettings();
            MessageBox.Show( "Settings have been loaded from the file system of your PDA.");
        }
	}

}
