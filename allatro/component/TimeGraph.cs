/*
 * Draws multi-channel sample data as a line plot in a WinForms control. A horizontal slider picks
 * the visible span of samples, and a vertical slider with zoom buttons picks the value range. A
 * legend shows axis values for one channel, and up to two vertical markers can be placed. Each
 * canvas is an off-screen Bitmap drawn through its Graphics and given to a PictureBox as its
 * Image. Callers set the data properties, then call init; during sampling drawOnePeriod adds new
 * columns bit by bit, while refreshPanel and redrawGraph repaint the whole window from the buffer.
 * The view is kept as fractions xStartR..xEndR and yStartR..yEndR in 0..1 of the sample count and
 * of each channel's value range.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace allatro.component
{
	/// <summary>
	/// The bitmaps, data, zoom and markers are held in static fields, so every TimeGraph
	/// instance shares them.
	/// </summary>
	public class TimeGraph : UserControl
	{
		private const string zeroString = "000000000000";
		private static Bitmap graphBmp, xSlideBmp, ySlideBmp;
		private static Bitmap legendBmp, timeDispBmp;
		private static System.Drawing.Graphics graphGraph, xSlideGraph, ySlideGraph, legendGraph, timeDispGraph;
		/// <summary>
		/// graphX is the rightmost column, where the black border line is drawn, and graphY is the
		/// plot height. init sets both, so they stay zero until some instance has run init.
		/// </summary>
		private static int graphX, graphY;
		private static int xSlideWidth, ySlideWidth;
		/// <summary>
		/// _sampleCountGPSStart is the sample index from which the time bar turns green; a negative
		/// value means none.
		/// </summary>
		private static long _sampleCount = 0;
		private static long _sampleCountGPSStart = -1;
		/// <summary>
		/// Every data read takes its index modulo this size, so the buffers act as a ring; it must
		/// be nonzero before anything is drawn.
		/// </summary>
		private static long _dataBufSize;
		/// <summary>
		/// Marker positions are sample indexes, and -1 means unset. Marker 1 is drawn black once
		/// _isMarker1Set is true, and yellow before that.
		/// </summary>
		private static long _marker1X = -1, _marker2X = -1;
		private static bool _isMarker1Set;
		private static int _gridNumber = 7;
		private static int _channelCount = 2;
		private static int currentLegend = 0;
		private static int _curveLineWidth = 2;
		/// <summary>
		/// The visible window as fractions: for x, of _sampleCount; for y, of each channel's
		/// _yRanges span. Sliders and zoom buttons move these, and every redraw maps through them.
		/// </summary>
		private static float yStartR = 0, yEndR = 1, xStartR = 0, xEndR = 1;
		/// <summary>
		/// Number of samples averaged into one pixel column; the zoom buttons halve or double it
		/// within 1..16.
		/// </summary>
		private static int _xZoomFactor = 1;
		/// <summary>
		/// Per channel [min, max] in units after _scale is applied; init defaults each channel to
		/// -1..1.
		/// </summary>
		private static float[,] _yRanges;

		private static Pen blackPen = new Pen(Color.Black);
		private static Pen yellowPen = new Pen(Color.Yellow);
		private static Pen gridPen = new Pen(Color.LightGray);
		private static Brush yellowBrush = new SolidBrush(Color.Yellow);
		private static Brush greenBrush = new SolidBrush(Color.LightGreen);
		private static List<Pen> penTable = new List<Pen>();
		private static List<Brush> brushTable = new List<Brush>();
		private static Font font8 = new Font(FontFamily.GenericSansSerif, 8, FontStyle.Regular);
		private static Font font7 = new Font(FontFamily.GenericSansSerif, 7, FontStyle.Regular);
		private static Font font16 = new Font(FontFamily.GenericSansSerif, 16, FontStyle.Regular);
		/// <summary>
		/// Channel indexes currently plotted, in drawing order.
		/// </summary>
		private static List<int> displayList = new List<int>();
		private static int downX, downY;
		/// <summary>
		/// lastDrawPos is the sample up to which drawOnePeriod has drawn; lastRefreshPos is
		/// _sampleCount at the last time the plot wrapped.
		/// </summary>
		private static long lastDrawPos, lastRefreshPos;
		private static int xSlideStart, xSlideEnd;
		private static int _intDigits = 1, _decDigits = 2;

		private static float[] _timeStamp;
		/// <summary>
		/// Data comes either as a preloaded [channel, sample] array or as per-channel arrays in
		/// _dataList; _dataSet is read when both are set.
		/// </summary>
		private static float[,] _dataSet;
		private static float[] _scale;
		private static List<float[]> _dataList;
		private static string[] _unitNames;
		private static string[] _channelNames;
		private static string[] dataFormats;
		private static Point[] linePts;
		private static Point[] linePts1;
		private TimeGraphCallBack _callBackFunc = null;
		private string[] _legendMenus;
		static bool toClearGraph = false;
		private System.ComponentModel.IContainer components;
		private Label unitLabel;
		private PictureBox legendBox;
		private Button yZoomInBT;
		private PictureBox ySlideBox;
		private PictureBox timeDispBox;
		private PictureBox graphBox;
		private PictureBox xSlideBox;
		private Button yZoomOutBT;
		private Button xZoomInBT;
		private Button xZoomOutBT;
		private Label xZoomLabel;
		private ContextMenu legendCntMenu;
		private ContextMenu markerCntMenu;
		private MenuItem setMarkerMenu;
		private MenuItem removeMarkerMenu;
		private Panel panel1;

		/// <summary>
		/// Wires the mouse and button handlers and creates the five canvases sized to their boxes.
		/// Every instance replaces the shared static bitmaps.
		/// </summary>
		public TimeGraph()
		{
			InitializeComponent();

			graphBox.MouseUp += new MouseEventHandler(graphBox_MouseUp);
			graphBox.MouseDown += new MouseEventHandler(graphBox_MouseDown);
			graphBox.MouseMove += new MouseEventHandler(graphBox_MouseMove);
			xSlideBox.MouseUp += new MouseEventHandler(xSlideBox_MouseUp);
			xSlideBox.MouseDown += new MouseEventHandler(xSlideBox_MouseDown);
			xSlideBox.MouseMove += new MouseEventHandler(xSlideBox_MouseMove);
			ySlideBox.MouseUp += new MouseEventHandler(ySlideBox_MouseUp);
			ySlideBox.MouseDown += new MouseEventHandler(ySlideBox_MouseDown);
			ySlideBox.MouseMove += new MouseEventHandler(ySlideBox_MouseMove);
			yZoomInBT.Click += new EventHandler(yZoomInBT_Click);
			yZoomOutBT.Click += new EventHandler(yZoomOutBT_Click);
			xZoomInBT.Click += new EventHandler(xZoomInBT_Click);
			xZoomOutBT.Click += new EventHandler(xZoomOutBT_Click);

			legendBmp = new Bitmap(legendBox.Width, legendBox.Height);
			legendGraph = Graphics.FromImage(legendBmp);
			legendBox.Image = legendBmp;

			graphBmp = new Bitmap(graphBox.Width, graphBox.Height);
			graphGraph = Graphics.FromImage(graphBmp);
			graphGraph.Clear(Color.White);
			graphGraph.DrawLine(blackPen, graphX, 0, graphX, graphY);
			graphBox.Image = graphBmp;

			ySlideBmp = new Bitmap(ySlideBox.Width, ySlideBox.Height);
			ySlideGraph = Graphics.FromImage(ySlideBmp);
			ySlideGraph.Clear(Color.White);
			ySlideGraph.DrawRectangle(blackPen, 0, 0, ySlideBox.Width - 1, ySlideBox.Height - 1);
			ySlideBox.Image = ySlideBmp;

			timeDispBmp = new Bitmap(timeDispBox.Width, timeDispBox.Height);
			timeDispGraph = Graphics.FromImage(timeDispBmp);
			timeDispGraph.Clear(Color.White);
			timeDispGraph.DrawRectangle(blackPen, 0, 0, timeDispBox.Width - 1, timeDispBox.Height - 1);
			timeDispBox.Image = timeDispBmp;

			xSlideBmp = new Bitmap(xSlideBox.Width, xSlideBox.Height);
			xSlideGraph = Graphics.FromImage(xSlideBmp);
			xSlideGraph.Clear(Color.White);
			xSlideGraph.DrawRectangle(blackPen, 0, 0, xSlideBox.Width - 1, xSlideBox.Height - 1);
			xSlideBox.Image = xSlideBmp;
		}


		/// <summary>
		/// Reads _channelCount, _yRanges, _unitNames and _channelNames, so the data properties must
		/// be set before this call. Pens, brushes and displayList entries are appended per channel.
		/// </summary>
		public void init()
		{
			for (int i = 0; i < _channelCount; i++)
			{
				brushTable.Add(new SolidBrush(CONSTANT.Colors[i]));
				penTable.Add(new Pen(CONSTANT.Colors[i], (float)_curveLineWidth));
			}

			if (_yRanges == null)
			{
				_yRanges = new float[_channelCount, 2];
				for (int i = 0; i < _channelCount; i++)
				{
					_yRanges[i, 0] = -1;
					_yRanges[i, 1] = 1;
				}
			}
			dataFormats = new string[_channelCount];
			for (int j = 0; j < _channelCount; j++)
			{
				// Fewer decimals as the range max grows: a max of 5 gives three decimals (2.5
				// shows as 2.500), 50 gives two, 500 one, and 5000 none.
				if (_yRanges[j, 1] < 10)
					dataFormats[j] = "{0:0.000}";
				else if (_yRanges[j, 1] < 100)
					dataFormats[j] = "{0:0.00}";
				else if (_yRanges[j, 1] < 1000)
					dataFormats[j] = "{0:0.0}";
				else
					dataFormats[j] = "{0:0}";
			}

			graphX = graphBox.Width - 1;
			graphY = graphBox.Height;
			// Thickness of the slider fill: the box size minus the two border pixels.
			xSlideWidth = xSlideBox.Height - 2;
			ySlideWidth = ySlideBox.Width - 2;
			for (int i = 0; i < _channelCount; i++)
				displayList.Add(i);

			setMarkerMenu.Enabled = false;
			removeMarkerMenu.Enabled = false;
			xZoomLabel.Text = "X Zoom: 1:" + _xZoomFactor;
			xZoomOutBT.Enabled = true;
			xZoomInBT.Enabled = (_xZoomFactor != 1);

			//initialize linePts
			linePts = new Point[graphX];

			unitLabel.Text = _unitNames[0];

			updateLegendMenu();

			// Ends by clearing, so the control starts empty with the sizes just computed.
			clearAll();
		}

		/// <summary>
		/// Falls back to the channel names, or to "Channel i", when no menu texts were given. The
		/// items are built afresh each time this runs.
		/// </summary>
		private void updateLegendMenu()
		{
			legendCntMenu.MenuItems.Clear();
			if (_legendMenus == null || _legendMenus.Length == 0)
			{
				_legendMenus = new string[_channelCount];
				for (int i = 0; i < _channelCount; i++)
					_legendMenus[i] = (_channelNames != null) ? _channelNames[i] : ("Channel " + i);
			}

			for (int i = 0; i < _legendMenus.Length; i++)
			{
				MenuItem cmItem = new MenuItem();
				cmItem.Text = _legendMenus[i];
				cmItem.Click += new EventHandler(legendMenu_Click);
				legendCntMenu.MenuItems.Add(cmItem);
			}
		}

		/// <summary>
		/// Adds the samples from lastDrawPos up to pos to the plot without clearing it, one column
		/// per _xZoomFactor averaged samples. It returns until at least one full column of new
		/// samples exists. pos is rounded down to a multiple of the zoom: with zoom 4, lastDrawPos
		/// 8 and pos 19, pos becomes 16 and totalSteps is 2, drawn as 3 points.
		/// </summary>
		public void drawOnePeriod(long pos)
		{
			if (pos - lastDrawPos < _xZoomFactor)
				return;
			
			pos = _xZoomFactor * (int)(pos / _xZoomFactor);
			int totalSteps = (int)(pos - lastDrawPos) / _xZoomFactor;

			//ensure new drawn points do not exceed graph width
			totalSteps = Math.Min(totalSteps, graphX);
			// Reallocated only when the point count changes, because DrawLines draws the whole
			// array.
			if (linePts1 == null || linePts1.Length != totalSteps+1)
			{
				linePts1 = new Point[totalSteps+1];
			}

			float amp;
			foreach (int channel in displayList)
			{
				Pen pen = penTable[channel];
				for (int j = 0; j <= totalSteps; j++)
				{
					amp = 0;
					for (int k = 0; k < _xZoomFactor; k++)
					{
						// Once lastDrawPos is past 0, j = 0 repeats the last column already drawn
						// so the new segment joins the old one. In the example above, j = 0 reads
						// samples 4..7 at column 1, and j = 1 and 2 read samples 8..15 at columns
						// 2 and 3.
						long pos0 = lastDrawPos + (lastDrawPos > 0 ? (j-1) : j) * _xZoomFactor + k;
						long pos1 = pos0 % _dataBufSize;
						if (_dataSet != null)
							amp += _dataSet[channel, pos1];
						else if (_dataList != null)
							amp += _dataList[channel][pos1];
					}
					if (_scale != null)
						amp *= _scale[channel];
					// Columns wrap modulo graphX, so the trace sweeps across the plot; reaching
					// column graphX - 1 flags a wipe.
					linePts1[j].X = (int)((lastDrawPos / _xZoomFactor + (j-1)) % graphX);
					linePts1[j].Y = yFromValueToCoor(channel, amp / _xZoomFactor);
					if (linePts1[j].X == graphX - 1)
						toClearGraph = true;
				}
				graphGraph.DrawLines(pen, linePts1);
			}

			// On a wrap, records where the sweep ended and lets refreshPanel update the legend,
			// sliders and x window. clearGraph then wipes the plot and restores the grid for the
			// next sweep.
			if (toClearGraph)
			{
				lastRefreshPos = _sampleCount;
				refreshPanel();
				clearGraph();
				toClearGraph = false;
			}
			graphBox.Image = graphBmp;
			lastDrawPos = pos;
		}

		/// <summary>
		/// Maps a value to a pixel row. The visible range is the yStartR..yEndR slice of the
		/// channel's range, with its bottom at row graphY and its top at row 0. With range -1..1, a
		/// full view and graphY 135, the value 0 gives 135 - 67.5, truncated to 67. Values outside
		/// the window give rows off the canvas.
		/// </summary>
		private int yFromValueToCoor(int channel, float y)
		{
			float yStart0 = _yRanges[channel, 0];
			float yEnd0 = _yRanges[channel, 1];
			float yStart = yStart0 + (yEnd0 - yStart0) * yStartR;
			float yEnd = yStart0 + (yEnd0 - yStart0) * yEndR;
			return (int)(graphY - (y - yStart) * graphY / (yEnd - yStart));
		}

		private void xSlideBox_MouseDown(object sender, MouseEventArgs e)
		{
			downX = e.X;
		}

		/// <summary>
		/// Shifts the window by the drag as a fraction of plot width, clamped so it stays within
		/// 0..1 without changing width, then repaints the plot. MouseMove has already moved the
		/// window and reset downX, so only the last few pixels remain here.
		/// </summary>
		private void xSlideBox_MouseUp(object sender, MouseEventArgs e)
		{
			float delta = (e.X - downX) * 1.0f / graphX;

			if (delta > 0)
			{
				if (xEndR + delta > 1)
					delta = 1 - xEndR;
			}
			if (delta < 0)
			{
				if (xStartR + delta < 0)
					delta = -xStartR;
			}
			xStartR += delta;
			xEndR += delta;

			redrawXSlide();
			redrawGraph();
		}

		/// <summary>
		/// Live drag moves the window but repaints only the slider; the plot is repainted on
		/// release.
		/// </summary>
		private void xSlideBox_MouseMove(object sender, MouseEventArgs e)
		{
			float delta = (e.X - downX) * 1.0f / graphX;
			if (delta > 0)
			{
				if (xEndR + delta > 1)
					delta = 1 - xEndR;
			}
			if (delta < 0)
			{
				if (xStartR + delta < 0)
					delta = -xStartR;
			}
			xStartR += delta;
			xEndR += delta;
			downX = e.X;

			redrawXSlide();
		}

		private void ySlideBox_MouseDown(object sender, MouseEventArgs e)
		{
			downX = e.X;
			downY = e.Y;
		}

		/// <summary>
		/// The legend and plot are repainted only on release.
		/// </summary>
		private void ySlideBox_MouseUp(object sender, MouseEventArgs e)
		{
			redrawLegend();
			redrawGraph();
		}

		private void ySlideBox_MouseMove(object sender, MouseEventArgs e)
		{
			if (e.Y == downY)
				return;

			// Screen y grows downward, so dragging up gives a positive delta and raises the value
			// window.
			float delta = (downY - e.Y) * 1.0f / graphY;

			if (delta > 0)
			{
				if (yEndR + delta > 1)
					delta = 1 - yEndR;
			}
			if (delta < 0)
			{
				if (yStartR + delta < 0)
					delta = -yStartR;
			}
			yStartR += delta;
			yEndR += delta;
			downY = e.Y;

			redrawYSlide();
		}


		/// <summary>
		/// The yellow bar spans the window in pixels: xStartR 0.25, xEndR 0.75 and graphX 199 give
		/// columns 49 and 149, drawn at x 50 with width 100 inside the border. The time bar is then
		/// cleared and shaded green from the start sample onward: fully when the window begins
		/// after it, and from its column when it lies inside the window.
		/// </summary>
		private void redrawXSlide()
		{
			xSlideStart = (int)(xStartR * graphX);
			xSlideEnd = (int)(xEndR * graphX);

			xSlideGraph.Clear(Color.White);
			xSlideGraph.DrawRectangle(blackPen, 0, 0, xSlideBox.Width - 1, xSlideBox.Height - 1);
			xSlideGraph.FillRectangle(yellowBrush, new Rectangle(xSlideStart + 1, 1, xSlideEnd - xSlideStart, xSlideWidth));
			xSlideBox.Image = xSlideBmp;

			timeDispGraph.Clear(Color.White);
			timeDispGraph.DrawRectangle(blackPen, 0, 0, timeDispBox.Width - 1, timeDispBox.Height - 1);
			if (_sampleCountGPSStart < 0)
				return;

			long x0 = (long)(xStartR * _sampleCount);
			long x1 = (long)(xEndR * _sampleCount);
			if (x0 > _sampleCountGPSStart)
				timeDispGraph.FillRectangle(greenBrush, new Rectangle(1, 1, graphX - 1, xSlideWidth));
			else if (x1 > _sampleCountGPSStart)
			{
				// The column is the number of samples between the window start and the start
				// index, divided by the zoom.
				int pos = (int)(_sampleCountGPSStart - x0) / _xZoomFactor;
				timeDispGraph.FillRectangle(greenBrush, new Rectangle(pos + 1, 1, graphX - pos - 1, xSlideWidth));
			}
			timeDispBox.Image = timeDispBmp;
		}

		private void redrawYSlide()
		{
			ySlideGraph.Clear(Color.White);
			ySlideGraph.DrawRectangle(blackPen, 0, 0, ySlideBox.Width - 1, ySlideBox.Height - 1);
			// The fill's top sits at (1 - yEndR) of the height, since higher values sit higher on
			// screen. With graphY 135, yStartR 0 and yEndR 0.5, y is 67 and height is 68.
			int y = (int)(graphY * (1.0f - yEndR));
			int height = (int)(graphY * (yEndR - yStartR) + 1);
			ySlideGraph.FillRectangle(yellowBrush, new Rectangle(1, y, ySlideWidth, height));
			ySlideBox.Image = ySlideBmp;
		}

		/// <summary>
		/// Full repaint from the buffer: border and grid, then markers and curves for the window
		/// starting at sample xStartR * _sampleCount. It stops after the grid when nothing has been
		/// sampled.
		/// </summary>
		private void redrawGraph()
		{
			graphGraph.Clear(Color.White);
			graphGraph.DrawLine(blackPen, graphX, 0, graphX, graphY);
			redrawGridLine();
			if (_sampleCount <= 0)
				return;

			long x0 = (long)(xStartR * _sampleCount);

			// A marker is drawn only if it falls within the graphX * zoom samples after the window
			// start; its column is that offset divided by the zoom.
			if (_marker1X > x0 && _marker1X <= x0 + graphX * _xZoomFactor)
			{
				int xx = (int)((_marker1X - x0) / _xZoomFactor);
				graphGraph.DrawLine(_isMarker1Set ? blackPen : yellowPen, xx, 0, xx, graphY);
			}
			if (_marker2X > x0 && _marker2X <= x0 + graphX * _xZoomFactor)
			{
				int xx = (int)((_marker2X - x0) / _xZoomFactor);
				graphGraph.DrawLine(yellowPen, xx, 0, xx, graphY);
			}

			// The marker menu states are recomputed on every repaint.
			removeMarkerMenu.Enabled = _isMarker1Set;
			setMarkerMenu.Enabled = (_marker1X >= 0 || _marker2X >= 0);

			// Plots at most graphX points, starting at the step that matches xStartR. linePts is
			// resized to totalSteps points, and DrawLines runs only when there are at least two.
			int totalSteps = (int)(_sampleCount / _xZoomFactor);
			int pos = (int)(xStartR * totalSteps);
			totalSteps = Math.Min(totalSteps, graphX);
			if (linePts == null || linePts.Length != totalSteps)
				linePts = new Point[totalSteps];
			foreach (int channel in displayList)
			{
				Pen pen = penTable[channel];
				int count = 0;
				for (int j = 0; j < totalSteps; j++)
				{
					float amp = 0;
					for (int k = 0; k < _xZoomFactor; k++)
					{
						// With zoom 2, pos 10, j 3 and k 1 this is sample 27, wrapped by the
						// buffer size; the plot column is j.
						long p = ((j + pos) * _xZoomFactor + k) % _dataBufSize;
						if (_dataSet != null) //preloaded data
							amp += _dataSet[channel, p];
						else  
							amp += _dataList[channel][p];
					}
					if (_scale != null)
						amp *= _scale[channel];
					int yy = yFromValueToCoor(channel, amp / _xZoomFactor);
					linePts[count].X = count;
					linePts[count].Y = yy;
					count++;
				}
				if (totalSteps > 1)
					graphGraph.DrawLines(pen, linePts);
			}
			
			graphBox.Image = graphBmp;
		}

		/// <summary>
		/// Writes _gridNumber evenly spaced labels for currentLegend in that channel's colour, from
		/// yStart at the bottom to yEnd at the top, with dataFormats setting the decimals. With 7
		/// labels over -1..1, the fourth is exactly 0.
		/// </summary>
		private void redrawLegend()
		{
			float y00;
			int yy;
			string yValue;
			bool zeroWritten = false;

			float yStart0 = _yRanges[currentLegend, 0];
			float yEnd0 = _yRanges[currentLegend, 1];
			float yStart = yStart0 + yStartR * (yEnd0 - yStart0);
			float yEnd = yStart0 + yEndR * (yEnd0 - yStart0);

			legendGraph.Clear(Color.White);
			unitLabel.Text = _unitNames[currentLegend];
			for (int i = 0; i < _gridNumber; i++)
			{
				y00 = yStart + i * (yEnd - yStart) / (_gridNumber - 1);
				yValue = String.Format(dataFormats[currentLegend], y00);
				yy = graphY - i * graphY / (_gridNumber - 1);
				legendGraph.DrawString(yValue, font7, brushTable[currentLegend], 0, yy);
				zeroWritten |= (y00 == 0);
			}

			// If no label landed exactly on 0, a yellow 0 is written at zero's row, matching the
			// yellow line from redrawGridLine.
			if (!zeroWritten)
			{
				yValue = String.Format(dataFormats[currentLegend],0);
				yy = yFromValueToCoor(currentLegend, 0.0f);
				legendGraph.DrawString(yValue, font7, yellowBrush, 0, yy);
			}

			legendBox.Image = legendBmp;
		}

		/// <summary>
		/// Draws the _gridNumber - 2 inner lines at equal steps, skipping the edges. With 7 lines
		/// and graphY 135 they fall at rows 113, 90, 68, 45 and 23. A yellow line then marks zero
		/// for the legend channel.
		/// </summary>
		private void redrawGridLine()
		{
			int yy;
			for (int i = 1; i < _gridNumber-1; i++)
			{
				yy = graphY - i * graphY / (_gridNumber - 1); 
				graphGraph.DrawLine(gridPen, 0, yy, graphX - 1, yy);
			}
			yy = yFromValueToCoor(currentLegend, 0);
			graphGraph.DrawLine(yellowPen, 0, yy, graphX - 1, yy);
		}

		/// <summary>
		/// Narrows the y window by 5% of its height at each end, about its centre; for example 0..1
		/// becomes 0.05..0.95.
		/// </summary>
		private void yZoomInBT_Click(object sender, EventArgs e)
		{
			float zoom = 0.05f * (yEndR - yStartR);
			yStartR += zoom;
			yEndR -= zoom;
			redrawYSlide();
			redrawLegend();
			redrawGraph();
		}

		/// <summary>
		/// Widens the window by 5% of its height at each end, clamped to 0..1.
		/// </summary>
		private void yZoomOutBT_Click(object sender, EventArgs e)
		{
			float zoom = 0.05f * (yEndR - yStartR);
			yStartR = Math.Max(0, yStartR - zoom);
			yEndR = Math.Min(1, yEndR + zoom);
			redrawYSlide();
			redrawLegend();
			redrawGridLine();
			redrawGraph();
		}

		private void graphBox_MouseUp(object sender, MouseEventArgs e)
		{
		}

		/// <summary>
		/// Turns the clicked column into a sample index: window start plus column times zoom,
		/// capped at the last sample. Clicks move marker 1 until Set Marker fixes it; after that
		/// they place marker 2. A marker at 0 is moved to 1, since redrawGraph draws only markers
		/// strictly after the window start. The callback receives marker 1.
		/// </summary>
		private void graphBox_MouseDown(object sender, MouseEventArgs e)
		{
			long markerX = (int)(_sampleCount * xStartR + _xZoomFactor * e.X);
			markerX = (markerX < _sampleCount - 1) ? markerX : (_sampleCount - 1);
			if (!_isMarker1Set)
				_marker1X = markerX;
			else
				_marker2X = markerX;
			if (_marker1X == 0)
				_marker1X = 1;
			if (_marker2X == 0)
				_marker2X = 1;

			redrawGraph();

			if (_callBackFunc != null)
				_callBackFunc(TG_CALLBACKTYPE.MOUSE_DOWN, _marker1X);
		}

		private void graphBox_MouseMove(object sender, MouseEventArgs e)
		{
		}


		/// <summary>
		/// These write-only properties store into the shared statics; most do not repaint, so
		/// callers follow with init, refreshPanel or drawOnePeriod.
		/// </summary>
		public long sampleCount
		{
			set { _sampleCount = value; }
		}

		public long sampleCountGPSStart
		{
			set { _sampleCountGPSStart = value; }
		}
		
		public long dataBufSize
		{
			set { _dataBufSize = value; }
		}

		public int channelCount
		{
			set { _channelCount = value; }
		}

		public float[] timeStamp
		{
			set { _timeStamp = value; }
		}

		public float[,] dataSet
		{
			set { _dataSet = value; }
		}

		public float[] scale
		{
			set { _scale = value; }
		}

		public List<float[]> dataList
		{
			set { _dataList = value; }
		}

		public bool enableLegendMenu
		{
			set
			{
				if (!value)
				{
					legendBox.ContextMenu = null;
					legendBox.Click -= new EventHandler(legendBox_Click);
				}
			}
		}

		public TimeGraphCallBack callBackFunc
		{
			set { _callBackFunc = value; }
		}

		/// <summary>
		/// Updates the label, but the buttons and plot wait for the next refresh.
		/// </summary>
		public int xZoomFactor
		{
			set 
			{ 
				_xZoomFactor = value; 
				xZoomLabel.Text = "X Zoom: 1:" + _xZoomFactor;
			}
		}

		public float[,] yRanges
		{
			set { _yRanges = value; }
		}

		public string[] unitNames
		{
			set { _unitNames = value; }
		}

		public string[] channelNames
		{
			set { _channelNames = value; }
		}

		public int gridNumber
		{
			set { _gridNumber = value; }
		}

		public int intDigits
		{
			set { _intDigits = value; }
		}

		public int decDigits
		{
			set { _decDigits = value; }
		}

		public int curveLineWidth
		{
			set { _curveLineWidth = value; }
		}

		public string[] legendMenus
		{
			set
			{
				_legendMenus = value;
				updateLegendMenu();
			}
		}

		public long marker1
		{
			get { return _marker1X; }
			set { _marker1X = value; }
		}

		public long marker2
		{
			get { return _marker2X; }
			set { _marker2X = value; }
		}

		public bool isMarker1Set
		{
			get { return _isMarker1Set; }
			set { _isMarker1Set = false; }
		}

		/// <summary>
		/// Declared here, it takes the place of Control.Enabled when set through a TimeGraph
		/// reference. It toggles only the plot, the sliders and the zoom buttons.
		/// </summary>
		public bool Enabled
		{
			set
			{
				graphBox.Enabled = value;
				xSlideBox.Enabled = value;
				ySlideBox.Enabled = value;
				xZoomInBT.Enabled = value;
				xZoomOutBT.Enabled = value;
				yZoomInBT.Enabled = value;
				yZoomOutBT.Enabled = value;
			}
		}

		/// <summary>
		/// Adds or removes a channel from displayList without making duplicates, then repaints; the
		/// result is true in every case.
		/// </summary>
		public bool graphOnOff(int chNum, bool isOn)
		{
			int idx = displayList.IndexOf(chNum);
			if (isOn && idx < 0)
				displayList.Add(chNum);
			else if (!isOn && idx >= 0)
				displayList.RemoveAt(idx);
			refreshPanel();
			return true;
		}


		/// <summary>
		/// Resets to empty: markers unset, sample count and drawing position at zero, x window
		/// full. The y window and zoom factor are kept.
		/// </summary>
		public void clearAll()
		{
			graphGraph.Clear(Color.White);
			graphGraph.DrawLine(blackPen, graphX, 0, graphX, graphY);
			graphBox.Image = graphBmp;
			_marker1X = _marker2X = -1;
			_isMarker1Set = false;
			_sampleCount = 0;
			lastDrawPos = 0;
			xStartR = 0;
			xEndR = 1;

			redrawGridLine();
			redrawLegend();
			redrawXSlide();
			redrawYSlide();
		}

		/// <summary>
		/// Wipes only the plot canvas and restores the x slider and grid; the drawing position and
		/// markers stay.
		/// </summary>
		private void clearGraph()
		{
			graphGraph.Clear(Color.White);
			graphGraph.DrawLine(blackPen, graphX, 0, graphX, graphY);
			graphBox.Image = graphBmp;

			redrawXSlide();
			redrawGridLine();
		}

		/// <summary>
		/// Locks user input while live data arrives, then resets. redrawGraph stops after the grid
		/// because the count is now zero.
		/// </summary>
		public void startSampling()
		{
			graphBox.Enabled = false;
			legendBox.Enabled = false;
			xSlideBox.Enabled = false;
			ySlideBox.Enabled = false;

			xZoomInBT.Enabled = false;
			xZoomOutBT.Enabled = false;
			yZoomInBT.Enabled = false;
			yZoomOutBT.Enabled = false;

			clearAll();

			redrawGraph();
			redrawXSlide();
		}

		/// <summary>
		/// Restores input with the same zoom-button limits as xZoomAction, then repaints from the
		/// buffer.
		/// </summary>
		public void stopSampling()
		{
			graphBox.Enabled = true;
			legendBox.Enabled = true;
			xSlideBox.Enabled = true;
			ySlideBox.Enabled = true;

			xZoomInBT.Enabled = (_xZoomFactor != 1);
			xZoomOutBT.Enabled = (_xZoomFactor < 16);
			yZoomInBT.Enabled = true;
			yZoomOutBT.Enabled = true;
			
			refreshPanel();
		}

		/// <summary>
		/// Moves the x window to the newest data before repainting. If the record fits within
		/// graphX columns at this zoom, the window covers all of it. Otherwise it spans graphX *
		/// zoom samples ending at the last one: zoom 2, graphX 199 and 1000 samples give deltaX
		/// 0.398 and xStartR 0.602.
		/// </summary>
		public void refreshPanel()
		{
			if (_sampleCount > 0)
			{
				float deltaX;
				if (_xZoomFactor * graphX > _sampleCount)
				{
					deltaX = 1;
					xStartR = 0;
					xEndR = 1;
				}
				else
				{
					deltaX = _xZoomFactor * graphX * 1.0f / _sampleCount;
					if (xStartR + deltaX > 1)
					{
						xStartR = 1 - deltaX;
						xEndR = 1;
					}
					else
					{
						xStartR = 1 - deltaX;
						xEndR = 1;
					}
				}
			}

			redrawLegend();
			redrawXSlide();
			redrawYSlide();
			redrawGraph();
		}

		/// <summary>
		/// Rewinds the drawing position to the last wrap, repaints, clears the plot and redraws
		/// from there up to the current count, rebuilding the partial sweep.
		/// </summary>
		public void moveGraphTo(long pos)
		{
			lastDrawPos = lastRefreshPos;
			refreshPanel();
			clearGraph();
			drawOnePeriod(_sampleCount);
		}

		/// <summary>
		/// Picks the legend channel by the clicked item's position in the menu.
		/// </summary>
		private void legendMenu_Click(object sender, EventArgs e)
		{
			int i = 0;
			for (; i < legendCntMenu.MenuItems.Count; i++)
			{
				if (sender == legendCntMenu.MenuItems[i])
					break;
			}
			currentLegend = i;
			redrawLegend();
			redrawGraph();
		}

		private void xZoomOutBT_Click(object sender, EventArgs e)
		{
			_xZoomFactor *= 2;
			xZoomAction();
		}

		private void xZoomInBT_Click(object sender, EventArgs e)
		{
			if (_xZoomFactor > 1)
				_xZoomFactor /= 2;
			xZoomAction();
		}

		/// <summary>
		/// The buttons are off during the repaint, then re-enabled within the 1..16 limits.
		/// </summary>
		private void xZoomAction()
		{
			xZoomInBT.Enabled = false;
			xZoomOutBT.Enabled = false;
			refreshPanel();
			redrawYSlide();

			xZoomLabel.Text = "X Zoom: 1:" + _xZoomFactor;

			xZoomInBT.Enabled = (_xZoomFactor != 1);
			xZoomOutBT.Enabled = (_xZoomFactor < 16);
		}

		/// <summary>
		/// Steps currentLegend to the next displayed channel, wrapping at the number of unit names;
		/// with an empty displayList it steps once.
		/// </summary>
		private void legendBox_Click(object sender, EventArgs e)
		{
			do
			{
				currentLegend++;
				if (currentLegend == _unitNames.Length)
					currentLegend = 0;
			} while (displayList.Count!=0 && !displayList.Contains(currentLegend));
			redrawLegend();
			redrawGraph();
		}

		/// <summary>
		/// With marker 1 fixed and marker 2 placed, moves marker 2 into marker 1; otherwise fixes
		/// marker 1, so later clicks place marker 2.
		/// </summary>
		private void setMarkerMenu_Click(object sender, EventArgs e)
		{
			if (_isMarker1Set && _marker2X >= 0)
			{
				_marker1X = _marker2X;
				_marker2X = -1;
			}
			else
				_isMarker1Set = true;
			redrawGraph();
		}

		/// <summary>
		/// Unfixes marker 1; marker 2, if set, takes its place, otherwise marker 1 is cleared. The
		/// callback receives marker 1 in both cases.
		/// </summary>
		private void removeMarkerMenu_Click(object sender, EventArgs e)
		{
			if (_isMarker1Set)
			{
				_isMarker1Set = false;
				if (_marker2X >= 0)
				{
					_marker1X = _marker2X;
					_marker2X = -1;
				}
				else
					_marker1X = -1;
				removeMarkerMenu.Enabled = false;
			}
			
			if (_callBackFunc != null)
				_callBackFunc(TG_CALLBACKTYPE.MOUSE_DOWN, _marker1X);
			redrawGraph();
		}

		/// <summary>
		/// Disposes only the designer components; the static bitmaps, pens and brushes are left as
		/// they are.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Layout: a 200 x 135 plot with the y slider to its left, the time bar above, the x slider
		/// below and the zoom panel at the bottom. The legend click handler and the time bar's
		/// marker menu are attached here.
		/// </summary>
		private void InitializeComponent()
		{
			this.unitLabel = new Label();
			this.legendBox = new PictureBox();
			this.legendCntMenu = new ContextMenu();
			this.yZoomInBT = new Button();
			this.ySlideBox = new PictureBox();
			this.timeDispBox = new PictureBox();
			this.markerCntMenu = new ContextMenu();
			this.setMarkerMenu = new MenuItem();
			this.removeMarkerMenu = new MenuItem();
			this.graphBox = new PictureBox();
			this.xSlideBox = new PictureBox();
			this.yZoomOutBT = new Button();
			this.xZoomInBT = new Button();
			this.xZoomOutBT = new Button();
			this.xZoomLabel = new Label();
			this.panel1 = new Panel();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// unitLabel
			// 
			this.unitLabel.Font = new Font("Tahoma", 8F, FontStyle.Regular);
			this.unitLabel.Location = new Point(0, 0);
			this.unitLabel.Name = "unitLabel";
			this.unitLabel.Size = new Size(24, 12);
			this.unitLabel.Text = "Unit";
			// 
			// legendBox
			// 
			this.legendBox.ContextMenu = this.legendCntMenu;
			this.legendBox.Location = new Point(1, 12);
			this.legendBox.Name = "legendBox";
			this.legendBox.Size = new Size(24, 145);
			this.legendBox.Click += new EventHandler(this.legendBox_Click);
			// 
			// yZoomInBT
			// 
			this.yZoomInBT.Font = new Font("Tahoma", 6F, FontStyle.Bold);
			this.yZoomInBT.Location = new Point(25, 5);
			this.yZoomInBT.Name = "yZoomInBT";
			this.yZoomInBT.Size = new Size(10, 10);
			this.yZoomInBT.TabIndex = 2;
			this.yZoomInBT.Text = "+";
			// 
			// ySlideBox
			// 
			this.ySlideBox.Location = new Point(25, 15);
			this.ySlideBox.Name = "ySlideBox";
			this.ySlideBox.Size = new Size(10, 135);
			// 
			// timeDispBox
			// 
			this.timeDispBox.ContextMenu = this.markerCntMenu;
			this.timeDispBox.Location = new Point(34, 5);
			this.timeDispBox.Name = "timeDispBox";
			this.timeDispBox.Size = new Size(201, 10);
			// 
			// markerCntMenu
			// 
			this.markerCntMenu.MenuItems.Add(this.setMarkerMenu);
			this.markerCntMenu.MenuItems.Add(this.removeMarkerMenu);
			// 
			// setMarkerMenu
			// 
			this.setMarkerMenu.Text = "Set Marker";
			this.setMarkerMenu.Click += new EventHandler(this.setMarkerMenu_Click);
			// 
			// removeMarkerMenu
			// 
			this.removeMarkerMenu.Text = "Remove Marker";
			this.removeMarkerMenu.Click += new EventHandler(this.removeMarkerMenu_Click);
			// 
			// graphBox
			// 
			this.graphBox.Location = new Point(35, 15);
			this.graphBox.Name = "graphBox";
			this.graphBox.Size = new Size(200, 135);
			// 
			// xSlideBox
			// 
			this.xSlideBox.Location = new Point(34, 150);
			this.xSlideBox.Name = "xSlideBox";
			this.xSlideBox.Size = new Size(201, 10);
			// 
			// yZoomOutBT
			// 
			this.yZoomOutBT.Font = new Font("Tahoma", 6F, FontStyle.Bold);
			this.yZoomOutBT.Location = new Point(25, 150);
			this.yZoomOutBT.Name = "yZoomOutBT";
			this.yZoomOutBT.Size = new Size(10, 10);
			this.yZoomOutBT.TabIndex = 7;
			this.yZoomOutBT.Text = "-";
			// 
			// xZoomInBT
			// 
			this.xZoomInBT.Location = new Point(75, 2);
			this.xZoomInBT.Name = "xZoomInBT";
			this.xZoomInBT.Size = new Size(12, 12);
			this.xZoomInBT.TabIndex = 8;
			this.xZoomInBT.Text = "+";
			// 
			// xZoomOutBT
			// 
			this.xZoomOutBT.Location = new Point(93, 2);
			this.xZoomOutBT.Name = "xZoomOutBT";
			this.xZoomOutBT.Size = new Size(12, 12);
			this.xZoomOutBT.TabIndex = 9;
			this.xZoomOutBT.Text = "-";
			// 
			// xZoomLabel
			// 
			this.xZoomLabel.Font = new Font("Tahoma", 8F, FontStyle.Regular);
			this.xZoomLabel.Location = new Point(0, 2);
			this.xZoomLabel.Name = "xZoomLabel";
			this.xZoomLabel.Size = new Size(68, 12);
			this.xZoomLabel.Text = "X Zoom:";
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.xZoomLabel);
			this.panel1.Controls.Add(this.xZoomOutBT);
			this.panel1.Controls.Add(this.xZoomInBT);
			this.panel1.Location = new Point(80, 160);
			this.panel1.Name = "panel1";
			this.panel1.Size = new Size(120, 14);
			// 
			// TimeGraph
			// 
			this.AutoScaleDimensions = new SizeF(96F, 96F);
			this.AutoScaleMode = AutoScaleMode.Dpi;
			this.BackColor = SystemColors.ControlLight;
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.yZoomOutBT);
			this.Controls.Add(this.xSlideBox);
			this.Controls.Add(this.graphBox);
			this.Controls.Add(this.timeDispBox);
			this.Controls.Add(this.ySlideBox);
			this.Controls.Add(this.yZoomInBT);
			this.Controls.Add(this.legendBox);
			this.Controls.Add(this.unitLabel);
			this.Name = "TimeGraph";
			this.Size = new Size(238, 174);
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);
		}

	}
}
