/*
 * Shows a 200×110 borderless, topmost, taskbar-less message box at a position the caller sets;
 * assigning message swaps the label text and repaints it at once.
 */
namespace allatro {
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Small borderless box that stays on top and shows a message while the program works
    /// (zeroing, countdown, waiting for the trigger, saving). The caller places it.
    /// </summary>
    public class WaitBox : System.Windows.Forms.Form {
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label msgLabel;

        #region Windows Form Designer generated code
        /// <summary>
        /// The panel is inset 2 px on every side (2 + 196 + 2 = 200 wide, 2 + 106 + 2 = 110 high),
        /// so the form's ActiveCaption background shows as a thin frame around it.
        /// </summary>
        private void InitializeComponent() {
            this.panel1 = new System.Windows.Forms.Panel();
            this.msgLabel = new System.Windows.Forms.Label();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.SystemColors.Info;
            this.panel1.Controls.Add(this.msgLabel);
            this.panel1.Location = new System.Drawing.Point(2, 2);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(196, 106);
            // 
            // msgLabel
            // 
            this.msgLabel.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.msgLabel.Location = new System.Drawing.Point(4, 4);
            this.msgLabel.Name = "msgLabel";
            this.msgLabel.Size = new System.Drawing.Size(188, 98);
            this.msgLabel.Text = "Please Wait...";
            this.msgLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // WaitBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.SystemColors.ActiveCaption;
            this.ClientSize = new System.Drawing.Size(200, 110);
            this.ControlBox = false;
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "WaitBox";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Please Wait";
            this.TopMost = true;
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion

        public WaitBox() {
            InitializeComponent();
        }

        public string message {
            get {
                return msgLabel.Text;
            }
            set {
                msgLabel.Text = value;
                // Refresh repaints the label right away, so new text shows even while the caller
                // keeps the UI thread busy.
                msgLabel.Refresh();
            }
        }
    }
}
