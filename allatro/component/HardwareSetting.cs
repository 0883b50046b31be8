/*
 * Two settings panels for a handheld device. SerialConfig lists fixed serial options in combo
 * boxes and selects defaults in init. getAllSettings turns the selected indices into static
 * values, which the read-only properties return. LinearCalibration keeps sample (X, Y) pairs and
 * coefficients A and B for each channel. Its channel combo box handler saves the typed A and B,
 * then redraws the panel for the newly selected channel. Compute fits A and B by least squares.
 * Both classes keep their settings in static fields, so every instance shares them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO.Ports;
using System.Windows.Forms;

namespace allatro.component {
    // Serial Port
    public class SerialConfig : UserControl {
        /// <summary>
        /// The index selected in each combo box is used directly as an index into its table,
        /// because init adds the items in table order; reordering a table changes which value an
        /// index means.
        /// </summary>
        static int[] baudRateSet = { 2400, 4800, 9600, 19200, 38400, 115200 };
        static Parity[] paritySet = { Parity.None,  Parity.Even, Parity.Mark, Parity.Odd, Parity.Space };
        static StopBits[] stopBitSet = { StopBits.None, StopBits.One, StopBits.OnePointFive, StopBits.Two };
        static int[] dataBitSet = { 7, 8, 9 };

        //default values
        static int _port = 7;
        static int _baud = 9600;
        static int _dataBit = 8;
        static StopBits _stopBit = StopBits.One;
        static Parity _parity = Parity.None;

        /// <summary>
        /// Static and only read by init and the messages, so the portType setter must run before
        /// init for the title to show it.
        /// </summary>
        static string _portType="Serial";

        private IContainer components = null;
        private Label titleLabel;
        private ComboBox portCB;
        private ComboBox baudCB;
        private ComboBox parityCB;
        private ComboBox dataBitCB;
        private ComboBox stopBitCB;
        private Label label2;
        private Label label3;
        private Label label4;
        private Label label5;
        private Label label6;
        private Button resetBT;
        private Button testBT;

        public SerialConfig() {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.titleLabel = new Label();
            this.portCB = new ComboBox();
            this.baudCB = new ComboBox();
            this.parityCB = new ComboBox();
            this.dataBitCB = new ComboBox();
            this.stopBitCB = new ComboBox();
            this.label2 = new Label();
            this.label3 = new Label();
            this.label4 = new Label();
            this.label5 = new Label();
            this.label6 = new Label();
            this.resetBT = new Button();
            this.testBT = new Button();
            this.SuspendLayout();
            // 
            // titleLabel
            // 
            this.titleLabel.Font = new Font("Tahoma", 9F, FontStyle.Bold);
            this.titleLabel.Location = new Point(0, 4);
            this.titleLabel.Name = "titleLabel";
            this.titleLabel.Size = new Size(234, 18);
            this.titleLabel.Text = "Serial Port Configuration";
            this.titleLabel.TextAlign = ContentAlignment.TopCenter;
            // 
            // portCB
            // 
            this.portCB.Location = new Point(104, 33);
            this.portCB.Name = "portCB";
            this.portCB.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.portCB.Size = new Size(100, 22);
            this.portCB.TabIndex = 1;
            // 
            // baudCB
            // 
            this.baudCB.Location = new Point(104, 61);
            this.baudCB.Name = "baudCB";
            this.baudCB.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.baudCB.Size = new Size(100, 22);
            this.baudCB.TabIndex = 2;
            // 
            // parityCB
            // 
            this.parityCB.Location = new Point(104, 89);
            this.parityCB.Name = "parityCB";
            this.parityCB.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.parityCB.Size = new Size(100, 22);
            this.parityCB.TabIndex = 3;
            // 
            // dataBitCB
            // 
            this.dataBitCB.Location = new Point(104, 117);
            this.dataBitCB.Name = "dataBitCB";
            this.dataBitCB.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.dataBitCB.Size = new Size(100, 22);
            this.dataBitCB.TabIndex = 4;
            // 
            // stopBitCB
            // 
            this.stopBitCB.Location = new Point(104, 145);
            this.stopBitCB.Name = "stopBitCB";
            this.stopBitCB.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.stopBitCB.Size = new Size(100, 22);
            this.stopBitCB.TabIndex = 5;
            // 
            // label2
            // 
            this.label2.Location = new Point(14, 33);
            this.label2.Name = "label2";
            this.label2.Size = new Size(84, 20);
            this.label2.Text = "Port:";
            // 
            // label3
            // 
            this.label3.Location = new Point(14, 61);
            this.label3.Name = "label3";
            this.label3.Size = new Size(84, 20);
            this.label3.Text = "Baud Rate:";
            // 
            // label4
            // 
            this.label4.Location = new Point(14, 89);
            this.label4.Name = "label4";
            this.label4.Size = new Size(76, 20);
            this.label4.Text = "Parity:";
            // 
            // label5
            // 
            this.label5.Location = new Point(14, 118);
            this.label5.Name = "label5";
            this.label5.Size = new Size(82, 20);
            this.label5.Text = "Data Bits:";
            // 
            // label6
            // 
            this.label6.Location = new Point(14, 146);
            this.label6.Name = "label6";
            this.label6.Size = new Size(84, 20);
            this.label6.Text = "Stop Bits:";
            // 
            // resetBT
            // 
            this.resetBT.Location = new Point(14, 182);
            this.resetBT.Name = "resetBT";
            this.resetBT.Size = new Size(155, 20);
            this.resetBT.TabIndex = 11;
            this.resetBT.Text = "Reset to Default Values";
            this.resetBT.Click += new EventHandler(this.resetBT_Click);
            // 
            // testBT
            // 
            this.testBT.Location = new Point(14, 208);
            this.testBT.Name = "testBT";
            this.testBT.Size = new Size(106, 20);
            this.testBT.TabIndex = 12;
            this.testBT.Text = "Test Port";
            this.testBT.Click += new EventHandler(this.testBT_Click);
            // 
            // SerialConfig
            // 
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.BackColor = SystemColors.AppWorkspace;
            this.Controls.Add(this.testBT);
            this.Controls.Add(this.resetBT);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.stopBitCB);
            this.Controls.Add(this.dataBitCB);
            this.Controls.Add(this.parityCB);
            this.Controls.Add(this.baudCB);
            this.Controls.Add(this.portCB);
            this.Controls.Add(this.titleLabel);
            this.Name = "SerialConfig";
            this.Size = new Size(234, 240);
            this.ResumeLayout(false);
        }

        public void init() {
            titleLabel.Text = _portType+" Port Configuration";
            // Lists COM0 to COM9, so the selected index equals the COM number, which lets
            // getAllSettings store the index itself as _port.
            for (int i = 0; i < 10; i++) 
                portCB.Items.Add("COM" + i);

            foreach (Parity p in paritySet) 
                parityCB.Items.Add(p);
            foreach (int b in baudRateSet)
                baudCB.Items.Add(b);
            foreach (StopBits b in stopBitSet) 
                stopBitCB.Items.Add(b);
            foreach (int b in dataBitSet)
                dataBitCB.Items.Add(b);

            // This applies the default selections. init must run once before getAllSettings, since
            // an empty combo box leaves SelectedIndex at -1.
            resetBT_Click(null, null);
        }

        private void resetBT_Click(object sender, EventArgs e) {
            // These indices select COM7, None, 9600, StopBits.One and 8 data bits from the tables,
            // matching the static defaults; they must change together with the tables.
            portCB.SelectedIndex = 7;
            parityCB.SelectedIndex = 0;
            baudCB.SelectedIndex = 2;
            stopBitCB.SelectedIndex = 1;
            dataBitCB.SelectedIndex = 1;
        }
        /// <summary>
        /// Commits the selections through getAllSettings, then opens and closes a new SerialPort
        /// with them. Every exit re-enables the button and restores the cursor.
        /// </summary>
        private void testBT_Click(object sender, EventArgs e) {
            Cursor.Current = Cursors.WaitCursor;
            getAllSettings();
            testBT.Enabled = false;
            SerialPort s = new SerialPort();
            // The port refuses some offered values (no stop bits, 9 data bits) as they are set,
            // so setting them counts as part of opening.
            try {
                s.PortName = portName;
                s.DataBits = dataBit;
                s.StopBits = stopBit;
                s.BaudRate = baudRate;
                s.Parity = parity;
                s.ReadTimeout = 5000; //give the hardware 5 sec to respond.
                s.Open();
            } catch {
                MessageBox.Show(String.Format("{0} port test failed: cannot open port. Please check parameters.", _portType), String.Format("{0} Port Test Failed.",_portType));
                testBT.Enabled = true;
                Cursor.Current = Cursors.Default;
                return;
            }
            if (s.IsOpen) {
                try {
                    s.Close();
                } catch {
                    MessageBox.Show(_portType+" Port Close Failed: cannot close port. Make sure the device has been setup correctly.", _portType+"Port Test Failed");
                    testBT.Enabled = true;
                    Cursor.Current = Cursors.Default;
                    return;
                }
            }
            testBT.Enabled = true;
            Cursor.Current = Cursors.Default;
            MessageBox.Show(_portType + " Port Test Succeeded!", _portType+" Tested OK");
        }

        /// <summary>
        /// An index of -1 from an unfilled box would throw here.
        /// </summary>
        private void getAllSettings() {
            _port = portCB.SelectedIndex;
            _baud = baudRateSet[baudCB.SelectedIndex];
            _parity = paritySet[parityCB.SelectedIndex];
            _dataBit = dataBitSet[dataBitCB.SelectedIndex];
            _stopBit = stopBitSet[stopBitCB.SelectedIndex];            
        }

        /// <summary>
        /// Called by the host to commit the selections; until then the properties return the
        /// defaults or the last committed values.
        /// </summary>
        public void closing() {
            getAllSettings();
        }
        
        // getters and setters
        public string portName 
        {
            // For example a selected index of 3 gives "COM3".
            get { return "COM"+_port; }
        }
        public int baudRate{ get { return _baud; } }
        public int dataBit{ get { return _dataBit; } }
        public Parity parity{ get {return _parity; } }
        public StopBits stopBit{ get {return _stopBit;} }
        public string portType { set { _portType = value; } }
    }


    // user input for converting from one unit to another
    public class LinearCalibration : UserControl {
        /// <summary>
        /// One float[2] per channel: [0] is A, [1] is B, starting at 1 and 0 so Y equals X. The
        /// coeff getter returns this same list, so later edits show through it.
        /// </summary>
        List<float[]> _coeff;//[][2];
        /// <summary>
        /// Per channel, a list of {x, y} samples in the order they were added; dataLB shows them in
        /// the same order.
        /// </summary>
        List<float[]>[] data;
        /// <summary>
        /// Static and shared; the channelCount setter must run before init, since init sizes data
        /// and _coeff from it.
        /// </summary>
        static int _channelCount = 2;//how many channels (or physical variable) we need to calibrate
        /// <summary>
        /// The channel whose A and B are shown in the text boxes. It is static, so it keeps its
        /// value across instances and must stay below _channelCount.
        /// </summary>
        static int currentChannel = 0;

        private IContainer components = null;
        private LinkLabel linkLabel1;
        private Label label1;
        private Label label2;
        private Label label3;
        private ComboBox channelCB;
        private Label label4;
        private TextBox aTB;
        private TextBox bTB;
        private Panel panel1;
        private Label label5;
        private TextBox yTB;
        private TextBox xTB;
        private Button addBT;
        private Label label7;
        private Label label6;
        private Button compBT;
        private Button delBT;
        private ListBox dataLB;
        private Label label8;
        private Microsoft.WindowsCE.Forms.InputPanel inputPanel1;

        /// <summary>
        /// One key filter and one focus handler are shared by all four numeric fields.
        /// </summary>
        public LinearCalibration() {
            InitializeComponent();
            KeyPressEventHandler kp = new KeyPressEventHandler(numericTB_OnKeyPress);
            EventHandler gf = new EventHandler(input_GotFocus);
            aTB.KeyPress += kp;
            bTB.KeyPress += kp;
            xTB.KeyPress += kp;
            yTB.KeyPress += kp;
            aTB.GotFocus += gf;
            bTB.GotFocus += gf;
            xTB.GotFocus += gf;
            yTB.GotFocus += gf;
        }

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.linkLabel1 = new LinkLabel();
            this.label1 = new Label();
            this.label2 = new Label();
            this.label3 = new Label();
            this.channelCB = new ComboBox();
            this.label4 = new Label();
            this.aTB = new TextBox();
            this.bTB = new TextBox();
            this.panel1 = new Panel();
            this.label8 = new Label();
            this.yTB = new TextBox();
            this.xTB = new TextBox();
            this.addBT = new Button();
            this.label7 = new Label();
            this.label6 = new Label();
            this.compBT = new Button();
            this.delBT = new Button();
            this.dataLB = new ListBox();
            this.label5 = new Label();
            this.inputPanel1 = new Microsoft.WindowsCE.Forms.InputPanel();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // linkLabel1
            // 
            this.linkLabel1.Font = new Font("Tahoma", 8F, FontStyle.Bold | FontStyle.Underline);
            this.linkLabel1.Location = new Point(0, 0);
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.Size = new Size(235, 16);
            this.linkLabel1.TabIndex = 0;
            this.linkLabel1.Text = "Calibration/Transformation Settings";
            this.linkLabel1.TextAlign = ContentAlignment.TopCenter;
            // 
            // label1
            // 
            this.label1.Location = new Point(3, 25);
            this.label1.Name = "label1";
            this.label1.Size = new Size(216, 20);
            this.label1.Text = "Linear Calibration: Y = A*X + B";
            // 
            // label2
            // 
            this.label2.Location = new Point(3, 45);
            this.label2.Name = "label2";
            this.label2.Size = new Size(100, 17);
            this.label2.Text = "Select a Channel:";
            // 
            // label3
            // 
            this.label3.Location = new Point(3, 74);
            this.label3.Name = "label3";
            this.label3.Size = new Size(23, 20);
            this.label3.Text = "A=";
            // 
            // channelCB
            // 
            this.channelCB.Location = new Point(109, 44);
            this.channelCB.Name = "channelCB";
            this.channelCB.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.channelCB.Size = new Size(67, 22);
            this.channelCB.TabIndex = 4;
            this.channelCB.SelectedIndexChanged += new EventHandler(this.channelCB_SelectedIndexChanged);
            // 
            // label4
            // 
            this.label4.Location = new Point(90, 73);
            this.label4.Name = "label4";
            this.label4.Size = new Size(23, 20);
            this.label4.Text = "B=";
            // 
            // aTB
            // 
            this.aTB.Location = new Point(22, 72);
            this.aTB.Name = "aTB";
            this.aTB.Size = new Size(50, 21);
            this.aTB.TabIndex = 6;
            this.aTB.Text = "1.00";
            // 
            // bTB
            // 
            this.bTB.Location = new Point(109, 72);
            this.bTB.Name = "bTB";
            this.bTB.Size = new Size(50, 21);
            this.bTB.TabIndex = 7;
            this.bTB.Text = "0.00";
            // 
            // panel1
            // 
            this.panel1.BackColor = SystemColors.Info;
            this.panel1.Controls.Add(this.label8);
            this.panel1.Controls.Add(this.yTB);
            this.panel1.Controls.Add(this.xTB);
            this.panel1.Controls.Add(this.addBT);
            this.panel1.Controls.Add(this.label7);
            this.panel1.Controls.Add(this.label6);
            this.panel1.Controls.Add(this.compBT);
            this.panel1.Controls.Add(this.delBT);
            this.panel1.Controls.Add(this.dataLB);
            this.panel1.Controls.Add(this.label5);
            this.panel1.Location = new Point(0, 99);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(238, 141);
            // 
            // label8
            // 
            this.label8.Location = new Point(25, 50);
            this.label8.Name = "label8";
            this.label8.Size = new Size(100, 16);
            this.label8.Text = "Sample Data";
            this.label8.TextAlign = ContentAlignment.TopCenter;
            // 
            // yTB
            // 
            this.yTB.Location = new Point(106, 23);
            this.yTB.Name = "yTB";
            this.yTB.Size = new Size(44, 21);
            this.yTB.TabIndex = 8;
            this.yTB.Text = "0.00";
            // 
            // xTB
            // 
            this.xTB.Location = new Point(25, 23);
            this.xTB.Name = "xTB";
            this.xTB.Size = new Size(44, 21);
            this.xTB.TabIndex = 7;
            this.xTB.Text = "0.0";
            // 
            // addBT
            // 
            this.addBT.Font = new Font("Tahoma", 8F, FontStyle.Bold);
            this.addBT.Location = new Point(163, 23);
            this.addBT.Name = "addBT";
            this.addBT.Size = new Size(72, 20);
            this.addBT.TabIndex = 6;
            this.addBT.Text = "Add to List";
            this.addBT.Click += new EventHandler(this.addBT_Click);
            // 
            // label7
            // 
            this.label7.Location = new Point(84, 23);
            this.label7.Name = "label7";
            this.label7.Size = new Size(24, 20);
            this.label7.Text = "Y=";
            // 
            // label6
            // 
            this.label6.Location = new Point(5, 23);
            this.label6.Name = "label6";
            this.label6.Size = new Size(23, 20);
            this.label6.Text = "X=";
            // 
            // compBT
            // 
            this.compBT.Font = new Font("Tahoma", 8F, FontStyle.Bold);
            this.compBT.Location = new Point(172, 99);
            this.compBT.Name = "compBT";
            this.compBT.Size = new Size(60, 20);
            this.compBT.TabIndex = 3;
            this.compBT.Text = "Compute";
            this.compBT.Click += new EventHandler(this.compBT_Click);
            // 
            // delBT
            // 
            this.delBT.Font = new Font("Tahoma", 8F, FontStyle.Bold);
            this.delBT.Location = new Point(172, 70);
            this.delBT.Name = "delBT";
            this.delBT.Size = new Size(61, 20);
            this.delBT.TabIndex = 2;
            this.delBT.Text = "Delete";
            this.delBT.Click += new EventHandler(this.delBT_Click);
            // 
            // dataLB
            // 
            this.dataLB.Location = new Point(3, 66);
            this.dataLB.Name = "dataLB";
            this.dataLB.Size = new Size(165, 72);
            this.dataLB.TabIndex = 1;
            // 
            // label5
            // 
            this.label5.Font = new Font("Tahoma", 8F, FontStyle.Bold);
            this.label5.Location = new Point(0, 0);
            this.label5.Name = "label5";
            this.label5.Size = new Size(238, 20);
            this.label5.Text = "Compute A, B by Least Square Fitting";
            this.label5.TextAlign = ContentAlignment.TopCenter;
            // 
            // LinearCalibration
            // 
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.BackColor = SystemColors.ControlLight;
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.bTB);
            this.Controls.Add(this.aTB);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.channelCB);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.linkLabel1);
            this.Name = "LinearCalibration";
            this.Size = new Size(238, 240);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        public void init() {
            data = new List<float[]>[_channelCount];
            _coeff = new List<float[]>();
            for (int i = 0; i < _channelCount; i++) {
                data[i] = new List<float[]>();
                _coeff.Add(new float[2]{1,0});
            }
            for (int i = 1; i <= _channelCount; i++) {
                // Channels are shown numbered from 1, so the item at index i reads i + 1.
                channelCB.Items.Add(i);
            }
            if (_channelCount > 0) {
                // Changing the selection from -1 fires channelCB_SelectedIndexChanged. That
                // handler saves the default field texts "1.00" and "0.00" into currentChannel,
                // then loads that channel's samples and coefficients.
                channelCB.SelectedIndex = currentChannel;
            }
        }

        //restrict the input to numeric input only. Text that still cannot be read as a number,
        //such as an empty field, is not taken.
        private void numericTB_OnKeyPress(object sender, KeyPressEventArgs e) {
            // 8 is backspace. Setting Handled drops the character, so only digits, backspace,
            // Enter, '.' and '-' reach the box.
            if (!Char.IsDigit(e.KeyChar) && e.KeyChar != 8
                 && e.KeyChar != '\r' && e.KeyChar != '.'
                 && e.KeyChar != '-')
                e.Handled = true;

            base.OnKeyPress(e);
        }
        //when the user clicks on an input field show software keyboard
        private void input_GotFocus(object sender, EventArgs e) {
            inputPanel1.Enabled = true;
        }

        //save changes after close
        public void closing() {
            // This stores the fields for the selected channel only. Other channels were already
            // saved when the user switched away from them.
            // A field that cannot be read keeps its coefficient.
            float v;
            // After any switch, SelectedIndex equals currentChannel, so this writes to the channel
            // on screen.
            if (float.TryParse(aTB.Text, out v))
                _coeff[channelCB.SelectedIndex][0] = v;
            if (float.TryParse(bTB.Text, out v))
                _coeff[channelCB.SelectedIndex][1] = v;
        }

        //whenever the focus changed to a different channel (selected from combox)
        private void channelCB_SelectedIndexChanged(object sender, EventArgs e) {
            //save coeff A and B from input fields; a field that cannot be read keeps its coefficient
            float v;
            // currentChannel still names the channel being left at this point. Saving before the
            // reassignment below keeps the typed values from landing in the new channel.
            if (float.TryParse(aTB.Text, out v))
                _coeff[currentChannel][0] = v;
            if (float.TryParse(bTB.Text, out v))
                _coeff[currentChannel][1] = v;
            //switch to a different channel
            currentChannel = channelCB.SelectedIndex;
            // The list is rebuilt from data each time, keeping list positions equal to sample
            // positions, which delBT_Click depends on.
            dataLB.Items.Clear();

            //update the datalist
            for (int i = 0; i < data[currentChannel].Count; i++)
                dataLB.Items.Add("X=" + data[currentChannel][i][0] + ", Y=" + data[currentChannel][i][1]);
            if (data[currentChannel].Count > 0) {
                dataLB.SelectedIndex = data[currentChannel].Count - 1;
                delBT.Enabled = true;
            } else {
                delBT.Enabled = false;
            }
            // Two samples are the least a line can be fitted to.
            compBT.Enabled = (data[currentChannel].Count >= 2);
            //update the A, B fields
            aTB.Text = String.Format("{0}",_coeff[currentChannel][0]);
            bTB.Text = String.Format("{0}",_coeff[currentChannel][1]);
        }

        //user can delete a data but chaging dataLB value
        private void delBT_Click(object sender, EventArgs e) {
            //delete the select item in dataLB
            int j = channelCB.SelectedIndex;
            // Calling the handler with an unchanged channel refreshes the list and buttons. It
            // also commits whatever A and B are typed, because it saves the fields first.
            data[j].RemoveAt(dataLB.SelectedIndex);
            //update the dataLB, enable/disable compBT and A,B, etc.

            channelCB_SelectedIndexChanged(null, null);
        }

        //compute the linear regression
        private void compBT_Click(object sender, EventArgs e) {
            // Every channel with at least two samples is fitted, not just the one shown; channels
            // with fewer keep their coefficients. Example: (0,1), (1,3), (2,5) give n=3, sum_x=3,
            // sum_y=9, sum_xx=5, sum_xy=13. The denominator is 3*5-9=6, A=(39-27)/6=2 and
            // B=(9-2*3)/3=1, so Y=2X+1.
            for (int i = 0; i < _channelCount; i++) {
                float sum_x = 0, sum_y = 0, sum_xx = 0, sum_xy = 0;
                float A, B;
                int n = data[i].Count;
                if (n >= 2) {
                    for (int j = 0; j < n; j++) {
                        sum_x = sum_x + data[i][j][0];
                        sum_y = sum_y + data[i][j][1];
                        sum_xx = sum_xx + data[i][j][0] * data[i][j][0];
                        sum_xy = sum_xy + data[i][j][0] * data[i][j][1];
                    }
                    // Zero when every X is equal, e.g. (2,1) and (2,4) give 2*8-16=0. The
                    // comparison is exact, so X values that are nearly equal still get fitted.
                    if ((n * sum_xx - sum_x * sum_x) == 0) {
                        MessageBox.Show("data for channel " + (i + 1) + " are linearly related. Coefficients were not changed.");
                    } else {
                        A = (n * sum_xy - sum_x * sum_y) / (n * sum_xx - sum_x * sum_x);
                        B = (sum_y - A * sum_x) / n;
                        _coeff[i][0] = A;
                        _coeff[i][1] = B;
                    }
                }
            }
            // The fields are reloaded from _coeff, so A and B typed but not yet saved for the
            // shown channel are replaced.
            aTB.Text = String.Format("{0}", _coeff[channelCB.SelectedIndex][0]);
            bTB.Text = String.Format("{0}", _coeff[channelCB.SelectedIndex][1]);
        }

        //add a sample data pair to list
        private void addBT_Click(object sender, EventArgs e) {
            int j = channelCB.SelectedIndex;
            // The key filter limits which characters can be typed but not where they go, so a
            // pair that cannot be read (an empty field, "1-2") is not added.
            float x, y;
            // Returning early leaves the list and the fields untouched.
            if (!float.TryParse(xTB.Text, out x) || !float.TryParse(yTB.Text, out y))
                return;
            data[j].Add(new float[]{x, y});
            // The refresh selects the new last sample and enables Compute once the channel holds
            // two samples.
            channelCB_SelectedIndexChanged(null, null);
        }

        // getters and setters
        public List<float[]> coeff {
            get { return _coeff; }
        }
        public int channelCount {
            // Static, so it affects every instance that runs init afterwards.
            set { _channelCount = value; }
        }
    }
}
