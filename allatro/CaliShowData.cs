/*
 * Displays three readings in fixed-format labels and notifies its owner when the verify checkbox
 * changes. The owner sets callBackFunc and pushes arrays through data. A toggle sends
 * VERIFY_MODE_CHANGED with no payload, so the new state has to be read from isVerifyingMode.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace allatro
{
    public enum CSD_CALLBACKTYPE { NONE, VERIFY_MODE_CHANGED };

    public delegate void CaliShowDataCallBack(CSD_CALLBACKTYPE type, object paras);

    /// <summary>
    /// Calibration-mode panel: the live reading of each axis (X forward, Y lateral, Z vertical)
    /// and the switch that verifies the card calibration. Unchecked, the readings are raw, to
    /// find each axis' min and max; checked, the card calibration is applied to them.
    /// </summary>
    public class CaliShowData : System.Windows.Forms.UserControl
    {
        private System.Windows.Forms.Label xTextLabel;
        private System.Windows.Forms.Label yTextLabel;
        private System.Windows.Forms.Label zTextLabel;
        private System.Windows.Forms.Label xValueLabel;
        private System.Windows.Forms.Label yValueLabel;
        private System.Windows.Forms.Label zValueLabel;
        private System.Windows.Forms.CheckBox verifyCB;
        private CaliShowDataCallBack _callBackFunc = null;
        /// <summary>
        /// Value labels in X, Y, Z order, so index i of data lands on axis i.
        /// </summary>
        private Label[] valueLabels;

        private void InitializeComponent()
        {
            this.xTextLabel = new System.Windows.Forms.Label();
            this.yTextLabel = new System.Windows.Forms.Label();
            this.zTextLabel = new System.Windows.Forms.Label();
            this.xValueLabel = new System.Windows.Forms.Label();
            this.yValueLabel = new System.Windows.Forms.Label();
            this.zValueLabel = new System.Windows.Forms.Label();
            this.verifyCB = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // xTextLabel
            // 
            this.xTextLabel.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
            this.xTextLabel.Location = new System.Drawing.Point(10, 8);
            this.xTextLabel.Name = "xTextLabel";
            this.xTextLabel.Size = new System.Drawing.Size(70, 24);
            this.xTextLabel.Text = "X (G)";
            // 
            // yTextLabel
            // 
            this.yTextLabel.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
            this.yTextLabel.Location = new System.Drawing.Point(10, 40);
            this.yTextLabel.Name = "yTextLabel";
            this.yTextLabel.Size = new System.Drawing.Size(70, 24);
            this.yTextLabel.Text = "Y (G)";
            // 
            // zTextLabel
            // 
            this.zTextLabel.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
            this.zTextLabel.Location = new System.Drawing.Point(10, 72);
            this.zTextLabel.Name = "zTextLabel";
            this.zTextLabel.Size = new System.Drawing.Size(70, 24);
            this.zTextLabel.Text = "Z (G)";
            // 
            // xValueLabel
            // 
            this.xValueLabel.Font = new System.Drawing.Font("Tahoma", 16F, System.Drawing.FontStyle.Regular);
            this.xValueLabel.Location = new System.Drawing.Point(86, 4);
            this.xValueLabel.Name = "xValueLabel";
            this.xValueLabel.Size = new System.Drawing.Size(96, 28);
            this.xValueLabel.Text = "0.000";
            this.xValueLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // yValueLabel
            // 
            this.yValueLabel.Font = new System.Drawing.Font("Tahoma", 16F, System.Drawing.FontStyle.Regular);
            this.yValueLabel.Location = new System.Drawing.Point(86, 36);
            this.yValueLabel.Name = "yValueLabel";
            this.yValueLabel.Size = new System.Drawing.Size(96, 28);
            this.yValueLabel.Text = "0.000";
            this.yValueLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // zValueLabel
            // 
            this.zValueLabel.Font = new System.Drawing.Font("Tahoma", 16F, System.Drawing.FontStyle.Regular);
            this.zValueLabel.Location = new System.Drawing.Point(86, 68);
            this.zValueLabel.Name = "zValueLabel";
            this.zValueLabel.Size = new System.Drawing.Size(96, 28);
            this.zValueLabel.Text = "0.000";
            this.zValueLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // verifyCB
            // 
            this.verifyCB.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.verifyCB.Location = new System.Drawing.Point(10, 108);
            this.verifyCB.Name = "verifyCB";
            this.verifyCB.Size = new System.Drawing.Size(172, 20);
            this.verifyCB.TabIndex = 0;
            this.verifyCB.Text = "Verify calibration";
            this.verifyCB.CheckedChanged += new System.EventHandler(this.verifyCB_CheckedChanged);
            // 
            // CaliShowData
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.SystemColors.Info;
            this.Controls.Add(this.xTextLabel);
            this.Controls.Add(this.yTextLabel);
            this.Controls.Add(this.zTextLabel);
            this.Controls.Add(this.xValueLabel);
            this.Controls.Add(this.yValueLabel);
            this.Controls.Add(this.zValueLabel);
            this.Controls.Add(this.verifyCB);
            this.Name = "CaliShowData";
            this.Size = new System.Drawing.Size(192, 136);
            this.ResumeLayout(false);
        }

        public CaliShowData()
        {
            InitializeComponent();
            // Built after InitializeComponent, which creates the labels.
            valueLabels = new Label[] { xValueLabel, yValueLabel, zValueLabel };
        }

        private void verifyCB_CheckedChanged(object sender, EventArgs e)
        {
            // Fires on every toggle, in either direction; nothing is sent until callBackFunc is
            // set.
            if (_callBackFunc != null)
                _callBackFunc(CSD_CALLBACKTYPE.VERIFY_MODE_CHANGED, null);
        }

        /// <summary>
        /// G, lateral G and vertical G, in that order.
        /// </summary>
        public float[] data
        {
            set
            {
                // Stops at the shorter array: two values update X and Y and leave Z's text as it
                // was. A value of 0.98765 shows as 0.988.
                for (int i = 0; i < valueLabels.Length && i < value.Length; i++)
                    valueLabels[i].Text = String.Format("{0:0.000}", value[i]);
            }
        }

        public bool isVerifyingMode
        {
            get { return verifyCB.Checked; }
        }

        public CaliShowDataCallBack callBackFunc
        {
            set { _callBackFunc = value; }
        }
    }
}
