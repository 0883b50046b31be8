/*
 * Hosts five test tools on tabs of one form. A 100 ms timer runs only while the form is visible.
 * Each tick sends the generated sample to the gauge and, while connected is true, to the
 * transmitter as one tab-separated line. The GPS tab opens a serial port through the receiver and
 * learns the outcome from an END_OPEN callback on another thread. The Cali tab loads coefficients
 * from the card each time the form is shown and writes them back per channel, while gains and
 * input modes reach the card only when the form closes.
 */
namespace allatro {
    using System;
    using System.Drawing;
    using System.IO.Ports;
    using System.Windows.Forms;
    using allatro.component;

    /// <summary>
    /// Tool > Other Tools: the component library's controls, one tab each, joined to the card,
    /// the GPS port and the network. The main window keeps one instance and shows it again.
    /// </summary>
    public class Tools : System.Windows.Forms.Form {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.TabControl toolTabs;
        private System.Windows.Forms.TabPage signalTab;
        private System.Windows.Forms.TabPage gainTab;
        private System.Windows.Forms.TabPage gpsTab;
        private System.Windows.Forms.TabPage caliTab;
        private System.Windows.Forms.TabPage sendTab;
        private allatro.component.SignalGenerator signalGenerator1;
        private allatro.component.RoundGauge roundGauge1;
        private allatro.component.GainControl gainControl1;
        private allatro.component.SerialConfig serialConfig1;
        private System.Windows.Forms.Button gpsBT;
        private System.Windows.Forms.Label gpsLabel;
        private allatro.component.LinearCalibration linearCalibration1;
        private System.Windows.Forms.Button caliSaveBT;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox ipTB;
        private System.Windows.Forms.TextBox portTB;
        private System.Windows.Forms.Button connectBT;
        private System.Windows.Forms.Label sendLabel;
        private System.Windows.Forms.Timer timer1;
        private allatro.component.CFCardSource cfCardSource1;
        private allatro.component.GpsReceiver gpsReceiver1;
        private allatro.component.Transmitter transmitter1;
        private bool connected;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing ) {
            // components owns the card source, GPS receiver and transmitter, which were
            // constructed with it, so they are disposed along with the form.
            if( disposing ) {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.toolTabs = new System.Windows.Forms.TabControl();
            this.signalTab = new System.Windows.Forms.TabPage();
            this.signalGenerator1 = new allatro.component.SignalGenerator();
            this.roundGauge1 = new allatro.component.RoundGauge();
            this.gainTab = new System.Windows.Forms.TabPage();
            this.gainControl1 = new allatro.component.GainControl();
            this.gpsTab = new System.Windows.Forms.TabPage();
            this.serialConfig1 = new allatro.component.SerialConfig();
            this.gpsBT = new System.Windows.Forms.Button();
            this.gpsLabel = new System.Windows.Forms.Label();
            this.caliTab = new System.Windows.Forms.TabPage();
            this.linearCalibration1 = new allatro.component.LinearCalibration();
            this.caliSaveBT = new System.Windows.Forms.Button();
            this.sendTab = new System.Windows.Forms.TabPage();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.ipTB = new System.Windows.Forms.TextBox();
            this.portTB = new System.Windows.Forms.TextBox();
            this.connectBT = new System.Windows.Forms.Button();
            this.sendLabel = new System.Windows.Forms.Label();
            this.timer1 = new System.Windows.Forms.Timer();
            this.cfCardSource1 = new allatro.component.CFCardSource(this.components);
            this.gpsReceiver1 = new allatro.component.GpsReceiver(this.components);
            this.transmitter1 = new allatro.component.Transmitter(this.components);
            this.toolTabs.SuspendLayout();
            this.signalTab.SuspendLayout();
            this.gainTab.SuspendLayout();
            this.gpsTab.SuspendLayout();
            this.caliTab.SuspendLayout();
            this.sendTab.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolTabs
            // 
            this.toolTabs.Controls.Add(this.signalTab);
            this.toolTabs.Controls.Add(this.gainTab);
            this.toolTabs.Controls.Add(this.gpsTab);
            this.toolTabs.Controls.Add(this.caliTab);
            this.toolTabs.Controls.Add(this.sendTab);
            this.toolTabs.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular);
            this.toolTabs.Location = new System.Drawing.Point(0, 0);
            this.toolTabs.Name = "toolTabs";
            this.toolTabs.SelectedIndex = 0;
            this.toolTabs.Size = new System.Drawing.Size(240, 387);
            this.toolTabs.TabIndex = 0;
            // 
            // signalTab
            // 
            this.signalTab.Controls.Add(this.signalGenerator1);
            this.signalTab.Controls.Add(this.roundGauge1);
            this.signalTab.Location = new System.Drawing.Point(0, 0);
            this.signalTab.Name = "signalTab";
            this.signalTab.Size = new System.Drawing.Size(240, 364);
            this.signalTab.Text = "Signal";
            // 
            // signalGenerator1
            // 
            this.signalGenerator1.Location = new System.Drawing.Point(0, 0);
            this.signalGenerator1.Name = "signalGenerator1";
            this.signalGenerator1.Size = new System.Drawing.Size(234, 240);
            this.signalGenerator1.TabIndex = 0;
            // 
            // roundGauge1
            // 
            this.roundGauge1.Location = new System.Drawing.Point(59, 244);
            this.roundGauge1.Name = "roundGauge1";
            this.roundGauge1.Size = new System.Drawing.Size(116, 116);
            this.roundGauge1.TabIndex = 1;
            // 
            // gainTab
            // 
            this.gainTab.Controls.Add(this.gainControl1);
            this.gainTab.Location = new System.Drawing.Point(0, 0);
            this.gainTab.Name = "gainTab";
            this.gainTab.Size = new System.Drawing.Size(240, 364);
            this.gainTab.Text = "Gain";
            // 
            // gainControl1
            // 
            this.gainControl1.Location = new System.Drawing.Point(0, 0);
            this.gainControl1.Name = "gainControl1";
            this.gainControl1.Size = new System.Drawing.Size(240, 240);
            this.gainControl1.TabIndex = 0;
            // 
            // gpsTab
            // 
            this.gpsTab.Controls.Add(this.serialConfig1);
            this.gpsTab.Controls.Add(this.gpsBT);
            this.gpsTab.Controls.Add(this.gpsLabel);
            this.gpsTab.Location = new System.Drawing.Point(0, 0);
            this.gpsTab.Name = "gpsTab";
            this.gpsTab.Size = new System.Drawing.Size(240, 364);
            this.gpsTab.Text = "GPS";
            // 
            // serialConfig1
            // 
            this.serialConfig1.Location = new System.Drawing.Point(0, 0);
            this.serialConfig1.Name = "serialConfig1";
            this.serialConfig1.Size = new System.Drawing.Size(234, 240);
            this.serialConfig1.TabIndex = 0;
            // 
            // gpsBT
            // 
            this.gpsBT.Location = new System.Drawing.Point(14, 244);
            this.gpsBT.Name = "gpsBT";
            this.gpsBT.Size = new System.Drawing.Size(106, 20);
            this.gpsBT.TabIndex = 1;
            this.gpsBT.Text = "Open GPS";
            this.gpsBT.Click += new System.EventHandler(this.gpsBT_Click);
            // 
            // gpsLabel
            // 
            this.gpsLabel.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.gpsLabel.Location = new System.Drawing.Point(14, 268);
            this.gpsLabel.Name = "gpsLabel";
            this.gpsLabel.Size = new System.Drawing.Size(206, 48);
            // 
            // caliTab
            // 
            this.caliTab.Controls.Add(this.linearCalibration1);
            this.caliTab.Controls.Add(this.caliSaveBT);
            this.caliTab.Location = new System.Drawing.Point(0, 0);
            this.caliTab.Name = "caliTab";
            this.caliTab.Size = new System.Drawing.Size(240, 364);
            this.caliTab.Text = "Cali";
            // 
            // linearCalibration1
            // 
            this.linearCalibration1.Location = new System.Drawing.Point(0, 0);
            this.linearCalibration1.Name = "linearCalibration1";
            this.linearCalibration1.Size = new System.Drawing.Size(238, 240);
            this.linearCalibration1.TabIndex = 0;
            // 
            // caliSaveBT
            // 
            this.caliSaveBT.Location = new System.Drawing.Point(5, 244);
            this.caliSaveBT.Name = "caliSaveBT";
            this.caliSaveBT.Size = new System.Drawing.Size(185, 20);
            this.caliSaveBT.TabIndex = 1;
            this.caliSaveBT.Text = "Save Coefficients to Card";
            this.caliSaveBT.Click += new System.EventHandler(this.caliSaveBT_Click);
            // 
            // sendTab
            // 
            this.sendTab.Controls.Add(this.label1);
            this.sendTab.Controls.Add(this.label2);
            this.sendTab.Controls.Add(this.ipTB);
            this.sendTab.Controls.Add(this.portTB);
            this.sendTab.Controls.Add(this.connectBT);
            this.sendTab.Controls.Add(this.sendLabel);
            this.sendTab.Location = new System.Drawing.Point(0, 0);
            this.sendTab.Name = "sendTab";
            this.sendTab.Size = new System.Drawing.Size(240, 364);
            this.sendTab.Text = "Transmit";
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(5, 12);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(60, 20);
            this.label1.Text = "Address:";
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(5, 40);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(60, 20);
            this.label2.Text = "Port:";
            // 
            // ipTB
            // 
            this.ipTB.Location = new System.Drawing.Point(70, 10);
            this.ipTB.Name = "ipTB";
            this.ipTB.Size = new System.Drawing.Size(120, 21);
            this.ipTB.TabIndex = 0;
            // 
            // portTB
            // 
            this.portTB.Location = new System.Drawing.Point(70, 38);
            this.portTB.Name = "portTB";
            this.portTB.Size = new System.Drawing.Size(60, 21);
            this.portTB.TabIndex = 1;
            // 
            // connectBT
            // 
            this.connectBT.Location = new System.Drawing.Point(70, 68);
            this.connectBT.Name = "connectBT";
            this.connectBT.Size = new System.Drawing.Size(80, 20);
            this.connectBT.TabIndex = 2;
            this.connectBT.Text = "Connect";
            this.connectBT.Click += new System.EventHandler(this.connectBT_Click);
            // 
            // sendLabel
            // 
            this.sendLabel.Location = new System.Drawing.Point(5, 98);
            this.sendLabel.Name = "sendLabel";
            this.sendLabel.Size = new System.Drawing.Size(230, 60);
            this.sendLabel.Text = "Each generated sample is sent as one line while connected.";
            // 
            // timer1
            // 
            this.timer1.Interval = 100;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // Tools
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(240, 387);
            this.Controls.Add(this.toolTabs);
            this.Menu = this.mainMenu1;
            this.MinimizeBox = false;
            this.Name = "Tools";
            this.Text = "Tools";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.Tools_Closing);
            this.VisibleChanged += new System.EventHandler(this.Tools_VisibleChanged);
            this.toolTabs.ResumeLayout(false);
            this.signalTab.ResumeLayout(false);
            this.gainTab.ResumeLayout(false);
            this.gpsTab.ResumeLayout(false);
            this.caliTab.ResumeLayout(false);
            this.sendTab.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion

        public Tools() {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            // The gauge rebuilds its scale only when the unit is set, so the unit goes last.
            roundGauge1.Z_HD_MinValue = -1;
            roundGauge1.Z_HD_MaxValue = 1;
            roundGauge1.Z_HD_WarningValue = 0.5f;
            roundGauge1.Z_HD_CriticalValue = 0.8f;
            roundGauge1.Z_HD_Unit = "V";
            // Draws the gauge once at zero before the first timer tick.
            roundGauge1.redraw(0);

            // The card was opened by the main window; the channel counts must be set before init.
            gainControl1.channelCount = cfCardSource1.card.channelCount;
            gainControl1.init();

            serialConfig1.portType = "GPS";
            serialConfig1.init();

            gpsReceiver1.callBackFunc = new GpsReceiverCallBack(gpsCallBack);
            gpsReceiver1.init();

            linearCalibration1.channelCount = cfCardSource1.card.channelCount;
            linearCalibration1.init();

            // The Transmit tab starts from the transmitter's current address and port;
            // connectBT_Click copies them back on each connect.
            ipTB.Text = transmitter1.ip;
            portTB.Text = transmitter1.port.ToString();
        }

        /// <summary>
        /// The generator runs while the dialog is shown. Each showing starts the Cali tab from the
        /// coefficients the card holds, channel i from memory slot i as caliSaveBT_Click saves them;
        /// without a card there are none, and the tab keeps its own.
        /// </summary>
        private void Tools_VisibleChanged(object sender, EventArgs e) {
            // The timer, and with it sampling and sending, stops whenever the form is hidden.
            timer1.Enabled = this.Visible;
            if (!this.Visible || CFCardSource.coeff == null)
                return;
            // Column 0 of the card table becomes slot 0 of each channel's entry and column 1
            // becomes slot 1, matching what aTB and bTB show.
            for (int i = 0; i < linearCalibration1.coeff.Count; i++) {
                linearCalibration1.coeff[i][0] = CFCardSource.coeff[i, 0];
                linearCalibration1.coeff[i][1] = CFCardSource.coeff[i, 1];
            }
            // The text boxes are written directly, found by control name, with the values of the
            // channel selected in channelCB.
            int shown = ((ComboBox)linearCalibration1.Controls["channelCB"]).SelectedIndex;
            linearCalibration1.Controls["aTB"].Text = String.Format("{0}", CFCardSource.coeff[shown, 0]);
            linearCalibration1.Controls["bTB"].Text = String.Format("{0}", CFCardSource.coeff[shown, 1]);
        }

        private void timer1_Tick(object sender, EventArgs e) {
            // The generator is passed the tick interval, 100 ms, and returns an array whose first
            // value drives the gauge.
            float[] sample = signalGenerator1.readData(timer1.Interval);
            roundGauge1.redraw(sample[0]);
            if (connected) {
                // Values are joined with tabs at three decimals, so 0.5 and -1.25 become 0.500, a
                // tab, then -1.250.
                string line = string.Format("{0:0.000}", sample[0]);
                for (int i = 1; i < sample.Length; i++)
                    line += string.Format("\t{0:0.000}", sample[i]);
                try {
                    transmitter1.addData(line);
                } catch {
                    // Any failure to send disconnects through the Connect handler, which sets
                    // connected to false and stops further sends. Its status text is then
                    // replaced.
                    connectBT_Click(null, null);
                    sendLabel.Text = "Connection lost.";
                }
            }
        }

        /// <summary>
        /// Applies the chosen gains and input modes to the card. The GPS is closed: its readings
        /// come to this dialog, whose window goes when it closes.
        /// </summary>
        private void Tools_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            // gpsBT_Click toggles, so with the port open it stops and closes the receiver.
            if (gpsReceiver1.isPortOpen)
                gpsBT_Click(null, null);
            // Card channels count from 1: gain entry 0 goes to channel 1, entry 1 to channel 2.
            for (int i = 0; i < gainControl1.gainIndexes.Length; i++)
                CFCardSource.setGain((byte)(i + 1), (byte)gainControl1.gainIndexes[i]);
            cfCardSource1.singleEndded = gainControl1.isSingleEnded;
            cfCardSource1.uniPolar = gainControl1.isUniPolar;
        }

        private void gpsBT_Click(object sender, EventArgs e) {
            if (gpsReceiver1.isPortOpen) {
                gpsReceiver1.stop();
                gpsReceiver1.close();
                gpsBT.Text = "Open GPS";
                gpsLabel.Text = "GPS closed.";
                return;
            }
            // Called before the port settings are read from serialConfig1.
            serialConfig1.closing();
            SerialPort port = new SerialPort(serialConfig1.portName, serialConfig1.baudRate,
                serialConfig1.parity, serialConfig1.dataBit, serialConfig1.stopBit);
            // The first line must arrive within 5 s for the port to count as open.
            port.ReadTimeout = 5000;
            gpsReceiver1.port = port;
            // Stays disabled until gpsUpdate handles END_OPEN, so no second open can start while
            // one is pending.
            gpsBT.Enabled = false;
            gpsLabel.Text = "Opening " + serialConfig1.portName + "...";
            // The outcome is not known here; gpsUpdate starts reading or reports the failure when
            // END_OPEN arrives.
            gpsReceiver1.open();
        }

        /// <summary>
        /// Called on the receiver's threads; the display is updated on the UI thread while the
        /// dialog has its window.
        /// </summary>
        private void gpsCallBack(GR_CALLBACKTYPE type, object paras) {
            // Other callback types are dropped. Invoke needs the window handle and blocks the
            // receiver's thread until gpsUpdate has run.
            if ((type == GR_CALLBACKTYPE.END_OPEN || type == GR_CALLBACKTYPE.DATA_UPDATE) && IsHandleCreated)
                Invoke(new GpsReceiverCallBack(gpsUpdate), new object[] { type, paras });
        }

        private void gpsUpdate(GR_CALLBACKTYPE type, object paras) {
            if (type == GR_CALLBACKTYPE.END_OPEN) {
                gpsBT.Enabled = true;
                // Reading starts only when the open succeeded; otherwise the button stays on Open
                // GPS.
                if (gpsReceiver1.isPortOpen) {
                    gpsReceiver1.start();
                    gpsBT.Text = "Close GPS";
                    gpsLabel.Text = "Waiting for $GPRMC...";
                } else {
                    gpsLabel.Text = "Failed to open GPS port " + serialConfig1.portName + ".";
                }
                return;
            }
            // Any other type reaching here is DATA_UPDATE, given the filter in gpsCallBack.
            allatro.component.GpsReading r = gpsReceiver1.data;
            gpsLabel.Text = string.Format("Latitude: {0:0.00000}\r\nLongitude: {1:0.00000}\r\nSpeed: {2:0.00} m/s",
                r.latitude, r.longitude, r.speed);
        }

        private void caliSaveBT_Click(object sender, EventArgs e) {
            bool okay = true;
            linearCalibration1.closing();
            for (int i = 0; i < linearCalibration1.coeff.Count; i++)
                okay = CFCardSource.saveCaliCoeff(i, linearCalibration1.coeff[i][0], linearCalibration1.coeff[i][1]) && okay;
            // The card source reloads its coefficients whether or not every save succeeded.
            cfCardSource1.reloadCaliCoeff();
            if (okay)
                MessageBox.Show("Coefficients have been saved to the card's memory.", "OK");
            else
                MessageBox.Show("One or more of the operations was not completed. Data may not have been saved.", "Error");
        }

        private void connectBT_Click(object sender, EventArgs e) {
            // Also reached from timer1_Tick with null arguments when a send fails.
            if (connected) {
                transmitter1.disconnect();
                connected = false;
                connectBT.Text = "Connect";
                sendLabel.Text = "Disconnected.";
                return;
            }
            transmitter1.ip = ipTB.Text;
            transmitter1.port = int.Parse(portTB.Text);
            // connected follows the result of connect, so a failed attempt leaves the form
            // disconnected and the button on Connect.
            connected = transmitter1.connect();
            connectBT.Text = connected ? "Disconnect" : "Connect";
            sendLabel.Text = connected ? "Sending to " + ipTB.Text + ":" + portTB.Text + "."
                : "Cannot connect to " + ipTB.Text + ":" + portTB.Text + ".";
        }
    }
}
