/*
 * A borderless, always-on-top message window with a caption strip above a panel that holds the
 * message text and two buttons. Callers set the text and help URL through write-only properties,
 * then show the form. Dragging on the form's own exposed background moves it. Both buttons hide
 * the form rather than close it, and the second also passes the stored URL to
 * PInvoke.invokeBrowser.
 */
namespace allatro {
    using System;
    using System.Drawing;
    using System.ComponentModel;
    using System.Windows.Forms;
    
    /// <summary>
    /// Summary description for MsgBox.
    /// </summary>
    public class MsgBox : System.Windows.Forms.Form {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.Label captionLabel;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button helpBtn;
        private System.Windows.Forms.Button dismissBtn;
        private System.Windows.Forms.Label msgLabel;
        /// <summary>
        /// Pointer position in client coordinates at the moment of the press, used as the drag
        /// anchor.
        /// </summary>
        private int Xdif;
        private int Ydif;
        private bool moving = false;
        private string _helpURL;
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing ) {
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
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.captionLabel = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.msgLabel = new System.Windows.Forms.Label();
            this.helpBtn = new System.Windows.Forms.Button();
            this.dismissBtn = new System.Windows.Forms.Button();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // captionLabel
            // 
            this.captionLabel.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
            this.captionLabel.Location = new System.Drawing.Point(1, 4);
            this.captionLabel.Name = "captionLabel";
            this.captionLabel.Size = new System.Drawing.Size(201, 18);
            this.captionLabel.Text = "Message Title";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.msgLabel);
            this.panel1.Controls.Add(this.helpBtn);
            this.panel1.Controls.Add(this.dismissBtn);
            this.panel1.Location = new System.Drawing.Point(1, 23);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(201, 136);
            // 
            // msgLabel
            // 
            this.msgLabel.Location = new System.Drawing.Point(12, 10);
            this.msgLabel.Name = "msgLabel";
            this.msgLabel.Size = new System.Drawing.Size(173, 90);
            this.msgLabel.Text = "Message body here";
            // 
            // helpBtn
            // 
            this.helpBtn.Location = new System.Drawing.Point(111, 108);
            this.helpBtn.Name = "helpBtn";
            this.helpBtn.Size = new System.Drawing.Size(74, 20);
            this.helpBtn.TabIndex = 1;
            this.helpBtn.Text = "Go To Help";
            this.helpBtn.Click += new System.EventHandler(this.helpBtn_Click);
            // 
            // dismissBtn
            // 
            this.dismissBtn.Location = new System.Drawing.Point(12, 108);
            this.dismissBtn.Name = "dismissBtn";
            this.dismissBtn.Size = new System.Drawing.Size(74, 20);
            this.dismissBtn.TabIndex = 0;
            this.dismissBtn.Text = "Dismiss";
            this.dismissBtn.Click += new System.EventHandler(this.dismissBtn_Click);
            // 
            // MsgBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(203, 160);
            this.ControlBox = false;
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.captionLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "MsgBox";
            this.Text = "Handheld Performer";
            this.TopMost = true;
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion
        
        public MsgBox() {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            
            // The form's ActiveCaption background shows only as the title strip and the one-pixel
            // margins around the label and panel.
            panel1.BackColor = SystemColors.Window;
            captionLabel.ForeColor = SystemColors.ActiveCaptionText;
            this.BackColor = SystemColors.ActiveCaption;
            // Attached to the form only, so presses on the label, panel or buttons go to those
            // controls and never start a drag.
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.MsgBox_MouseDown);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.MsgBox_MouseUp);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.MsgBox_MouseMove);
        }

        void MsgBox_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e) {
            moving = true;
            Xdif = e.X;
            Ydif = e.Y;
        }
        void MsgBox_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            moving = false;
            // Moving the form shifts its client coordinates, so e.X-Xdif is the offset since the
            // last move: at (100,50), pressed at (10,5), pointer now at (30,8) gives (120,53).
            this.Location = new System.Drawing.Point(this.Location.X+e.X-Xdif, this.Location.Y+e.Y-Ydif);
        }
        void MsgBox_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e) {
            if (moving) {
                this.Location = new System.Drawing.Point(this.Location.X+e.X-Xdif, this.Location.Y+e.Y-Ydif);

            }
        }
        private void dismissBtn_Click(object sender, EventArgs e) {
            // Hiding keeps the instance alive so it can be shown again with new text.
            this.Hide();
        }
        private void helpBtn_Click(object sender, EventArgs e) {
           this.Hide();
           // _helpURL stays null unless helpURL was set, and is passed on unchecked.
           PInvoke.invokeBrowser(_helpURL, null );
        }

        public string helpURL {
            set {
                _helpURL = value;
            }
        }
        public string caption {
            set {
                captionLabel.Text = value;
            }
        }
        public string message {
            set {
                msgLabel.Text = value;
            }
        }
        /// <summary>
        /// b1Text labels the dismiss button and b2Text the help button, whatever they are renamed
        /// to.
        /// </summary>
        public string b1Text {
            set {
                dismissBtn.Text = value;
            }
        }
        public string b2Text {
            set {
                helpBtn.Text = value;
            }
        }
    }
}
