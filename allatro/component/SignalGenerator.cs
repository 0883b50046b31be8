using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;

namespace allatro.component
{
    public class SignalGenerator : UserControl
    {
        #region designer fields

        private IContainer components;
        private LinkLabel linkLabel1;
        private Label label1;
        private ComboBox channelCB;
        private ListBox signalLB;
        private Button delBT;
        private Button newBT;
        private Panel panel1;
        private Label label4;
        private Label label3;
        private TextBox freqTB;
        private TextBox paraTB;
        private TextBox ampTB;
        private Button addBT;
        private Label paraLabel;
        private Label label6;
        private Label label5;
        private ComboBox typeCB;
        private Label label2;
        private InputPanel inputPanel1;

        #endregion

        #region object references

        // Static collection of generate signals for each channel
        static List<Signal>[] _signals;
        /// <summary>
        /// All instances share these statics, so constructing a second control reallocates the
        /// signal lists and output buffer for every instance.
        /// </summary>
        static float[] data;
        /// <summary>
        /// Sample counter shared by all channels; it advances once per readData call, not once per
        /// channel.
        /// </summary>
        static long time;

        static string _docUrlBase;

        // Array of signal types
        private static SIGNAL_TYPE[] signalTypes = new SIGNAL_TYPE[] {
            SIGNAL_TYPE.Rectangular, SIGNAL_TYPE.Triangular, SIGNAL_TYPE.Sinuniod, SIGNAL_TYPE.White_Noise
        };

        // Instance of the random number generator.
        Random rand = new Random();

        #endregion

        #region member variables

        /// <summary>
        /// Read only when init() runs, so a value set through channelCount after construction does
        /// not resize _signals or data; readData follows _signals.
        /// </summary>
        private static int _channelCount = 2;

        // List refernce to the signals for the current channel
        List<Signal> sigList;

        // Float variable used to calculate and store the signals at each time
        float fTmp;

        // Ratio of signal period to sample period
        int ratio;

        #endregion

        #region .ctor

        /// <summary>
        /// Default constructor
        /// </summary>
        public SignalGenerator()
        {
            // The designer controls must exist before handlers are attached and before init()
            // fills the combo boxes.
            InitializeComponent();

            // Subscribe to events
            KeyPressEventHandler kpEH = new KeyPressEventHandler(numericTB_OnKeyPress);
            EventHandler evh = new EventHandler(input_GotFocus);
            ampTB.KeyPress += kpEH; freqTB.KeyPress += kpEH; paraTB.KeyPress += kpEH;
            ampTB.GotFocus += evh; freqTB.GotFocus += evh; paraTB.GotFocus += evh;
 
            // init() selects a channel, which fires channelCB_SelectedIndexChanged and loads the
            // first signal into the edit fields.
            init();
        }

        #endregion

        #region Component Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.linkLabel1 = new LinkLabel();
            this.label1 = new Label();
            this.channelCB = new ComboBox();
            this.signalLB = new ListBox();
            this.delBT = new Button();
            this.newBT = new Button();
            this.panel1 = new Panel();
            this.freqTB = new TextBox();
            this.paraTB = new TextBox();
            this.ampTB = new TextBox();
            this.addBT = new Button();
            this.paraLabel = new Label();
            this.label6 = new Label();
            this.label5 = new Label();
            this.typeCB = new ComboBox();
            this.label4 = new Label();
            this.label3 = new Label();
            this.label2 = new Label();
            this.inputPanel1 = new InputPanel();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // linkLabel1
            // 
            this.linkLabel1.Font = new Font("Tahoma", 9F, FontStyle.Bold | FontStyle.Underline);
            this.linkLabel1.Location = new Point(55, 0);
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.Size = new Size(124, 16);
            this.linkLabel1.TabIndex = 0;
            this.linkLabel1.Text = "Signal Generator";
            this.linkLabel1.TextAlign = ContentAlignment.TopCenter;
            // 
            // label1
            // 
            this.label1.Font = new Font("Tahoma", 8F, FontStyle.Regular);
            this.label1.Location = new Point(0, 29);
            this.label1.Name = "label1";
            this.label1.Size = new Size(100, 17);
            this.label1.Text = "Select a Channel:";
            // 
            // channelCB
            // 
            this.channelCB.Location = new Point(109, 24);
            this.channelCB.Name = "channelCB";
            this.channelCB.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.channelCB.Size = new Size(46, 22);
            this.channelCB.TabIndex = 2;
            this.channelCB.SelectedIndexChanged += new EventHandler(this.channelCB_SelectedIndexChanged);
            // 
            // signalLB
            // 
            this.signalLB.Location = new Point(42, 52);
            this.signalLB.Name = "signalLB";
            this.signalLB.Size = new Size(144, 58);
            this.signalLB.TabIndex = 4;
            this.signalLB.SelectedIndexChanged += new EventHandler(this.signalLB_SelectedIndexChanged);
            // 
            // delBT
            // 
            this.delBT.Location = new Point(193, 52);
            this.delBT.Name = "delBT";
            this.delBT.Size = new Size(38, 20);
            this.delBT.TabIndex = 5;
            this.delBT.Text = "Del";
            this.delBT.Click += new EventHandler(this.delBT_Click);
            // 
            // newBT
            // 
            this.newBT.Location = new Point(193, 78);
            this.newBT.Name = "newBT";
            this.newBT.Size = new Size(38, 20);
            this.newBT.TabIndex = 6;
            this.newBT.Text = "New";
            this.newBT.Click += new EventHandler(this.newBT_Click);
            // 
            // panel1
            // 
            this.panel1.BackColor = Color.Beige;
            this.panel1.Controls.Add(this.freqTB);
            this.panel1.Controls.Add(this.paraTB);
            this.panel1.Controls.Add(this.ampTB);
            this.panel1.Controls.Add(this.addBT);
            this.panel1.Controls.Add(this.paraLabel);
            this.panel1.Controls.Add(this.label6);
            this.panel1.Controls.Add(this.label5);
            this.panel1.Controls.Add(this.typeCB);
            this.panel1.Controls.Add(this.label4);
            this.panel1.Controls.Add(this.label3);
            this.panel1.Location = new Point(0, 116);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(234, 118);
            // 
            // freqTB
            // 
            this.freqTB.Location = new Point(185, 52);
            this.freqTB.Name = "freqTB";
            this.freqTB.Size = new Size(46, 21);
            this.freqTB.TabIndex = 9;
            this.freqTB.Text = "50";
            // 
            // paraTB
            // 
            this.paraTB.Location = new Point(70, 84);
            this.paraTB.Name = "paraTB";
            this.paraTB.Size = new Size(40, 21);
            this.paraTB.TabIndex = 8;
            this.paraTB.Text = "0.00";
            // 
            // ampTB
            // 
            this.ampTB.Location = new Point(60, 53);
            this.ampTB.Name = "ampTB";
            this.ampTB.Size = new Size(40, 21);
            this.ampTB.TabIndex = 7;
            this.ampTB.Text = "1.0";
            // 
            // addBT
            // 
            this.addBT.Location = new Point(162, 85);
            this.addBT.Name = "addBT";
            this.addBT.Size = new Size(58, 20);
            this.addBT.TabIndex = 6;
            this.addBT.Text = "Add";
            this.addBT.Click += new EventHandler(this.addBT_Click);
            // 
            // paraLabel
            // 
            this.paraLabel.Font = new Font("Tahoma", 8F, FontStyle.Regular);
            this.paraLabel.Location = new Point(6, 85);
            this.paraLabel.Name = "paraLabel";
            this.paraLabel.Size = new Size(62, 20);
            this.paraLabel.Text = "Phase:";
            // 
            // label6
            // 
            this.label6.Font = new Font("Tahoma", 8F, FontStyle.Regular);
            this.label6.Location = new Point(119, 53);
            this.label6.Name = "label6";
            this.label6.Size = new Size(60, 20);
            this.label6.Text = "Freq (hz):";
            // 
            // label5
            // 
            this.label5.Font = new Font("Tahoma", 8F, FontStyle.Regular);
            this.label5.Location = new Point(6, 56);
            this.label5.Name = "label5";
            this.label5.Size = new Size(67, 17);
            this.label5.Text = "Amplitude:";
            // 
            // typeCB
            // 
            this.typeCB.Location = new Point(79, 22);
            this.typeCB.Name = "typeCB";
            this.typeCB.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.typeCB.Size = new Size(130, 22);
            this.typeCB.TabIndex = 2;
            this.typeCB.SelectedIndexChanged += new EventHandler(this.typeCB_SelectedIndexChanged);
            // 
            // label4
            // 
            this.label4.Font = new Font("Tahoma", 8F, FontStyle.Regular);
            this.label4.Location = new Point(6, 27);
            this.label4.Name = "label4";
            this.label4.Size = new Size(67, 17);
            this.label4.Text = "Signal Type:";
            // 
            // label3
            // 
            this.label3.Font = new Font("Tahoma", 8F, FontStyle.Bold);
            this.label3.Location = new Point(34, 1);
            this.label3.Name = "label3";
            this.label3.Size = new Size(164, 12);
            this.label3.Text = "Add/Modify Signal";
            this.label3.TextAlign = ContentAlignment.TopCenter;
            // 
            // label2
            // 
            this.label2.Font = new Font("Tahoma", 8F, FontStyle.Regular);
            this.label2.Location = new Point(0, 52);
            this.label2.Name = "label2";
            this.label2.Size = new Size(40, 20);
            this.label2.Text = "Signals";
            // 
            // SignalGenerator
            // 
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.BackColor = SystemColors.ControlLight;
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.newBT);
            this.Controls.Add(this.delBT);
            this.Controls.Add(this.signalLB);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.channelCB);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.linkLabel1);
            this.Name = "SignalGenerator";
            this.Size = new Size(234, 240);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        #region methods

        /// <summary>
        /// The default signals are written to channels 0 and 1, so _channelCount must be at least 2
        /// here.
        /// </summary>
        private void init()
        {
            
            // Initalizes the signal container
            _signals = new List<Signal>[_channelCount];
            for (int i = 0; i < _channelCount; i++)
            {   // Add one signal to each channel by default
                _signals[i] = new List<Signal>();
            }
            _signals[0].Add(new Signal(SIGNAL_TYPE.Sinuniod, 0.8f, 1, 0));
            _signals[1].Add(new Signal(SIGNAL_TYPE.Rectangular, 0.8f, 1, 0.5f));

            // To add new Signal Generation Class Types:
            // 1.> Push the type here.
            // 2.> Write the Calculation Portion of the Class.
            // 3.> Write the Modifcations for the User Interface.

            // Fill the combo box with the types of time varying signals.
            for (int i = 0; i < signalTypes.Length; i++)
            {
                typeCB.Items.Add(signalTypes[i]);
            }

            // Label each channel (numbers for now)
            for (int i = 1; i <= _channelCount; i++)
            {
                channelCB.Items.Add(i);
            }

            // One summed sample per channel; readData overwrites and returns this same array on
            // every call.
            data = new float[_channelCount];

            // Setting the type first lets typeCB_SelectedIndexChanged set the labels before the
            // channel handler fills the fields from a stored signal.
            typeCB.SelectedIndex = 0;
            channelCB.SelectedIndex = 0;
        }

        private void numericTB_OnKeyPress(object sender, KeyPressEventArgs e)
        {
            // Key 8 is backspace and 13 is enter; both are let through so the user can still edit
            // and confirm.
            if (!Char.IsDigit(e.KeyChar) && e.KeyChar != 8 && e.KeyChar != 13 && e.KeyChar != '.' && e.KeyChar != '-')
            {
                // We want none numeric characters to be ignored
                e.Handled = true;
            }
            base.OnKeyPress(e);
        }

        private void input_GotFocus(object sender, EventArgs e)
        {
            // Brings up the on-screen keyboard whenever a numeric field gains focus.
            inputPanel1.Enabled = true;
        }

        private void delBT_Click(object sender, EventArgs e)
        {
            int chIdx = channelCB.SelectedIndex;
            // Kept so the selection can be clamped after removal, e.g. deleting item 2 of 3 leaves
            // Count 2, so index 2 becomes 1.
            int signIdx = signalLB.SelectedIndex;
            
            // Remove selected signal
            _signals[chIdx].RemoveAt(signalLB.SelectedIndex);
            // invoke event handler to update list
            channelCB_SelectedIndexChanged(null, null);
            
            if (_signals[chIdx].Count == 0)
            {   // If signal count is 0 then we should disable delete button
                delBT.Enabled = false;
            }
            else
            {   // cheack the current index for value within range of list's count. 
                // Then set signal as index.
                signalLB.SelectedIndex = signIdx <= (_signals[chIdx].Count - 1) ? signIdx : (_signals[chIdx].Count - 1);
                delBT.Enabled = true;
            }
        }

        private void newBT_Click(object sender, EventArgs e)
        {
            panel1.Enabled = true;

            // "new" indicates that we shoud select new signal (i.e. none)
            signalLB.SelectedIndex = -1;
            // Nothing is selected in "new" mode, so there is nothing to delete.
            delBT.Enabled = false;

            // The Add button is used to add (or modify signal)
            addBT.Text = "Add";
            newBT.Enabled = false;
        }

        private void addBT_Click(object sender, EventArgs e)
        {
            int chIdx = channelCB.SelectedIndex;
            int signIdx = signalLB.SelectedIndex;
            Signal sigTmp;

            float tfreq, tphase, tamp;

            // The key filter lets through an empty field, several dots or a lone minus; such a
            // field adds or changes nothing.
            if (!float.TryParse(ampTB.Text, out tamp) || (signalTypes[typeCB.SelectedIndex] != SIGNAL_TYPE.White_Noise
                && (!float.TryParse(freqTB.Text, out tfreq) || !float.TryParse(paraTB.Text, out tphase))))
                return;

            // The button caption is the only record of add versus modify mode, so "Add" here must
            // match the text set in newBT_Click.
            bool addNow = addBT.Text.Equals("Add", StringComparison.CurrentCulture);

            if (addNow)
            {
                // If we are addign new signal (and not modifying exisitng signal)
                if (signalTypes[typeCB.SelectedIndex] == SIGNAL_TYPE.White_Noise)
                {   // white noise's frequency & phase values are not to be supplied (hence assign defaults).
                    // Noise ignores frequency and phase, and the parameter box is emptied for it,
                    // so it is not parsed.
                    tfreq = 0; tphase = 0;
                }
                else
                {   // get the frequency, and phase supplied by user (we assue that amp has been done in widget).
                    tfreq = float.Parse(freqTB.Text); tphase = float.Parse(paraTB.Text);
                }

                // Make up the new signal
                sigTmp = new Signal(signalTypes[typeCB.SelectedIndex],
                                    float.Parse(ampTB.Text), tfreq, tphase);
                _signals[chIdx].Add(sigTmp);    // Add to list
                // Re-enabled when a list entry is selected, which follows just below.
                addBT.Enabled = false;
            }
            else
            {
                // A copy of the signal is edited, the old entry removed and the copy appended, so a
                // modified signal moves to the end of the channel's list.
                sigTmp = _signals[chIdx][signalLB.SelectedIndex];
                
                // Modify the class members with the values supplied by user
                sigTmp.type = signalTypes[typeCB.SelectedIndex];
                sigTmp.amplitude = float.Parse(ampTB.Text);
                if (sigTmp.type == SIGNAL_TYPE.White_Noise)
                {   // white noise's frequency & phase values are not to be supplied (hence assign defaults).
                    sigTmp.freq = 0f;
                    sigTmp.phase = 0f;
                }
                else
                {   // get the frequency, and phase supplied by user (we assue that amp has been done in widget).
                    sigTmp.freq = float.Parse(freqTB.Text);
                    sigTmp.phase = float.Parse(paraTB.Text);
                }

                _signals[chIdx].RemoveAt(signIdx);  // Remove the exisitng Signal...
                _signals[chIdx].Add(sigTmp); // and Add the modified Signal.
            }

            // Update List - with added or modifed signal.
            channelCB_SelectedIndexChanged(null, null);

            // Select the recently added or modified signal.
            signalLB.SelectedIndex = _signals[chIdx].Count - 1;
            signalLB.Focus(); // Place the focus of the control back on the list box.
        }

        private void channelCB_SelectedIndexChanged(object sender, EventArgs e)
        {
            int chIdx = channelCB.SelectedIndex;
            
            // Clear the list box.
            signalLB.Items.Clear();

            // Update the signal summary iinformation
            foreach (Signal _s in _signals[chIdx])
            {   // Add signal descriptor to the signal list box
                signalLB.Items.Add(String.Format("{0}/{1:0.00}/{2:0.0}/{3:0.0}",
                    _s.type, _s.amplitude, _s.freq, _s.phase));
            }

            // With no signals there is nothing to edit, so the panel stays off until New is
            // pressed.
            if (_signals[chIdx].Count == 0)
            {   // disable panel to ensure no edit
                panel1.Enabled = false;
                signalLB.SelectedIndex = -1;
                delBT.Enabled = false;
            }
            else
            {
                panel1.Enabled = true;
                // Selecting the first entry fires signalLB_SelectedIndexChanged, which copies that
                // signal into the edit fields.
                signalLB.SelectedIndex = 0;
                delBT.Enabled = true;
            }
        }

        private void signalLB_SelectedIndexChanged(object sender, EventArgs e)
        {
            int chIdx = channelCB.SelectedIndex;
            // Clearing the list or choosing New sets the index to -1; in that state there is no
            // signal to show.
            if (signalLB.SelectedIndex < 0)
                return;

            Signal sigTmp = _signals[chIdx][signalLB.SelectedIndex];

            // find and select the signal type from the list of types
            for (int i = 0; i < signalTypes.Length; i++)
            {
                // The type is set before the text boxes because changing it runs
                // typeCB_SelectedIndexChanged, which resets paraTB to a default.
                if (sigTmp.type == signalTypes[i])
                {
                    typeCB.SelectedIndex = i;
                    break;
                }
            }

            // Display signal data to the seleca signal in Signal listbox.
            ampTB.Text = String.Format("{0:0.00}", sigTmp.amplitude);
            freqTB.Text = String.Format("{0:0.0}", sigTmp.freq);
            paraTB.Text = String.Format("{0:0.00}", sigTmp.phase);
            // Puts addBT_Click into modify mode for the selected signal.
            addBT.Text = "Modify";
            addBT.Enabled = true;
            delBT.Enabled = true;
            newBT.Enabled = true;
        }

        private void typeCB_SelectedIndexChanged(object sender, EventArgs e)
        {
            // modifies the UI depending on the signal type selected
            switch (signalTypes[typeCB.SelectedIndex])
            {
                // The parameter box means something different for each type. For Rectangular it is
                // the duty fraction, for Triangular the fraction of the period spent rising, and
                // for Sinuniod the phase.
                case SIGNAL_TYPE.Rectangular:
                    freqTB.Enabled = true;
                    freqTB.BackColor = Color.White;
                    paraLabel.Text = "Duty:";
                    paraTB.Text = "0.5";
                    paraTB.Enabled = true;
                    paraTB.BackColor = Color.White;
                    break;
                case SIGNAL_TYPE.Sinuniod:
                    freqTB.Enabled = true;
                    freqTB.BackColor = Color.White;
                    paraLabel.Text = "Phase:";
                    paraTB.Text = "0";
                    paraTB.Enabled = true;
                    paraTB.BackColor = Color.White;
                    break;
                case SIGNAL_TYPE.Triangular:
                    freqTB.Enabled = true;
                    freqTB.BackColor = Color.White;
                    paraLabel.Text = "Skew:";
                    paraTB.Text = "0.5";
                    paraTB.Enabled = true;
                    paraTB.BackColor = Color.White;
                    break;
                case SIGNAL_TYPE.White_Noise:
                    freqTB.Enabled = false;
                    freqTB.BackColor = Color.Gray;
                    paraLabel.Text = "(Not Used)";
                    paraTB.Text = "";
                    paraTB.Enabled = false;
                    paraTB.BackColor = Color.Gray;
                    break;
            }
        }


        /// <summary>
        /// samplingT is in the same time unit as 1000 / freq, so with freq in hertz, samplingT is
        /// in milliseconds.
        /// </summary>
        public float[] readData(float samplingT)
        {
            // calculate the signals for all channels and times
            for(int i=0; i<_signals.Length; i++)
            {
                fTmp = 0;
                sigList = _signals[i];                

                foreach( Signal _s in sigList)
                {
                    // step through each signal in the list for this channel,
                    // Calculate the width of wave relative to the Sample Period; a signal faster
                    // than the sampling still spans one tick.
                    ratio = Math.Max(1, (int)((1000) / _s.freq / samplingT));
                    
                    // Calculate the returning value of signal by switching to add-on functions
                    switch( _s.type )
                    {
                        case SIGNAL_TYPE.Rectangular:
                            // The output is +amplitude while the position in the period is below
                            // duty * ratio. With ratio 20 and duty 0.5, ticks 0–9 give +amp and
                            // ticks 10–19 give -amp.
                            fTmp += _s.amplitude * (time % ratio < _s.phase * ratio ? +1 : -1);
                            break;

                        case SIGNAL_TYPE.Sinuniod:
                            // Phase is added in radians, and 6.28 approximates 2π, so one full
                            // cycle spans ratio ticks.
                            fTmp += (float)(_s.amplitude * Math.Sin(_s.phase + 6.28 * (time % ratio) / ratio));
                            break;

                        case SIGNAL_TYPE.Triangular:
                            // The wave rises from -amp to +amp over phase * ratio ticks, then
                            // falls back. With ratio 20 and phase 0.5, tick 5 gives 0 on the way
                            // up, and tick 15 gives (5 * 2 / 0.5 / 20) - 1 = 0 on the way down.
                            long tickTmp = time % ratio;
                            if (tickTmp < (_s.phase * ratio))
                                fTmp += (float) (tickTmp * 2 * _s.amplitude / (_s.phase * ratio) - _s.amplitude);
                            else
                                fTmp += (float) ((ratio - tickTmp) * 2 * _s.amplitude / (1 - _s.phase) / ratio - _s.amplitude);
                            break;

                        case SIGNAL_TYPE.White_Noise:
                            // NextDouble is in [0, 1), so each sample is uniform in [-amplitude,
                            // +amplitude).
                            fTmp += (float)(_s.amplitude * (rand.NextDouble() * 2 - 1));
                            break;
                    }
                }
                // Each channel's value is the sum of all its signals, so it can exceed any single
                // amplitude.
                data[i] = fTmp;
            }
            // step time forward
            time++;

            return data;
        }

        #endregion

        #region properties

        /// <summary>
        /// Only stored here; the value is static and shared by all instances.
        /// </summary>
        public string docUrlBase
        { set { _docUrlBase = value; } }

        // Property to set the number of Channels 
        // (it sizes the channels when the next control is constructed).
        public int channelCount
        {
            set { _channelCount = value; }
        }

        #endregion
    }
}
