/*
 * Draws an inclination gauge: a yellow base strip, a green slope polygon whose shape follows the
 * incline angle, and a label showing that angle in whole degrees. getSize derives the base corners
 * and the slope's fixed corners from the client size, both on construction and on every resize.
 * OnPaint works out the remaining slope corners from the angle, draws everything into an
 * off-screen bitmap and copies it to the screen in one step. Setting incline triggers a repaint,
 * and the empty OnPaintBackground leaves the bitmap to cover the whole area.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace allatro.component
{
    public class InclinoSlide : System.Windows.Forms.UserControl
    {
        private static System.Drawing.Pen blackPen = new Pen(Color.Black, 2);
        private static System.Drawing.Brush greenBrush = new SolidBrush(Color.Green);
        private static System.Drawing.Brush baseBrush = new SolidBrush(Color.Yellow);
        private static System.Drawing.Brush blackBrush = new SolidBrush(Color.Black);
        private static Color bgColor = Color.FromArgb(255, 255, 192);



        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label degreeLabel;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Panel panel1;



        /// <summary>
        /// Angle in degrees; 0, 90 and 180 are drawn as fixed shapes, and every other value goes
        /// through the tangent.
        /// </summary>
        private float _incline = 0;

        private int _width;
        private int _height;
        /// <summary>
        /// The slope's width and height cap are 45% and 60% of the client size, set in getSize.
        /// </summary>
        private int _slide_w;
        private int _slide_h;

        private int _tmp_y;

        /// <summary>
        /// Each instance keeps its own arrays, set from its own size.
        /// </summary>
        private System.Drawing.Point[] pts;
        private System.Drawing.Point[] basePts;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing && components != null )
                components.Dispose();
            if( disposing && bmp != null )
            {
                graphics.Dispose();
                bmp.Dispose();
            }
            base.Dispose( disposing );
        }

        private void InitializeComponent()
        {
            this.degreeLabel = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // degreeLabel
            // 
            this.degreeLabel.Font = new System.Drawing.Font("Tahoma", 24F, System.Drawing.FontStyle.Bold);
            this.degreeLabel.Location = new System.Drawing.Point(0, -3);
            this.degreeLabel.Name = "degreeLabel";
            this.degreeLabel.Size = new System.Drawing.Size(64, 39);
            this.degreeLabel.Text = "0";
            this.degreeLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // label2
            // 
            this.label2.Font = new System.Drawing.Font("Tahoma", 16F, System.Drawing.FontStyle.Bold);
            this.label2.Location = new System.Drawing.Point(64, -3);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(20, 24);
            this.label2.Text = "o";
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.SystemColors.Info;
            this.panel1.Controls.Add(this.degreeLabel);
            this.panel1.Controls.Add(this.label2);
            this.panel1.Location = new System.Drawing.Point(1, 1);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(85, 37);
            // 
            // InclinoSlide
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(192)));
            this.Controls.Add(this.panel1);
            this.Name = "InclinoSlide";
            this.Size = new System.Drawing.Size(192, 150);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }



        public InclinoSlide()
        {
            InitializeComponent();
            // pts holds the slope polygon: pts[0] and pts[1] are its bottom corners, and up to
            // three more points form the top, with any unused points repeating one another.
            pts = new System.Drawing.Point[5];
            basePts = new System.Drawing.Point[4];
            getSize();
        }

        private void getSize()
        {
            if (pts == null)
            {
                pts = new System.Drawing.Point[5];
            }
            if (basePts == null)
            {
                basePts = new System.Drawing.Point[4];
            }
            // get size
            _width = this.ClientRectangle.Width;
            _height = this.ClientRectangle.Height;

            // compute x base
            basePts[0].X = basePts[3].X = (int)(.05 * _width);
            basePts[1].X = basePts[2].X = (int)(.95 * _width);

            // compute y base
            basePts[2].Y = basePts[3].Y = (int)(.86 * _height);
            basePts[0].Y = basePts[1].Y = (int)(.96 * _height);

            // compute slide dim
            _slide_w = (int)(.45 * _width);
            _slide_h = (int)(.60 * _height);

            // The slope starts at the horizontal centre on the top edge of the base; at 192 by 150
            // that gives pts[0] = (96,129), pts[1] = (182,129), _slide_w 86 and _slide_h 90.
            pts[0].X = (int)(.5 * _width);
            pts[0].Y = basePts[2].Y;
            pts[1].X = pts[0].X + _slide_w;
            pts[1].Y = pts[0].Y;
        }


        protected override void OnResize(System.EventArgs e)
        {
            getSize();
            base.OnResize(e);
        }

        private Bitmap bmp;
        private Graphics graphics;

        /// <summary>
        /// The bitmap is made on the first paint and made again when the size has changed.
        /// </summary>
        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            // The _width and _height values come from getSize, so the bitmap follows the last
            // resize.
            if (bmp == null || bmp.Width != _width || bmp.Height != _height)
            {
                if (bmp != null)
                {
                    graphics.Dispose();
                    bmp.Dispose();
                }
                bmp = new Bitmap(_width, _height);
                graphics = Graphics.FromImage(bmp);
            }
            Graphics DisplayGraphics = e.Graphics;

            // In every branch the right edge of the slope stays vertical at pts[1].X.
            pts[2].X = pts[1].X;

            if (_incline == 0)
            {
                // At 0 every top point collapses onto pts[1], leaving a flat shape with no area.
                pts[2] = pts[3] = pts[4] = pts[1];
            }
            else if (_incline == 90)
            {
                // At 90 the slope fills a full rectangle _slide_w wide and _slide_h tall, with
                // pts[4] repeating pts[3].
                pts[2].X = pts[1].X;
                pts[2].Y = basePts[2].Y - _slide_h;
                pts[3].X = pts[0].X;
                pts[3].Y = pts[2].Y;
                pts[4] = pts[3];
            }
            else if (_incline == 180)
            {
                pts[2].X = pts[1].X;
                pts[2].Y = basePts[2].Y - _slide_h;
                // At 180 the shape runs left to the base's left edge at full cap height, so it
                // fills from basePts[0].X to pts[1].X.
                pts[3].X = basePts[0].X;
                pts[3].Y = pts[2].Y;
                pts[4].X = pts[3].X;
                pts[4].Y = pts[0].Y;
            }
            else
            {
                // The rise over the flat edge is _slide_w * tan(angle in radians). At 30 degrees
                // with _slide_w 86 the rise is 49.
                _tmp_y = (int)(_slide_w * Math.Tan((Math.PI * 2 * _incline) / 360));
                // If the angle is under 90 degrees and the rise fits under the height cap, the
                // shape is a triangle and the extra points collapse onto the tip. A rise that
                // truncates to 0 gives a flat slope.
                if (_incline < 90 && _tmp_y < _slide_h)
                {
                    pts[2].Y = pts[1].Y - _tmp_y;
                    pts[3] = pts[2];
                    pts[4] = pts[3];
                }
                else if (_tmp_y <= 0 && _tmp_y > -_slide_h)
                {
                    pts[2].Y = (basePts[2].Y - _slide_h);
                    pts[3].X = pts[4].X = basePts[0].X;
                    pts[3].Y = (basePts[2].Y - _slide_h);
                    pts[4].Y = (pts[1].Y + _tmp_y);
                }
                else
                {
                    // Otherwise the rise passes the cap, so the top is cut at cap height and
                    // pts[3].X is where the slope line meets it. At 70 degrees the rise would be
                    // 236, and pts[3].X = 96 + (int)(90 / 2.747) = 128.
                    pts[2].Y = (basePts[2].Y - _slide_h);
                    pts[3].X = (pts[0].X + (int)((pts[1].Y - pts[2].Y) / Math.Tan((Math.PI * 2 * _incline) / 360)));
                    pts[3].Y = pts[2].Y;
                    pts[4] = pts[3];
                }
            }

            // The base is filled after the slope, so it covers the slope's bottom edge.
            graphics.Clear(bgColor);
            // The border is inset so that the 2-pixel pen stays inside the bitmap.
            graphics.DrawRectangle(blackPen, new Rectangle(1, 1, _width - 3, _height - 3));
            graphics.FillPolygon(greenBrush, pts);
            graphics.FillPolygon(baseBrush, basePts);
            DisplayGraphics.DrawImage(bmp, 0, 0);

            // The format {0:0} rounds the angle to a whole number.
            degreeLabel.Text = string.Format("{0:0}", _incline);
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // do nothing
        }

        public float incline
        {
            set
            {
                _incline = value;
                // Setter only; Invalidate queues a repaint, and OnPaint reads the new angle.
                this.Invalidate();
            }
        }
    }
}
