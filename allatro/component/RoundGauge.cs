/*
 * Draws a round dial gauge: a colored scale with tick labels, a red needle, and a label showing
 * the current value. drawFixPart renders the scale once into gaugeBmpBase. redraw copies that base
 * into gaugeBmp and adds only the needle, so each reading costs one line. drawFixPart ends by
 * calling redraw with the last stored input, so rebuilding the scale also restores the needle. A
 * context menu pauses or resumes updates and opens a settings dialog, after which the scale is
 * rebuilt from the new limits.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace allatro.component
{
    public class RoundGauge : UserControl
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (disposing)
            {
                foreach (IDisposable d in new IDisposable[] { gaugeGraph, gaugeGraphBase, gaugeBmp, gaugeBmpBase, redPen2, redPen10, greenPen10, orangePen10, blackPen8, redBrush, blackBrush, strFormat })
                    d.Dispose();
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
            this.gaugePB = new System.Windows.Forms.PictureBox();
            this.contextMenu1 = new System.Windows.Forms.ContextMenu();
            this.separatorMenu = new System.Windows.Forms.MenuItem();
            this.startCntMenu = new System.Windows.Forms.MenuItem();
            this.stopCntMenu = new System.Windows.Forms.MenuItem();
            this.configCntMenu = new System.Windows.Forms.MenuItem();
            this.outputLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // gaugePB
            // 
            this.gaugePB.ContextMenu = this.contextMenu1;
            this.gaugePB.Location = new System.Drawing.Point(0, 0);
            this.gaugePB.Name = "gaugePB";
            this.gaugePB.Size = new System.Drawing.Size(116, 116);
            // 
            // contextMenu1
            // 
            this.contextMenu1.MenuItems.Add(this.separatorMenu);
            this.contextMenu1.MenuItems.Add(this.startCntMenu);
            this.contextMenu1.MenuItems.Add(this.stopCntMenu);
            this.contextMenu1.MenuItems.Add(this.configCntMenu);
            // 
            // separatorMenu
            // 
            this.separatorMenu.Enabled = false;
            this.separatorMenu.Text = "-------------";
            // 
            // startCntMenu
            // 
            this.startCntMenu.Text = "Start";
            this.startCntMenu.Click += new System.EventHandler(this.startCntMenu_Click);
            // 
            // stopCntMenu
            // 
            this.stopCntMenu.Text = "Stop";
            this.stopCntMenu.Click += new System.EventHandler(this.stopCntMenu_Click);
            // 
            // configCntMenu
            // 
            this.configCntMenu.Text = "Settings";
            this.configCntMenu.Click += new System.EventHandler(this.configCntMenu_Click);
            // 
            // outputLabel
            // 
            this.outputLabel.BackColor = System.Drawing.SystemColors.Info;
            this.outputLabel.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Regular);
            this.outputLabel.ForeColor = System.Drawing.Color.Red;
            this.outputLabel.Location = new System.Drawing.Point(32, 90);
            this.outputLabel.Name = "outputLabel";
            this.outputLabel.Size = new System.Drawing.Size(56, 20);
            this.outputLabel.Text = "0.0";
            this.outputLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // RoundGauge
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.outputLabel);
            this.Controls.Add(this.gaugePB);
            this.Name = "RoundGauge";
            this.Size = new System.Drawing.Size(116, 116);
            this.ResumeLayout(false);
        }

        #endregion

        private PictureBox gaugePB;
        private Label outputLabel;
        private ContextMenu contextMenu1;
        private MenuItem startCntMenu;
        private MenuItem stopCntMenu;
        private MenuItem configCntMenu;
        private MenuItem separatorMenu;
        /// <summary>
        /// Both bitmaps are the picture box size: gaugeBmpBase holds the scale only, and gaugeBmp
        /// holds the scale plus needle and is what the picture box shows.
        /// </summary>
        private Bitmap gaugeBmp;
        private Bitmap gaugeBmpBase;
        private Graphics gaugeGraph;
        private Graphics gaugeGraphBase;
        private static Font font7 = new Font(FontFamily.GenericSansSerif, 7, FontStyle.Bold);
        private static Font font12 = new Font(FontFamily.GenericSansSerif, 12, FontStyle.Bold);
        private Pen redPen2 = new Pen(Color.Red, 2f);
        private Pen redPen10 = new Pen(Color.Red, 10f);
        private Pen greenPen10 = new Pen(Color.Green, 10f);
        private Pen orangePen10 = new Pen(Color.Orange, 10f);
        private Pen blackPen8 = new Pen(Color.Black, 8f);
        private Brush redBrush = new SolidBrush(Color.Red);
        private Brush blackBrush = new SolidBrush(Color.Black);
        /// <summary>
        /// centerP is the dial center; startP and endP are scratch points reused for every line
        /// drawn in drawFixPart and redraw.
        /// </summary>
        private Point centerP = new Point();
        private Point startP = new Point();
        private Point endP = new Point();
        private Point[] pts = new Point[4];
        private RoundGaugeSetting setting = new RoundGaugeSetting();
        /// <summary>
        /// Half the picture box width, 116 / 2 = 58 at the designer size, used as the scale's outer
        /// radius.
        /// </summary>
        private float radius;
        /// <summary>
        /// When false, redraw records the input but draws nothing and plays no sound.
        /// </summary>
        private bool running = true;
        /// <summary>
        /// Degrees left free on each side of the bottom of the dial, so the scale sweeps 360 - 2*60
        /// = 240 degrees.
        /// </summary>
        private int startAng = 60;
        /// <summary>
        /// Last value passed to redraw, before clamping; drawFixPart uses it to put the needle
        /// back.
        /// </summary>
        private float _input;
        private Color _backColor;
        private String[] _array = { "North", "East", "South" };
        private DateTime _date;
        private SIGNAL_TYPE _signal;
        private String oFormat;
        private StringFormat strFormat = new StringFormat();

        /// <summary>
        /// radius, the center and both bitmaps are computed from the picture box size here and are
        /// not recomputed afterwards.
        /// </summary>
        public RoundGauge()
        {
            InitializeComponent();
            radius = gaugePB.Width / 2;
            centerP.X = (int)radius;
            centerP.Y = (int)radius;

            strFormat.Alignment = StringAlignment.Center;
            strFormat.LineAlignment = StringAlignment.Center;
            strFormat.FormatFlags = StringFormatFlags.NoClip;

            gaugeBmp = new Bitmap(gaugePB.Width, gaugePB.Height);
            gaugeGraph = Graphics.FromImage(gaugeBmp);

            gaugeBmpBase = new Bitmap(gaugePB.Width, gaugePB.Height);
            gaugeGraphBase = Graphics.FromImage(gaugeBmpBase);
            // Renders the static scale into a base bitmap. redraw copies it each time and
            // then adds the needle.
            drawFixPart(gaugeGraphBase);

            startCntMenu.Enabled = !running;
            stopCntMenu.Enabled = running;

            outputLabel.BackColor = Color.Gold;

            // Of these properties only the unit setter rebuilds the scale; the limits take effect
            // the next time drawFixPart runs, on paint or after the settings dialog.
            Z_HD_Unit = "°F";
            Z_HD_MinValue = 0;
            Z_HD_WarningValue = 60;
            Z_HD_CriticalValue = 80;
            Z_HD_MaxValue = 100;
            Z_HD_BackColor = Color.Red;
        }

        private void drawFixPart(Graphics g)
        {
            // The angle formula below divides by span, so maxValue must differ from minValue.
            float span = setting.maxValue - setting.minValue;
            // Example: a maximum of 5 gives labels such as 2.50, 50 gives 25.0, and 100 gives 100.
            oFormat = (setting.maxValue < 10) ? "{0:0.00}" : (setting.maxValue < 100) ? "{0:0.0}" : "{0:0}";

            startP.X = (int)(radius);
            // Unit text is centered at (radius, 0.65*radius), which is (58, 37) at the default
            // size, above the hub.
            startP.Y = (int)(0.65 * radius);
            g.Clear(Color.White);
            if (setting.unit != null && setting.unit.Length > 0)
            {
                g.DrawString(setting.unit, font12, blackBrush, startP.X, startP.Y, strFormat);
            }

            int max = 100;
            for (int i = 0; i <= max; i++)
            {
                float v = i * span / max;
                // Maps v onto startAng..360-startAng degrees; x = r - r*sin, y = r + r*cos
                // measures clockwise from straight down. For 0..100, v = 0 gives 60 degrees at (7,
                // 87) lower left, v = 50 points straight up, v = 100 gives 300 degrees at (108,
                // 87) lower right.
                double angle = 2 * Math.PI * (startAng + (360 - 2 * startAng) * v / span) / 360;
                startP.X = (int)(radius - radius * Math.Sin(angle));
                startP.Y = (int)(radius + radius * Math.Cos(angle));
                endP.X = (int)(radius - 0.9 * radius * Math.Sin(angle));
                endP.Y = (int)(radius + 0.9 * radius * Math.Cos(angle));

                // Color follows the tick's actual value: with limits 0..100, warn 60 and critical
                // 80, ticks 0-60 are green, 61-80 orange, 81-100 red.
                Pen pen = (v + setting.minValue <= setting.warnValue) ? greenPen10 : (v + setting.minValue <= setting.critValue) ? orangePen10 : redPen10;
                g.DrawLine(pen, startP.X, startP.Y, endP.X, endP.Y);

                // Every tenth tick, 11 in all, gets a black mark over the colored one and a value
                // label placed inward at 0.75 of the radius.
                if (i % 10 == 0)
                {
                    startP.X = (int)(radius - radius * Math.Sin(angle));
                    startP.Y = (int)(radius + radius * Math.Cos(angle));
                    endP.X = (int)(radius - 0.9 * radius * Math.Sin(angle));
                    endP.Y = (int)(radius + 0.9 * radius * Math.Cos(angle));
                    g.DrawLine(blackPen8, startP.X, startP.Y, endP.X, endP.Y);
                    startP.X = (int)(radius - .75 * radius * Math.Sin(angle));
                    startP.Y = (int)(radius + .75 * radius * Math.Cos(angle));
                    g.DrawString(string.Format(oFormat, v + setting.minValue), font7, redBrush, startP.X, startP.Y, strFormat);
                }
            }
            // Red center hub of radius (int)(0.1*58) = 5 at the default size.
            int r = (int)(.1 * radius);
            g.FillEllipse(redBrush, centerP.X - r, centerP.Y - r, 2 * r, 2 * r);
            // Redraws the needle at the last input over the rebuilt scale.
            redraw(_input);

        }

        /// <summary>
        /// Call for each new reading. Needs the scale already built in gaugeBmpBase by drawFixPart.
        /// </summary>
        public void redraw(float input)
        {
            // Stored before the running check, so a value received while stopped is what the next
            // scale rebuild shows.
            _input = input;
            if (!running)
            {
                return;
            }
            // The alarms test the raw input, before clamping; at or above critValue both sounds
            // are requested, and playSoundSingleton starts a new player only when none is running.
            if (setting.sirenOnWarn && input >= setting.warnValue)
            {
                Utility.playSoundSingleton("horn");
            }
            if (setting.sirenOnCrit && input >= setting.critValue)
            {
                Utility.playSoundSingleton("siren");
            }

            float span = setting.maxValue - setting.minValue;

            gaugeGraph.Clear(Color.White);
            gaugeGraph.DrawImage(gaugeBmpBase, 0, 0);

            // Clamping affects only the drawing, so an out-of-range reading pins the needle at the
            // end of the arc and the label shows the limit.
            if (input < setting.minValue)
            {
                input = setting.minValue;
            }
            if (input > setting.maxValue)
            {
                input = setting.maxValue;
            }

            // Same mapping as the scale ticks: with 0..100, an input of 75 gives 60 + 240*0.75 =
            // 240 degrees, up and to the right.
            double ang = 2 * Math.PI * (startAng + (360 - 2 * startAng) * (input - setting.minValue) / span) / 360;
            startP.X = (int)(radius - radius * Math.Sin(ang));
            startP.Y = (int)(radius + radius * Math.Cos(ang));
            gaugeGraph.DrawLine(redPen2, centerP.X, centerP.Y, startP.X, startP.Y);

            gaugePB.Image = gaugeBmp;

            outputLabel.Text = string.Format("{0:0.0}", input);
        }

        /// <summary>
        /// Rebuilds the scale from whatever the modal settings dialog left in setting.
        /// </summary>
        private void configCntMenu_Click(object sender, EventArgs e)
        {
            setting.ShowDialog();
            drawFixPart(gaugeGraphBase);
            redraw(_input);
        }

        private void startCntMenu_Click(object sender, EventArgs e)
        {
            running = true;
            startCntMenu.Enabled = !running;
            stopCntMenu.Enabled = running;
        }

        /// <summary>
        /// Freezes the display: later redraw calls only store the input.
        /// </summary>
        private void stopCntMenu_Click(object sender, EventArgs e)
        {
            running = false;
            startCntMenu.Enabled = !running;
            stopCntMenu.Enabled = running;
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            this.Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Painting rebuilds the fixed scale, which also redraws the needle at the last input.
            drawFixPart(gaugeGraphBase);
        }
        /// <summary>
        /// Left empty so no background is painted under the child controls.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        public string Z_HD_Unit
        {
            get
            {
                return setting.unit;
            }
            set
            {
                setting.unit = value;
                drawFixPart(gaugeGraphBase);
            }
        }
        public float Z_HD_MinValue
        {
            get
            {
                return setting.minValue;
            }
            set
            {
                this.setting.minValue = value;
            }
        }
        public float Z_HD_MaxValue
        {
            get
            {
                return setting.maxValue;
            }
            set
            {
                this.setting.maxValue = value;
            }
        }
        public float Z_HD_WarningValue
        {
            get
            {
                return setting.warnValue;
            }
            set
            {
                this.setting.warnValue = value;
            }
        }
        public float Z_HD_CriticalValue
        {
            get
            {
                return setting.critValue;
            }
            set
            {
                this.setting.critValue = value;
            }
        }
        public Color Z_HD_BackColor
        {
            get
            {
                return _backColor;
            }
            set
            {
                _backColor = value;
            }
        }
        public String[] Z_HD_Array
        {
            get
            {
                return _array;
            }
            set
            {
                _array = value;
            }
        }
        public SIGNAL_TYPE Z_HD_SignalType
        {
            get
            {
                return _signal;
            }
            set
            {
                _signal = value;
            }
        }
    }
}
