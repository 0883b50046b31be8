/*
 * Displays one run's figures in a modal form: a fixed column of names beside a column of values
 * that is rebuilt whenever data is assigned, and a button that closes the form.
 */
namespace allatro {
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Modal window with the summary of the current run. The figures arrive already in the
    /// display units that isEnglishUnit names.
    /// </summary>
    public class SummaryWnd : System.Windows.Forms.Form {
        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.Label captionLabel;
        private System.Windows.Forms.Label namesLabel;
        private System.Windows.Forms.Label valuesLabel;
        private System.Windows.Forms.Button closeBtn;
        private SummaryData _data;

        #region Windows Form Designer generated code
        private void InitializeComponent() {
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.captionLabel = new System.Windows.Forms.Label();
            this.namesLabel = new System.Windows.Forms.Label();
            this.valuesLabel = new System.Windows.Forms.Label();
            this.closeBtn = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // captionLabel
            // 
            this.captionLabel.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.captionLabel.Location = new System.Drawing.Point(4, 4);
            this.captionLabel.Name = "captionLabel";
            this.captionLabel.Size = new System.Drawing.Size(232, 18);
            this.captionLabel.Text = "Test Summary";
            // 
            // namesLabel
            // 
            this.namesLabel.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.namesLabel.Location = new System.Drawing.Point(4, 26);
            this.namesLabel.Name = "namesLabel";
            this.namesLabel.Size = new System.Drawing.Size(110, 200);
            this.namesLabel.Text = "File\r\nVehicle ID\r\nMode\r\nTime (sec)\r\nDistance\r\nMax Speed\r\nAvg Speed\r\n" +
                "Avg G\r\nMax G\r\nMin G\r\nAvg Lat. G\r\nMax Lat. G\r\nMin Lat. G";
            // 
            // valuesLabel
            // 
            this.valuesLabel.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
            this.valuesLabel.Location = new System.Drawing.Point(116, 26);
            this.valuesLabel.Name = "valuesLabel";
            this.valuesLabel.Size = new System.Drawing.Size(120, 200);
            // 
            // closeBtn
            // 
            this.closeBtn.Location = new System.Drawing.Point(84, 240);
            this.closeBtn.Name = "closeBtn";
            this.closeBtn.Size = new System.Drawing.Size(72, 22);
            this.closeBtn.TabIndex = 0;
            this.closeBtn.Text = "Close";
            this.closeBtn.Click += new System.EventHandler(this.closeBtn_Click);
            // 
            // SummaryWnd
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(240, 282);
            this.Controls.Add(this.captionLabel);
            this.Controls.Add(this.namesLabel);
            this.Controls.Add(this.valuesLabel);
            this.Controls.Add(this.closeBtn);
            this.Menu = this.mainMenu1;
            this.MinimizeBox = false;
            this.Name = "SummaryWnd";
            this.Text = "Test Summary";
            this.ResumeLayout(false);
        }
        #endregion

        public SummaryWnd() {
            InitializeComponent();
        }

        private void closeBtn_Click(object sender, EventArgs e) {
            Close();
        }

        public SummaryData data {
            get {
                return _data;
            }
            set {
                // Stored before formatting, so the getter returns the object last assigned.
                _data = value;
                string speedUnit = value.isEnglishUnit ? "mph" : "kph";
                // Builds one line per entry of namesLabel, in the same order, so both columns must
                // change together. The speed unit {7} serves both max and avg speed, and distance
                // takes feet or meter, so with isEnglishUnit a distance of 1234.56 shows as 1234.6
                // feet.
                valuesLabel.Text = String.Format(
                    "{0}\r\n{1}\r\n{2}\r\n{3:0.00}\r\n{4:0.0} {5}\r\n{6:0.0} {7}\r\n{8:0.0} {7}\r\n" +
                    "{9:0.00}\r\n{10:0.00}\r\n{11:0.00}\r\n{12:0.00}\r\n{13:0.00}\r\n{14:0.00}",
                    value.fileName, value.vehicleID, value.mode, value.timeLength,
                    value.distance, value.isEnglishUnit ? "feet" : "meter",
                    value.maxSpeed, speedUnit, value.avgSpeed,
                    value.avgG, value.maxG, value.minG,
                    value.avgLatG, value.maxLatG, value.minLatG);
            }
        }
    }
}
