/*
 * Holds the gauge's unit, range, warning and critical thresholds and siren flags. Each property
 * setter stores its value and refreshes every dialog field through setAllSettings. OK checks that
 * all four number fields parse, then getAllSettings copies the fields back into the stored values.
 * Cancel writes the stored values back into the fields. The owning gauge reads the properties
 * after ShowDialog returns. Focus on any text box turns on the on-screen input panel, and closing
 * turns it off.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;

namespace allatro.component
{
    public class RoundGaugeSetting : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.MainMenu mainMenu1;
        private Button okBT;
        private Button cancelBT;
        private Label label1;
        private Label label2;
        private Label label3;
        private Label label4;
        private Label label5;
        private ComboBox unitCB;
        private TextBox unitTB;
        private TextBox minTB;
        private TextBox maxTB;
        private TextBox warnTB;
        private TextBox critTB;
        private CheckBox sirenWarnCB;
        private CheckBox sirenCritCB;
        private InputPanel inputPanel1;

        /// <summary>
        /// The array order is the combo index order: entries 0 to 8 are these units, and "other
        /// --&gt;" is appended after them at index 9, which is allUnits.Length.
        /// </summary>
        private static string[] allUnits = new string[] { "V", "mV", "A", "mA", "g", "gauss", "%", "°C", "°F" };
        /// <summary>
        /// Starts null. The first setAllSettings therefore finds no preset match and opens the free
        /// text box with empty text.
        /// </summary>
        private string _unit;
        private float _minValue;
        /// <summary>
        /// These defaults agree with the designer, where only sirenCritCB starts checked, so a
        /// freshly built dialog shows matching fields.
        /// </summary>
        private float _maxValue = 100;
        private float _warnValue = 60;
        private float _critValue = 80;
        private bool _sirenOnWarn;
        private bool _sirenOnCrit = true;

        public RoundGaugeSetting()
        {
            InitializeComponent();
            // Closing runs for both OK and Cancel because each ends in Close, so the input panel
            // is turned off either way.
            this.Closing += new System.ComponentModel.CancelEventHandler(formClosing);

            // One filter handler is shared by the four number boxes. unitTB gets no filter, so any
            // text can be typed as a custom unit.
            System.Windows.Forms.KeyPressEventHandler numericKeyPress = new System.Windows.Forms.KeyPressEventHandler(numericTB_OnKeyPress);
            this.minTB.KeyPress += numericKeyPress;
            this.maxTB.KeyPress += numericKeyPress;
            this.warnTB.KeyPress += numericKeyPress;
            this.critTB.KeyPress += numericKeyPress;

            System.EventHandler gotFocus = new System.EventHandler(input_GotFocus);
            this.unitTB.GotFocus += gotFocus;
            this.minTB.GotFocus += gotFocus;
            this.maxTB.GotFocus += gotFocus;
            this.warnTB.GotFocus += gotFocus;
            this.critTB.GotFocus += gotFocus;

            // The items are added before setAllSettings runs, so any SelectedIndex it sets points
            // into a filled list.
            foreach (String unit in allUnits)
            {
                unitCB.Items.Add(unit);
            }
            unitCB.Items.Add("other -->");
            setAllSettings();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.okBT = new System.Windows.Forms.Button();
            this.cancelBT = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.unitCB = new System.Windows.Forms.ComboBox();
            this.sirenWarnCB = new System.Windows.Forms.CheckBox();
            this.sirenCritCB = new System.Windows.Forms.CheckBox();
            this.unitTB = new System.Windows.Forms.TextBox();
            this.minTB = new System.Windows.Forms.TextBox();
            this.maxTB = new System.Windows.Forms.TextBox();
            this.warnTB = new System.Windows.Forms.TextBox();
            this.critTB = new System.Windows.Forms.TextBox();
            this.inputPanel1 = new Microsoft.WindowsCE.Forms.InputPanel();
            this.SuspendLayout();
            // 
            // okBT
            // 
            this.okBT.Location = new System.Drawing.Point(26, 235);
            this.okBT.Name = "okBT";
            this.okBT.Size = new System.Drawing.Size(72, 20);
            this.okBT.TabIndex = 0;
            this.okBT.Text = "OK";
            this.okBT.Click += new System.EventHandler(this.okBT_Click);
            // 
            // cancelBT
            // 
            this.cancelBT.Location = new System.Drawing.Point(125, 235);
            this.cancelBT.Name = "cancelBT";
            this.cancelBT.Size = new System.Drawing.Size(72, 20);
            this.cancelBT.TabIndex = 1;
            this.cancelBT.Text = "Cancel";
            this.cancelBT.Click += new System.EventHandler(this.cancelBT_Click);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(4, 18);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(34, 20);
            this.label1.Text = "Unit:";
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(4, 53);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(100, 20);
            this.label2.Text = "Minimum Value:";
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(4, 81);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(100, 20);
            this.label3.Text = "Maximum Value:";
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(4, 109);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(100, 20);
            this.label4.Text = "Warning Value:";
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(4, 137);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(100, 20);
            this.label5.Text = "Critical Value:";
            // 
            // unitCB
            // 
            this.unitCB.Location = new System.Drawing.Point(43, 17);
            this.unitCB.Name = "unitCB";
            this.unitCB.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.unitCB.Size = new System.Drawing.Size(76, 22);
            this.unitCB.TabIndex = 7;
            this.unitCB.SelectedIndexChanged += new System.EventHandler(this.unitCB_SelectedIndexChanged);
            // 
            // sirenWarnCB
            // 
            this.sirenWarnCB.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.sirenWarnCB.Location = new System.Drawing.Point(4, 161);
            this.sirenWarnCB.Name = "sirenWarnCB";
            this.sirenWarnCB.Size = new System.Drawing.Size(233, 20);
            this.sirenWarnCB.TabIndex = 8;
            this.sirenWarnCB.Text = "Siren when warning value is reached";
            // 
            // sirenCritCB
            // 
            this.sirenCritCB.Checked = true;
            this.sirenCritCB.CheckState = System.Windows.Forms.CheckState.Checked;
            this.sirenCritCB.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.sirenCritCB.Location = new System.Drawing.Point(4, 187);
            this.sirenCritCB.Name = "sirenCritCB";
            this.sirenCritCB.Size = new System.Drawing.Size(233, 20);
            this.sirenCritCB.TabIndex = 9;
            this.sirenCritCB.Text = "Siren when critical value is reached";
            // 
            // unitTB
            // 
            this.unitTB.Location = new System.Drawing.Point(125, 17);
            this.unitTB.Name = "unitTB";
            this.unitTB.Size = new System.Drawing.Size(72, 21);
            this.unitTB.TabIndex = 10;
            // 
            // minTB
            // 
            this.minTB.Location = new System.Drawing.Point(110, 51);
            this.minTB.Name = "minTB";
            this.minTB.Size = new System.Drawing.Size(59, 21);
            this.minTB.TabIndex = 11;
            // 
            // maxTB
            // 
            this.maxTB.Location = new System.Drawing.Point(110, 79);
            this.maxTB.Name = "maxTB";
            this.maxTB.Size = new System.Drawing.Size(59, 21);
            this.maxTB.TabIndex = 12;
            // 
            // warnTB
            // 
            this.warnTB.Location = new System.Drawing.Point(110, 107);
            this.warnTB.Name = "warnTB";
            this.warnTB.Size = new System.Drawing.Size(60, 21);
            this.warnTB.TabIndex = 13;
            // 
            // critTB
            // 
            this.critTB.Location = new System.Drawing.Point(110, 135);
            this.critTB.Name = "critTB";
            this.critTB.Size = new System.Drawing.Size(60, 21);
            this.critTB.TabIndex = 14;
            // 
            // RoundGaugeSetting
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.ControlBox = false;
            this.Controls.Add(this.critTB);
            this.Controls.Add(this.warnTB);
            this.Controls.Add(this.maxTB);
            this.Controls.Add(this.minTB);
            this.Controls.Add(this.unitTB);
            this.Controls.Add(this.sirenCritCB);
            this.Controls.Add(this.sirenWarnCB);
            this.Controls.Add(this.unitCB);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.cancelBT);
            this.Controls.Add(this.okBT);
            this.Menu = this.mainMenu1;
            this.Name = "RoundGaugeSetting";
            this.Text = "GaugeSetting";
            this.ResumeLayout(false);
        }

        #endregion

        private void numericTB_OnKeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            // Allows digits, backspace (8), Enter (13), '.' and '-'. Their placement and count are
            // not checked here, so OK checks that each field holds a number.
            if (!Char.IsDigit(e.KeyChar) && e.KeyChar != 8 && e.KeyChar != 13 && e.KeyChar != '.' && e.KeyChar != '-')
            {
                // Setting Handled stops the rejected character from reaching the text box.
                e.Handled = true;
            }
            base.OnKeyPress(e);
        }
        /// <summary>
        /// Same filter as the number handler but without '.' and '-', so only digits, backspace and
        /// Enter pass.
        /// </summary>
        private void integerTB_OnKeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            if (!Char.IsDigit(e.KeyChar) && e.KeyChar != 8 && e.KeyChar != 13)
            {
                e.Handled = true;
            }
            base.OnKeyPress(e);
        }
        private void input_GotFocus(object sender, EventArgs e)
        {
            // The panel stays on once shown, until getAllSettings or closing turns it off.
            inputPanel1.Enabled = true;
        }

        private void formClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            inputPanel1.Enabled = false;
        }

        private void setAllSettings()
        {
            // The unit is matched exactly against the preset list. A null or unlisted unit leaves
            // no selection and goes into the free text box.
            unitCB.SelectedIndex = -1;
            for (int i = 0; i < allUnits.Length; i++)
            {
                if (allUnits[i].Equals(_unit))
                {
                    unitCB.SelectedIndex = i;
                    // A preset unit greys out and clears the free text box, so no stale custom
                    // text is shown beside the selection.
                    unitTB.Enabled = false;
                    unitTB.BackColor = Color.Gray;
                    unitTB.Text = "";
                    break;
                }
            }
            if (unitCB.SelectedIndex < 0)
            {
                unitTB.Enabled = true;
                unitTB.BackColor = Color.White;
                unitTB.Text = _unit;
            }

            // The plain "{0}" format uses the current culture, the same culture float.Parse uses,
            // so the text reads back to the same number. For example, 60 is written as "60" and
            // parses back as 60.
            minTB.Text = string.Format("{0}", _minValue);
            maxTB.Text = string.Format("{0}", _maxValue);
            warnTB.Text = string.Format("{0}", _warnValue);
            critTB.Text = string.Format("{0}", _critValue);
            sirenWarnCB.Checked = _sirenOnWarn;
            sirenCritCB.Checked = _sirenOnCrit;
        }

        private void getAllSettings()
        {
            // The input panel is hidden before the fields are read, so it is off when OK closes
            // the dialog.
            inputPanel1.Enabled = false;
            // The last combo entry, "other -->", sits at index allUnits.Length. That entry, or no
            // selection at all, takes the unit from the free text box.
            if (unitCB.SelectedIndex == allUnits.Length || unitCB.SelectedIndex < 0)
            {
                _unit = unitTB.Text;
            }
            else
            {
                _unit = allUnits[unitCB.SelectedIndex];
            }
            // The values are parsed with the device culture. OK has checked that each field holds a
            // number.
            _minValue = float.Parse(minTB.Text);
            _maxValue = float.Parse(maxTB.Text);
            _warnValue = float.Parse(warnTB.Text);
            _critValue = float.Parse(critTB.Text);
            _sirenOnWarn = sirenWarnCB.Checked;
            _sirenOnCrit = sirenCritCB.Checked;
        }

        private void okBT_Click(object sender, EventArgs e)
        {
            float value;
            // The parsed value is thrown away, because only validity matters here. Checking stops
            // at the first field that fails, and a message is shown.
            if (!float.TryParse(minTB.Text, out value) || !float.TryParse(maxTB.Text, out value) || !float.TryParse(warnTB.Text, out value) || !float.TryParse(critTB.Text, out value))
            {
                MessageBox.Show("Please enter a number in each value field.", "Invalid Value");
                return;
            }
            this.DialogResult = DialogResult.OK;
            // Stored values change only after all four fields have passed the check, so a rejected
            // OK leaves the old settings in place.
            getAllSettings();
            Close();
        }

        private void cancelBT_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            // Cancel restores the fields from the stored values, so edits the user discarded do
            // not show the next time the dialog opens.
            setAllSettings();
            Close();
        }

        private void unitCB_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Only the "other -->" entry enables the text box. Picking a preset leaves any old
            // text in the box, but getAllSettings ignores it for that index.
            unitTB.Enabled = (unitCB.SelectedIndex == allUnits.Length);
            unitTB.BackColor = unitTB.Enabled ? Color.White : Color.Gray;
        }

        public string unit
        {
            get { return _unit; }
            // Every setter refreshes all dialog fields, so values set from code show the next time
            // the dialog opens.
            set { _unit = value; setAllSettings(); }
        }
        public float minValue
        {
            get { return _minValue; }
            // Like the other setters, this one rewrites all fields, so any unsaved edits in an
            // open dialog are replaced.
            set { _minValue = value; setAllSettings(); }
        }
        public float maxValue
        {
            get { return _maxValue; }
            set { _maxValue = value; setAllSettings(); }
        }
        public float warnValue
        {
            get { return _warnValue; }
            set { _warnValue = value; setAllSettings(); }
        }
        public float critValue
        {
            get { return _critValue; }
            set { _critValue = value; setAllSettings(); }
        }
        public bool sirenOnWarn
        {
            get { return _sirenOnWarn; }
            set { _sirenOnWarn = value; setAllSettings(); }
        }
        public bool sirenOnCrit
        {
            get { return _sirenOnCrit; }
            set { _sirenOnCrit = value; setAllSettings(); }
        }
    }
}
