/*
 * Records vehicle tests: it reads three acceleration axes from cfCardSource1 and optional GPS
 * sentences from a serial port, integrates forward G into speed and distance, and shows the
 * results as labels and a time graph. startAfterSave starts readData on a reader thread and
 * prepareToStart on a second thread, which zeroes the card and moves currentState from PREPARE to
 * READY or SAMPLING. readData stores one sample every 10 ms at slot (sampleStartPos + sampleCount)
 * % dataBufSize. Worker threads update controls through Invoke or BeginInvoke, or raise ProgState
 * flags that displayTimer_Tick handles every 50 ms. Runs and settings are saved and reloaded as
 * tab-separated text with "#" header lines.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using allatro.component;
using System.Data;
using System.Runtime.InteropServices;
using Microsoft.WindowsCE.Forms;
using System.IO;
using System.IO.Ports;
using System.Threading;

namespace allatro
{	
	/// <summary>
	/// Nearly all run state lives in static fields of the form. The reader thread, the GPS thread,
	/// the prepare thread, the save thread and the UI thread all read and write the same sample
	/// arrays, counters and currentState directly.
	/// </summary>
	public class HandheldPerformer: System.Windows.Forms.Form
	{
        /// <summary>
        /// Written into every saved header and shown in the About box with the format "{0}.{1:0}",
        /// so 4 and 6 appear as "4.6".
        /// </summary>
        public const int majorVersion = 4;
        public const int minorVersion = 6;

        /// <summary>
        /// Control codes for the card driver, passed as dwIoControlCode to DeviceIoControl. The GET
        /// codes run from 0x0 to 0x8 and the SET codes from 0xA to 0xF; 0x9 is not assigned here.
        /// </summary>
        public const int IOCTL_GET_NAME = 0x0;
        public const int IOCTL_GET_CHANNEL_COUNT = 0x1;
        public const int IOCTL_GET_UPPER_LIMIT = 0x2;
        public const int IOCTL_GET_LOWER_LIMIT = 0x3;
        public const int IOCTL_GET_AD_BITS = 0x4;
        public const int IOCTL_GET_ID = 0x5;
        public const int IOCTL_GET_BARO_WORD = 0x6;
        public const int IOCTL_GET_EEPROM = 0x7;
        public const int IOCTL_GET_POWER_COUNT = 0x8;
        public const int IOCTL_SET_AD_BYTE = 0xA;
        public const int IOCTL_SET_GAIN_1 = 0xB;
        public const int IOCTL_SET_GAIN_2 = 0xC;
        public const int IOCTL_SET_CHANNEL_COUNT = 0xD;
        public const int IOCTL_SET_VALUE = 0xE;
        public const int IOCTL_SET_EEPROM = 0xF;        

        /// <summary>
        /// Share-mode and creation-disposition values for the CreateFile import below, using the
        /// numbering of the Windows CreateFile API.
        /// </summary>
        public const int FILE_SHARE_READ = 0x00000001;  
        public const int FILE_SHARE_WRITE = 0x00000002;
        public const int CREATE_NEW = 1;
        public const int CREATE_ALWAYS = 2;
        public const int OPEN_EXISTING = 3;
        public const int OPEN_ALWAYS = 4;

        /// <summary>
        /// Trigger levels in g. The braking default is negative because readData compares
        /// deceleration, which gives a negative G, against the braking trigger with a less-than
        /// test.
        /// </summary>
        public const float ACCE_TRIGGER_DEFAULT = 0.1F;
        public const float BRAKE_TRIGGER_DEFAULT = -0.005F;

        private const String exit_1 = "Fatal error in opening device file. Make sure accelerometer is plugged in. ";
        private const String exit_2 = "Fatal error in reading device file. This may be due to switch on/off power. Please restart progam. ";

        #region Windows Designer generated controls
        /// <summary>
        /// Imports from coredll, the Windows CE system library. SetLastError = true lets
        /// Marshal.GetLastWin32Error report why a call failed.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint = "CreateFile", SetLastError = true)]
        public static extern IntPtr CreateFile(
            string lpFileName,
            int dwDesiredAccess,
            int dwShareMode,
            IntPtr lpSecurityAttributes,
            int dwCreationDisposition,
            int dwFlagsAndAttributes,
            IntPtr hTemplateFile);

        /// <summary>
        /// Sends a control code and an input buffer to an open device handle and fills lpOutBuffer;
        /// lpBytesReturned gives how many output bytes are valid.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint = "DeviceIoControl", SetLastError = true)]
        private static extern bool DeviceIoControl(
            IntPtr hDevice,
            int dwIoControlCode,
            byte[] lpInBuffer,
            int nInBufferSize,
            Byte[] lpOutBuffer,
            int nOutBufferSize,
            out int lpBytesReturned,
            IntPtr lpOverlapped);        

        /// <summary>
        /// Resets the system idle timer, which keeps the device from suspending for as long as it
        /// is called often enough.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint = "SystemIdleTimerReset")]
		private static extern void SystemIdleTimerReset();

		/// <summary>
		/// readData times its samples with these two calls: perfPeriod = 1 / frequency gives
		/// seconds per counter tick, and elapsed time is (current - start) * perfPeriod.
		/// </summary>
		[DllImport("coredll")]
		private static extern bool QueryPerformanceCounter(out long lpPerformanceCounter);

        [DllImport("coredll")]
        private static extern bool QueryPerformanceFrequency(out long lpFrequency);

        [DllImport("coredll.dll", SetLastError = true)]
        private static extern int GetSystemMetrics(int flag);

        /// <summary>
        /// Bluetooth radio control from BthUtil. openGPS reads the mode and switches it to On
        /// whenever it is anything else, before opening the GPS serial port.
        /// </summary>
        [DllImport("BthUtil.dll", EntryPoint = "BthSetMode")]
        private static extern int BthSetMode(BthRadioMode dwMode);
        [DllImport("BthUtil.dll", EntryPoint = "BthGetMode")]
        private static extern int BthGetMode(ref BthRadioMode dwMode);
        /// <summary>
        /// Numeric values match the radio modes that BthGetMode returns and BthSetMode accepts.
        /// </summary>
        public enum BthRadioMode : int
        {
            Off = 0,
            On = 1,
            Discoverable = 2
        }


        /// <summary>
        /// components holds the designer-created parts, including cfCardSource1, which is built
        /// with this.components, so they are disposed only on an explicit dispose and not during
        /// finalization.
        /// </summary>
        protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Designer layout for a 240 by 282 pixel client area. All six mode items share
		/// modeMenu_Click, which tells them apart through modeMenuDict. The four value labels share
		/// one context menu whose Hide or Show item is labelled and handled per label. hb1 to hb4
		/// start with no key and are bound in the constructor. The kalmanR set here is overwritten
		/// on every mode change.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            this.mainMenu2 = new System.Windows.Forms.MainMenu();
            this.mainFileMenu = new System.Windows.Forms.MenuItem();
            this.fileSaveMenu = new System.Windows.Forms.MenuItem();
            this.fileSaveAsMenu = new System.Windows.Forms.MenuItem();
            this.fileLoadDataMenu = new System.Windows.Forms.MenuItem();
            this.fileExitMenu = new System.Windows.Forms.MenuItem();
            this.mainModeMenu = new System.Windows.Forms.MenuItem();
            this.modeContMenu = new System.Windows.Forms.MenuItem();
            this.modeBrakeMenu = new System.Windows.Forms.MenuItem();
            this.modeAcceAutoMenu = new System.Windows.Forms.MenuItem();
            this.modeAcceCTMenu = new System.Windows.Forms.MenuItem();
            this.modeIncliMenu = new System.Windows.Forms.MenuItem();
            this.modeCaliMenu = new System.Windows.Forms.MenuItem();
            this.mainViewMenu = new System.Windows.Forms.MenuItem();
            this.viewMainMenu = new System.Windows.Forms.MenuItem();
            this.viewSummaryMenu = new System.Windows.Forms.MenuItem();
            this.viewTableMenu = new System.Windows.Forms.MenuItem();
            this.mainSettingMenu = new System.Windows.Forms.MenuItem();
            this.mainToolMenu = new System.Windows.Forms.MenuItem();
            this.menuCaptureScreen = new System.Windows.Forms.MenuItem();
            this.menuOtherTools = new System.Windows.Forms.MenuItem();
            this.mainHelpMenu = new System.Windows.Forms.MenuItem();
            this.helpGuideMenu = new System.Windows.Forms.MenuItem();
            this.helpAbout = new System.Windows.Forms.MenuItem();
            this.mainPanel = new System.Windows.Forms.Panel();
            this.clearBtn = new System.Windows.Forms.Button();
            this.startBtn = new System.Windows.Forms.Button();
            this.modeLabel = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.gpsLegendPB = new System.Windows.Forms.PictureBox();
            this.panelTop = new System.Windows.Forms.Panel();
            this.fileStatusLabel = new System.Windows.Forms.Label();
            this.fileTextLabel = new System.Windows.Forms.Label();
            this.distLabel2 = new System.Windows.Forms.Label();
            this.maxSpValueLabel = new System.Windows.Forms.Label();
            this.speedValueLabel = new System.Windows.Forms.Label();
            this.showHideCntMenu = new System.Windows.Forms.ContextMenu();
            this.gShowMenu = new System.Windows.Forms.MenuItem();
            this.maxSpeedTextLabel = new System.Windows.Forms.Label();
            this.speedTextLabel = new System.Windows.Forms.Label();
            this.distValueLabel = new System.Windows.Forms.Label();
            this.distLabel1 = new System.Windows.Forms.Label();
            this.gYValueLabel = new System.Windows.Forms.Label();
            this.gXValueLabel = new System.Windows.Forms.Label();
            this.timeLabel = new System.Windows.Forms.Label();
            this.gYTextLabel = new System.Windows.Forms.Label();
            this.gXTextLabel = new System.Windows.Forms.Label();
            this.timeTextLabel = new System.Windows.Forms.Label();
            this.timeGraph = new allatro.component.TimeGraph();
            this.hb1 = new Microsoft.WindowsCE.Forms.HardwareButton();
            this.hb2 = new Microsoft.WindowsCE.Forms.HardwareButton();
            this.webBrowser1 = new System.Windows.Forms.WebBrowser();
            this.inputPanel1 = new Microsoft.WindowsCE.Forms.InputPanel();
            this.cfCardSource1 = new allatro.component.CFCardSource(this.components);
            this.hb3 = new Microsoft.WindowsCE.Forms.HardwareButton();
            this.hb4 = new Microsoft.WindowsCE.Forms.HardwareButton();
            this.mainPanel.SuspendLayout();
            this.panelTop.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainMenu2
            // 
            this.mainMenu2.MenuItems.Add(this.mainFileMenu);
            this.mainMenu2.MenuItems.Add(this.mainModeMenu);
            this.mainMenu2.MenuItems.Add(this.mainViewMenu);
            this.mainMenu2.MenuItems.Add(this.mainSettingMenu);
            this.mainMenu2.MenuItems.Add(this.mainToolMenu);
            this.mainMenu2.MenuItems.Add(this.mainHelpMenu);
            // 
            // mainFileMenu
            // 
            this.mainFileMenu.MenuItems.Add(this.fileSaveMenu);
            this.mainFileMenu.MenuItems.Add(this.fileSaveAsMenu);
            this.mainFileMenu.MenuItems.Add(this.fileLoadDataMenu);
            this.mainFileMenu.MenuItems.Add(this.fileExitMenu);
            this.mainFileMenu.Text = "File";
            // 
            // fileSaveMenu
            // 
            this.fileSaveMenu.Text = "Save Data";
            this.fileSaveMenu.Click += new System.EventHandler(this.fileSaveMenu_Click);
            // 
            // fileSaveAsMenu
            // 
            this.fileSaveAsMenu.Text = "Save Data As ...";
            this.fileSaveAsMenu.Click += new System.EventHandler(this.fileSaveAsMenu_Click);
            // 
            // fileLoadDataMenu
            // 
            this.fileLoadDataMenu.Text = "Load Data ...";
            this.fileLoadDataMenu.Click += new System.EventHandler(this.fileLoadData_Click);
            // 
            // fileExitMenu
            // 
            this.fileExitMenu.Text = "Exit";
            this.fileExitMenu.Click += new System.EventHandler(this.fileExitMenu_Click);
            // 
            // mainModeMenu
            // 
            this.mainModeMenu.MenuItems.Add(this.modeContMenu);
            this.mainModeMenu.MenuItems.Add(this.modeBrakeMenu);
            this.mainModeMenu.MenuItems.Add(this.modeAcceAutoMenu);
            this.mainModeMenu.MenuItems.Add(this.modeAcceCTMenu);
            this.mainModeMenu.MenuItems.Add(this.modeIncliMenu);
            this.mainModeMenu.MenuItems.Add(this.modeCaliMenu);
            this.mainModeMenu.Text = "Mode";
            // 
            // modeContMenu
            // 
            this.modeContMenu.Text = "Continuous";
            this.modeContMenu.Click += new System.EventHandler(this.modeMenu_Click);
            // 
            // modeBrakeMenu
            // 
            this.modeBrakeMenu.Text = "Braking";
            this.modeBrakeMenu.Click += new System.EventHandler(this.modeMenu_Click);
            // 
            // modeAcceAutoMenu
            // 
            this.modeAcceAutoMenu.Text = "Acceleration - Auto Start";
            this.modeAcceAutoMenu.Click += new System.EventHandler(this.modeMenu_Click);
            // 
            // modeAcceCTMenu
            // 
            this.modeAcceCTMenu.Text = "Acceleration - Countdown Start";
            this.modeAcceCTMenu.Click += new System.EventHandler(this.modeMenu_Click);
            // 
            // modeIncliMenu
            // 
            this.modeIncliMenu.Text = "Inclinometer";
            this.modeIncliMenu.Click += new System.EventHandler(this.modeMenu_Click);
            // 
            // modeCaliMenu
            // 
            this.modeCaliMenu.Text = "Calibration";
            this.modeCaliMenu.Click += new System.EventHandler(this.modeMenu_Click);
            // 
            // mainViewMenu
            // 
            this.mainViewMenu.MenuItems.Add(this.viewMainMenu);
            this.mainViewMenu.MenuItems.Add(this.viewSummaryMenu);
            this.mainViewMenu.MenuItems.Add(this.viewTableMenu);
            this.mainViewMenu.Text = "View";
            // 
            // viewMainMenu
            // 
            this.viewMainMenu.Text = "Value-Time Graph";
            this.viewMainMenu.Click += new System.EventHandler(this.viewMainMenu_Click);
            // 
            // viewSummaryMenu
            // 
            this.viewSummaryMenu.Text = "Test Summary ";
            this.viewSummaryMenu.Click += new System.EventHandler(this.viewSummaryMenu_Click);
            // 
            // viewTableMenu
            // 
            this.viewTableMenu.Text = "Data Table";
            this.viewTableMenu.Click += new System.EventHandler(this.viewTableMenu_Click);
            // 
            // mainSettingMenu
            // 
            this.mainSettingMenu.Text = "Setting";
            this.mainSettingMenu.Click += new System.EventHandler(this.mainSettingMenu_Click);
            // 
            // mainToolMenu
            // 
            this.mainToolMenu.MenuItems.Add(this.menuCaptureScreen);
            this.mainToolMenu.MenuItems.Add(this.menuOtherTools);
            this.mainToolMenu.Text = "Tool";
            // 
            // menuCaptureScreen
            // 
            this.menuCaptureScreen.Text = "Capture Screen";
            this.menuCaptureScreen.Click += new System.EventHandler(this.menuCaptureScreen_Click);
            // 
            // menuOtherTools
            // 
            this.menuOtherTools.Text = "Other Tools";
            this.menuOtherTools.Click += new System.EventHandler(this.menuOtherTools_Click);
            // 
            // mainHelpMenu
            // 
            this.mainHelpMenu.MenuItems.Add(this.helpGuideMenu);
            this.mainHelpMenu.MenuItems.Add(this.helpAbout);
            this.mainHelpMenu.Text = "Help";
            // 
            // helpGuideMenu
            // 
            this.helpGuideMenu.Text = "Owner Manual";
            this.helpGuideMenu.Click += new System.EventHandler(this.helpGuideMenu_Click);
            // 
            // helpAbout
            // 
            this.helpAbout.Text = "About";
            this.helpAbout.Click += new System.EventHandler(this.helpAbout_Click);
            // 
            // mainPanel
            // 
            this.mainPanel.Controls.Add(this.clearBtn);
            this.mainPanel.Controls.Add(this.startBtn);
            this.mainPanel.Controls.Add(this.modeLabel);
            this.mainPanel.Controls.Add(this.label1);
            this.mainPanel.Controls.Add(this.gpsLegendPB);
            this.mainPanel.Controls.Add(this.panelTop);
            this.mainPanel.Controls.Add(this.timeGraph);
            this.mainPanel.Location = new System.Drawing.Point(0, 0);
            this.mainPanel.Name = "mainPanel";
            this.mainPanel.Size = new System.Drawing.Size(240, 282);
            // 
            // clearBtn
            // 
            this.clearBtn.Location = new System.Drawing.Point(50, 240);
            this.clearBtn.Name = "clearBtn";
            this.clearBtn.Size = new System.Drawing.Size(24, 24);
            this.clearBtn.TabIndex = 1;
            this.clearBtn.Text = "C";
            this.clearBtn.Click += new System.EventHandler(this.clearBtn_Click);
            // 
            // startBtn
            // 
            this.startBtn.Location = new System.Drawing.Point(4, 240);
            this.startBtn.Name = "startBtn";
            this.startBtn.Size = new System.Drawing.Size(40, 24);
            this.startBtn.TabIndex = 0;
            this.startBtn.Text = "Start\r\n";
            this.startBtn.Click += new System.EventHandler(this.startBtn_Click);
            // 
            // modeLabel
            // 
            this.modeLabel.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.modeLabel.Location = new System.Drawing.Point(80, 252);
            this.modeLabel.Name = "modeLabel";
            this.modeLabel.Size = new System.Drawing.Size(120, 12);
            this.modeLabel.Text = "Mode: BRAKE";
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
            this.label1.Location = new System.Drawing.Point(206, 238);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(26, 12);
            this.label1.Text = "GPS";
            this.label1.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // gpsLegendPB
            // 
            this.gpsLegendPB.Location = new System.Drawing.Point(206, 250);
            this.gpsLegendPB.Name = "gpsLegendPB";
            this.gpsLegendPB.Size = new System.Drawing.Size(24, 12);
            this.gpsLegendPB.Click += new System.EventHandler(this.gpsLegendPB_Click);
            // 
            // panelTop
            // 
            this.panelTop.Controls.Add(this.fileStatusLabel);
            this.panelTop.Controls.Add(this.fileTextLabel);
            this.panelTop.Controls.Add(this.distLabel2);
            this.panelTop.Controls.Add(this.maxSpValueLabel);
            this.panelTop.Controls.Add(this.speedValueLabel);
            this.panelTop.Controls.Add(this.maxSpeedTextLabel);
            this.panelTop.Controls.Add(this.speedTextLabel);
            this.panelTop.Controls.Add(this.distValueLabel);
            this.panelTop.Controls.Add(this.distLabel1);
            this.panelTop.Controls.Add(this.gYValueLabel);
            this.panelTop.Controls.Add(this.gXValueLabel);
            this.panelTop.Controls.Add(this.timeLabel);
            this.panelTop.Controls.Add(this.gYTextLabel);
            this.panelTop.Controls.Add(this.gXTextLabel);
            this.panelTop.Controls.Add(this.timeTextLabel);
            this.panelTop.Location = new System.Drawing.Point(0, 0);
            this.panelTop.Name = "panelTop";
            this.panelTop.Size = new System.Drawing.Size(240, 74);
            // 
            // fileStatusLabel
            // 
            this.fileStatusLabel.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.fileStatusLabel.Location = new System.Drawing.Point(0, 16);
            this.fileStatusLabel.Name = "fileStatusLabel";
            this.fileStatusLabel.Size = new System.Drawing.Size(44, 15);
            // 
            // fileTextLabel
            // 
            this.fileTextLabel.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.fileTextLabel.Location = new System.Drawing.Point(0, 0);
            this.fileTextLabel.Name = "fileTextLabel";
            this.fileTextLabel.Size = new System.Drawing.Size(74, 15);
            // 
            // distLabel2
            // 
            this.distLabel2.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.distLabel2.Location = new System.Drawing.Point(68, 37);
            this.distLabel2.Name = "distLabel2";
            this.distLabel2.Size = new System.Drawing.Size(41, 15);
            this.distLabel2.Text = "mile";
            this.distLabel2.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // maxSpValueLabel
            // 
            this.maxSpValueLabel.Font = new System.Drawing.Font("Tahoma", 16F, System.Drawing.FontStyle.Regular);
            this.maxSpValueLabel.Location = new System.Drawing.Point(176, 49);
            this.maxSpValueLabel.Name = "maxSpValueLabel";
            this.maxSpValueLabel.Size = new System.Drawing.Size(61, 22);
            this.maxSpValueLabel.Text = "0.0";
            this.maxSpValueLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // speedValueLabel
            // 
            this.speedValueLabel.ContextMenu = this.showHideCntMenu;
            this.speedValueLabel.Font = new System.Drawing.Font("Tahoma", 16F, System.Drawing.FontStyle.Regular);
            this.speedValueLabel.Location = new System.Drawing.Point(110, 49);
            this.speedValueLabel.Name = "speedValueLabel";
            this.speedValueLabel.Size = new System.Drawing.Size(56, 22);
            this.speedValueLabel.Text = "0.0";
            this.speedValueLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // showHideCntMenu
            // 
            this.showHideCntMenu.MenuItems.Add(this.gShowMenu);
            this.showHideCntMenu.Popup += new System.EventHandler(this.showHideMenu_Popup);
            // 
            // gShowMenu
            // 
            this.gShowMenu.Text = "Hide";
            this.gShowMenu.Click += new System.EventHandler(this.showHideMenu_Click);
            // 
            // maxSpeedTextLabel
            // 
            this.maxSpeedTextLabel.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.maxSpeedTextLabel.Location = new System.Drawing.Point(178, 37);
            this.maxSpeedTextLabel.Name = "maxSpeedTextLabel";
            this.maxSpeedTextLabel.Size = new System.Drawing.Size(59, 15);
            this.maxSpeedTextLabel.Text = "max mph";
            this.maxSpeedTextLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // speedTextLabel
            // 
            this.speedTextLabel.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.speedTextLabel.Location = new System.Drawing.Point(115, 37);
            this.speedTextLabel.Name = "speedTextLabel";
            this.speedTextLabel.Size = new System.Drawing.Size(57, 15);
            this.speedTextLabel.Text = "mph";
            this.speedTextLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // distValueLabel
            // 
            this.distValueLabel.ContextMenu = this.showHideCntMenu;
            this.distValueLabel.Font = new System.Drawing.Font("Tahoma", 16F, System.Drawing.FontStyle.Regular);
            this.distValueLabel.Location = new System.Drawing.Point(0, 49);
            this.distValueLabel.Name = "distValueLabel";
            this.distValueLabel.Size = new System.Drawing.Size(107, 22);
            this.distValueLabel.Text = "0  0.00";
            this.distValueLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // distLabel1
            // 
            this.distLabel1.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.distLabel1.Location = new System.Drawing.Point(12, 37);
            this.distLabel1.Name = "distLabel1";
            this.distLabel1.Size = new System.Drawing.Size(45, 15);
            this.distLabel1.Text = "feet";
            this.distLabel1.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // gYValueLabel
            // 
            this.gYValueLabel.ContextMenu = this.showHideCntMenu;
            this.gYValueLabel.Font = new System.Drawing.Font("Tahoma", 16F, System.Drawing.FontStyle.Regular);
            this.gYValueLabel.Location = new System.Drawing.Point(177, 12);
            this.gYValueLabel.Name = "gYValueLabel";
            this.gYValueLabel.Size = new System.Drawing.Size(60, 22);
            this.gYValueLabel.Text = "0.00";
            this.gYValueLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // gXValueLabel
            // 
            this.gXValueLabel.ContextMenu = this.showHideCntMenu;
            this.gXValueLabel.Font = new System.Drawing.Font("Tahoma", 16F, System.Drawing.FontStyle.Regular);
            this.gXValueLabel.Location = new System.Drawing.Point(113, 12);
            this.gXValueLabel.Name = "gXValueLabel";
            this.gXValueLabel.Size = new System.Drawing.Size(53, 22);
            this.gXValueLabel.Text = "0.00";
            this.gXValueLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // timeLabel
            // 
            this.timeLabel.Font = new System.Drawing.Font("Tahoma", 16F, System.Drawing.FontStyle.Regular);
            this.timeLabel.Location = new System.Drawing.Point(35, 12);
            this.timeLabel.Name = "timeLabel";
            this.timeLabel.Size = new System.Drawing.Size(73, 22);
            this.timeLabel.Text = "0.00";
            this.timeLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // gYTextLabel
            // 
            this.gYTextLabel.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.gYTextLabel.Location = new System.Drawing.Point(188, 0);
            this.gYTextLabel.Name = "gYTextLabel";
            this.gYTextLabel.Size = new System.Drawing.Size(49, 15);
            this.gYTextLabel.Text = "lat. G";
            this.gYTextLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // gXTextLabel
            // 
            this.gXTextLabel.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.gXTextLabel.Location = new System.Drawing.Point(116, 0);
            this.gXTextLabel.Name = "gXTextLabel";
            this.gXTextLabel.Size = new System.Drawing.Size(66, 15);
            this.gXTextLabel.Text = "G";
            this.gXTextLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // timeTextLabel
            // 
            this.timeTextLabel.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.timeTextLabel.Location = new System.Drawing.Point(80, 0);
            this.timeTextLabel.Name = "timeTextLabel";
            this.timeTextLabel.Size = new System.Drawing.Size(30, 15);
            this.timeTextLabel.Text = "time";
            this.timeTextLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.timeTextLabel.ParentChanged += new System.EventHandler(this.timeTextLabel_ParentChanged);
            // 
            // timeGraph
            // 
            this.timeGraph.BackColor = System.Drawing.SystemColors.ControlLight;
            this.timeGraph.isMarker1Set = false;
            this.timeGraph.Location = new System.Drawing.Point(0, 74);
            this.timeGraph.marker1 = -1;
            this.timeGraph.marker2 = -1;
            this.timeGraph.Name = "timeGraph";
            this.timeGraph.Size = new System.Drawing.Size(240, 174);
            this.timeGraph.TabIndex = 15;
            // 
            // hb1
            // 
            this.hb1.AssociatedControl = null;
            this.hb1.HardwareKey = Microsoft.WindowsCE.Forms.HardwareKeys.None;
            // 
            // hb2
            // 
            this.hb2.AssociatedControl = null;
            this.hb2.HardwareKey = Microsoft.WindowsCE.Forms.HardwareKeys.None;
            // 
            // webBrowser1
            // 
            this.webBrowser1.Location = new System.Drawing.Point(0, 0);
            this.webBrowser1.Name = "webBrowser1";
            this.webBrowser1.Size = new System.Drawing.Size(240, 100);
            // 
            // cfCardSource1
            // 
            this.cfCardSource1.applyCalibration = true;
            this.cfCardSource1.applyKalmanFilter = true;
            this.cfCardSource1.kalmanR = 0.0005F;
            this.cfCardSource1.movingAverageLength = 4;
            this.cfCardSource1.singleEndded = null;
            this.cfCardSource1.uniPolar = null;
            // 
            // hb3
            // 
            this.hb3.AssociatedControl = null;
            this.hb3.HardwareKey = Microsoft.WindowsCE.Forms.HardwareKeys.None;
            // 
            // hb4
            // 
            this.hb4.AssociatedControl = null;
            this.hb4.HardwareKey = Microsoft.WindowsCE.Forms.HardwareKeys.None;
            // 
            // HandheldPerformer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(239, 282);
            this.Controls.Add(this.mainPanel);
            this.Menu = this.mainMenu2;
            this.MinimizeBox = false;
            this.Name = "HandheldPerformer";
            this.Text = "Handheld Performer";
            this.Load += new System.EventHandler(this.HandheldPerformer_Load);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Hb_KeyDown);
            this.mainPanel.ResumeLayout(false);
            this.panelTop.ResumeLayout(false);
            this.ResumeLayout(false);
        }
		#endregion

        /// <summary>
        /// Empty on purpose; all start-up work is done in the constructor, before the form is
        /// shown.
        /// </summary>
        private void HandheldPerformer_Load(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// The constructor compares cfCardSource1.deviceName with each entry, ignoring case; any
        /// other card brings up a continue-or-exit prompt.
        /// </summary>
        public readonly string[] supportedDevices = { "3-Axis Accelerometer 1.5/2/4/6g v1.0",
                                                     "3-Axis Mag/Accel Sensor Card v1.0"};
        /// <summary>
        /// Row 0 is English units and row 1 metric; updateSettingData picks the row with
        /// Setting.isEnglishUnit. Columns follow the graph channels G, speed, distance and lateral
        /// G.
        /// </summary>
        readonly string[][] allUnitNames = {new string[] {"g", "mph", "feet", "g"},
                                            new string[] {"g", "kph", "meter", "g"}};

        private readonly byte[] CTL_BYTES = new byte[] { 0x98, 0x99, 0x9a};

        private Color gpsLabelColor = Color.Red;

        /// <summary>
        /// Selectable full-scale ranges in g. gRangeIndex indexes this array and is passed to
        /// cfCardSource1.setRange as a byte. Saved files hold the value, and loading turns it back
        /// into an index by exact float equality, so "2.0" becomes index 1.
        /// </summary>
        static float[] SENSOR_RANGES = { 1.5F, 2F, 4F, 6F };

        /// <summary>
        /// Starts at 0 (1.5 g). updateSettingData calls setRange only when Setting.gRangeIndex
        /// differs from this value.
        /// </summary>
        static int gRangeIndex = 0;

        /// <summary>
        /// Replaced by timeLimitInSample in the constructor and after settings change. The sample
        /// arrays are at least this long.
        /// </summary>
        static int dataBufSize = 4000;

        /// <summary>
        /// Appended to numbered default file names such as "007.txt", and used in the open and save
        /// dialog filters.
        /// </summary>
        static string saveFileExtension = ".txt";
        /// <summary>
        /// The tab splits data rows and "# Key:\tvalue" header lines; space splits the weight from
        /// its unit; slash splits the multi-value Limits, Trigger and Advanced settings; comma
        /// splits NMEA sentences.
        /// </summary>
        static char[] fieldSeperator = { '\t' };
        static char[] spaceSeperator = { ' ' };
        static char[] slashSeperator = { '/' };
        static char[] commaSeperator = { ',' };
        // File dialogs give '/' paths under Mono, the device '\' paths.
        static char[] pathSeperators = { '\\', '/' };
        /// <summary>
        /// Sample index at which GPS readings began to drive speed and distance; -1 means GPS never
        /// engaged. It is saved as seconds (index / 100) under "GPS Engaged" and read back
        /// multiplied by 100.
        /// </summary>
        static long sampleCountGPSStart = -1;

        /// <summary>
        /// Time shows two decimals, G two decimals, speed at least one integer digit and one
        /// decimal, e.g. 0.5 shows as "0.5" and 12.34 as "12.3".
        /// </summary>
        static string timeFormat = "{0:0.00}";
        static string gFormat = "{0:0.00}";
        static string speedFormat = "{0:#0.0}";
        /// <summary>
        /// Distance label shows the whole small unit, then the large unit with three decimals. For
        /// example, "1320  .250" is feet and miles.
        /// </summary>
        static string distFormat = "{0}  {1:#.000}";

        /// <summary>
        /// Keys into convertTable that select the multipliers in unitTable; updateSettingData
        /// switches the speed and distance keys between English and metric.
        /// </summary>
        static string currentGUnit = "G";
        static string currentSpeedUnit = "mph";
        static string currentDistUnit = "feet";

        // tags to save data
        static string fileVehicleIdText = "Vehicle ID";
        /// <summary>
        /// Each saved header line is "# Tag:\tvalue". getSettingFromLine tests the key with
        /// StartsWith, ignoring case, so a new tag must not begin with the text of a tag tested
        /// before it.
        /// </summary>
        static string fileVehicleWeightText = "Weight";
        static string fileModeText = "Mode";
        static string fileTriggerText = "Trigger";
        static string fileUnitText = "Unit";
        static string fileOutputText = "Output";
        static string filePitchFactorText = "Pitch Factor";
        static string fileRollFactorText = "Roll Factor";
        static string fileGpsKickinText = "GPS Kickin";
        static string fileGpsEngagedText = "GPS Engaged";
        static string fileLimitText = "Limits";
        static string fileZeroFactorText = "Zero Factor";
        static string fileGpsPortText = "GpsPort";
        static string fileAdvancedText = "Advanced";
        static string fileOtherText = "Other";
        static string fileNoteText = "Note";


        /// <summary>
        /// Axes read from the card per sample. The zeroing loop, bgLevel and readData work on
        /// indices 0 to 2, with axis 0 used as the lateral axis.
        /// </summary>
        static int channelCount = 3;

        /// <summary>
        /// Moves STOPPED → PREPARE in startAfterSave, then to READY or SAMPLING in prepareToStart,
        /// READY → SAMPLING on a trigger in readData, and back to STOPPED in readData or
        /// stopSampling. Several threads write it.
        /// </summary>
        private STATE currentState = STATE.STOPPED;

        /// <summary>
        /// Raises the reader thread above the UI so the 10 ms sampling schedule slips less while
        /// the UI redraws.
        /// </summary>
        static ThreadPriority readerThreadPriority = ThreadPriority.AboveNormal;

        /// <summary>
        /// Counted in samples: updateSettingData sets it to 100 times Setting.gpsKickinThreshold,
        /// so a setting of 10 gives 1000 samples, 10 s into the run. gpsReadData uses GPS data only
        /// after sampleCount passes it.
        /// </summary>
        static int gpsKickinThreshold = 1000;

		/// <summary>
		/// NOT_SAVED is set when a recording run starts or stops, SAVED after a successful write,
		/// LOADED after a file load, DIRTY when the mode or settings change over unsaved data, and
		/// NO_DATA after clearing. The save, load, exit and mode prompts all depend on it.
		/// </summary>
		internal static DataStatus dataStatus = DataStatus.NO_DATA;

		/// <summary>
		/// sampleCount is the number of samples in the run, sampleStartPos the slot of the first
		/// one. Every code path here resets sampleStartPos to 0, so sample n usually sits in slot
		/// n.
		/// </summary>
		static long sampleCount = 0;
		/// <summary>
		/// gpsSampleCount counts GPS readings used after the first one of a run; gpsRecordCount
		/// counts rows stored in the gps arrays, and saveDataToFile writes that many.
		/// </summary>
		static long gpsSampleCount = 0;
		static long gpsRecordCount = 0;
		static long sampleStartPos = 0;

		/// <summary>
		/// Copies of the counters taken when a save is requested, so the save thread writes a fixed
		/// number of rows even if the counters change.
		/// </summary>
		static long savedSampleCount = 0;
		static long savedSampleStartPos = 0;

		/// <summary>
		/// Order G1, SPEED, DISTANCE, G2 matches the graph channels, dataList and yRanges; IndexOf
		/// on this list gives the channel number passed to graphOnOff.
		/// </summary>
		static System.Collections.Generic.List<CURVE_TYPE> displayCurveList = new System.Collections.Generic.List<CURVE_TYPE>();

		/// <summary>
		/// Time limit in samples, 100 times Setting.timeLimit in seconds, so 40 s gives 4000. Zero
		/// or less turns the time limit off in readData.
		/// </summary>
		static int timeLimitInSample = 4000;
		/// <summary>
		/// A value of 0 disables the limit: readData checks each one only when it is greater than
		/// 0. Speed is in m/s and distance in meters.
		/// </summary>
		static float speedLimit = 0;
		static float distanceLimit = 0;
		/// <summary>
		/// Copied from Setting by updateSettingData. readData starts an auto-start run when G rises
		/// above acceTrigger and a braking run when G falls below brakingTrigger.
		/// </summary>
		static float acceTrigger = ACCE_TRIGGER_DEFAULT;
		static float brakingTrigger = -0.001F;
		/// <summary>
		/// Copied from Setting; the filter constant the card actually uses is set on
		/// cfCardSource1.kalmanR by modeMenu_Click.
		/// </summary>
		static float kalmanR = 0.05F;
		/// <summary>
		/// pitchFactor scales forward G and rollFactor scales lateral G in the recording modes;
		/// inclinometer and calibration readings are left unscaled.
		/// </summary>
		static float pitchFactor = 1.0F;
		static float rollFactor = 1.0F;

		/// <summary>
		/// True while graph marker 1 is set; updateValue then shows averages between the two
		/// markers instead of the value at one sample.
		/// </summary>
		static bool isShowAverage = false;

		/// <summary>
		/// Sample indices of the graph markers, -1 when unset; they come from timeGraph in
		/// timeGraphCallBack.
		/// </summary>
		static long marker1X;
		static long marker2X;

		/// <summary>
		/// Number for the next default file name. startAfterSave moves it up to the first number
		/// with no existing file, and a successful save adds one.
		/// </summary>
		static int fileNameIndex = 1;

		/// <summary>
		/// Mean reading of each axis at rest in g, found by prepareToStart and subtracted from
		/// every sample by readData. Four slots are allocated and three are used.
		/// </summary>
		static float[] bgLevel; // in G
		/// <summary>
		/// Scale applied to forward G to make up for the card's tilt at rest; prepareToStart
		/// derives it and sets it to 1 when zeroing is skipped.
		/// </summary>
		static float zeroFactor;

		/// <summary>
		/// Written by readData when a run ends, read and reset by displayTimer_Tick, which shows a
		/// message only for the time and distance limits.
		/// </summary>
		static ReasonForStopping reasonForStopping = ReasonForStopping.NONE;

		/// <summary>
		/// Seconds since the start of the run for each slot, read from the performance counter, so
		/// values step by about 0.01.
		/// </summary>
		static float[] timeStamp = null;

		/// <summary>
		/// One Setting dialog, reused for every visit to the settings page.
		/// </summary>
		static Setting hsSettings;
	
		/// <summary>
		/// Secondary windows are created on first use and then reused.
		/// </summary>
		static Tools tools;
		static BrakeData brakeDataWnd;
		static TblWnd tblWnd;
		SummaryWnd summaryWnd;
		SummaryData summaryData;

		static PlaySoundClass sound;

		/// <summary>
		/// prepareThread runs prepareToStart once per start. prepareThreadRunning stays true until
		/// stopSampling aborts the thread and clears it.
		/// </summary>
		static Thread prepareThread;
		static bool prepareThreadRunning = false;

		/// <summary>
		/// readerThread runs readData; clearing readerThreadRunning makes its loop end, which
		/// stopSampling waits for with Join.
		/// </summary>
		static Thread readerThread;
		static byte[] readBuf;
		static bool readerThreadRunning = false;

		/// <summary>
		/// gpsThreadRunning means the port is open and gpsReadData is looping; clearing it ends
		/// that loop.
		/// </summary>
		static Thread gpsReaderThread;
		static bool gpsThreadRunning = false;
		/// <summary>
		/// gpsSampling means GPS readings may drive speed and distance in the current run;
		/// gpsAbnormalTerminated is raised by gpsReadData after a read failure so displayTimer_Tick
		/// closes the port on the UI thread.
		/// </summary>
		static bool gpsSampling = false;
        static bool gpsAbnormalTerminated = false;
		/// <summary>
		/// Colour strip under the "GPS" label: red when GPS is off, yellow when open and idle,
		/// alternating green and yellow as GPS readings are used.
		/// </summary>
		private Bitmap gpsLegendMap;
        private Graphics gpsLegendGraph;
		/// <summary>
		/// Incremented on every GPS update so the strip alternates colour with each reading used.
		/// </summary>
		private int gpsLoopCount = 0;
		/// <summary>
		/// Position of the first valid GPS reading of a run; later distances are measured in a
		/// straight line from it.
		/// </summary>
		private GpsReading gpsStartReading;

        /// <summary>
        /// Counter ticks at the run start and at the latest sample, and the counter's ticks per
        /// second and seconds per tick.
        /// </summary>
        private long startPerfTime;
        private long currentPerfTime;
        private long perfFrequency;
        private double perfPeriod;

        /// <summary>
        /// Local help pages are opened by appending a page name, e.g. "Index.htm" or
        /// "GpsSetup.htm".
        /// </summary>
        public static string docBase = "file://\\Program Files\\Handheld%20Performer\\doc\\";

        /// <summary>
        /// Fixed folder for settings.txt, config.txt and the temporary file that updateConfigLine
        /// writes.
        /// </summary>
        static string settingSaveDirectory = "\\Program Files\\Handheld Performer\\";
        static string settingFileName = "settings.txt";
        static string configFileName = "config.txt";
        /// <summary>
        /// config.txt lines are "Key: value" and are split at the colon.
        /// </summary>
        static char[] configFileSeps = { ':' };

        /// <summary>
        /// View menu state. Table and summary views are modal dialogs, so refreshView sets this
        /// back to MAIN once they close.
        /// </summary>
        private VIEW currentView;

        /// <summary>
        /// Starts as MODE.NONE, the enum default, so the constructor's first modeMenu_Click always
        /// goes through.
        /// </summary>
        static MODE currentMode;

        /// <summary>
        /// Multiplier from the internal unit (g, m/s, meters) to the display unit for each curve,
        /// taken from convertTable; e.g. SPEED holds the m/s to mph factor in English units.
        /// </summary>
        static System.Collections.Generic.Dictionary<CURVE_TYPE, float> unitTable = new System.Collections.Generic.Dictionary<CURVE_TYPE,float>();
        /// <summary>
        /// Unit name to multiplier applied to the internal value; "mile" holds miles per meter.
        /// </summary>
        static System.Collections.Generic.Dictionary<string, float> convertTable = new System.Collections.Generic.Dictionary<string, float>();
        /// <summary>
        /// Holds the same array objects as gGdata, speedData, distanceData and gYdata, in graph
        /// channel order. timeGraph keeps a reference to this list, so allocateBuf refills it
        /// instead of replacing it.
        /// </summary>
        static System.Collections.Generic.List<float[]> dataList = new System.Collections.Generic.List<float[]>();

        /// <summary>
        /// The only link from a menu item to its mode. getSettingFromLine also walks its keys, so
        /// only these six modes can be read from a file.
        /// </summary>
        static System.Collections.Generic.Dictionary<MODE, System.Windows.Forms.MenuItem> modeMenuDict = new System.Collections.Generic.Dictionary<MODE,MenuItem>();
        /// <summary>
        /// Short mode names shown in modeLabel as "Mode: ...".
        /// </summary>
        static System.Collections.Generic.Dictionary<MODE, string> modeNameDict = new System.Collections.Generic.Dictionary<MODE, string>();

        /// <summary>
        /// Mode read from a "# Mode:" header while loading a file; fileLoadData_Click switches to
        /// it after the load.
        /// </summary>
        static MODE toLoadMode = MODE.NONE;

        /// <summary>
        /// Per-curve visibility, colour and value label; a hidden curve's label is drawn in black.
        /// </summary>
        static System.Collections.Generic.Dictionary<CURVE_TYPE, bool> displayList = new System.Collections.Generic.Dictionary<CURVE_TYPE, bool>();
        static System.Collections.Generic.Dictionary<CURVE_TYPE, System.Drawing.Color> curveColors = new System.Collections.Generic.Dictionary<CURVE_TYPE, System.Drawing.Color>();
        static System.Collections.Generic.Dictionary<CURVE_TYPE, System.Windows.Forms.Label> curveLabels = new System.Collections.Generic.Dictionary<CURVE_TYPE, Label>();


        static float[,] smoothBuf;

        /// <summary>
        /// Sample arrays, all of length dataBufSize. gGdata is forward G, gYdata lateral G, gXdata
        /// and gZdata the other zeroed axes, speedData in m/s and distanceData in meters.
        /// </summary>
        static float[] gGdata = null;
        static float[] gXdata = null;
        static float[] gYdata = null;
        static float[] gZdata = null;
        static float[] speedData = null;
        static float[] distanceData = null;
        /// <summary>
        /// GPS rows, allocated at dataBufSize / 8 entries only when Setting.outputGps is on in
        /// mainSettingMenu_Click; e.g. 4000 samples leave room for 500 GPS rows.
        /// </summary>
        static float[] gpsSpeedData = null;
        static float[] gpsTimeData = null;
        static double[] gpsLongData = null;
        static double[] gpsLatData = null;

        /// <summary>
        /// Accelerometer speed and distance gained since the last GPS reading; gpsReadData sets
        /// both to 0 on each reading, and readData adds them to GPS values when
        /// Setting.useAccelInGPS is on.
        /// </summary>
        static float speedDeltaSum = 0;
        static float distanceDeltaSum = 0;

        /// <summary>
        /// Opened by openGPS and closed by closeGPS or OnClosing.
        /// </summary>
        public static SerialPort gpsPort;

        /// <summary>
        /// Delegates invoked on the UI thread: updateGpsFunc recolours the GPS strip,
        /// asyncActionFunc runs one AsyncActionEnum action.
        /// </summary>
        static updateDelegate updateGpsFunc;
        static newUpdateDelegate asyncActionFunc;
        /// <summary>
        /// waitBox shows whatever waitBoxMessage holds when SHOW_WAITBOX runs, so callers set the
        /// message first.
        /// </summary>
        static MsgBox msgBox;
        static WaitBox waitBox;
        static string waitBoxMessage;
        /// <summary>
        /// Latest sample built by readData and read by displayTimer_Tick; as a struct field it is
        /// updated member by member.
        /// </summary>
        static SampleData currentData;
        /// <summary>
        /// Speed in m/s and distance in meters from the latest GPS reading; a distance of -1 means
        /// no reading since the run's origin was set.
        /// </summary>
        static SampleData lastDataFromGPS;
        static long debugCounter;
        private allatro.component.InclinoSlide inclinoSlide;
        private CaliShowData caliShowData;

        /// <summary>
        /// Reused buffer of the three axis values handed to caliShowData on each timer tick.
        /// </summary>
        static float[] tempData = new float[channelCount];

        /// <summary>
        /// The soft keyboard panel; it is disabled after the settings, summary and tools dialogs
        /// close.
        /// </summary>
        Microsoft.WindowsCE.Forms.InputPanel inputPanel1;
		#region Form Variables

		/// <summary>
		/// Required designer variable.
		/// </summary>

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.MainMenu mainMenu2;
		private System.Windows.Forms.MenuItem mainFileMenu;
		private System.Windows.Forms.MenuItem fileLoadDataMenu;
		private System.Windows.Forms.MenuItem fileSaveMenu;
		private System.Windows.Forms.MenuItem mainViewMenu;
		private System.Windows.Forms.MenuItem viewMainMenu;
		private System.Windows.Forms.MenuItem viewSummaryMenu;
		private System.Windows.Forms.MenuItem viewTableMenu;
		private System.Windows.Forms.MenuItem mainModeMenu;
		private System.Windows.Forms.MenuItem modeBrakeMenu;
		private System.Windows.Forms.MenuItem modeAcceAutoMenu;
		private System.Windows.Forms.MenuItem modeAcceCTMenu;
		private System.Windows.Forms.MenuItem modeContMenu;
		private System.Windows.Forms.MenuItem mainSettingMenu;
		private System.Windows.Forms.MenuItem mainHelpMenu;
		private System.Windows.Forms.MenuItem helpGuideMenu;
		private System.Windows.Forms.MenuItem helpAbout;
        private System.Windows.Forms.Panel mainPanel;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.PictureBox gpsLegendPB;
        private Microsoft.WindowsCE.Forms.HardwareButton hb1;
        private Microsoft.WindowsCE.Forms.HardwareButton hb2;
        private System.Windows.Forms.WebBrowser webBrowser1;
        private System.Windows.Forms.MenuItem fileSaveAsMenu;
        private System.Windows.Forms.MenuItem modeIncliMenu;
        private System.Windows.Forms.MenuItem modeCaliMenu;
        private System.Windows.Forms.MenuItem mainToolMenu;
        private System.Windows.Forms.MenuItem menuCaptureScreen;
        private System.Windows.Forms.MenuItem menuOtherTools;

        /// <summary>
        /// Labels and graph refresh every 50 ms, about 20 times a second, while samples arrive at
        /// 100 a second.
        /// </summary>
        const int DISPLAY_INTERVAL = 50;
        System.Windows.Forms.Panel panelTop;
        System.Windows.Forms.Label distLabel2;
        System.Windows.Forms.Label maxSpValueLabel;
        System.Windows.Forms.Label speedValueLabel;
        System.Windows.Forms.Label maxSpeedTextLabel;
        System.Windows.Forms.Label speedTextLabel;
        System.Windows.Forms.Label distValueLabel;
        System.Windows.Forms.Label distLabel1;
        System.Windows.Forms.Label gYValueLabel;
        System.Windows.Forms.Label gXValueLabel;
        System.Windows.Forms.Label timeLabel;
        System.Windows.Forms.Label gYTextLabel;
        System.Windows.Forms.Label gXTextLabel;
        System.Windows.Forms.Label timeTextLabel;
        System.Windows.Forms.Label modeLabel;
        System.Windows.Forms.Button clearBtn;
        System.Windows.Forms.Button startBtn;
        /// <summary>
        /// 200 reads spaced 10 ms apart make zeroing take about two seconds.
        /// </summary>
        const int ZEROING_LOOPS = 200;
        const int READY_BUF_SIZE = 10;
        const int SMOOTHING_AVG_PTS = 4;
        /// <summary>
        /// Index of the speed-over-ground field after splitting a $GPRMC sentence on commas, where
        /// field 0 is "$GPRMC".
        /// </summary>
        const int NMEA_RMC_SPEED = 7;
        /// <summary>
        /// Number of graph channels: G, speed, distance and lateral G.
        /// </summary>
        const int CHANNEL_MAX = 4;
        /// <summary>
        /// Sample period in seconds. The 100 samples per second behind it is why time limits,
        /// kick-in and "GPS Engaged" values convert between seconds and samples by a factor of 100.
        /// </summary>
        const float samplingT = 0.01F;
        /// <summary>
        /// In braking mode the run stops 10 samples, about 0.1 s, after readData marks the end of
        /// braking.
        /// </summary>
        const int brakeModeStopDelay = 10;
        private System.Windows.Forms.ContextMenu showHideCntMenu;
        private System.Windows.Forms.MenuItem gShowMenu;
        private TimeGraph timeGraph;
        private allatro.component.CFCardSource cfCardSource1;
        private Microsoft.WindowsCE.Forms.HardwareButton hb3;
        private Microsoft.WindowsCE.Forms.HardwareButton hb4;
        private System.Windows.Forms.MenuItem fileExitMenu;
        private System.Windows.Forms.Label fileTextLabel;
        private System.Windows.Forms.Label fileStatusLabel;
        /// <summary>
        /// Shared by the acceleration, braking and continuous table builders; each clears its rows
        /// and columns before filling it.
        /// </summary>
        private System.Data.DataTable dataTable;

        /// <summary>
        /// Polls thread flags and refreshes the display on the UI thread; it is enabled only at the
        /// end of the constructor, after the buffers and dialogs exist.
        /// </summary>
        private System.Windows.Forms.Timer displayTimer;
		#endregion

        /// <summary>
        /// Order matters: the card is opened and checked, the graph and lookup tables are built,
        /// the settings are applied, continuous mode is selected, the buffers are allocated, config
        /// and settings files are read, and only then do the hardware buttons and the display timer
        /// go live.
        /// </summary>
        public HandheldPerformer()
        {

            InitializeComponent();
            asyncActionFunc = new newUpdateDelegate(asyncAction);
            // When init_card fails, ready stays false and errMsg holds the reason; the user may
            // still go on to load and view saved files.
            cfCardSource1.init_card();
            if (!cfCardSource1.ready)
            {
                string mg = "There was an error initialize the card: \r\n\r\n" + cfCardSource1.errMsg + "\n\r\n\r";
                mg += "Make sure card is firmly inserted into socket. ";
                mg += "You can still use the program to load and view data files previously saved. Continue? ";
                DialogResult dr = MessageBox.Show(mg, "Error Iniatilizing Card", MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
                if (dr == DialogResult.No)
                {
                    // Application.Exit only asks the message loop to end, so the return skips the
                    // rest of the set-up.
                    Application.Exit(); return;
                }
            }
            if (cfCardSource1.ready)
            {
                bool found = false;
                // Device names are compared without regard to case. Any name not in
                // supportedDevices brings up the continue-or-exit prompt.
                foreach (string s in this.supportedDevices)
                {
                    if (s.Equals(cfCardSource1.deviceName, StringComparison.CurrentCultureIgnoreCase))
                    {
                        found = true; break;
                    }
                }
                if (!found)
                {
                    string mg = "This card type is not suppoted: \r\n\r\n" + cfCardSource1.deviceName + "\r\n\r\n";
                    mg += "Make sure you have the latest software. You can still use this software to ";
                    mg += "load and view data files previously saved. Continue?";
                    DialogResult dr = MessageBox.Show(mg, "Card Type Not Supported", MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
                    if (dr == DialogResult.No)
                    {
                        Application.Exit(); return;
                    }
                }
            }

            // Channel setup uses the English unit names and the y-ranges below until
            // updateSettingData replaces them from the settings.
            timeGraph.channelCount = CHANNEL_MAX;
            timeGraph.unitNames = allUnitNames[0];
            timeGraph.channelNames = new string[] { "G", "speed", "distance", "latitude G" };
            timeGraph.callBackFunc = timeGraphCallBack;
            timeGraph.init();
            timeGraph.dataBufSize = dataBufSize;

            timeGraph.yRanges = new float[,]
				{
					{ -1.5F, 1.5F},
					{ 0F, 100F},
					{ 0F, 500F},
					{ -1.5F, 1.5F}
				};
            // Puts the graph in its stopped state before any run exists.
            timeGraph.stopSampling();

            // Created here rather than in the designer and started only at the end of the
            // constructor, so ticks never see buffers that are still null.
            this.displayTimer = new System.Windows.Forms.Timer();
            this.displayTimer.Tick += new System.EventHandler(this.displayTimer_Tick);
            this.displayTimer.Interval = DISPLAY_INTERVAL;

            dataTable = new System.Data.DataTable("Data Table");

            // Multipliers from internal units; "G", "ms" and "meter" are 1 because values are
            // already stored in g, m/s and meters.
            convertTable.Add("G", 1F);
            convertTable.Add("ms", 1F);
            convertTable.Add("mph", CONSTANT.MS_TO_MPH);
            convertTable.Add("kph", CONSTANT.MS_TO_KPH);
            convertTable.Add("meter", 1F);
            convertTable.Add("yard", CONSTANT.METER_TO_YARD);
            convertTable.Add("feet", CONSTANT.METER_TO_FEET);
            convertTable.Add("mile", 0.000621369935F);
            convertTable.Add("km", 1000F);

            // Initial multipliers; updateSettingData later removes and re-adds the SPEED and
            // DISTANCE entries, because Dictionary.Add throws on a key that already exists.
            unitTable.Add(CURVE_TYPE.G1, convertTable[currentGUnit]);
            unitTable.Add(CURVE_TYPE.G2, convertTable[currentGUnit]);
            unitTable.Add(CURVE_TYPE.SPEED, convertTable[currentSpeedUnit]);
            unitTable.Add(CURVE_TYPE.DISTANCE, convertTable[currentDistUnit]);

            modeMenuDict.Add(MODE.CONT, modeContMenu);
            modeMenuDict.Add(MODE.BRAKE, modeBrakeMenu);
            modeMenuDict.Add(MODE.ACCE_AUTO_START, modeAcceAutoMenu);
            modeMenuDict.Add(MODE.ACCE_COUNTDOWN_START, modeAcceCTMenu);
            modeMenuDict.Add(MODE.INCLINOMETER, modeIncliMenu);
            modeMenuDict.Add(MODE.CALIBRATION, modeCaliMenu);

            modeNameDict.Add(MODE.CONT, "Continuous");
            modeNameDict.Add(MODE.BRAKE, "Braking");
            modeNameDict.Add(MODE.ACCE_AUTO_START,"Accel/Auto Start");
            modeNameDict.Add(MODE.ACCE_COUNTDOWN_START, "Accel/CD Start");
            modeNameDict.Add(MODE.INCLINOMETER, "Inclinometer");
            modeNameDict.Add(MODE.CALIBRATION, "Calibration");

			// Start is green while stopped and red while a run is active; the GPS strip starts red
			// because no port is open.
			startBtn.BackColor = Color.Green;
			gpsLegendMap = new Bitmap(gpsLegendPB.Width, gpsLegendPB.Height);
			gpsLegendGraph = Graphics.FromImage(gpsLegendMap);
			gpsLegendGraph.Clear(Color.Red);
			gpsLegendPB.Image = gpsLegendMap;

            // Bound once so gpsReadData can recolour the GPS strip through Invoke.
            updateGpsFunc = new updateDelegate(updateGpsLabel);

            // Created before updateSettingData and loadSettingFromFile, which read and write the
            // Setting values.
            hsSettings = new Setting();

            // First pass of settings into units, limits and graph ranges, done before any settings
            // file is read.
            updateSettingData();

            // Because currentMode starts as NONE, this selects continuous mode, checks its menu
            // item and enables Start and Clear.
            modeMenu_Click(modeContMenu, null);
            viewMainMenu_Click(null, null);
            // Buffers are sized by the time limit, e.g. 40 s gives 4000 slots, and are reallocated
            // only when a later limit is larger.
            dataBufSize = timeLimitInSample;
            timeGraph.dataBufSize = dataBufSize;
            allocateBuf(dataBufSize);


            // Must keep the order of dataList in allocateBuf and of the yRanges rows, because
            // IndexOf on this list gives the graph channel.
            displayCurveList.Add(CURVE_TYPE.G1);
            displayCurveList.Add(CURVE_TYPE.SPEED);
            displayCurveList.Add(CURVE_TYPE.DISTANCE);
            displayCurveList.Add(CURVE_TYPE.G2);            

			// Lateral G starts hidden; the others are shown.
			displayList.Add(CURVE_TYPE.G1, true);
			displayList.Add(CURVE_TYPE.SPEED, true);
			displayList.Add(CURVE_TYPE.DISTANCE, true);
			displayList.Add(CURVE_TYPE.G2, false);
			
			curveColors.Add(CURVE_TYPE.G1, CONSTANT.Colors[0]);
			curveColors.Add(CURVE_TYPE.SPEED, CONSTANT.Colors[1]);
			curveColors.Add(CURVE_TYPE.DISTANCE, CONSTANT.Colors[2]);
			curveColors.Add(CURVE_TYPE.G2, CONSTANT.Colors[3]);

			curveLabels.Add(CURVE_TYPE.G1, gXValueLabel);
			curveLabels.Add(CURVE_TYPE.G2, gYValueLabel);
			curveLabels.Add(CURVE_TYPE.SPEED, speedValueLabel);
			curveLabels.Add(CURVE_TYPE.DISTANCE, distValueLabel);

			// Applies the initial visibility to both the label colour and the graph channel.
			foreach (CURVE_TYPE c in displayList.Keys)
			{
                curveLabels[c].ForeColor = (displayList[c] == true ? curveColors[c] : Color.Black);
                timeGraph.graphOnOff(displayCurveList.IndexOf(c), displayList[c]);
			}

			// Hands the graph the shared list, so buffers replaced by allocateBuf appear in the
			// graph without another assignment.
			timeGraph.dataList = dataList;

			msgBox = new MsgBox();
			// Centres the message box on the screen.
			msgBox.Location = new System.Drawing.Point((System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width - msgBox.Width) / 2,
							(System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height - msgBox.Height) / 2);

            sound = new PlaySoundClass();
            // Must come before the check below, because loadConfigFile sets loadConfigOnStart and
            // promptOnLoading from config.txt.
            loadConfigFile();


            // With prompting on, the default button is No; without it, the settings load without
            // asking.
            if(Setting.loadConfigOnStart)
            {
                DialogResult dr = DialogResult.Yes;
                if(Setting.promptOnLoading)
                     dr = MessageBox.Show("Do you want to load settings? (You can trun off this prompt on the setting page.)", "Starting up - load settings",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2);
                if( dr == DialogResult.Yes)
                {
                    loadSettingFromFile();
                    updateSettingData();
                }
            }

            // Called after the optional settings load, and again after each data-file load.
            hsSettings.setAllSettings();
            
            // bgLevel has four slots while readData uses three; smoothBuf is sized for four
            // samples of each channel.
            readBuf = new byte[8];
            bgLevel = new float[4];
            smoothBuf = new float[SMOOTHING_AVG_PTS, channelCount];
            // Ticks per second turned into seconds per tick; e.g. a frequency of 1,000,000 gives 1
            // µs per tick.
            QueryPerformanceFrequency(out perfFrequency);
            perfPeriod = 1.0 / (double)perfFrequency;

            waitBox = new WaitBox();
            // The wait box sits centred horizontally with its bottom at 80 % of the screen height.
            waitBox.Location = new Point((System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width - waitBox.Width) / 2,
                            (int)(System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height * 0.8 - waitBox.Height));

            // Key presses that reach the settings dialog while it is open are handled by the same
            // switch as the main form.
            hsSettings.KeyDown += new KeyEventHandler(Hb_KeyDown);

            // Binds the four application buttons to this form, so their presses arrive as its
            // KeyDown events.
            hb1.AssociatedControl = this;
            hb1.HardwareKey = HardwareKeys.ApplicationKey1;
            hb2.AssociatedControl = this;
            hb2.HardwareKey = HardwareKeys.ApplicationKey2;
            hb3.AssociatedControl = this;
            hb3.HardwareKey = HardwareKeys.ApplicationKey3;
            hb4.AssociatedControl = this;
            hb4.HardwareKey = HardwareKeys.ApplicationKey4;

            // From here on displayTimer_Tick runs every 50 ms for the life of the form.
            displayTimer.Enabled = true;
            
            timeGraph.refreshPanel();
        }

        /// <summary>
        /// Button 4 saves a screen capture named after the current fileNameIndex with three digits,
        /// e.g. 7 gives "007".
        /// </summary>
        private void Hb_KeyDown(Object Sender, KeyEventArgs e)
        {
            switch (e.KeyValue)
            {
                // Keys 1 to 3 show a message, key 4 captures the screen, and other keys do nothing.
                case (int)HardwareKeys.ApplicationKey1:
                    MessageBox.Show("button 1");
                    break;
                case (int)HardwareKeys.ApplicationKey2:
                    MessageBox.Show("button 2");
                    break;
                case (int)HardwareKeys.ApplicationKey3:
                    MessageBox.Show("button 3");
                    break;
                case (int)HardwareKeys.ApplicationKey4:
                    Utility.captureScreen( String.Format("{0:000}", fileNameIndex));
                    break;
                default:
                    break;
            }

        }

        /// <summary>
        /// Replaces the buffers with a saved run. "#" lines are settings for getSettingFromLine;
        /// other lines are tab-separated time, G, lateral G, speed and distance, and extra raw
        /// columns are ignored. Header lines come first in saved files, so a larger time limit in
        /// "# Limits" reallocates the buffers before any sample is stored.
        /// </summary>
        private void fileLoadData_Click(object sender, System.EventArgs e)
        {
            // Declining keeps the current data; accepting clears it before the file dialog opens.
            if (dataStatus == DataStatus.NOT_SAVED && sampleCount > 0)
            {
                DialogResult dr = MessageBox.Show("Data has not been saved. " +
                    "Do you want to discard the current data and proceed with loading?", "Data has not been saved",
                    MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button2);
                if (dr == DialogResult.Cancel) return;
                sampleCount = 0;
                dataStatus = DataStatus.NO_DATA;
                clearBtn_Click(null, null);
            }
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = string.Format("txt files (*{0})|*{0}|All files (*.*)|*.*", saveFileExtension);
            ofd.InitialDirectory = Setting.fileFolder;
            if (ofd.ShowDialog() != DialogResult.OK) return;
			Cursor.Current = Cursors.WaitCursor;

			StreamReader sr = null;

            try
            {
                // A file that cannot be opened leaves the current data untouched.
                sr = new StreamReader(ofd.FileName);
            }
            catch (Exception ex0)
            {
                System.Windows.Forms.MessageBox.Show("Unexpected Error: \r\n\r\n" + ex0.Message);
                Cursor.Current = Cursors.Default;
                return;
            }
			// Counters are reset before parsing so row n goes to slot n, with sampleStartPos 0.
			sampleCount = 0;
			gpsSampleCount = 0;
			gpsRecordCount = 0;
			sampleStartPos = 0;
			sampleCountGPSStart = -1;
			timeGraph.clearAll();

			string line; string[] toks; long bp;
            float maxSpeedLoaded = 0;
            bool loaded = true;
			try
			{
				while ((line = sr.ReadLine()) != null)
				{
					line = line.Trim();
					if (line.Length == 0) continue;
					if (line.StartsWith("#")) // settings
					{
						getSettingFromLine(line);
					}
					else
					{

						toks = line.Split(fieldSeperator);
						// With sampleStartPos at 0 this is sampleCount % dataBufSize.
						bp = (sampleStartPos + sampleCount) % dataBufSize;

						timeStamp[bp] = float.Parse(toks[0]);
						gGdata[bp] = float.Parse(toks[1]);
						gYdata[bp] = float.Parse(toks[2]);
						// The file holds mph or kph, as saveDataToFile wrote them; the factor
						// turns the value back into m/s for the buffers.
						speedData[bp] = float.Parse(toks[3]) *
							(Setting.isEnglishUnit ? 0.44704090625F : CONSTANT.KPH_TO_MS);
                        if (maxSpeedLoaded < speedData[bp])
                            maxSpeedLoaded = speedData[bp];
						// Distance goes back to meters: feet times FEET_TO_METER for English
						// files, unchanged for metric.
						distanceData[bp] = float.Parse(toks[4]) *
							(Setting.isEnglishUnit ? CONSTANT.FEET_TO_METER : 1);

						sampleCount++;
					}
				}
				sr.Close();
                // Applies the settings read from the header to the units, limits and graph ranges
                // before the graph is redrawn.
                updateSettingData();
				int i = ofd.FileName.LastIndexOfAny(pathSeperators);
				// Shows just the file name after the last backslash or slash.
				fileTextLabel.Text = (i >= 0 && i + 1 < ofd.FileName.Length) ? ofd.FileName.Substring(i + 1) : ofd.FileName;
			}
			catch (Exception ex)
			{
				// On a parse error the counters go back to 0, so a partly read file is not shown
				// as data.
				sr.Close();
				MessageBox.Show("Error loading data:\n" + ex.Message, "Error");
				fileTextLabel.Text = "";
				loaded = false;
				sampleCount = 0;
				gpsSampleCount = 0;
				gpsRecordCount = 0;
				sampleStartPos = 0;
			}

			hsSettings.setAllSettings();

            Setting.justLoadData = true;

            Cursor.Current = Cursors.Default;
            // Hands the new count and GPS start to the graph and redraws it.
            timeGraph.dataBufSize = dataBufSize;
            timeGraph.sampleCount = sampleCount;
            timeGraph.sampleCountGPSStart = sampleCountGPSStart;
            timeGraph.refreshPanel();

            // Switches to the mode named in the file; inclinometer, calibration and a missing "#
            // Mode" line leave the mode as it is.
            switch (toLoadMode)
            {
                case MODE.CONT: modeMenu_Click(modeContMenu, null); break;
                case MODE.ACCE_AUTO_START: modeMenu_Click(modeAcceAutoMenu, null); break;
                case MODE.ACCE_COUNTDOWN_START: modeMenu_Click(modeAcceCTMenu, null); break;
                case MODE.BRAKE: modeMenu_Click(modeBrakeMenu, null); break;
                default: break;
            }
            // LOADED makes a later save ask for confirmation and a new file name.
            dataStatus = loaded ? DataStatus.LOADED : DataStatus.NO_DATA;
            fileStatusLabel.ForeColor = Color.Black;
            fileStatusLabel.Text = loaded ? "Loaded" : "";
        }

        /// <summary>
        /// In inclinometer or calibration mode, closing returns to continuous mode and keeps the
        /// window open. Otherwise it stops any run, asks about unsaved data or exit, may save
        /// settings, clears the thread flags, waits two seconds, aborts any thread still alive, and
        /// closes the card and the GPS port.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {

            if (currentMode == MODE.INCLINOMETER || currentMode == MODE.CALIBRATION)
            {
                modeMenu_Click(modeContMenu, null);
                e.Cancel = true;
                return;
            }
			if (currentState != STATE.STOPPED)
				stopSampling(true);

            string mg;
            // With unsaved data this prompt replaces the general exit confirmation, so only one
            // question appears.
            if (dataStatus == DataStatus.NOT_SAVED && sampleCount > 0)
            {
                DialogResult dr = MessageBox.Show("Data has not been saved. Do you really want to exit? Click OK to exit.", "Data has not been saved",
                    MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button2);
                if (dr == DialogResult.Cancel)
                {
                    e.Cancel = true;
                    base.OnClosing(e);
                    return;
                }
            }
            else if (!Setting.noPromptOnExit)
            {
                mg = "Are you sure you want to exit? all unsaved data will be lost.\r\n\r\n";
                mg += "Unlike some other programs, this program really terminates and will not stay in memory.\r\n\r\n";
                mg += "You can turn off this warning on the setting page.";
                DialogResult dr = MessageBox.Show(mg, "Exit Confirmation",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
                if (dr == DialogResult.No)
                {
                    e.Cancel = true;
                    base.OnClosing(e);
                    return;
                }

            }
            // saveSettingOnly writes the current settings to settings.txt.
            if (Setting.saveConfigOnExit)
            {
                DialogResult dr = DialogResult.Yes;
                if(Setting.promptOnSaving)
                {
                    mg = "Do you want to save all settings? (You can trun off this prompt on the setting page.)";
                    dr = MessageBox.Show(mg, "Save Setting",
                        MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
                }
                if (dr == DialogResult.Yes)
                {
                    saveSettingOnly();
                }
            }

            Cursor.Current = Cursors.WaitCursor;
            // Clearing the flags lets both loops end by themselves; the two-second sleep gives
            // them time, and Abort follows as a fallback.
            readerThreadRunning = false;
            gpsThreadRunning = false;
            Thread.Sleep(2000);
            // stop the running thread before closing
            if (gpsReaderThread != null)
            {
                try
                {
                    gpsReaderThread.Abort();
                }
                catch
                {
                }
            }
            if (readerThread != null)
            {
                try
                {
                    readerThread.Abort();
                }
                catch
                {
                }
            }
            // The card is closed after the reader thread has been signalled and aborted.
            cfCardSource1.close();
            if (gpsPort != null && gpsPort.IsOpen)
            {
                try
                {
                    gpsPort.Close();
                }
                catch
                {
                }
            }
            // Lets the close proceed.
            e.Cancel = false;
            base.OnClosing(e);
            Cursor.Current = Cursors.Default;
        }

        /*
         * refresh display based on currentView
         */
        private void viewMainMenu_Click(object sender, System.EventArgs e)
        {
            // refreshView runs only when the view actually changes.
            if (currentView != VIEW.MAIN)
            {
                currentView = VIEW.MAIN;
                refreshView();
            }
        }
			
        private void viewSummaryMenu_Click(object sender, System.EventArgs e)
        {
            if (currentView != VIEW.SUMMARY)
            {
                currentView = VIEW.SUMMARY;
                refreshView();
            }
        }

		
        private void viewBarMenu_Click(object sender, System.EventArgs e)
        {
            if (currentView != VIEW.BAR_GRAPH)
            {
                currentView = VIEW.BAR_GRAPH;
                refreshView();
            }
        }

        /// <summary>
        /// The data table needs at least one sample, so it is refused while the buffers are empty.
        /// </summary>
        private void viewTableMenu_Click(object sender, System.EventArgs e)
        {
            if (currentView != VIEW.TABLE)
            {
                if (sampleCount <= 0)
                {
                    MessageBox.Show("No data. Please Perform a Test First.", "No data");
                    return;
                }
                currentView = VIEW.TABLE;
                refreshView();
            }
        }

        /// <summary>
        /// Clears all view checkmarks, then shows the chosen view. Table and summary are modal, so
        /// the code after ShowDialog runs only once they close, and currentView returns to MAIN.
        /// </summary>
        private void refreshView()
        {
            viewMainMenu.Checked = false;
            viewSummaryMenu.Checked = false;
            viewTableMenu.Checked = false;
            switch (currentView)
            {
                case VIEW.MAIN:
                    // Reattaches the main panel to the form.
                    mainPanel.Parent = this;
                    break;

                case VIEW.TABLE:
                    // Braking mode uses the 0.1 s averaged table, the acceleration modes the times
                    // at set distances, continuous mode the continuous table. Inclinometer and
                    // calibration show nothing.
                    if (currentMode == MODE.BRAKE)
                    {
                        if (brakeDataWnd == null)
                            brakeDataWnd = new BrakeData();
                        updateBrakeModeTable();
                        brakeDataWnd.ShowDialog(); // important, otherwise dialog can get hidden
                    }
                    else if (currentMode == MODE.ACCE_AUTO_START || currentMode == MODE.ACCE_COUNTDOWN_START ||
                        currentMode == MODE.CONT)
                    {
                        if (tblWnd == null)
                            tblWnd = new TblWnd();
                        if (currentMode == MODE.CONT)
                            updateContModeTable();
                        else
                            updateAcceModeTable();
                        tblWnd.ShowDialog();
                    }
                    // Back to MAIN so choosing the table again reopens it.
                    currentView = VIEW.MAIN;
                    break;
                case VIEW.SUMMARY:
                    if (sampleCount <= 0)
                    {
                        MessageBox.Show("No data to display.");
                        currentView = VIEW.MAIN;
                        break;
                    }
                    if (summaryWnd == null)
                        summaryWnd = new SummaryWnd();
                    // The summary is recomputed from the buffers each time before it is shown.
                    computeSummaryData();
                    summaryWnd.data = summaryData;
                    summaryWnd.ShowDialog();
                    // Keeps the soft keyboard from staying up once the dialog closes.
                    inputPanel1.Enabled = false;                    
                    currentView = VIEW.MAIN;
                    break;
                case VIEW.BAR_GRAPH:
                    break;
            }


        }

        /// <summary>
        /// Needs sampleCount &gt; 0, which refreshView checks first. Reads slots 0 to sampleCount -
        /// 1 directly, matching sampleStartPos 0. Speeds and distance are converted to the display
        /// units chosen in Setting.
        /// </summary>
        private void computeSummaryData()
        {

            float v = 0;
            float g = 0;
            float yg = 0;
            // Extreme start values, so the first sample always replaces them.
            float mv = float.MinValue;
            float mg = float.MinValue;
            float min_g = float.MaxValue;
            float min_yg = float.MaxValue;
            float max_yg = float.MinValue;

            summaryData.fileName = fileTextLabel.Text;
            summaryData.vehicleID = Setting.vehicleId;
            summaryData.mode = currentMode;
            summaryData.isEnglishUnit = Setting.isEnglishUnit;
            // Total time and distance are those of the last sample, because both grow from 0 at
            // the start of the run.
            summaryData.timeLength = timeStamp[sampleCount - 1];
            summaryData.distance = (Setting.isEnglishUnit ? CONSTANT.METER_TO_FEET : 1) * distanceData[sampleCount - 1];
            for (int i = 0; i < sampleCount; i++)
            {
                v += speedData[i];
                if (speedData[i] > mv) mv = speedData[i];
                g += gGdata[i];
                if (gGdata[i] > mg) mg = gGdata[i];
                if (gGdata[i] < min_g) min_g = gGdata[i];
                yg += gYdata[i];
                if (gYdata[i] > max_yg) max_yg = gYdata[i];
                if (gYdata[i] < min_yg) min_yg = gYdata[i];
            }
            // The average speed is total distance over total time, not the mean of speedData: 402
            // m in 15 s gives 26.8 m/s before conversion to mph or kph.
            summaryData.maxSpeed = (Setting.isEnglishUnit ? CONSTANT.MS_TO_MPH : CONSTANT.MS_TO_KPH) * mv;
            summaryData.avgSpeed = (Setting.isEnglishUnit ? CONSTANT.MS_TO_MPH : CONSTANT.MS_TO_KPH) * distanceData[sampleCount - 1] / timeStamp[sampleCount - 1];
            // The G averages are plain means over all samples.
            summaryData.avgG = g / sampleCount;
            summaryData.maxG = mg;
            summaryData.minG = min_g;
            summaryData.avgLatG = yg / sampleCount;
            summaryData.minLatG = min_yg;
            summaryData.maxLatG = max_yg;
        }

        /// <summary>
        /// For each target distance the scan moves forward to the first sample at or beyond it,
        /// carrying on from the previous row because the targets increase. When the run never
        /// reaches a target, the method returns and later rows are left out. Times are seconds
        /// since the run started.
        /// </summary>
        private void updateAcceModeTable()
        {
            if (sampleCount <= 0)
            {
                tblWnd.title = "No data";
                return;
            }
            dataTable.Clear(); dataTable.Columns.Clear();
            dataTable.Columns.Add("Distance", typeof(string));
            dataTable.Columns.Add("Time", typeof(string));
            dataTable.Columns.Add("Speed", typeof(string));
            dataTable.Columns.Add("G", typeof(string));
            dataTable.Columns.Add("Lat G", typeof(string));
            tblWnd.title = "Acceleration Mode Data Table";
            tblWnd.dataTabel = dataTable;

			System.Data.DataRow dr; int i, j;
			// Names and distances in meters, paired by index; e.g. "1/4 mile" is 402.3368 m.
			string[] DIS_NAMES = { "15 feet", "30 feet", "60 feet", "330 feet", "1/8 mile", "1000 feet", "1/4 mile" };
            float[] DISTANCES = { 4.572015F, 9.14403F, 18.28806F, 100.58433F, 201.1684F, 304.801F, 402.3368F };

            for (i = 0, j = 0; j < DISTANCES.Length; j++)
            {
                dr = dataTable.NewRow();
                for (; distanceData[i] < DISTANCES[j]; i++)
                {
                    if (i + 1 > sampleCount)
                        return;
                }
                dr[0] = DIS_NAMES[j];
                dr[1] = String.Format("{0:.00}", timeStamp[i]);
                dr[2] = String.Format("{0:.00}", (Setting.isEnglishUnit ? CONSTANT.MS_TO_MPH : CONSTANT.MS_TO_KPH) * speedData[i]);
                dr[3] = String.Format("{0:0.00}", gGdata[i]);
                dr[4] = String.Format("{0:0.00}", gYdata[i]);
                dataTable.Rows.Add(dr);
            }


        }

        /// <summary>
        /// One row per 10 samples, 0.1 s at 100 samples per second, with G, speed, distance and
        /// lateral G averaged over the block. A final partial block is left out: 257 samples give
        /// 25 rows.
        /// </summary>
        private void updateBrakeModeTable()
        {
            if (sampleCount <= 0)
            {
                brakeDataWnd.title = "No data";
                return;
            }
            dataTable.Clear(); dataTable.Columns.Clear();
			dataTable.Columns.Add("Time", typeof(string));
			dataTable.Columns.Add("G", typeof(string));
			dataTable.Columns.Add("Speed", typeof(string));
			dataTable.Columns.Add("Dist (feet)", typeof(string));
            dataTable.Columns.Add("Lat G", typeof(string));

            System.Data.DataRow dr;
            float g, yg, v, d;
            float gp = 0, ygp = 0, vp = 0;
			long bp = 0;
			
			long rowCount = sampleCount / 10;

			for (int i = 0; i < rowCount; i++)
			{
				dr = dataTable.NewRow();

                d = g = yg = v = 0;
                for (int j = 0; j < 10; j++)
				{
					// Slot of sample j in block i, following the circular-buffer layout.
					bp = (10 * i + j + sampleStartPos) % dataBufSize;
					g += gGdata[bp];
                    yg += gYdata[bp];
					v += speedData[bp];
					d += distanceData[bp];
				}

				gp = gp + g;
                ygp = ygp + yg;
                vp = vp + v;

				// The time is the last stamp in the block plus one sample period; block 0 covers
				// 0.00 to 0.09 s and is labelled 0.10.
				dr[0] = String.Format("{0:.00}", timeStamp[bp] + samplingT);
                dr[1] = String.Format("{0:0.00}", g / 10);
				dr[2] = String.Format("{0:.00}", ((Setting.isEnglishUnit ? CONSTANT.MS_TO_MPH : CONSTANT.MS_TO_KPH) * v / 10));
				// The block's average distance is cut to a whole foot or meter before formatting.
				dr[3] = String.Format("{0:.0}", (int)((Setting.isEnglishUnit ? CONSTANT.METER_TO_FEET : 1F) * d / 10));
				dr[4] = String.Format("{0:0.00}", yg / 10);

				dataTable.Rows.Add(dr);
			}
			brakeDataWnd.dataTabel = dataTable;
        }

        /// <summary>
        /// Same 10-sample blocks as the braking table, but time and distance come from the block's
        /// first sample while G, lateral G and speed are averaged.
        /// </summary>
        private void updateContModeTable()
        {
            if (sampleCount <= 0)
            {
                tblWnd.title = "No data";
                return;
            }
			dataTable.Clear(); dataTable.Columns.Clear();
            dataTable.Columns.Add("Time", typeof(string));
            dataTable.Columns.Add("G", typeof(string));
            dataTable.Columns.Add("Lat G", typeof(string));
            dataTable.Columns.Add(Setting.isEnglishUnit ? "mph" : "kph", typeof(string));
            dataTable.Columns.Add(Setting.isEnglishUnit ? "feet" : "meter", typeof(string));

			System.Data.DataRow dr;
			int j;
			
			long bp = 0;

			for (int i = 0; i < (sampleCount / 10); i++)
			{
				dr = dataTable.NewRow();
                float g=0, yg=0, v = 0;
                for (j = 0; j < 10; j++)
				{
					bp = (10 * i + j + sampleStartPos) % dataBufSize;
					g += gGdata[bp];
                    yg += gYdata[bp];
                    v += speedData[bp];
                }

				dr[0] = String.Format("{0:.00}", timeStamp[10*i]);
                dr[1] = String.Format("{0:.00}", g / 10);
                dr[2] = String.Format("{0:0.00}", yg / 10);
                dr[3] = String.Format("{0:0.00}", ((Setting.isEnglishUnit ? CONSTANT.MS_TO_MPH : CONSTANT.MS_TO_KPH) * v / 10));
                dr[4] = String.Format("{0:.0}", ((Setting.isEnglishUnit ? CONSTANT.METER_TO_FEET : 1F) * distanceData[10 * i]));

				dataTable.Rows.Add(dr);
			}

            tblWnd.title = "Continuous Mode Data Table";
            tblWnd.dataTabel = dataTable;
        }

        /// <summary>
        /// Selects the mode whose menu item was clicked. Recording modes show the time graph,
        /// inclinometer shows inclinoSlide and calibration shows caliShowData; both are created on
        /// first use and centred over the graph area. Moving from a recording mode to inclinometer
        /// or calibration starts live sampling at once and disables Start and Clear.
        /// </summary>
        private void modeMenu_Click(object sender, System.EventArgs e)
        {

            MenuItem mi = (MenuItem)sender;

            // find out the key that corresponds to this mi
            MODE key = MODE.NONE;
            // An item not in modeMenuDict leaves key at NONE.
            foreach (MODE keyTmp in modeMenuDict.Keys)
            {
                if (modeMenuDict[keyTmp] == mi) { key = keyTmp; break; }
            }
            if (currentMode == key) return;
            if (dataStatus == DataStatus.NOT_SAVED && sampleCount > 0)
            {
                DialogResult dr = MessageBox.Show("Data has not been saved. Changing mode may invalidate the data. Proceed to change mode?", "Data has not been saved",
                    MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button2);
                if (dr == DialogResult.Cancel)
                {
                    return;
                }
                // The data is kept but marked DIRTY, so a later save asks for confirmation.
                dataStatus = DataStatus.DIRTY;
            }

            foreach (MODE keyTmp in modeMenuDict.Keys)
            {
                if (modeMenuDict[keyTmp] == mi)
                {
                    modeMenuDict[keyTmp].Checked = true;
                    modeLabel.Text = "Mode: " + modeNameDict[keyTmp];                    
                }
                else
                    modeMenuDict[keyTmp].Checked = false;
            }
            // In inclinometer and calibration modes the top labels show the three axes; the top
            // panel is disabled, which also keeps its context menu from opening.
            bool isNA = key == MODE.INCLINOMETER || key == MODE.CALIBRATION;
            timeTextLabel.Text = (key == MODE.INCLINOMETER || key == MODE.CALIBRATION) ? "G-Y" : "time";
            gXTextLabel.Text = (key == MODE.INCLINOMETER || key == MODE.CALIBRATION) ? "G-X" : "G";
            gYTextLabel.Text = (key == MODE.INCLINOMETER || key == MODE.CALIBRATION) ? "G-Z" : "lat.G";
            panelTop.Enabled = !isNA;
            // The previous mode's own control is removed before the new one is added.
            if (currentMode == MODE.INCLINOMETER)
            {
                mainPanel.Controls.Remove(inclinoSlide);
            }
            if (currentMode == MODE.CALIBRATION)
            {
                mainPanel.Controls.Remove(caliShowData);
            }

            // The graph is removed or added only when crossing between graph modes and non-graph
            // modes; switching from continuous to braking leaves it in place.
            bool currentModeSupportedInTG = currentMode == MODE.CONT ||
                currentMode == MODE.ACCE_AUTO_START || currentMode == MODE.ACCE_COUNTDOWN_START || currentMode == MODE.BRAKE;
            bool newModeSupportedInTG = key == MODE.CONT ||
                    key == MODE.ACCE_AUTO_START || key == MODE.ACCE_COUNTDOWN_START || key == MODE.BRAKE;
            if (currentModeSupportedInTG && !newModeSupportedInTG)
            {
                mainPanel.Controls.Remove(timeGraph);
            }
            if (!currentModeSupportedInTG)
            {
                if (newModeSupportedInTG)
                    mainPanel.Controls.Add(timeGraph);
            }

            if (key == MODE.INCLINOMETER)
            {
                if (inclinoSlide == null)
                {
                    inclinoSlide = new allatro.component.InclinoSlide();
                    inclinoSlide.Location = new Point( (mainPanel.Width - inclinoSlide.Width) / 2,
                        timeGraph.Location.Y + (timeGraph.Height - inclinoSlide.Height) / 2);
                }
                mainPanel.Controls.Add(inclinoSlide);
            }
            if (key == MODE.CALIBRATION)
            {
                if (caliShowData == null)
                {
                    caliShowData = new CaliShowData();
                    caliShowData.Location = new Point((mainPanel.Width - caliShowData.Width) / 2,
                        timeGraph.Location.Y + (timeGraph.Height - caliShowData.Height) / 2);
                    caliShowData.callBackFunc = caliShowDataCallBack;
                }
                mainPanel.Controls.Add(caliShowData);
            }

            // Inclinometer mode gives the card a filter constant of 0.005; every other mode uses
            // 0.0005.
            cfCardSource1.kalmanR = (key == MODE.INCLINOMETER) ? 0.005F : 0.0005F;
            

            // currentMode must be set before startAfterSave and prepareToStart run, since both
            // decide what to do from it.
            bool currentModeIsRecording = (currentMode != MODE.INCLINOMETER && currentMode != MODE.CALIBRATION);
            bool newModeIsNotRecording = (key == MODE.INCLINOMETER || key == MODE.CALIBRATION);
            currentMode = key;
            if (newModeIsNotRecording && currentModeIsRecording)
            {
                // currentState is normally STOPPED here because the mode menu is disabled during
                // runs, so this starts live sampling; the DIRTY status set above keeps
                // startAfterSave from asking about unsaved data.
                startAfterSave(); 
                startBtn.Enabled = false;
                clearBtn.Enabled = false;
                startBtn.Text = "Start";
                // startAfterSave disabled the mode menu; it is re-enabled so the user can leave
                // the live mode, while Start and Clear stay off.
                mainModeMenu.Enabled = true;
                return;
            }

            // Coming back from a live mode, its sampling is stopped without a sound and the
            // readouts are zeroed.
            if (!newModeIsNotRecording)
            {
                if (currentState == STATE.SAMPLING)
                {
                    stopSampling(false);
                    clearValues();
                }
                startBtn.Enabled = true;
                clearBtn.Enabled = true;
            }
        }

        /// <summary>
        /// Opens the local manual through PInvoke.invokeBrowser.
        /// </summary>
        private void helpGuideMenu_Click(object sender, System.EventArgs e)
        {
            PInvoke.invokeBrowser(docBase + "Index.htm", null);
		}

        /// <summary>
        /// Runs on a thread started by gpsLegendPB_Click. It turns the Bluetooth radio on, opens
        /// the port with the saved parameters and reads one line to confirm data is arriving. On
        /// success it starts gpsReadData. Either way it waits two seconds, dismisses the wait box
        /// and raises afterGPSOpen, so displayTimer_Tick reports the result on the UI thread.
        /// </summary>
        private void openGPS()
        {
            BthRadioMode mode = BthRadioMode.Off;
            BthGetMode( ref mode);
            if (mode != BthRadioMode.On)
            {
                BthSetMode(BthRadioMode.On);
            }            
            
            gpsPort = new SerialPort();
            // With a 5000 ms timeout, a ReadLine that gets no line throws instead of waiting for
            // ever; that counts as a failed open below.
            gpsPort.ReadTimeout = 5000;

            if (gpsPort != null && gpsPort.IsOpen)
            {
                Invoke(asyncActionFunc, AsyncActionEnum.DISMISS_WAITBOX);          
                return;
            }
            // Set before the attempt and cleared by any exception, so afterwards it tells whether
            // the port opened and gave a line.
            gpsThreadRunning = true;
            try
            {
                // The port refuses some offered settings (no stop bits) as they are set.
                gpsPort.PortName = Setting.gpsPortName;
                gpsPort.DataBits = Setting.gpsDataBit;
                gpsPort.StopBits = Setting.gpsStopBit;
                gpsPort.BaudRate = Setting.gpsBaudRate;
                gpsPort.Parity = Setting.gpsParity;            
                gpsPort.Open();
                // The first line only proves the device is sending; its content is thrown away.
                gpsPort.ReadLine();

            }
            catch
            {
                gpsThreadRunning = false;
            }
            if (gpsThreadRunning)
            {                
                // The reader thread is a background thread, so it does not keep the process alive
                // at exit.
                gpsSampling = true;
                gpsReaderThread = new Thread(gpsReadData);
                gpsReaderThread.IsBackground = true;
                gpsReaderThread.Priority = ThreadPriority.AboveNormal;
                gpsReaderThread.Start();
            }            
            Thread.Sleep(2000);
            Invoke(asyncActionFunc, AsyncActionEnum.DISMISS_WAITBOX);
            ProgState.afterGPSOpen = true;
        }

        /// <summary>
        /// Runs on the UI thread from displayTimer_Tick. gpsSampling still false means openGPS
        /// failed, so the strip turns red and a help message appears; otherwise the strip turns
        /// yellow.
        /// </summary>
        private void afterGPSOpen()
        {
            if (!gpsSampling)
            {
                string mg = "Failed to open GPS port. Make sure GPS device is turned on, ";
                mg += "and COM port parameters are correct.\n\r";
                msgBox.caption = "Failed to open GPS Port";
                msgBox.helpURL = docBase + "GpsSetup.htm";
                msgBox.message = mg;
                msgBox.b1Text = "Dismiss"; msgBox.b2Text = "Go to Help";
                msgBox.Show();
                gpsLegendGraph.Clear(Color.Red);
                gpsLegendPB.Image = gpsLegendMap;
                return;
            }
            gpsLegendGraph.Clear(gpsThreadRunning ? Color.Yellow : Color.Red);
            gpsLegendPB.Image = gpsLegendMap;
            msgBox.message = "GPS device opened.";
        }


        /// <summary>
        /// Called from the UI thread, when the user turns GPS off or after gpsReadData reports a
        /// read failure. Clearing the flag and aborting the thread stops a loop that may be blocked
        /// in ReadLine for up to the 5 s timeout.
        /// </summary>
        private void closeGPS()
        {
            gpsThreadRunning = false;
            try
            {
                gpsReaderThread.Abort();
            }
            catch (Exception e)
            {
                MessageBox.Show("GPS thread termination error: " + e.StackTrace, "unexpected error");
            }
            gpsPort.Close();
            gpsSampling = false;
            gpsLegendGraph.Clear(Color.Red);
            gpsLegendPB.Image = gpsLegendMap;
        }


        /// <summary>
        /// Reads NMEA lines until gpsThreadRunning is cleared and uses only $GPRMC sentences with a
        /// valid position. The first one after a start becomes the origin; later ones give speed in
        /// m/s and straight-line distance from the origin. Once the run passes the kick-in count,
        /// each reading resets the accelerometer deltas, may be stored as a GPS row and flashes the
        /// indicator.
        /// </summary>
        public void gpsReadData()
        {
            string inputData = "";
            string[] toks;
            float speed = 0;
            double lat = 0, longi = 0;
            gpsAbnormalTerminated = false;
            while (gpsThreadRunning)
            {
                debugCounter++;
                int k;
                try
                {
                    // Blocks until a full line arrives or the port's 5 s read timeout passes.
                    inputData = gpsPort.ReadLine();
                }
                catch
                {
                    // A read failure turns the strip red and ends the loop; gpsAbnormalTerminated
                    // asks displayTimer_Tick to close the port on the UI thread.
                    Invoke(updateGpsFunc, Color.Red);
                    gpsThreadRunning = false;
                    gpsSampling = false;
                    gpsAbnormalTerminated = true;    
                    continue;
                }
                if (inputData.StartsWith("$GPRMC"))
                {                   
                    toks = inputData.Split(commaSeperator);
                    // Needs status A, a speed field and latitude and longitude fields of at least
                    // 6 characters. Sentences without a fix (status V, often with the last
                    // position) are skipped.
                    if (toks.Length > NMEA_RMC_SPEED && toks[2] == "A" && toks[NMEA_RMC_SPEED].Length != 0 && toks[3].Length >= 6 && toks[5].Length >= 6)
                    {
                        try
                        {
                            speed = float.Parse(toks[NMEA_RMC_SPEED]);
                            k = toks[3].IndexOf('.');
                            // NMEA ddmm.mmmm to decimal degrees: the two digits before the dot and
                            // the fraction are minutes. For example, "4807.038" gives 48 +
                            // 7.038/60 = 48.1173.
                            // South and west are negative.
                            lat = int.Parse(toks[3].Substring(0, k - 2)) + float.Parse(toks[3].Substring(k - 2)) / 60F;
                            if (toks[4] == "S")
                                lat = -lat;
                            k = toks[5].IndexOf('.');
                            longi = int.Parse(toks[5].Substring(0, k - 2)) + float.Parse(toks[5].Substring(k - 2)) / 60F;
                            if (toks[6] == "W")
                                longi = -longi;
                        }
                        catch
                        {
                            continue;
                        }

                        // A start or a Clear sets gpsJustStart, so the next valid reading becomes
                        // the origin; distance -1 makes readData keep integrating its own distance
                        // until a later reading.
                        if (ProgState.gpsJustStart)
                        {
                            ProgState.gpsJustStart = false;

                            gpsSampleCount = 0;
                            gpsRecordCount = 0;
                            gpsStartReading.latitude = lat;
                            gpsStartReading.longitude = longi;
                            lastDataFromGPS.speed = 0;
                            lastDataFromGPS.distance = -1;
                            sampleCountGPSStart = -1;
                        }
                        else
                        {
                            lastDataFromGPS.speed = CONSTANT.KNOT_TO_MS * speed; // convert knots to meters per second
                            lastDataFromGPS.distance = gpsComputeDistance(gpsStartReading, lat, longi);
                            gpsSampleCount++;
                        }

                        // GPS takes over only after the kick-in count; with a 10 s setting that is
                        // sample 1000.
                        if (gpsSampling && sampleCount > gpsKickinThreshold)
                        {
                            // Records the first sample driven by GPS; later readings leave it
                            // unchanged.
                            if (sampleCountGPSStart < 0)
                                sampleCountGPSStart = sampleCount;
                            // Each reading restarts the accelerometer deltas, so readData adds
                            // only what was gained since this reading.
                            speedDeltaSum = distanceDeltaSum = 0;
                            // Rows stop once the arrays are full, e.g. after 500 readings with
                            // 4000-slot buffers.
                            if (Setting.outputGps && gpsRecordCount < gpsTimeData.Length)
                            {
                                // A GPS row takes the time of the latest stored sample, or 0 near
                                // the start.
                                gpsTimeData[gpsRecordCount] = (sampleCount > 1) ? timeStamp[sampleCount - 1] : 0;
                                gpsSpeedData[gpsRecordCount] = CONSTANT.KNOT_TO_MS * speed;
                                gpsLongData[gpsRecordCount] = longi;
                                gpsLatData[gpsRecordCount] = lat;
                                gpsRecordCount++;
                            }

                            // Color.Empty tells updateGpsLabel to alternate green and yellow.
                            Invoke(updateGpsFunc, Color.Empty);
                           
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Runs on the UI thread. A real colour paints the strip in that colour; Color.Empty
        /// alternates green and yellow on each call.
        /// </summary>
        private void updateGpsLabel(Color color)
        {
            if (color != Color.Empty)
                gpsLegendGraph.Clear(color);
            else
            {
                gpsLegendGraph.Clear(((gpsLoopCount++) % 2 == 0) ? Color.Green : Color.Yellow);
            }
            gpsLegendPB.Image = gpsLegendMap;



        }

        /// <summary>
        /// Tapping the GPS strip toggles GPS. While it is off, the wait box appears and openGPS
        /// runs on a new thread so the UI keeps responding; while it is on, the user is asked to
        /// confirm before closeGPS.
        /// </summary>
        private void gpsLegendPB_Click(object sender, System.EventArgs e)
        {

            if (!gpsThreadRunning)
            {
                waitBoxMessage = "Please Wait...\r\n\r\nTurning on GPS\r\n\r\nIndicator will turn yellow if this succeeds.";
                Invoke(asyncActionFunc, AsyncActionEnum.SHOW_WAITBOX);
                Thread t = new Thread(openGPS);
                t.Start();                
                return;
            }
            DialogResult dr = MessageBox.Show("Are you sure you want to stop using GPS?", "Confirmation",
                MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
            if (dr == DialogResult.No)
            {
                return;
            }
            closeGPS();
        }

        /// <summary>
        /// Flat-earth approximation: 69.1 miles per degree of latitude, with the longitude
        /// difference scaled by the cosine of the start latitude, 57.3 being degrees per radian.
        /// For example, 0.001° due north gives 0.0691 miles, about 111 m.
        /// </summary>
        private float gpsComputeDistance(GpsReading reading1, double lat2, double lon2)
        {
            double dlat = 69.1F * (lat2 - reading1.latitude);
            double dlon = (float)(69.1F * (lon2 - reading1.longitude) * Math.Cos(reading1.latitude / 57.3F));
            return (float)(CONSTANT.MILE_TO_METER * Math.Sqrt(dlat * dlat + dlon * dlon));
        }

        /// <summary>
        /// Shows the fatal-error message with the checkpoint text appended and asks the application
        /// to exit; readData calls it when its loop throws.
        /// </summary>
        public void forceExit(string checkpoint)
        {
            string mg = "Unexpected error has occured. Must likely this was due to turning the PDA on/off. Please restart the program. \r\n\r\n ";
            MessageBox.Show(mg + checkpoint, "Fatal Error");
            Application.Exit();
        }

        /// <summary>
        /// Parses one header line of the form "# Key:\tvalue". Substring(2) drops "# ", the key
        /// ends at its first colon and the value is the trimmed second tab field. For example, "#
        /// Limits:\t40/1320/1.5/100" gives key "Limits" and value "40/1320/1.5/100".
        /// </summary>
        private static void getSettingFromLine(string s)
        {
            string[] sArray = s.Split(fieldSeperator);
            // Lines with more than two tab fields are skipped; the saved column header "#
            // time\tG\tlat. G\t..." has five and is ignored here.
            if (sArray.Length != 1 && sArray.Length != 2) return;
            string key = sArray[0].Substring(2);
            // Lines without a colon, such as "# GPS Data", are skipped.
            if (key.IndexOf(':') < 0) return;
            key = key.Substring(0, key.IndexOf(':'));
            string ss = sArray.Length > 1 ? sArray[1].Trim() : "";

            if (key.StartsWith(fileVehicleIdText, StringComparison.CurrentCultureIgnoreCase))
            {
                Setting.vehicleId = ss;
                return;
            }

            if (key.StartsWith(fileNoteText, StringComparison.CurrentCultureIgnoreCase))
            {
                Setting.note = ss;
                return;
            }

            if (key.StartsWith(fileUnitText, StringComparison.CurrentCultureIgnoreCase))
            {
                Setting.unitName = ss;
                return;
            }

            // Only the number before the first space is used; English files hold pounds, turned
            // into kg by POUND_TO_KG. An empty value gives NaN, and saveSettingToFile writes an
            // empty weight for anything not above 0.
            if (key.StartsWith(fileVehicleWeightText, StringComparison.CurrentCultureIgnoreCase))
            {
                if (ss.Length > 0)
                {
                    string[] wArray = ss.Split(spaceSeperator);
                    if (wArray.Length > 0)
                    {
                        Setting.vehicleWeight = float.Parse(wArray[0].Trim()) * (Setting.isEnglishUnit ? CONSTANT.POUND_TO_KG : 1);
                    }
                    else
                    {
                        Setting.vehicleWeight = float.NaN;
                    }
                }
                else
                    Setting.vehicleWeight = float.NaN;             
                return;
            }

            // The value must spell a MODE name as saveSettingToFile writes it, e.g. "BRAKE"; only
            // toLoadMode is set, and the caller switches modes after the load.
            if (key.StartsWith(fileModeText, StringComparison.CurrentCultureIgnoreCase))
            {
                foreach (MODE m in modeMenuDict.Keys)
                    if (ss.Equals(m.ToString(), StringComparison.CurrentCultureIgnoreCase))
                    {
                        toLoadMode = m; break;
                    }
                return;
            }

            // A value that does not parse keeps the previous factor.
            if (key.StartsWith(filePitchFactorText, StringComparison.CurrentCultureIgnoreCase))
            {
                if (ss.Length > 0)
                {
                    try
                    {
                        Setting.pitchFactor = float.Parse(ss);
                    }
                    catch
                    {}
                }
                return;
            }

            if (key.StartsWith(fileRollFactorText, StringComparison.CurrentCultureIgnoreCase))
            {
                if (ss.Length > 0)
                {
                    try
                    {
                        Setting.rollFactor = float.Parse(ss);
                    }
                    catch
                    { }
                }
                return;
            }

            // The value is in seconds; updateSettingData multiplies it by 100 into samples.
            if (key.StartsWith(fileGpsKickinText, StringComparison.CurrentCultureIgnoreCase))
            {
                if (ss.Length > 0)
                {
                    try
                    {
                        Setting.gpsKickinThreshold = int.Parse(ss);
                    }
                    catch
                    { }
                }
                return;
            }

            // Four slash-separated values: time limit, distance limit, sensor range and speed
            // limit. The time limit only grows: "60/1320/2.0/120" over a 40 s limit reallocates
            // 6000-slot buffers, which empties them. Distance and speed come in feet and mph or
            // meters and kph and are stored in meters and m/s.
            if (key.StartsWith(fileLimitText, StringComparison.CurrentCultureIgnoreCase))
            {
                if (ss.Length > 0)
                {
                    string[] lArray = ss.Split(slashSeperator);
                    if (lArray.Length != 4) return;
                    float newTimeLimit = float.Parse(lArray[0]);
                    if (newTimeLimit > Setting.timeLimit)
                    {
                        Setting.timeLimit = newTimeLimit;
                        dataBufSize = timeLimitInSample = (int)(100 * Setting.timeLimit);
                        allocateBuf(dataBufSize);
                    }
                    Setting.distLimit = float.Parse(lArray[1]) * (Setting.isEnglishUnit ? CONSTANT.FEET_TO_METER : 1F);
                    // The range is matched by exact equality; a value not in SENSOR_RANGES leaves
                    // Setting.gRangeIndex unchanged.
                    for (int i = 0; i < SENSOR_RANGES.Length; i++)
                        if (SENSOR_RANGES[i] == float.Parse(lArray[2]))
                        {
                            Setting.gRangeIndex = i;
                            break;
                        }
                    Setting.speedLimit = float.Parse(lArray[3]) * (Setting.isEnglishUnit ? 0.44704090625F : CONSTANT.KPH_TO_MS);
                }
                return;
            }

            // Acceleration trigger then braking trigger, e.g. "0.100/-0.005"; parse errors keep
            // both previous values.
            if (key.StartsWith(fileTriggerText, StringComparison.CurrentCultureIgnoreCase))
            {
                if (ss.Length > 0)
                {
                    string[] tArray = ss.Split(slashSeperator);
                    if (tArray.Length != 2) return;
                    try
                    {
                        Setting.acceTrigger = float.Parse(tArray[0]);
                        Setting.brakingTrigger = float.Parse(tArray[1]);
                    }
                    catch
                    { }
                }
                return;
            }

            if (key.StartsWith(fileGpsPortText, StringComparison.CurrentCultureIgnoreCase))
            {
                Setting.gpsPort = ss;
                return;
            }

            // "No" clears the GPS start; otherwise the seconds become a sample index, e.g. "12.34"
            // gives 1234.
            if (key.StartsWith(fileGpsEngagedText, StringComparison.CurrentCultureIgnoreCase))
            {
                if (ss.Equals("No", StringComparison.CurrentCultureIgnoreCase))
                {
                    sampleCountGPSStart = -1;
                }
                else
                    try
                    {
                        sampleCountGPSStart = (int)(100 * float.Parse(ss));
                    }
                    catch
                    { }
                return;
            }

            // Three "0"/"1" characters in the order written by saveSettingToFile; a shorter value
            // changes nothing.
            if (key.StartsWith(fileOutputText, StringComparison.CurrentCultureIgnoreCase))
            {
                if (ss.Length < 3) return;
                Setting.noYInBrakeMode = ss.Substring(0, 1).Equals("1");
                Setting.useYInAllMode = ss.Substring(1, 1).Equals("1");
                Setting.outputRawData = ss.Substring(2, 1).Equals("1");
                return;
            }

            // Two "0"/"1" characters: auto-save, then the prompt after zeroing.
            if (key.StartsWith(fileOtherText, StringComparison.CurrentCultureIgnoreCase))
            {
                if (ss.Length < 2) return;
                Setting.isAutoSave = ss.Substring(0,1).Equals("1");
                Setting.promptAfterZeroing = ss.Substring(1, 1).Equals("1");
                return;
            }

            // Four flag characters, a slash and the filter constant, e.g. "0101/0.00050"; a
            // constant that does not parse falls back to 0.0005.
            if (key.StartsWith(fileAdvancedText, StringComparison.CurrentCultureIgnoreCase))
            {
                string[] aArray = ss.Split(slashSeperator);
                if (aArray.Length != 2) return;
                if (aArray[0].Length >= 0)
                {
                    Setting.isNoFilter = aArray[0].Substring(0,1).Equals("1");
                    Setting.useAccelInGPS = aArray[0].Substring(1,1).Equals("1");
                    Setting.isNoCali = aArray[0].Substring(2, 1).Equals("1");
                    Setting.isNoZeroing = aArray[0].Substring(3, 1).Equals("1");
                }
                try
                {
                    Setting.kalmanR = float.Parse(aArray[1]);
                }
                catch
                {
                    Setting.kalmanR = 0.0005F;
                }
                return;
            }
        }

        /// <summary>
        /// Applies every "#" line of settings.txt through getSettingFromLine and ignores all other
        /// lines. A missing file brings up a message and changes nothing; callers then run
        /// updateSettingData to apply the values.
        /// </summary>
        internal static void loadSettingFromFile()
        {
            StreamReader r = null;
            string s;
            string path = settingSaveDirectory + settingFileName;
            try
            {
                r = new StreamReader(path);
            }
            catch
            {
                string mg = "Not able to find setting file. Make sure you have saved settings before.\r\n\r\n";
                mg += "You can turn off auto loading of settings on the setting tab of the software";
                MessageBox.Show(mg);
                if (r != null) r.Close();
                return;
            }

            try
            {
                while ((s = r.ReadLine()) != null)
                {
                    s = s.Trim();
                    if (s.Length == 0) continue;
                    if (s.StartsWith("#"))
                    {
                        getSettingFromLine(s);
                    }
                }
            }
            catch
            {
                MessageBox.Show("Unexpected error in reading setting file.");
            }
            finally
            {
                if (r != null) r.Close();
            }
        }

		/// <summary>
		/// Saves under the default name chosen when the run started, unless the data status makes
		/// prepareToSaveData ask for one.
		/// </summary>
		private void fileSaveMenu_Click(object sender, System.EventArgs e)
		{
            savedSampleCount = sampleCount;
            savedSampleStartPos = sampleStartPos;
            prepareToSaveData(false);
		}

        private void fileSaveAsMenu_Click(object sender, System.EventArgs e)
        {
            savedSampleCount = sampleCount;
            savedSampleStartPos = sampleStartPos;
            prepareToSaveData(true);
        }

        /// <summary>
        /// Checks the data status, asking for confirmation when it is DIRTY, LOADED or SAVED; the
        /// last two always lead to the file-name dialog. The labels show "Saved" before the write
        /// begins, and saveDataToFile sets them back to a red "Unsaved" if it fails. The write runs
        /// on its own thread behind the wait box.
        /// </summary>
        public void prepareToSaveData(bool askFileName)
        {
            if (savedSampleCount <= 0)
            {
                MessageBox.Show("No data to save.", "No data to save");
                return;
            }

            if (dataStatus == DataStatus.DIRTY)
            {
                DialogResult dr = MessageBox.Show("Data may no longer be valid, " +
                    "probably because the mode or settings have been changed since the data was taken. " +
                    "Still want to save it?", "Save Data Confirmation", MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
                if (dr == DialogResult.No) return;
            }

            if (dataStatus == DataStatus.LOADED)
            {
                DialogResult dr = MessageBox.Show("Data was loaded from file. Are you sure you want to save it, " +
                        "perhaps under a different file name?",
                        "Save Data Confirmation", MessageBoxButtons.YesNo,
                        MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
                if (dr == DialogResult.No) return;
                askFileName = true;
            }

            if (dataStatus == DataStatus.SAVED)
            {
                DialogResult dr = MessageBox.Show("Data have already been saved. Do you want to save them again, " +
                        "perhaps under a different name?",
                        "Save Data Confirmation", MessageBoxButtons.YesNo,
                        MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
                if (dr == DialogResult.No) return;
                askFileName = true;
            }


            // Three-digit default offered in the save dialog, e.g. "007".
            String fileName = String.Format("{0:000}", fileNameIndex);

            if (askFileName)
            {
                String name = askFileNameDialog(fileName);
                if (name == null) return;
                // Otherwise saveDataFileName keeps the path that startAfterSave chose.
                saveDataFileName = name;
            }

            waitBoxMessage = "Please Wait...\r\n\r\nSaving data to file";
            fileStatusLabel.ForeColor = Color.Black;
            fileStatusLabel.Text = "Saved";
            // The label shows only the part after the last slash or backslash.
            int i = saveDataFileName.LastIndexOfAny(pathSeperators);
            fileTextLabel.Text = (i >= 0 && i < saveDataFileName.Length) ? saveDataFileName.Substring(i + 1) : saveDataFileName;
            Invoke(asyncActionFunc, AsyncActionEnum.SHOW_WAITBOX);
            savedSampleCount = sampleCount;
            savedSampleStartPos = sampleStartPos;
            Thread t = new Thread(saveDataToFile);
            t.Start();
        }

        static string saveDataFileName = "";

        private string askFileNameDialog(string fileName)
        {
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = String.Format("txt files (*{0})|*{0}|All files (*.*)|*.*", saveFileExtension);
            sfd.InitialDirectory = Setting.fileFolder;
            sfd.FileName = fileName;
            if (sfd.ShowDialog() != DialogResult.OK ||
                sfd.FileName == null ||
                sfd.FileName.Length == 0) return null;
            return sfd.FileName;
        }



        /// <summary>
        /// Runs on its own thread. It writes the settings header, an optional zero-adjust line, the
        /// note, a column header and one row per saved sample, then an optional GPS file. Success
        /// marks the data SAVED and advances fileNameIndex; either way the outcome is shown in the
        /// wait box for two seconds.
        /// </summary>
        private void saveDataToFile()
        {
            long bp;
            int i, j;

            StreamWriter sw = null;
            try
            {
                sw = new StreamWriter(saveDataFileName, false);
                HandheldPerformer.saveSettingToFile(sw, true);

                if (Setting.outputRawData)
                {
                    // Zero adjustments are written in the raw column order Gx, Gy, Gz, which hold
                    // axes 2, 0 and 1.
                    sw.Write("# Zero Adj.: \t{0:0.000}/{1:0.000}/{2:0.000}\r\n", bgLevel[2], bgLevel[0], bgLevel[1]);
                }
                sw.Write("# " + fileNoteText + ":\t{0}\r\n", Setting.note);
                sw.Write("\r\n");

                sw.Write("# time\t");
                sw.Write("G\t");
                sw.Write("lat. G\t");
                sw.Write((Setting.isEnglishUnit ? "mph" : "kph") + "\t");
                sw.Write((Setting.isEnglishUnit ? "ft" : "m")); 
                if(Setting.outputRawData )
                    sw.Write( "\tGx\tGy\tGz");
                sw.Write("\r\n");

    			for (i = 0; i < savedSampleCount; i++)
    			{
    				// Walks the circular buffer from the saved start slot.
    				bp = (i + savedSampleStartPos) % dataBufSize;

    				// Time with two decimals, G values and speed with three, distance with one;
    				// speed and distance are converted to mph and feet or kph and meters.
    				// fileLoadData_Click reads back these first five columns.
    				sw.Write("{0:0.00}\t{1:0.000}\t{2:0.000}\t{3:0.000}\t{4:0.0}",
    					timeStamp[bp],
    					gGdata[bp], 
    					gYdata[bp],
    					(Setting.isEnglishUnit ? CONSTANT.MS_TO_MPH : CONSTANT.MS_TO_KPH) * speedData[bp],
    					(Setting.isEnglishUnit ? CONSTANT.METER_TO_FEET : 1F) * distanceData[bp]
    					);
                    if(Setting.outputRawData)
    				    sw.Write("\t{0:0.000}\t{1:0.000}\t{2:0.000}", gXdata[bp], gYdata[bp], gZdata[bp]);
    				sw.Write("\r\n");
    			}

                sw.Flush();
                sw.Close();

                if (Setting.outputGps && gpsRecordCount > 0)
                {
                    // The GPS file is named from fileNameIndex in the data folder, e.g.
                    // "007_gps.txt", whatever name the data file was given.
                    string fn = Setting.fileFolder + "\\" + String.Format("{0:000}", fileNameIndex)
                            + "_gps" + saveFileExtension;
                    sw = new StreamWriter(fn, false);
                    sw.Write("# GPS Data\r\n");
                    sw.Write("# time\tlongitude\tlatitide\tSpeed(" + (Setting.isEnglishUnit ? "mph" : "kph") + ")\r\n\r\n");
                    for (j = 0; j < gpsRecordCount; j++)
                    {
                        sw.Write("{0:0.00}\t{1:0.000000}\t{2:0.000000}\t{3:0.00}\r\n", gpsTimeData[j],
                            gpsLongData[j], gpsLatData[j],
                            (Setting.isEnglishUnit ? CONSTANT.MS_TO_MPH : CONSTANT.MS_TO_KPH) * gpsSpeedData[j]);
                    }
                    sw.Flush();
                    sw.Close();
                }

                dataStatus = DataStatus.SAVED;
                // Advancing the index makes the next default name differ; startAfterSave also
                // skips numbers whose files exist.
                fileNameIndex++;
                waitBoxMessage = savedSampleCount + " data have been saved as \r\n\r\n" +
                    saveDataFileName;
            }
            catch (Exception ex)
            {
                // Closing repeats the failed write's error, but still frees the file.
                try { if (sw != null) sw.Close(); } catch { }
                waitBoxMessage = "Error saving data:\r\n\r\n" + ex.Message;
                // The label belongs to the UI thread, so it is changed through Invoke.
                Invoke((MethodInvoker)delegate { fileStatusLabel.ForeColor = Color.Red; fileStatusLabel.Text = "Unsaved"; });
            }
            // The wait box is reused to show the success or error text for two seconds.
            Invoke(asyncActionFunc, AsyncActionEnum.SHOW_WAITBOX);
            Thread.Sleep(2000);
            Invoke(asyncActionFunc, AsyncActionEnum.DISMISS_WAITBOX);
        }

        /*
         * save data(if saveWithData(true), output file), setting(output file, setting.txt)
         */
        static private void saveSettingToFile(StreamWriter sw, bool saveWithData)
        {
            // Writes the header shared by data files and settings.txt; every line is "#
            // Tag:\tvalue" so getSettingFromLine can read it back.
            System.DateTime at;
            int i;

            // Year/month/day followed by a zero-padded hour:minute:second.
            at = DateTime.Now.ToLocalTime();

            sw.Write("# Time:\t{0}/{1}/{2} {3:00}:{4:00}:{5:00}\r\n", at.Year, at.Month, at.Day, at.Hour, at.Minute, at.Second);

            i = saveDataFileName.LastIndexOfAny(pathSeperators);
            sw.Write("# File Name:\t{0}\r\n", (i >= 0 && i < saveDataFileName.Length) ? saveDataFileName.Substring(i + 1) : saveDataFileName);

            sw.Write("# Software Version:\t{0}.{1:0}\r\n", majorVersion, minorVersion);
            sw.Write("# " + fileVehicleIdText + ":\t{0}\r\n", Setting.vehicleId );
            // Weight is written back in pounds for English units; a weight of 0 or less gives an
            // empty value.
            if (Setting.vehicleWeight > 0)
            {
                sw.Write("# " + fileVehicleWeightText + ":\t{0} {1}\r\n", Setting.vehicleWeight / (Setting.isEnglishUnit ? CONSTANT.POUND_TO_KG : 1F),
                    Setting.isEnglishUnit ? " pounds" : " kg");
            }
            else
                sw.Write("# " + fileVehicleWeightText + ":\t\r\n");
            sw.Write("# " + fileModeText + ":\t{0}\r\n", currentMode);
            sw.Write("# " + fileTriggerText + ":\t{0:0.000}/{1:0.000}\r\n", Setting.acceTrigger, Setting.brakingTrigger);
            sw.Write("# " + fileUnitText + ":\t{0}\r\n", Setting.isEnglishUnit ? "English" : "Metric");
            sw.Write("# " + fileOutputText + ":\t{0}{1}{2}\r\n", Setting.noYInBrakeMode ? "1" : "0",
                            Setting.useYInAllMode ? "1" : "0", Setting.outputRawData ? "1" : "0");
            sw.Write("# " + filePitchFactorText + ":\t{0:0.00}\r\n", Setting.pitchFactor);
            sw.Write("# " + fileRollFactorText + ":\t{0:0.00}\r\n", Setting.rollFactor);
            sw.Write("# " + fileGpsKickinText + ":\t{0}\r\n", Setting.gpsKickinThreshold);
            // The GPS start is written in seconds, e.g. sample 1234 as "12.34", or "No" when GPS
            // never engaged.
            if (sampleCountGPSStart < 0)
            {
                sw.Write("# " + fileGpsEngagedText + ":\tNo\r\n");
            }
            else
            {
                sw.Write("# " + fileGpsEngagedText + ":\t{0:0.00}\r\n", sampleCountGPSStart / 100F);
            }
            // Same order the loader expects: time, distance in feet or meters, range in g, speed
            // in mph or kph, e.g. "40/1320/1.5/100".
            sw.Write("# " + fileLimitText + ":\t{0:0}/{1:0}/{2:0.0}/{3:0}\r\n",
                                Setting.timeLimit, Setting.distLimit * (Setting.isEnglishUnit ? CONSTANT.METER_TO_FEET : 1F),
                                SENSOR_RANGES[gRangeIndex], Setting.speedLimit * (Setting.isEnglishUnit ? CONSTANT.MS_TO_MPH : CONSTANT.MS_TO_KPH)
                                );
            // bgLevel in axis order 0, 1, 2.
            sw.Write("# " + fileZeroFactorText + ":\t{0:0.000}/{1:0.000}/{2:0.000}\r\n", bgLevel[0], bgLevel[1], bgLevel[2]);
            sw.Write("# " + fileGpsPortText + ": \t{0}\r\n", Setting.gpsPort);
            sw.Write("# " + fileAdvancedText + ":\t{0}{1}{2}{3}/{4:0.00000}\r\n", Setting.isNoFilter ? "1" : "0",
                            Setting.useAccelInGPS ? "1" : "0", Setting.isNoCali ? "1" : "0", Setting.isNoZeroing ? "1" : "0",
                            Setting.kalmanR);
            sw.Write("# " + fileOtherText + ": \t{0}{1}\r\n", Setting.isAutoSave ? "1" : "0", Setting.promptAfterZeroing ? "1" : "0");
        }

        /// <summary>
        /// Writes only the header to settings.txt; write errors are ignored.
        /// </summary>
        internal static void saveSettingOnly()
        {
            string path = settingSaveDirectory + settingFileName;
            StreamWriter sw = null;
            try
            {
                sw = new StreamWriter(path, false);
                saveSettingToFile(sw, false);
            }
            catch
            {}
            finally
            {
                if (sw != null) sw.Close();
            }
        }

        /// <summary>
        /// Reads config.txt "Key: value" lines. Autoload and Autosave take "yes" or "prompt", where
        /// "prompt" also turns the action on; NoExitConfirm takes "yes". Reading stops at the first
        /// non-comment line without a colon. A missing file leaves the defaults.
        /// </summary>
        protected void loadConfigFile()
        {
            StreamReader r = null;
            string s;
            string key;
            string val;

            string path = settingSaveDirectory + configFileName;
            if (!File.Exists(path)) return;
            try
            {
                r = new StreamReader(path);
                while ((s = r.ReadLine()) != null)
                {
                    s = s.Trim();
                    if (s.Length == 0) continue;
                    if (s.StartsWith("#")) continue;
                    string[] toks = s.Split(configFileSeps);
                    if (toks.Length < 2) return;
                    key = toks[0].Trim();
                    val = toks[1].Trim();
                    // Keys are tested with StartsWith ignoring case, so "autoload" and "Autoload"
                    // both match.
                    if (key.StartsWith("Autoload", StringComparison.CurrentCultureIgnoreCase))
                    {
                        Setting.promptOnLoading = val.Equals("prompt", StringComparison.CurrentCultureIgnoreCase);
                        Setting.loadConfigOnStart = val.Equals("yes", StringComparison.CurrentCultureIgnoreCase) || Setting.promptOnLoading;
                    }
                    else if (key.StartsWith("Autosave", StringComparison.CurrentCultureIgnoreCase))
                    {
                        Setting.promptOnSaving = val.Equals("prompt", StringComparison.CurrentCultureIgnoreCase);
                        Setting.saveConfigOnExit = val.Equals("yes", StringComparison.CurrentCultureIgnoreCase) || Setting.promptOnSaving;
                    }
                    else if (key.StartsWith("NoExitConfirm", StringComparison.CurrentCultureIgnoreCase))
                    {
                        Setting.noPromptOnExit = val.Equals("yes", StringComparison.CurrentCultureIgnoreCase);
                    }
                }
            }
            catch
            {
                MessageBox.Show("Error loading configuration:\n");
            }
            finally
            {
                r.Close();
            }
        }

        /// <summary>
        /// Rewrites config.txt through tmp.txt: every line is copied, the first non-comment line
        /// whose key equals the given key, ignoring case, is replaced by "key: value", and the line
        /// is appended if none matched. A missing config file is first created empty.
        /// </summary>
        internal static void updateConfigLine(string key, string value)
        {
            string pathTmp = settingSaveDirectory + "tmp.txt";
            string pathConfig = settingSaveDirectory + configFileName;
            string s;
            StreamWriter w=null; StreamReader r=null;

            bool added = false;
            string[] toks;

            try
            {
                w = new StreamWriter(pathTmp, false);

                if (!File.Exists(pathConfig))
                    r = new StreamReader(new FileInfo(pathConfig).Create());
                else
                    r = new StreamReader(pathConfig);
                
                while( (s = r.ReadLine())!= null)
                {
                    toks = s.Trim().Split(configFileSeps);
                    if (!added && !s.StartsWith("#") && toks.Length > 1 && toks[0].Equals(key, StringComparison.CurrentCultureIgnoreCase))
                    {
                        w.WriteLine(key + ": " + value);
                        added = true;
                    }
                    else
                        w.WriteLine(s);
                }
                if (!added)
                {
                    w.WriteLine(key + ": " + value);
                }
            }
            catch(Exception e)
            {
                MessageBox.Show("Unexpected error in updating on config file. Please report: " + e);
                return;
            }
            finally
            {
                if (r != null) r.Close();
                if (w != null) w.Close();
            }

            try
            {
                // The old file is deleted first because FileInfo.MoveTo fails when the target
                // exists.
                new FileInfo(pathConfig).Delete();
                new FileInfo(pathTmp).MoveTo(pathConfig);
            }
            catch( Exception ex)
            {
                MessageBox.Show("Unexpected error in moving config file. Please report: " + ex);
            }
        }

        private void startBtn_Click(object sender, System.EventArgs e)
        {
          startAfterSave();
        }

        /// <summary>
        /// Starts or stops depending on currentState. From STOPPED it may discard unsaved data,
        /// checks the card, enters PREPARE, locks the menus, resets counters and labels, picks the
        /// next free file number and starts the reader and prepare threads; in any other state it
        /// stops the run. modeMenu_Click and displayTimer_Tick also call it.
        /// </summary>
        private void startAfterSave()
        {
            if (currentState == STATE.STOPPED)
            {
                if (dataStatus == DataStatus.NOT_SAVED && sampleCount > 0)
                {
                    DialogResult dr = MessageBox.Show("Data has not been saved. Do you want to discard the data and proceed with another test?", "Data has not been saved",
                        MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button2);
                    if (dr == DialogResult.Cancel) return;
                    sampleCount = 0;
                    dataStatus = DataStatus.NO_DATA;
                    fileStatusLabel.ForeColor = Color.Black;
                    fileTextLabel.Text = "";
                    fileStatusLabel.Text = "";
                    clearBtn_Click(null, null);
                }

                Cursor.Current = Cursors.WaitCursor;

                // The card may stop answering after a power cycle, in which case the start is
                // abandoned before any state changes.
                if (!cfCardSource1.testCard())
                {
                    string mg = "Unexpected Fatal Error. This is most likely due to powering off the device.\r\n\r\n";
                    mg += "Please exit this program and start it again.";
                    MessageBox.Show(mg);
                    Cursor.Current = Cursors.Default;
                    return;
                }

                // readData idles while in PREPARE, so zeroing reads on the prepare thread do not
                // become samples.
                currentState = STATE.PREPARE;
                // Menus stay locked so the mode and settings cannot change during a run;
                // stopSampling unlocks them.
                mainFileMenu.Enabled = false;
                mainViewMenu.Enabled = false;
                mainModeMenu.Enabled = false;
                mainSettingMenu.Enabled = false;
                mainToolMenu.Enabled = false;
                mainHelpMenu.Enabled = false;
                gpsLegendPB.Enabled = false;
                startBtn.Text = "Stop";
                startBtn.BackColor = Color.Red;
                timeGraph.clearAll();
                timeGraph.startSampling();

                sampleCount = 0;
                gpsSampleCount = 0;
                gpsRecordCount = 0;
                sampleStartPos = 0;

                // Zeroes time, speed, max speed and distance of the running sample.
                currentData.clear();
                isShowAverage = timeGraph.isMarker1Set = false;
                marker1X = -1; marker2X = -1;

                updateLabel();
                // updateValue clears the readouts for any position of 0 or less.
                updateValue(-1);

                // The first number from fileNameIndex upward without an existing file; if
                // "007.txt" exists and "008.txt" does not, 8 is chosen and saveDataFileName
                // becomes the full path.
                for (int i = fileNameIndex; i < 99999; i++)
                {
                    saveDataFileName = Setting.fileFolder + "\\" + String.Format("{0:000}", i) + saveFileExtension;
                    if (!File.Exists(saveDataFileName))
                    {
                        fileNameIndex = i;
                        break;
                    }
                }
                if (currentMode != MODE.INCLINOMETER && currentMode != MODE.CALIBRATION)
                {
                    fileTextLabel.Text = "File: " + String.Format("{0:000}", fileNameIndex);
                    fileStatusLabel.ForeColor = Color.Red;
                    fileStatusLabel.Text = "Unsaved";
                }
                // Calibration mode reads uncalibrated data unless caliShowData is verifying.
                cfCardSource1.applyCalibration = currentMode != MODE.CALIBRATION || caliShowData.isVerifyingMode;
                // A reader still running from an earlier start is aborted before its replacement
                // starts.
                if (readerThreadRunning) readerThread.Abort();
                readerThreadRunning = true;
                readerThread = new Thread(readData);
                readerThread.IsBackground = true;
                readerThread.Priority = readerThreadPriority;
                readerThread.Start();

                // With GPS open, its readings may drive this run, and the strip turns yellow.
                if (gpsThreadRunning)
                {
                    gpsSampling = true;
                    gpsLegendGraph.Clear(Color.Yellow);
                }

                // start prepareThread, prepare to start
                prepareThread = new Thread(prepareToStart);
                prepareThread.Start();
                prepareThreadRunning = true;
                return;
            }

            stopSampling(true);
        }


        /// <summary>
        /// Worker thread. It zeroes the card, then runs the mode's start: wait for a trigger, count
        /// down, or start at once. With zeroing off, or in inclinometer or calibration mode, it
        /// starts sampling at once.
        /// </summary>
        private void prepareToStart()
        {
            // Without zeroing, sampling starts at once with justStarted set, so readData resets
            // the counters and clock on its next pass.
            bool noZeroing = Setting.isNoZeroing || currentMode == MODE.INCLINOMETER || currentMode == MODE.CALIBRATION;
            zeroFactor = 1F;
            if (noZeroing)
            {
                currentState = STATE.SAMPLING;
                ProgState.justStarted = true;
                ProgState.gpsJustStart = gpsThreadRunning;
                Invoke(asyncActionFunc, AsyncActionEnum.NORMAL_CURSOR);
                return;
            }

			int i;
			// Recording runs count as unsaved from the start, so leaving or clearing prompts even
			// if the run is cut short.
			if( currentMode != MODE.INCLINOMETER  && currentMode != MODE.CALIBRATION)
                 dataStatus = DataStatus.NOT_SAVED;

            waitBoxMessage = "Please Wait...\r\n\r\nPerforming Zero Adjustment";
			Invoke(asyncActionFunc, AsyncActionEnum.SHOW_WAITBOX);
            cfCardSource1.applyCalibration = currentMode != MODE.CALIBRATION || caliShowData.isVerifyingMode;
            float[] total1 = new float[channelCount];
            float[] tmp;
			// 200 reads about 10 ms apart; their mean per axis becomes bgLevel.
			for (i = 0; i < ZEROING_LOOPS; i++)
			{
                tmp = cfCardSource1.readData();
                for (int j = 0; j < channelCount; j++)
                    total1[j] += tmp[j];
				Thread.Sleep(10);	
			}
            for (int j = 0; j < channelCount; j++)
                bgLevel[j] = total1[j] / ZEROING_LOOPS;
            
            // Magnitude of the at-rest axis 1 and 2 vector over the component taken as vertical:
            // bgLevel[1] when above 0.7, else -bgLevel[2]. With bgLevel[1] = 0.8 and bgLevel[2] =
            // 0.6 it is 1.0 / 0.8 = 1.25. A 0/0 result gives NaN and falls back to 1.
            zeroFactor = (float)Math.Sqrt(bgLevel[2] * bgLevel[2] + bgLevel[1] * bgLevel[1]);
            zeroFactor = zeroFactor / (bgLevel[1] > 0.7 ? bgLevel[1] : -bgLevel[2]);
            if (float.IsNaN(zeroFactor)) zeroFactor = 1.0F;

			Invoke(asyncActionFunc, AsyncActionEnum.DISMISS_WAITBOX);
			sound.playBeep();

            if (Setting.promptAfterZeroing)
            {
                MessageBox.Show("Please get ready to start the vehicle. Click OK to proceed.", "Wait for vehicle ready",
                    MessageBoxButtons.OK, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
            }

			// Auto-start and braking wait in READY with a hint in the wait box; readData starts
			// sampling when the trigger is crossed.
			if ( currentMode == MODE.ACCE_AUTO_START || currentMode == MODE.BRAKE)
			{
				currentState = STATE.READY;
				if (currentMode == MODE.BRAKE)
				{                    
					waitBoxMessage = String.Format("Accelerate to the desired speed and hit the brake.\r\n\r\nDeceleration trigger is set to\r\n{0:.000}g",
						Setting.brakingTrigger);
				}
				else if (currentMode == MODE.ACCE_AUTO_START)
				{					
					waitBoxMessage = String.Format("Please accelerate your vehicle.\r\n\r\nAuto start trigger is set to {0:.000}g ",
						Setting.acceTrigger);
				}
				Invoke(asyncActionFunc, AsyncActionEnum.SHOW_WAITBOX);
			}
			else if (currentMode == MODE.ACCE_COUNTDOWN_START)
			{
				// TWO for two seconds and ONE for one second, each ended by a beep, then sampling
				// starts.
				waitBoxMessage = "Counting down... \r\n\r\nTWO";
				Invoke(asyncActionFunc, AsyncActionEnum.SHOW_WAITBOX);
				Thread.Sleep(2000);
				Invoke(asyncActionFunc, AsyncActionEnum.DISMISS_WAITBOX);
				sound.playBeep();
                waitBoxMessage = "Counting down... \r\n\r\nONE";
				Invoke(asyncActionFunc, AsyncActionEnum.SHOW_WAITBOX);
				Thread.Sleep(1000);
				Invoke(asyncActionFunc, AsyncActionEnum.DISMISS_WAITBOX);
				sound.playBeep();
				currentState = STATE.SAMPLING;
                ProgState.justStarted = true;
                ProgState.gpsJustStart = gpsThreadRunning;
            }
			else if (currentMode == MODE.CONT)
			{
				currentState = STATE.SAMPLING;
                ProgState.justStarted = true;
                ProgState.gpsJustStart = gpsThreadRunning;
            }
		}

        /// <summary>
        /// Called on the UI thread. STOPPED is set first so the reader goes idle, then the reader
        /// is joined and the prepare thread aborted. A run stopped before sampling began, or any
        /// inclinometer or calibration session, discards its samples; a finished run hands its
        /// count to the graph.
        /// </summary>
        public void stopSampling(bool playSound)
        {
            STATE pastState = currentState;
            currentState = STATE.STOPPED;
            startBtn.Text = "Start"; startBtn.BackColor = Color.Green; 
            gpsSampling = false;
            gpsLegendGraph.Clear(gpsThreadRunning ? Color.Yellow : Color.Red);
            if(waitBox.Visible)
                waitBox.Hide();
            if (readerThreadRunning)
            {
                readerThreadRunning = false;
                // Waits until readData leaves its loop, so no sample is written after the stop.
                readerThread.Join();
            }
            if (prepareThreadRunning)
            {
                prepareThread.Abort();
                prepareThreadRunning = false;
            }

            mainFileMenu.Enabled = true;
            mainViewMenu.Enabled = true;
            mainModeMenu.Enabled = true;
            mainSettingMenu.Enabled = true;
            mainToolMenu.Enabled = true;
            mainHelpMenu.Enabled = true;
            gpsLegendPB.Enabled = true;
            timeGraph.stopSampling();
            // READY and PREPARE mean no real run began, so the counters and graph are emptied.
            if (pastState == STATE.READY || pastState == STATE.PREPARE ||
                currentMode == MODE.INCLINOMETER || currentMode == MODE.CALIBRATION)
            {
                sampleCount = 0;
                gpsSampleCount = 0;
                gpsRecordCount = 0;
                sampleStartPos = 0;
                timeGraph.clearAll();
            }
            else
            {
                timeGraph.sampleCount = sampleCount;
                timeGraph.sampleCountGPSStart = sampleCountGPSStart;
                timeGraph.stopSampling(); // does not set sampling on graph        
            }

            // The notify sound marks a run's end; mode changes stop without it.
            if (playSound)
            {
                sound.playNotify();
            }
        }

        /// <summary>
        /// Shows the settings dialog modally, sends button 4 to it while open, then applies the new
        /// values. A larger time limit reallocates and empties the buffers; GPS arrays are
        /// allocated the first time GPS output is enabled. Unsaved data is marked DIRTY after
        /// confirmation.
        /// </summary>
        private void mainSettingMenu_Click(object sender, System.EventArgs e)
        {            
            if (dataStatus == DataStatus.NOT_SAVED && sampleCount > 0)
            {
                DialogResult dr = MessageBox.Show("Data has not been saved. Changing settings may invalidate the data. Proceed to the Setting Screen?", "Data has not been saved",
                    MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button2);
                if (dr == DialogResult.Cancel)
                {
                    return;
                }
                dataStatus = DataStatus.DIRTY;
            }

            Setting.reloadCaliCoeff = false;
            Setting.oldFileFolder = Setting.fileFolder;
			hb4.AssociatedControl = hsSettings;
			hsSettings.ShowDialog();
			hb4.AssociatedControl = this;
			updateSettingData();

            // Growing the buffers discards the samples, so all counters and the graph are reset
            // with them.
            if (timeLimitInSample > dataBufSize)
            {
                dataBufSize = timeLimitInSample;
                allocateBuf(dataBufSize);
                sampleCount = 0;
                gpsSampleCount = 0;
                gpsRecordCount = 0;
                sampleStartPos = 0;
                currentData.clear();
                timeGraph.clearAll();
            }
            if(Setting.outputGps && gpsTimeData == null)
            {
                gpsTimeData = new float[dataBufSize / 8];
                gpsSpeedData = new float[dataBufSize / 8];
                gpsLongData = new double[dataBufSize / 8];
                gpsLatData = new double[dataBufSize / 8];
            }
            inputPanel1.Enabled = false;

            // dataBufSize follows the time limit even when it shrank; the arrays keep their larger
            // length and the modulo then uses the smaller size.
            dataBufSize = timeLimitInSample;
            timeGraph.dataBufSize = dataBufSize;
            timeGraph.refreshPanel();
		}

		/// <summary>
		/// Replaces all sample arrays with new zero-filled ones of length n and refills dataList in
		/// graph channel order; any stored run is lost. Sizes of 0 or less change nothing and
		/// return false.
		/// </summary>
		private static bool allocateBuf(int n)
		{
			if(n <= 0) return false;
			timeStamp= new float[n];
			gGdata = new float[n];
			gXdata = new float[n];
			gYdata = new float[n];
            gZdata = new float[n];
			speedData = new float[n];
			distanceData = new float[n];
				
			dataList.Clear();
			dataList.Add(gGdata);
			dataList.Add(speedData);
			dataList.Add(distanceData);
			dataList.Add(gYdata);			
			return true;
		}

        /// <summary>
        /// Copies Setting values into the form's fields, converting seconds to samples for the time
        /// limit and the GPS kick-in. The card range is sent only when it changed. Graph y-ranges
        /// are in display units, e.g. a speed limit in m/s times MS_TO_MPH becomes the top of the
        /// speed axis.
        /// </summary>
        private void updateSettingData()
        {
			// from setting
            currentSpeedUnit = Setting.isEnglishUnit ? "mph" : "kph";
            currentDistUnit = Setting.isEnglishUnit ? "feet" : "meter";
            if (unitTable.ContainsKey(CURVE_TYPE.SPEED)) unitTable.Remove(CURVE_TYPE.SPEED);
            if (unitTable.ContainsKey(CURVE_TYPE.DISTANCE)) unitTable.Remove(CURVE_TYPE.DISTANCE);
            unitTable.Add(CURVE_TYPE.SPEED, convertTable[currentSpeedUnit]);
            unitTable.Add(CURVE_TYPE.DISTANCE, convertTable[currentDistUnit]);
            timeLimitInSample = (int) (100 * Setting.timeLimit);
            speedLimit = Setting.speedLimit;
            distanceLimit = Setting.distLimit;
            pitchFactor = Setting.pitchFactor;
            rollFactor = Setting.rollFactor;
            acceTrigger = Setting.acceTrigger;
            brakingTrigger = Setting.brakingTrigger;
            gpsKickinThreshold = 100 * Setting.gpsKickinThreshold;
            kalmanR = Setting.kalmanR;
            // Calibration coefficients are reloaded only when the settings page asked for it, and
            // the request is cleared.
            if (Setting.reloadCaliCoeff)
            {
                cfCardSource1.reloadCaliCoeff();                
                Setting.reloadCaliCoeff = false;
            }

            timeGraph.unitNames = allUnitNames[Setting.isEnglishUnit ? 0 : 1];
            if (gRangeIndex != Setting.gRangeIndex)
            {
                gRangeIndex = Setting.gRangeIndex;
                cfCardSource1.setRange((byte)gRangeIndex);
            }
            timeGraph.yRanges = new float[,]
				{
					{ -SENSOR_RANGES[gRangeIndex], SENSOR_RANGES[gRangeIndex]},
					{ 0F, (Setting.isEnglishUnit ? CONSTANT.MS_TO_MPH : CONSTANT.MS_TO_KPH) * Setting.speedLimit
						},
					{ 0F, (Setting.isEnglishUnit ? CONSTANT.METER_TO_FEET : 1F) * Setting.distLimit},
					{ -SENSOR_RANGES[gRangeIndex],  SENSOR_RANGES[gRangeIndex]},
				};
            // Both G channels use the G1 multiplier.
            timeGraph.scale = new float[]
				{
					unitTable[CURVE_TYPE.G1],
					unitTable[CURVE_TYPE.SPEED],
					unitTable[CURVE_TYPE.DISTANCE],
					unitTable[CURVE_TYPE.G1],
				};
			// Refreshes the readout for a set marker, so new units show at once.
			if (marker1X >= 0)
			{
				updateValue((marker1X >= 0) ? marker1X : sampleCount - 1);
			}
        }

        /// <summary>
        /// Runs on the UI thread every 50 ms. It first handles the flags raised by other threads,
        /// clearing each before acting so it is handled once, then refreshes the readout for the
        /// current mode and state, and finally completes a stop that readData started.
        /// </summary>
        private void displayTimer_Tick(object sender, System.EventArgs e)
        {

            if (ProgState.afterGPSOpen)
            {
                ProgState.afterGPSOpen = false;
                afterGPSOpen();
            }
            if (ProgState.startAfterSave)
            {
                ProgState.startAfterSave = false;
                startAfterSave();
            }
            if (gpsAbnormalTerminated)
            {
                gpsAbnormalTerminated = false;
                closeGPS();
            }

            // Incline is 180 - acos(G) in degrees: G = 0 gives 90 and G = 0.5 gives 120. Values at
            // or beyond ±1 are clamped to 180 or 0, since Math.Acos returns NaN outside that
            // range.
            if( currentMode == MODE.INCLINOMETER && currentState == STATE.SAMPLING && inclinoSlide != null)
            {
                currentData.time = 0;
                currentData.speed = 0;
                currentData.distance = 0;
                
                timeLabel.Text = String.Format(gFormat, currentData.Gy);
                gXValueLabel.Text = String.Format(gFormat, currentData.G);
                gYValueLabel.Text = String.Format(gFormat, currentData.latG);
                if (currentData.G >= 1)
                    inclinoSlide.incline = 180;
                else if( currentData.G <= -1)
                    inclinoSlide.incline = 0;
                else
                    inclinoSlide.incline = (float)(180 - 180* Math.Acos(currentData.G)/Math.PI);
            }
            else if (currentMode == MODE.CALIBRATION && currentState == STATE.SAMPLING && caliShowData != null)
            {
                // Axis values passed in the order forward, lateral, Gy.
                tempData[0] = currentData.G;
                tempData[1] = currentData.latG;
                tempData[2] = currentData.Gy;
                caliShowData.data = tempData;                
            }
            else if (currentState == STATE.SAMPLING)
            {
                // The graph draws through the slot of the newest sample.
                timeGraph.sampleCount = sampleCount;
                timeGraph.sampleCountGPSStart = sampleCountGPSStart;
                updateValue(sampleCount - 1);
                timeGraph.drawOnePeriod(sampleStartPos + sampleCount - 1);
            }
            else if (currentState == STATE.READY)
            {
                // While waiting for a trigger the time reads 0 and the other values stay live.
                currentData.time = 0;
                updateValue(sampleCount - 1);
            }

            // readData set STOPPED and raised justStopped; stopSampling here joins the reader and
            // keeps the data, because the previous state is already STOPPED.
            if (ProgState.justStopped)
            {
                ProgState.justStopped = false;
                currentState = STATE.STOPPED;
                stopSampling(true);
                if (reasonForStopping == ReasonForStopping.TIME_LIMIT_REACHED)
                {
                    System.Windows.Forms.MessageBox.Show("Sampling is stopped becasue time limit has been reached. " +
                        "You can change the limit in the setting tab.");
                }
                else if (reasonForStopping == ReasonForStopping.DISTANCE_LIMIT_REACHED)
                {
                    System.Windows.Forms.MessageBox.Show("Sampling is stopped becasue distance limit has been reached. " +
                        "You can change the limit in the setting tab.");
                }
                reasonForStopping = ReasonForStopping.NONE;
                gpsLegendGraph.Clear(gpsThreadRunning ? Color.Yellow : Color.Red);
                gpsLegendPB.Image = gpsLegendMap;
                // A finished recording run counts as unsaved.
                if (currentMode != MODE.INCLINOMETER && currentMode != MODE.CALIBRATION)
                {
                    dataStatus = DataStatus.NOT_SAVED;
                }

                timeGraph.sampleCount = sampleCount;
                timeGraph.sampleCountGPSStart = sampleCountGPSStart;
                timeGraph.refreshPanel();
            }
        }

        /// <summary>
        /// Sets the unit captions: axis names in inclinometer and calibration modes, averages when
        /// a marker range is active, and English or metric speed and distance units.
        /// </summary>
        private void updateLabel()
        {
            if (currentMode == MODE.INCLINOMETER || currentMode == MODE.CALIBRATION)
            {
                gXTextLabel.Text = "G-X";
                timeTextLabel.Text = "G-Z";
                gYTextLabel.Text = "G-Y";

                timeLabel.Text = String.Format(gFormat, 0);
            }
            else
            {
                timeTextLabel.Text = "time";
                timeLabel.Text = String.Format(timeFormat, 0);
                        
                if (isShowAverage)
                {
                    gXTextLabel.Text = "avg G";
                    gYTextLabel.Text = "avg lat. G";
                    speedTextLabel.Text = Setting.isEnglishUnit ? "avg mph" : "avg kph";
                    maxSpeedTextLabel.Text = Setting.isEnglishUnit ? "max mph" : "max kph";
                }
                else
                {
                    gXTextLabel.Text = "G";
                    gYTextLabel.Text = "lat. G";
                    speedTextLabel.Text = Setting.isEnglishUnit ? "mph" : "kph";
                    maxSpeedTextLabel.Text = Setting.isEnglishUnit ? "max mph" : "max kph";
                }
            }
            distLabel1.Text = Setting.isEnglishUnit ? "feet" : "meter";
            distLabel2.Text = Setting.isEnglishUnit ? "mile" : "km";
        }

        /// <summary>
        /// Shows the readout for sample pos, or averages between the markers when isShowAverage is
        /// set; every index wraps with % dataBufSize. With markers 100 and 300 it averages samples
        /// 100 to 299, and time and distance are shown relative to sample 100.
        /// </summary>
        private void updateValue(long pos)
        {
            updateLabel();
            // Equal markers in average mode would divide by zero below, so the readout is cleared
            // instead.
            if ((pos <= 0) || (currentState == STATE.STOPPED &&
                isShowAverage && marker1X == marker2X))
            {
                clearValues();
                return;
            }
            if(timeStamp == null) return;
            long sampleStart = 0;
            float v;

            float baseTime = 0;
            float baseDist = 0;

            float totalG = 0;
            float totalLatG = 0;
            float totalSpeed = 0;
            float maxV = 0;

            if (isShowAverage)
            {
                pos = Math.Max(marker1X, marker2X);
                sampleStart = Math.Min(marker1X, marker2X);
                baseTime = timeStamp[sampleStart % dataBufSize];
                baseDist = distanceData[sampleStart % dataBufSize];

                for (long i = sampleStart; i < pos; i++)
                {
                    totalG += gGdata[i % dataBufSize];
                    totalLatG += gYdata[i % dataBufSize];
                    v = speedData[i % dataBufSize];
                    totalSpeed += v;
                    maxV = v > maxV ? v : maxV;

                }
                gXValueLabel.Text = String.Format(gFormat, unitTable[CURVE_TYPE.G1] * totalG / (pos - sampleStart));
                gYValueLabel.Text = String.Format(gFormat, unitTable[CURVE_TYPE.G1] * totalLatG / (pos - sampleStart));
                speedValueLabel.Text = String.Format(speedFormat, unitTable[CURVE_TYPE.SPEED] * totalSpeed / (pos - sampleStart));
                maxSpValueLabel.Text = String.Format(speedFormat, unitTable[CURVE_TYPE.SPEED] * maxV);
            }
            else
            {
                gXValueLabel.Text = String.Format(gFormat, unitTable[CURVE_TYPE.G1] * gGdata[pos % dataBufSize] );
                gYValueLabel.Text = String.Format(gFormat, unitTable[CURVE_TYPE.G2] * gYdata[pos % dataBufSize] );
                v = speedData[pos % dataBufSize];
                speedValueLabel.Text = String.Format(speedFormat, unitTable[CURVE_TYPE.SPEED] * v);
                // The running maximum lives in currentData.maxSpeed, so it keeps growing while
                // sampling.
                if (v > currentData.maxSpeed)
                    currentData.maxSpeed = v;
                maxSpValueLabel.Text = String.Format(speedFormat, unitTable[CURVE_TYPE.SPEED] * currentData.maxSpeed);
            }

            timeLabel.Text = String.Format(timeFormat, timeStamp[pos % dataBufSize] - baseTime);

            v = unitTable[CURVE_TYPE.DISTANCE] * (distanceData[pos % dataBufSize] - baseDist);
            // Metric example: 500 m shows as "500  .500", whole meters then kilometers.
            distValueLabel.Text = String.Format(distFormat, (int)(v), Setting.isEnglishUnit ? v * CONSTANT.FEET_TO_MILE : v / 1000);
        }

        private void clearValues()
        {
            timeLabel.Text = String.Format(timeFormat, 0);
            gXValueLabel.Text = String.Format(gFormat, 0);
            gYValueLabel.Text = String.Format(gFormat, 0);
            speedValueLabel.Text = String.Format(speedFormat, 0);
            maxSpValueLabel.Text = String.Format(speedFormat, 0);
            distValueLabel.Text = String.Format(distFormat, 0, 0);
        }

        /// <summary>
        /// Ignored during zeroing. During READY or SAMPLING it restarts the run in place:
        /// justStarted makes readData reset its counters and clock on the next pass. While stopped
        /// it discards the stored data, asking first if it is unsaved.
        /// </summary>
        private void clearBtn_Click(object sender, System.EventArgs e)
        {
            if (currentState == STATE.PREPARE)
                return;
            if (currentState == STATE.READY || currentState == STATE.SAMPLING)
            {
                timeGraph.clearAll();
                sound.playBeep();
                currentData.speed = 0;
                currentData.maxSpeed = 0;
                ProgState.justStarted = true;
                ProgState.gpsJustStart = gpsThreadRunning;

                return;
            }

			if (dataStatus == DataStatus.NOT_SAVED && sampleCount > 0)
			{
				DialogResult dr = MessageBox.Show("There is un-saved data. Are you sure you want to discard it? Click OK to proceed. Otherwise click Cancel.", 
					"Clear Data Confirmation",
					MessageBoxButtons.OKCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
				if (dr == DialogResult.Cancel)
				{
					return;
				}
				clearValues();
                savedSampleCount = 0;
                savedSampleStartPos = 0;
			}
            // Clears the data status, labels, counters and graph in every stopped case, confirmed
            // or not.
            dataStatus = DataStatus.NO_DATA;
            fileStatusLabel.ForeColor = Color.Black;
            fileTextLabel.Text = "";
            fileStatusLabel.Text = "";
            sampleCount = 0;
            gpsSampleCount = 0;
            gpsRecordCount = 0;
            sampleStartPos = 0;

            currentData.clear();
            timeGraph.clearAll();

        }

        private void helpAbout_Click(object sender, System.EventArgs e)
        {
            string mg = String.Format("Handheld Performer v{0}.{1:0}\r\nCopyright 2011. Example Instruments Co. All rights reserved.\r\n\r\n",
                majorVersion, minorVersion);
            mg += "U.S. Patent Pending.";
            msgBox.caption = String.Format("Handheld Performer v{0}.{1:0}", majorVersion, minorVersion);
            msgBox.helpURL = docBase + "About.htm";
            msgBox.message = mg;
            msgBox.b1Text = "OK"; msgBox.b2Text = "More Info";
            msgBox.Show();
        }

		/// <summary>
		/// Reader thread loop. While STOPPED or PREPARE it idles and keeps restarting its clock.
		/// Otherwise each pass reads the card, subtracts the zero levels, works out forward and
		/// lateral G, integrates speed and distance or takes them from GPS, stores the sample,
		/// checks the triggers or stop conditions, and busy-waits until the next 10 ms mark. Any
		/// exception ends the program through forceExit.
		/// </summary>
		public void readData()
		{
            long sampleTotal = 0;
			float[] tmp = new float [channelCount ];
            float speedStep;
            bool stopped; 
            bool braked = false;
            bool brakingPeak = false;
            bool beingBraked;
            bool brakingEnded = false;
            bool brakeModeStopped = false;
            // Worked out once per thread start, matching the choice prepareToStart makes for the
            // same run.
            bool isNoZeroing = Setting.isNoZeroing || currentMode == MODE.INCLINOMETER || currentMode == MODE.CALIBRATION;
            long brakingPoint = 0;
            try
            {
                while (readerThreadRunning)
                {
                    if (currentState == STATE.STOPPED || currentState == STATE.PREPARE)
                    {
                        Thread.Sleep(10);
                        // Resets the schedule so the first real sample is timed from the moment
                        // the wait ends.
                        sampleTotal = 0;
                        QueryPerformanceCounter(out startPerfTime);
                        continue;
                    }
                    QueryPerformanceCounter(out currentPerfTime);

                    currentData.time = (float)((currentPerfTime - startPerfTime) * perfPeriod);

                    tmp = cfCardSource1.readData();
                    
                    // Removes the at-rest level of each axis found by zeroing.
                    if (!isNoZeroing)
                    {
                        for (int j = 0; j < channelCount; j++)
                            tmp[j] -= bgLevel[j];
                    }

                    // Axis 0 is lateral G, scaled by rollFactor only in recording modes.
                    currentData.latG = tmp[0] * (currentMode != MODE.INCLINOMETER && currentMode != MODE.CALIBRATION ? rollFactor : 1.0F);
                    currentData.Gy = tmp[1];
                    if (currentMode == MODE.INCLINOMETER || currentMode == MODE.CALIBRATION)
                    {
                        currentData.G = tmp[2];
                    }
                    else
                    {
                        if (isNoZeroing)
                        {
                            currentData.G = tmp[2];
                        }
                        else
                        {
                            // The forward axis is axis 2 when axis 1 carried gravity at rest
                            // (above 0.7 g), otherwise axis 1.
                            float normalG = bgLevel[1] > 0.7 ? tmp[2] : tmp[1];
                            // With lateral G included, the magnitude keeps the forward sign:
                            // forward -0.3 and lateral 0.4 give -0.5 before zeroFactor.
                            if ((currentMode == MODE.BRAKE && !Setting.noYInBrakeMode) ||
                                (currentMode != MODE.BRAKE && Setting.useYInAllMode))
                            {
                                currentData.G = (float)(Math.Sign(normalG) * Math.Sqrt(normalG * normalG + tmp[0] * tmp[0])) * zeroFactor;
                            }
                            else
                                currentData.G = normalG * zeroFactor;
                        }
                        // pitchFactor is applied after zeroFactor, only in recording modes.
                        currentData.G *= pitchFactor;
                    }

                    // The first sample of a run starts from the stored speed and distance without
                    // integrating.
                    if (sampleCount != 0)
                    {
                        // G times 9.80665 m/s² times the 0.01 s period: 0.5 g adds about 0.049 m/s
                        // per sample.
                        speedStep = 0.0980665F * currentData.G;
                        // Once GPS is engaged, speed is the last GPS speed and distance the GPS
                        // distance from the origin, each plus the accelerometer deltas since that
                        // reading when useAccelInGPS is on. Before an origin exists, distance
                        // keeps integrating.
                        if (gpsSampling && sampleCountGPSStart >= 0 && sampleCount > sampleCountGPSStart)
                        {
                            speedDeltaSum += speedStep;
                            currentData.speed = lastDataFromGPS.speed +
                                (Setting.useAccelInGPS ? speedDeltaSum : 0);

                            distanceDeltaSum += samplingT*currentData.speed;
                            if (lastDataFromGPS.distance < 0)
                                currentData.distance += samplingT * currentData.speed;
                            else
                                currentData.distance = lastDataFromGPS.distance +
                                    (Setting.useAccelInGPS ? distanceDeltaSum : 0);
                        }
                        else
                        {
                            // Speed is floored at 0 so braking cannot drive it negative; distance
                            // adds speed times 0.01 s, e.g. 0.2 m at 20 m/s.
                            currentData.speed += speedStep;
                            if (currentData.speed < 0) currentData.speed = 0;
                            currentData.distance += samplingT * currentData.speed;
                        }
                    }

                    // now copy the data over
                    long bp = (sampleStartPos + sampleCount) % dataBufSize;
                    timeStamp[bp] = (float)((currentPerfTime - startPerfTime) * perfPeriod);
                    gGdata[bp] = currentData.G;
                    speedData[bp] = currentData.speed;
                    if (currentData.maxSpeed < currentData.speed)
                        currentData.maxSpeed = currentData.speed;
                    distanceData[bp] = currentData.distance;
                    // Raw zeroed axes for the optional output columns: gXdata is axis 2, gYdata
                    // axis 0 and gZdata axis 1.
                    gXdata[bp] = tmp[2];
                    gYdata[bp] = tmp[0];
                    gZdata[bp] = tmp[1];

                    if (currentState == STATE.READY)
                    {
                        // The latch sets once G exceeds 0.1 after the first two samples; the
                        // braking trigger counts only after that.
                        braked = braked || sampleCount > 2 && gGdata[bp] > 0.1;
                        beingBraked = braked  && gGdata[bp] < brakingTrigger;
                        // Triggers are ignored while a justStarted restart is still pending.
                        if( !ProgState.justStarted &&
                            ((currentMode == MODE.ACCE_AUTO_START && gGdata[bp] > acceTrigger) ||
                                (currentMode == MODE.BRAKE && beingBraked == true)))
                        {
                            sound.playBeep();
                            ProgState.justStarted = true;
                            ProgState.gpsJustStart = gpsThreadRunning;
                            currentState = STATE.SAMPLING;
                            // BeginInvoke queues the wait-box dismissal without waiting, so the
                            // reader cannot block on a UI thread that is itself waiting in
                            // readerThread.Join.
                            BeginInvoke(asyncActionFunc, AsyncActionEnum.DISMISS_WAITBOX);
                            braked = false;
                            beingBraked = false;
                        }
                    }
					else if (currentState == STATE.SAMPLING)
					{
                        // The first SAMPLING pass resets counters and the clock and stores
                        // nothing. Braking mode keeps the speed reached while waiting and zeroes
                        // only distance; other modes clear both.
                        if (ProgState.justStarted)
                        {
                            ProgState.justStarted = false;

                            if (currentMode == MODE.BRAKE)
                            {
                                currentData.distance = 0;
                            }
                            else
                            {
                                currentData.clear();
                            }
                            sampleCount = timeGraph.sampleCount = 0;
                            sampleCountGPSStart = timeGraph.sampleCountGPSStart = -1;
                            sampleTotal = 0;
                            QueryPerformanceCounter(out startPerfTime);
                            continue;
                        }
                        // A run stops on any active limit; with a 4000-sample time limit it stops
                        // when sampleCount reaches 3999.
                        stopped = (distanceLimit > 0 && currentData.distance > distanceLimit) ||
                            (timeLimitInSample > 0 && (sampleCount + 1) >= timeLimitInSample) ||
							(speedLimit > 0 ? currentData.speed > speedLimit : false);

						// Latches in braking mode once G drops below -0.2 g.
						brakingPeak = (currentMode == MODE.BRAKE) && (brakingPeak || gGdata[bp] < -0.2);
						if (!brakingEnded)
						{
							// detecting start of stop
							if (brakingPeak && sampleCount > 3)
							{
								if ((gGdata[bp] + gGdata[bp]) > -0.05)
								{
									// Marks the sample where braking ended; the run stops
									// brakeModeStopDelay samples later.
									brakingPoint = sampleCount;
									brakingEnded = true;
								}
							}
						} 

						brakeModeStopped = brakeModeStopped || (
							brakingEnded && (sampleCount > brakingPoint + brakeModeStopDelay));

						if (currentMode != MODE.INCLINOMETER && currentMode != MODE.CALIBRATION)
						{
							// The reason is distance first, then time; a speed limit or braking
							// stop shows no message.
							if (stopped || brakeModeStopped)
							{
								if (distanceLimit > 0 && currentData.distance > distanceLimit)
								{
									reasonForStopping = ReasonForStopping.DISTANCE_LIMIT_REACHED;
								}
								else if (timeLimitInSample > 0 && (sampleCount + 1) >= timeLimitInSample)
								{
									reasonForStopping = ReasonForStopping.TIME_LIMIT_REACHED;
								}
								else
								{
									reasonForStopping = ReasonForStopping.NONE;
								}
								// The reader ends the run itself and raises justStopped so
								// displayTimer_Tick finishes the stop on the UI thread; continue
								// skips the count increment.
								currentState = STATE.STOPPED;
								ProgState.justStopped = true;
								brakeModeStopped = false;
								brakingEnded = false;
								brakingPeak = false;
								continue;
							}
						}
                    }
                    // Inclinometer and calibration keep sampleCount at 0, so each sample
                    // overwrites the same slot.
                    if (currentMode != MODE.INCLINOMETER && currentMode != MODE.CALIBRATION)
                    {
                        sampleCount++;
                    }
                    // Counts every sample since the clock started, including READY ones, to
                    // schedule the next read.
                    sampleTotal++;
                    // Busy-waits until elapsed time reaches sampleTotal × 0.01 s; the schedule is
                    // anchored to the start, so a late sample does not push back later ones:
                    // sample 250 waits for 2.50 s.
                    while (true)
                    {
                        QueryPerformanceCounter(out currentPerfTime);
                        if ((currentPerfTime - startPerfTime) * perfPeriod >= sampleTotal * samplingT)
                            break;

                    }
                }
            }
            catch
            {
                forceExit("reader thread loop exception");
            }
		}

        private void HandheldPerformance_Deactivate(object sender, System.EventArgs e)
        {
            MessageBox.Show("deactivate", "ok");
        }

        private void HandheldPerformance_Activate(object sender, System.EventArgs e)
        {
            MessageBox.Show("activate", "ok");
        }

        /// <summary>
        /// Saves a screen capture named after the current file number.
        /// </summary>
        private void menuCaptureScreen_Click(object sender, EventArgs e)
        {
            Utility.captureScreen(String.Format("{0:000}", fileNameIndex));
        }

        private void menuOtherTools_Click(object sender, EventArgs e)
        {
            if (tools == null)
                tools = new Tools();
            // Modal, so the keyboard panel is disabled only after the tools window closes.
            tools.ShowDialog();
            inputPanel1.Enabled = false;
            
        }

        /// <summary>
        /// Runs on the UI thread through Invoke or BeginInvoke. SHOW_WAITBOX displays whatever
        /// waitBoxMessage holds when it runs; values with no case, such as GPS_COLOR, do nothing.
        /// </summary>
        private void asyncAction(AsyncActionEnum action)
        {
            switch (action)
            {
                case AsyncActionEnum.SHOW_WAITBOX:
                    waitBox.message = waitBoxMessage;
                    waitBox.Show();
                    Cursor.Current = Cursors.Default;
                    break;
                case AsyncActionEnum.DISMISS_WAITBOX:
                    waitBox.Hide();
                    break;
                case AsyncActionEnum.SHOW_MSGBOX:
                    msgBox.Show();
                    break;
                case AsyncActionEnum.DISMISS_MSGBOX:
                    msgBox.Hide();
                    break;
                case AsyncActionEnum.NORMAL_CURSOR:
                    Cursor.Current = Cursors.Default;
                    break;
                case AsyncActionEnum.WAIT_CURSOR:
                    Cursor.Current = Cursors.WaitCursor;
                    break;
                default: break;

            }
        }

        /// <summary>
        /// A graph tap copies both markers, turns average mode on when marker 1 is set, and
        /// refreshes the readout at marker 1.
        /// </summary>
        private void timeGraphCallBack(TG_CALLBACKTYPE type, object paras)
        {
            switch (type)
            {
                case TG_CALLBACKTYPE.MOUSE_DOWN:
                    marker1X = timeGraph.marker1;
                    marker2X = timeGraph.marker2;
                    isShowAverage = timeGraph.isMarker1Set;
                    updateValue(marker1X);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Switches the card to calibrated readings whenever caliShowData is verifying.
        /// </summary>
        private void caliShowDataCallBack(CSD_CALLBACKTYPE type, object paras)
        {
            cfCardSource1.applyCalibration = currentMode != MODE.CALIBRATION || caliShowData.isVerifyingMode;
        }

        /// <summary>
        /// Finds the curve of the label the context menu opened on, flips its visibility, recolours
        /// the label and shows or hides the matching graph channel.
        /// </summary>
        private void showHideMenu_Click(object sender, EventArgs e)
        {
            MenuItem selectedMI = (MenuItem)sender;
            ContextMenu parentCM = (ContextMenu)selectedMI.Parent;
            Label selectedLabel = (Label)parentCM.SourceControl;

            CURVE_TYPE curveType = CURVE_TYPE.NONE;
            foreach (CURVE_TYPE type in curveLabels.Keys)
                if (curveLabels[type].Equals(selectedLabel))
                {
                    curveType = type;
                    break;
                }
            displayList[curveType] ^= true;
            selectedLabel.ForeColor = (displayList[curveType] == true ? curveColors[curveType] : Color.Black);
            timeGraph.graphOnOff(displayCurveList.IndexOf(curveType), displayList[curveType]);
        }

        /// <summary>
        /// Labels the single menu item "Hide" or "Show" from the current state of the label's
        /// curve.
        /// </summary>
        private void showHideMenu_Popup(object sender, EventArgs e)
        {
            ContextMenu cm = (ContextMenu)sender;
            Label selectedLabel = (Label)cm.SourceControl;
            CURVE_TYPE curveType = CURVE_TYPE.NONE;
            foreach (CURVE_TYPE type in curveLabels.Keys)
                if (curveLabels[type].Equals(selectedLabel))
                {
                    curveType = type;
                    break;
                }
            if (curveType != CURVE_TYPE.NONE)
                cm.MenuItems[0].Text = displayList[curveType] ? "Hide" : "Show";
        }

        /// <summary>
        /// Close goes through OnClosing, with all its prompts and thread shutdown.
        /// </summary>
        private void fileExitMenu_Click(object sender, EventArgs e)
        {
            Close();
        }        

        private void timeTextLabel_ParentChanged(object sender, EventArgs e)
        {

        }

}
}
