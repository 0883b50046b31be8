/*
 * Shows and edits amplifier settings for each input channel. A channel drop-down picks which entry
 * of a set of static per-channel arrays the buttons show and change. After construction, init()
 * must run to size the arrays from the channel count, fill the drop-down and select channel 1.
 * That selection raises the handler that copies the stored gain, input mode and polarity onto the
 * buttons. Later button events write back into the arrays at the selected channel and recompute
 * the total gain as pre-gain times main gain. Other code reads the settings through the array
 * getters.
 */
namespace allatro.component
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using System.ComponentModel;

	/// <summary>
	/// Summary description for GainControl.
	/// </summary>
	public class GainControl : System.Windows.Forms.UserControl
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.ComboBox channelCB;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.RadioButton biPolarRB;
		private System.Windows.Forms.RadioButton diffRB;
		private System.Windows.Forms.RadioButton uniPolarRB;
		private System.Windows.Forms.RadioButton singleRB;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.TextBox preampTB;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.RadioButton gain1RB;
		private System.Windows.Forms.RadioButton gain16RB;
		private System.Windows.Forms.RadioButton gain10RB;
		private System.Windows.Forms.RadioButton gain8RB;
		private System.Windows.Forms.RadioButton gain5RB;
		private System.Windows.Forms.RadioButton gain4RB;
		private System.Windows.Forms.RadioButton gain2RB;
        private TextBox totalGainTB;
        private Label label7;
        private RadioButton gain32RB;
		/// <summary>
		/// Static like the arrays below, so a value set through channelCount on any instance
		/// affects the next init() of every instance. Defaults to 2.
		/// </summary>
		private static int _channelCount = 2;
		/// <summary>
		/// _preGains, _gainIndexes, _isSingleEnded and _isUniPolar each hold one entry per channel
		/// and are indexed by the drop-down's SelectedIndex, so channel 1 is index 0. They stay
		/// null until init() runs.
		/// </summary>
		static int[] _preGains;
		static int[] _gainIndexes;
		static bool[] _isSingleEnded;
		static bool[] _isUniPolar;
		/// <summary>
		/// Main amplifier gains, indexed by the values kept in _gainIndexes. These arrays are
		/// static, so every GainControl instance shares one set of channel settings.
		/// </summary>
		static int[] _allGains = {1,2,4,5,8,10,16,32};
		/// <summary>
		/// Gain buttons in the same order as _allGains, filled by init().
		/// </summary>
		System.Windows.Forms.RadioButton[] gainRBs;
        private Panel panel4;
        private Panel panel3;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// The base call disposes the child controls added to Controls, and components is
			// disposed only when it has been set.
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.channelCB = new System.Windows.Forms.ComboBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel4 = new System.Windows.Forms.Panel();
            this.uniPolarRB = new System.Windows.Forms.RadioButton();
            this.biPolarRB = new System.Windows.Forms.RadioButton();
            this.panel3 = new System.Windows.Forms.Panel();
            this.singleRB = new System.Windows.Forms.RadioButton();
            this.diffRB = new System.Windows.Forms.RadioButton();
            this.panel2 = new System.Windows.Forms.Panel();
            this.totalGainTB = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.gain32RB = new System.Windows.Forms.RadioButton();
            this.gain16RB = new System.Windows.Forms.RadioButton();
            this.gain10RB = new System.Windows.Forms.RadioButton();
            this.gain8RB = new System.Windows.Forms.RadioButton();
            this.gain5RB = new System.Windows.Forms.RadioButton();
            this.gain4RB = new System.Windows.Forms.RadioButton();
            this.gain2RB = new System.Windows.Forms.RadioButton();
            this.gain1RB = new System.Windows.Forms.RadioButton();
            this.label6 = new System.Windows.Forms.Label();
            this.preampTB = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.panel1.SuspendLayout();
            this.panel4.SuspendLayout();
            this.panel3.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.label1.Location = new System.Drawing.Point(67, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(100, 20);
            this.label1.Text = "Input Settings";
            this.label1.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(3, 20);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(100, 20);
            this.label2.Text = "Select a Channel:";
            // 
            // label3
            // 
            this.label3.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.label3.Location = new System.Drawing.Point(67, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(100, 16);
            this.label3.Text = "Input Mode";
            this.label3.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // channelCB
            // 
            this.channelCB.Location = new System.Drawing.Point(109, 18);
            this.channelCB.Name = "channelCB";
            this.channelCB.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.channelCB.Size = new System.Drawing.Size(43, 22);
            this.channelCB.TabIndex = 3;
            this.channelCB.SelectedIndexChanged += new System.EventHandler(this.channelCB_SelectedIndexChanged);
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.SystemColors.Info;
            this.panel1.Controls.Add(this.panel4);
            this.panel1.Controls.Add(this.panel3);
            this.panel1.Controls.Add(this.label3);
            this.panel1.Location = new System.Drawing.Point(0, 46);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(240, 70);
            // 
            // panel4
            // 
            this.panel4.BackColor = System.Drawing.SystemColors.Info;
            this.panel4.Controls.Add(this.uniPolarRB);
            this.panel4.Controls.Add(this.biPolarRB);
            this.panel4.Location = new System.Drawing.Point(128, 20);
            this.panel4.Name = "panel4";
            this.panel4.Size = new System.Drawing.Size(109, 48);
            // 
            // uniPolarRB
            // 
            this.uniPolarRB.Location = new System.Drawing.Point(0, 24);
            this.uniPolarRB.Name = "uniPolarRB";
            this.uniPolarRB.Size = new System.Drawing.Size(82, 20);
            this.uniPolarRB.TabIndex = 4;
            this.uniPolarRB.Text = "Uni-Polar";
            this.uniPolarRB.CheckedChanged += new System.EventHandler(this.uniPolarRB_CheckedChanged);
            // 
            // biPolarRB
            // 
            this.biPolarRB.Location = new System.Drawing.Point(0, 0);
            this.biPolarRB.Name = "biPolarRB";
            this.biPolarRB.Size = new System.Drawing.Size(67, 20);
            this.biPolarRB.TabIndex = 6;
            this.biPolarRB.Text = "Bi-Polar";
            // 
            // panel3
            // 
            this.panel3.BackColor = System.Drawing.SystemColors.Info;
            this.panel3.Controls.Add(this.singleRB);
            this.panel3.Controls.Add(this.diffRB);
            this.panel3.Location = new System.Drawing.Point(4, 20);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(106, 48);
            // 
            // singleRB
            // 
            this.singleRB.Location = new System.Drawing.Point(0, 24);
            this.singleRB.Name = "singleRB";
            this.singleRB.Size = new System.Drawing.Size(97, 20);
            this.singleRB.TabIndex = 3;
            this.singleRB.Text = "Single-ended";
            this.singleRB.CheckedChanged += new System.EventHandler(this.singleRB_CheckedChanged);
            // 
            // diffRB
            // 
            this.diffRB.Location = new System.Drawing.Point(0, 0);
            this.diffRB.Name = "diffRB";
            this.diffRB.Size = new System.Drawing.Size(97, 21);
            this.diffRB.TabIndex = 5;
            this.diffRB.Text = "Differential";
            // 
            // panel2
            // 
            this.panel2.BackColor = System.Drawing.SystemColors.Info;
            this.panel2.Controls.Add(this.totalGainTB);
            this.panel2.Controls.Add(this.label7);
            this.panel2.Controls.Add(this.gain32RB);
            this.panel2.Controls.Add(this.gain16RB);
            this.panel2.Controls.Add(this.gain10RB);
            this.panel2.Controls.Add(this.gain8RB);
            this.panel2.Controls.Add(this.gain5RB);
            this.panel2.Controls.Add(this.gain4RB);
            this.panel2.Controls.Add(this.gain2RB);
            this.panel2.Controls.Add(this.gain1RB);
            this.panel2.Controls.Add(this.label6);
            this.panel2.Controls.Add(this.preampTB);
            this.panel2.Controls.Add(this.label5);
            this.panel2.Controls.Add(this.label4);
            this.panel2.Location = new System.Drawing.Point(0, 122);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(240, 118);
            // 
            // totalGainTB
            // 
            this.totalGainTB.Location = new System.Drawing.Point(70, 89);
            this.totalGainTB.Name = "totalGainTB";
            this.totalGainTB.ReadOnly = true;
            this.totalGainTB.Size = new System.Drawing.Size(40, 21);
            this.totalGainTB.TabIndex = 16;
            this.totalGainTB.Text = "10";
            // 
            // label7
            // 
            this.label7.Location = new System.Drawing.Point(3, 92);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(72, 16);
            this.label7.Text = "Total Gain:";
            // 
            // gain32RB
            // 
            this.gain32RB.Location = new System.Drawing.Point(198, 62);
            this.gain32RB.Name = "gain32RB";
            this.gain32RB.Size = new System.Drawing.Size(40, 20);
            this.gain32RB.TabIndex = 14;
            this.gain32RB.Text = "32";
            this.gain32RB.CheckedChanged += new System.EventHandler(this.gain32RB_CheckedChanged);
            // 
            // gain16RB
            // 
            this.gain16RB.Location = new System.Drawing.Point(153, 63);
            this.gain16RB.Name = "gain16RB";
            this.gain16RB.Size = new System.Drawing.Size(41, 20);
            this.gain16RB.TabIndex = 13;
            this.gain16RB.Text = "16";
            this.gain16RB.CheckedChanged += new System.EventHandler(this.gain16RB_CheckedChanged);
            // 
            // gain10RB
            // 
            this.gain10RB.Location = new System.Drawing.Point(109, 63);
            this.gain10RB.Name = "gain10RB";
            this.gain10RB.Size = new System.Drawing.Size(38, 20);
            this.gain10RB.TabIndex = 12;
            this.gain10RB.Text = "10";
            this.gain10RB.CheckedChanged += new System.EventHandler(this.gain10RB_CheckedChanged);
            // 
            // gain8RB
            // 
            this.gain8RB.Location = new System.Drawing.Point(67, 63);
            this.gain8RB.Name = "gain8RB";
            this.gain8RB.Size = new System.Drawing.Size(36, 20);
            this.gain8RB.TabIndex = 11;
            this.gain8RB.Text = "8";
            this.gain8RB.CheckedChanged += new System.EventHandler(this.gain8RB_CheckedChanged);
            // 
            // gain5RB
            // 
            this.gain5RB.Location = new System.Drawing.Point(198, 44);
            this.gain5RB.Name = "gain5RB";
            this.gain5RB.Size = new System.Drawing.Size(39, 20);
            this.gain5RB.TabIndex = 10;
            this.gain5RB.Text = "5";
            this.gain5RB.CheckedChanged += new System.EventHandler(this.gain5RB_CheckedChanged);
            // 
            // gain4RB
            // 
            this.gain4RB.Location = new System.Drawing.Point(153, 44);
            this.gain4RB.Name = "gain4RB";
            this.gain4RB.Size = new System.Drawing.Size(41, 20);
            this.gain4RB.TabIndex = 9;
            this.gain4RB.Text = "4";
            this.gain4RB.CheckedChanged += new System.EventHandler(this.gain4RB_CheckedChanged);
            // 
            // gain2RB
            // 
            this.gain2RB.Location = new System.Drawing.Point(109, 44);
            this.gain2RB.Name = "gain2RB";
            this.gain2RB.Size = new System.Drawing.Size(38, 20);
            this.gain2RB.TabIndex = 8;
            this.gain2RB.Text = "2";
            this.gain2RB.CheckedChanged += new System.EventHandler(this.gain2RB_CheckedChanged);
            // 
            // gain1RB
            // 
            this.gain1RB.Location = new System.Drawing.Point(67, 44);
            this.gain1RB.Name = "gain1RB";
            this.gain1RB.Size = new System.Drawing.Size(37, 20);
            this.gain1RB.TabIndex = 4;
            this.gain1RB.Text = "1";
            this.gain1RB.CheckedChanged += new System.EventHandler(this.gain1RB_CheckedChanged);
            // 
            // label6
            // 
            this.label6.Location = new System.Drawing.Point(4, 50);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(61, 33);
            this.label6.Text = "Main Amplifier:";
            // 
            // preampTB
            // 
            this.preampTB.Location = new System.Drawing.Point(148, 20);
            this.preampTB.Name = "preampTB";
            this.preampTB.ReadOnly = true;
            this.preampTB.Size = new System.Drawing.Size(35, 21);
            this.preampTB.TabIndex = 2;
            this.preampTB.Text = "10";
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(4, 21);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(144, 20);
            this.label5.Text = "Pre-amplfier gain (fixed):";
            // 
            // label4
            // 
            this.label4.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.label4.Location = new System.Drawing.Point(67, 0);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(100, 16);
            this.label4.Text = "Amplifier Gain";
            this.label4.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // GainControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.SystemColors.AppWorkspace;
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.channelCB);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Name = "GainControl";
            this.Size = new System.Drawing.Size(240, 240);
            this.panel1.ResumeLayout(false);
            this.panel4.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.ResumeLayout(false);

        }
		#endregion

		/// <summary>
		/// Only builds the controls. The drop-down stays empty and the arrays unallocated until
		/// init() is called.
		/// </summary>
		public GainControl()
		{
			InitializeComponent();
		}

		public void init()
		{
			// The order here must match _allGains, because a button's position in this array is
			// the index stored in _gainIndexes. gain1RB is index 0 for gain 1, and gain32RB is
			// index 7 for gain 32.
			gainRBs = new RadioButton[] {gain1RB,
										 gain2RB,
										 gain4RB,
										 gain5RB,
										 gain8RB,
										 gain10RB,
										 gain16RB,
				                         gain32RB};
			// Sizes come from _channelCount, so the channelCount setter only takes effect if it is
			// called before init(). Calling init() twice adds the channel numbers to the combo box
			// a second time.
			_preGains = new int[_channelCount];
			_gainIndexes = new int[_channelCount];
			_isSingleEnded = new bool[_channelCount];
			_isUniPolar = new bool[_channelCount];
			// build up the channel combo box
			for(int i=0;i<_channelCount;i++)
			{
				this.channelCB.Items.Add(i+1);
				// Defaults for every channel are pre-gain 1, gain index 0 (gain 1), differential
				// and bi-polar.
				_preGains[i] = 1;
				_gainIndexes[i] = 0;
				_isSingleEnded[i] = false;
				_isUniPolar[i] = false;
			}
			_preGains[0] = 10; //ch 1 on digital gain board has pre-gain of 9.95
			// Guards the second pre-gain so that a one-channel setup does not index past the end
			// of the array.
			if(_channelCount > 1)
				_preGains[1] = 100; // ch2 has a pregain of 96.454
			// Setting SelectedIndex raises channelCB_SelectedIndexChanged at once, so the
			// per-channel arrays and gainRBs must already be filled before this line.
			this.channelCB.SelectedIndex = 0;	// set the first in the combo box to the default.
		}

		#region EVENTS

		/// <summary>
		/// Copies the stored settings of the newly selected channel onto the controls. Each Checked
		/// assignment can raise that button's CheckedChanged handler, which writes the value back
		/// into the same channel's slot.
		/// </summary>
		private void channelCB_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Get the selected item
			int selected = this.channelCB.SelectedIndex;
			
			// Check the radiobutton corresponding to the new channel.
			gainRBs[gainIndexes[selected]].Checked = true;	
			this.preampTB.Text = ""+_preGains[selected];
            // The displayed total is pre-gain times main gain. For example, channel 2 with
            // pre-gain 100 and the 5 button gives 500.
            this.totalGainTB.Text = "" + (_preGains[selected] * _allGains[_gainIndexes[selected]]);

            // Set the radio buttons on the lower part of the form

            if (_isSingleEnded[selected])
            {
                this.singleRB.Checked = true;
            }
            else
            {
                this.diffRB.Checked = true;
            }

            if (_isUniPolar[selected])
            {
                this.uniPolarRB.Checked = true;
            }
            else
            {
                this.biPolarRB.Checked = true;
            }
		}

		/// <summary>
		/// Each of the eight gain handlers only forwards to gainChange, which finds the button by
		/// reference.
		/// </summary>
		private void gain1RB_CheckedChanged(object sender, System.EventArgs e)
		{
			this.gainChange(sender, e);
		}

		private void gain2RB_CheckedChanged(object sender, System.EventArgs e)
		{
			this.gainChange(sender, e);
		}

		private void gain4RB_CheckedChanged(object sender, System.EventArgs e)
		{
			this.gainChange(sender, e);
		}

		private void gain5RB_CheckedChanged(object sender, System.EventArgs e)
		{
			this.gainChange(sender, e);
		}

		private void gain8RB_CheckedChanged(object sender, System.EventArgs e)
		{
			this.gainChange(sender, e);
		}

		private void gain10RB_CheckedChanged(object sender, System.EventArgs e)
		{
			this.gainChange(sender, e);
		}

		private void gain16RB_CheckedChanged(object sender, System.EventArgs e)
		{
			this.gainChange(sender, e);
		}
        private void gain32RB_CheckedChanged(object sender, System.EventArgs e)
        {
            gainChange(sender, e);
        }

		/// <summary>
		/// Shared handler for all eight gain buttons. It records which button raised the event as
		/// the current channel's gain index and refreshes the total gain.
		/// </summary>
		private void gainChange(object sender, System.EventArgs e)
		{
			// Get the selected item
			int selected = this.channelCB.SelectedIndex;
			
			// Figure out which radio button this was generated by
			for(int i=0;i<gainRBs.Length;i++)
			{
				// The sender is matched by reference, so a gain button that is not in gainRBs
				// never updates any state.
				if(gainRBs[i] == sender)
				{
					// Stored as an index into _allGains, not as the gain itself. For example, the
					// 10 button gives index 5, and with pre-gain 10 the total shows 100.
					_gainIndexes[selected] = i;
                    totalGainTB.Text = "" + (_allGains[i] * _preGains[selected]);
				}
			}
		}

		private void singleRB_CheckedChanged(object sender, System.EventArgs e)
		{
			// Each mode pair is two radio buttons in their own panel. Storing only the Checked
			// state of one button is enough, because the other is always its opposite.
			_isSingleEnded[this.channelCB.SelectedIndex] = this.singleRB.Checked;
		}

		private void uniPolarRB_CheckedChanged(object sender, System.EventArgs e)
		{
			_isUniPolar[this.channelCB.SelectedIndex] = this.uniPolarRB.Checked;
		}
		#endregion

		#region PUBLIC PROPERTIES

		/// <summary>
		/// panel1 holds the differential/single-ended and bi/uni-polar buttons. Disabling it locks
		/// the input mode for every channel, while the drop-down stays usable.
		/// </summary>
		public void disablePane1()
		{
			this.panel1.Enabled = false;
		}

		/// <summary>
		/// panel2 holds the main gain buttons. The pre-gain and total boxes in it are already
		/// read-only.
		/// </summary>
		public void disablePane2()
		{
			this.panel2.Enabled = false;
		}

		/// <summary>
		/// Write-only. It sizes the arrays the next time init() runs.
		/// </summary>
		public int channelCount
		{
			set {_channelCount = value ;}
		}

		/// <summary>
		/// These getters return the live arrays, so callers that change them change the panel's
		/// state directly.
		/// </summary>
		public int[] gainIndexes
		{
			get {return _gainIndexes;}
		}

		public int[] preGains
		{
			get {return _preGains;}
		}

		/// <summary>
		/// init() never resizes _allGains, so this always has eight entries whatever channelCount
		/// is.
		/// </summary>
		public int[] allGains
		{
			get {return _allGains;}
		}

		public bool[] isSingleEnded
		{
			get {return _isSingleEnded;}
		}

		public bool[] isUniPolar
		{
			get {return _isUniPolar;}
		}

		#endregion
	}
}
