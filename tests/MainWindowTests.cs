/*
 * Each test feeds the card a profile and drives the shared main window through App with menu
 * clicks, button presses and private calls. It then reads the window's static buffers and labels
 * to check a recording mode or a data job. The constructor gives each test its own temporary data
 * folder as Setting.fileFolder and marks the data as absent. Dispose stops any run and waits for
 * Continuous mode and the stopped state. It then puts the folder setting back and deletes the
 * folder. Tests restore the settings they change in finally blocks, since Setting is static and
 * the window outlives each test.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using allatro.component;
using Xunit;

namespace allatro.Tests
{
    /// <summary>
    /// Jobs 2 to 12: the recording modes and the data jobs of the main window, driven through its
    /// menu items, buttons and the card stand-in.
    /// </summary>
    public class MainWindowTests : IDisposable
    {
        /// <summary>
        /// One window serves every test, so each test must leave it stopped and in Continuous mode,
        /// which Dispose sees to.
        /// </summary>
        readonly HandheldPerformer main = App.Main;
        /// <summary>
        /// xUnit builds a new instance for each test, so the GUID gives every test a folder of its
        /// own.
        /// </summary>
        readonly string dataDir = Path.Combine(Path.GetTempPath(), "hp-data-" + Guid.NewGuid().ToString("N"));

        public MainWindowTests()
        {
            Directory.CreateDirectory(dataDir);
            Setting.fileFolder = dataDir;
            App.SetField(typeof(HandheldPerformer), "dataStatus", DataStatus.NO_DATA);
        }

        public void Dispose()
        {
            // A start button not reading Start means a run is still going; one click stops it.
            if (App.Text(main, "startBtn") != "Start")
                App.Click("startBtn");
            App.WaitUntil(() => Stopped);
            App.ClickDiscarding("modeContMenu");
            // Waiting for both the mode label and Stopped makes sure the mode switch has finished
            // before the next test starts.
            App.WaitUntil(() => App.Field<Label>(main, "modeLabel").Text == "Mode: Continuous" && Stopped);
            // fileFolder is pointed back at its fixed path before the temp folder is removed
            // together with any files saved into it.
            Setting.fileFolder = "\\My Documents\\Personal";
            Directory.Delete(dataDir, true);
        }

        long SampleCount { get { return App.Static<long>("sampleCount"); } }
        string State { get { return App.Get(() => App.Field(main, "currentState").ToString()); } }
        /// <summary>Stopped, and the window has finished stopping (the reader may stop first).</summary>
        bool Stopped { get { return State == "STOPPED" && App.Text(main, "startBtn") == "Start"; } }
        /// <summary>
        /// The buffers can hold entries past SampleCount; the distance-limit test reads d[n], the
        /// first sample not counted.
        /// </summary>
        float[] Data(string name) { return App.Static<float[]>(name); }
        WaitBox WaitBox { get { return App.Static<WaitBox>("waitBox"); } }

        static void ApplySettings()
        {
            // The window's updateSettingData is called so changed static Setting values such as
            // distLimit take effect; a test that changes one calls it again after restoring.
            App.Run(() => App.Call(App.Main, "updateSettingData"));
        }

        void Run(string modeMenu, string profile)
        {
            App.Profile(profile);
            // Picks the mode through its menu item, then presses Start.
            App.ClickDiscarding(modeMenu, "startBtn");
        }

        [Fact]
        public void AutoStartWaitsForTriggerAndStopsAtDistanceLimit()
        {
            float limit = Setting.distLimit;
            Setting.distLimit = 10;
            ApplySettings();
            try
            {
                // Flat until 3 s, then forward acceleration; the mode waits in READY until the
                // trigger is crossed.
                Run("modeAcceAutoMenu", "0 0 1 0\n3 0 1 -0.5\n");
                App.Expect(() => State == "READY");
                Assert.Contains("Please accelerate", App.Get(() => WaitBox.Visible ? WaitBox.message : ""));
                // The run ends on its own at distance 10, shown in a message answered with OK.
                App.Answer(App.WaitForMessage("distance limit", 15000), "OK");
                App.Expect(() => App.Static<DataStatus>("dataStatus") == DataStatus.NOT_SAVED);
                Assert.Equal("STOPPED", State);
                float[] g = Data("gGdata"), d = Data("distanceData");
                long n = SampleCount;
                // The first stored sample is already above acceTrigger: samples before the trigger
                // are not kept.
                Assert.True(g[0] > Setting.acceTrigger);
                // The sample past the limit ends the run and is not counted.
                Assert.True(d[n - 1] <= 10f && d[n] > 10f);
                Assert.Equal("Unsaved", App.Text(main, "fileStatusLabel"));

                // The acceleration table: time and speed at the first sample past each distance.
                App.Click("viewTableMenu");
                TblWnd table = (TblWnd)App.WaitForForm(f => f is TblWnd);
                DataTable rows = App.Get(() => table.dataTabel);
                Assert.Equal("Acceleration Mode Data Table", App.Get(() => table.title));
                // The row labelled 15 feet is checked against the first sample whose distance is
                // at least 4.572015. Its time and its speed times 2.2369318 are each shown with
                // two decimals. With the limit at 10, only two such rows fit.
                int i = Array.FindIndex(d, x => x >= 4.572015f);
                Assert.Equal(new object[] { "15 feet", string.Format("{0:.00}", Data("timeStamp")[i]),
                    string.Format("{0:.00}", 2.2369318f * Data("speedData")[i]) }, rows.Rows[0].ItemArray.Take(3).ToArray());
                Assert.Equal("30 feet", rows.Rows[1][0]);
                Assert.Equal(2, rows.Rows.Count);
                App.Run(() => table.Close());
            }
            finally
            {
                Setting.distLimit = limit;
                ApplySettings();
            }
        }

        [Fact]
        public void TimeLimitStopsTheRunWithItsMessage()
        {
            float limit = Setting.timeLimit;
            SetTimeLimit("1");
            try
            {
                Run("modeContMenu", "0 0 1 0\n");
                App.Answer(App.WaitForMessage("time limit", 15000), "OK");
                // The window finishes stopping once the message has returned.
                App.Expect(() => App.Static<object>("reasonForStopping").ToString() == "NONE");
                // The run stops before a sample is written over the first.
                float[] times = File.ReadAllLines(Save().Replace('\\', '/')).Where(l => l.Length > 0 && !l.StartsWith("#"))
                    .Select(l => float.Parse(l.Split('\t')[0])).ToArray();
                Assert.Equal(SampleCount, times.Length);
                Assert.Equal(0f, times[0]);
                // A one-second limit gives 99 or 100 rows, starting at time 0 and never going
                // back.
                Assert.InRange(times.Length, 99, 100);
                Assert.True(times.Zip(times.Skip(1), (a, b) => b >= a).All(x => x));
            }
            finally
            {
                // The limit goes back through the dialog as text, the same way it was set.
                SetTimeLimit(limit.ToString());
            }
        }

        /// <summary>Setting > Limit, as a user sets it: the buffers then hold exactly the limit.</summary>
        static void SetTimeLimit(string seconds)
        {
            Setting dialog = App.OpenSetting();
            App.Run(() => App.Field<TextBox>(dialog, "limitTimeTB").Text = seconds);
            App.CloseSetting(dialog);
        }

        [Fact]
        public void CountdownShowsTwoThenOneThenSamples()
        {
            Run("modeAcceCTMenu", "0 0 1 0\n");
            // Each step is awaited in turn: the wait box text ending in TWO, then ONE, then
            // sampling with more than 10 samples and the box gone.
            App.Expect(() => WaitBox.Visible && WaitBox.message.EndsWith("TWO"));
            App.Expect(() => WaitBox.Visible && WaitBox.message.EndsWith("ONE"));
            App.Expect(() => State == "SAMPLING" && SampleCount > 10);
            Assert.False(App.Get(() => WaitBox.Visible));
        }

        [Fact]
        public void BrakingRecordsFromTheBrakeUntilItEnds()
        {
            // Zeroing, 0.3 g forward for 2.5 s, then 0.5 g of braking for 1 s.
            Run("modeBrakeMenu", "0 0 1 0\n2.5 0 1 -0.3\n5 0 1 0.5\n6 0 1 0\n");
            App.Expect(() => State == "READY");
            // The mode waits in READY with the brake prompt until braking crosses brakingTrigger,
            // then stops by itself within 15 s.
            Assert.Contains("hit the brake", App.Get(() => WaitBox.message));
            App.Expect(() => Stopped, 15000);
            float[] g = Data("gGdata"), v = Data("speedData");
            long n = SampleCount;
            // Recording starts on the brake with the speed reached, ends about 0.1 s after it.
            Assert.True(g[0] < Setting.brakingTrigger);
            // v[0] is the speed built up by the 2.5 s forward phase. The 100 to 140 samples cover
            // about 1 s of braking plus the tail, and the last G is back near 0.
            Assert.InRange(v[0], 6.5f, 7.5f);
            Assert.InRange(n, 100, 140);
            Assert.True(g[n - 1] > -0.025f);
            // The deepest G equals -0.5 to one decimal place, the braking level of the profile; 2
            // to 3 is the speed left when recording ends.
            Assert.Equal(-0.5f, g.Take((int)n).Min(), 1);
            Assert.InRange(v[n - 1], 2f, 3f);
        }

        [Fact]
        public void InclinometerShowsTheTiltOfTheCard()
        {
            // This single profile line should put the gauge near 120 degrees, timeLabel at 0.87
            // and gXValueLabel near 0.5.
            App.Profile("0 0 0.866 -0.5\n");
            App.ClickDiscarding("modeIncliMenu");
            InclinoSlide slide = null;
            App.Expect(() => (slide = App.Field<InclinoSlide>(main, "inclinoSlide")) != null
                && Math.Abs(App.Field<float>(slide, "_incline") - 120) < 1
                && App.Field<Label>(main, "timeLabel").Text == "0.87");
            Assert.InRange(float.Parse(App.Text(main, "gXValueLabel")), 0.48f, 0.52f);
            Assert.True(App.Get(() => slide.Parent != null));

            // Painted as the window paints it: from a flat slope to 150 degrees the right part
            // fills up to the cap; half a degree is a flat slope with nothing filled beside it;
            // a second gauge of another size leaves this one's base in place; an enlarged gauge
            // is painted to its new edge.
            int[] painted = App.Get(() =>
            {
                // paint sets the incline, runs OnPaint on a Graphics of the gauge and returns the
                // gauge's bmp, so each pixel is read right after its own paint.
                Func<float, System.Drawing.Bitmap> paint = incline =>
                {
                    slide.incline = incline;
                    using (System.Drawing.Graphics g = slide.CreateGraphics())
                        App.Call(slide, "OnPaint", new PaintEventArgs(g, slide.ClientRectangle));
                    return App.Field<System.Drawing.Bitmap>(slide, "bmp");
                };
                System.Drawing.Size size = slide.Size;
                // The probe points come from fractions of the gauge size; for a 96 by 75 gauge,
                // right is 48 + 43 = 91 and top is 64 - 45 + 2 = 21.
                int right = (int)(.5 * size.Width) + (int)(.45 * size.Width), top = (int)(.86 * size.Height) - (int)(.6 * size.Height) + 2;
                paint(0);
                // The initializer runs left to right, so the 150-degree paint is read before the
                // half-degree one; paint(0) just before starts from a flat slope.
                int[] seen = { paint(150).GetPixel(right - 2, top).ToArgb(), paint(0.5f).GetPixel(right + 2, top).ToArgb(), 0, 0 };
                // The extra gauge is disposed by using once this gauge has been painted again.
                using (new InclinoSlide { Size = new System.Drawing.Size(96, 75) })
                    seen[2] = paint(0).GetPixel(size.Width / 2, (int)(.91 * size.Height)).ToArgb();
                // Grown by 20 each way and probed 10 pixels past the old width, then set back to
                // its size.
                slide.Size = size + new System.Drawing.Size(20, 20);
                seen[3] = paint(0).GetPixel(size.Width + 10, 10).ToArgb();
                slide.Size = size;
                return seen;
            });
            Assert.Equal(System.Drawing.Color.Green.ToArgb(), painted[0]);
            Assert.Equal(System.Drawing.Color.FromArgb(255, 255, 192).ToArgb(), painted[1]);
            Assert.Equal(System.Drawing.Color.Yellow.ToArgb(), painted[2]);
            Assert.Equal(System.Drawing.Color.FromArgb(255, 255, 192).ToArgb(), painted[3]);
            // Switching back to Continuous removes the gauge from the window.
            App.Click("modeContMenu");
            App.Expect(() => slide.Parent == null && Stopped);
        }

        [Fact]
        public void CalibrationShowsAxesAndItsSwitchAppliesCardCalibration()
        {
            // X (forward) calibrated as A = 2, B = 0.1 in the card EEPROM.
            Assert.True(CFCardSource.saveCaliCoeff(2, 2f, 0.1f));
            // The window's card source rereads the coefficients so the new ones are used.
            App.Run(() => App.Field<CFCardSource>(main, "cfCardSource1").reloadCaliCoeff());
            try
            {
                App.Profile("0 0 1 -0.5\n");
                App.ClickDiscarding("modeCaliMenu");
                CaliShowData cali = null;
                App.Expect(() => (cali = App.Field<CaliShowData>(main, "caliShowData")) != null
                    && Math.Abs(float.Parse(App.Field<Label>(cali, "xValueLabel").Text) - 0.5f) < 0.005f);
                Assert.InRange(float.Parse(App.Get(() => App.Field<Label>(cali, "zValueLabel").Text)), 0.99f, 1.01f);
                // verifyCB is toggled through its protected OnClick. With A = 2 and B = 0.1, the X
                // label moves from 0.5 to 0.2, matching (0.5 - 0.1) / 2, and returns to 0.5 on the
                // second click.
                App.Run(() => App.Call(App.Field<CheckBox>(cali, "verifyCB"), "OnClick", EventArgs.Empty));
                App.Expect(() => Math.Abs(float.Parse(App.Field<Label>(cali, "xValueLabel").Text) - 0.2f) < 0.005f);
                App.Run(() => App.Call(App.Field<CheckBox>(cali, "verifyCB"), "OnClick", EventArgs.Empty));
                App.Expect(() => Math.Abs(float.Parse(App.Field<Label>(cali, "xValueLabel").Text) - 0.5f) < 0.005f);
                App.Click("modeContMenu");
            }
            finally
            {
                // Coefficients 1 and 0 are written back and reloaded even on failure.
                CFCardSource.saveCaliCoeff(2, 1f, 0f);
                App.Run(() => App.Field<CFCardSource>(main, "cfCardSource1").reloadCaliCoeff());
            }
        }

        [Fact]
        public void ClearRestartsARunAndDiscardsStoppedDataAfterAsking()
        {
            Run("modeContMenu", "0 0 1 0\n");
            App.Expect(() => SampleCount > 150, 15000);
            // Clear during a run restarts it: the count drops below 50 and the state stays
            // SAMPLING.
            App.Click("clearBtn");
            App.Expect(() => SampleCount < 50);
            Assert.Equal("SAMPLING", State);
            App.Click("startBtn");
            App.Expect(() => Stopped);

            // Once stopped with unsaved data, Clear asks first: Cancel keeps the samples, while OK
            // empties them and blanks the file status.
            App.Click("clearBtn");
            App.Answer(App.WaitForMessage("un-saved data"), "Cancel");
            Assert.True(SampleCount > 0);
            App.Click("clearBtn");
            App.Answer(App.WaitForMessage("un-saved data"), "OK");
            App.Expect(() => SampleCount == 0);
            Assert.Equal("", App.Text(main, "fileStatusLabel"));
        }

        /// <summary>A Continuous run on the card profile, stopped once it has more than the given samples.</summary>
        void Record(string profile, int samples)
        {
            Run("modeContMenu", profile);
            App.Expect(() => SampleCount > samples, 15000);
            App.Click("startBtn");
            App.Expect(() => Stopped);
        }

        /// <summary>A stopped Continuous run of about 1.5 s at 0.2 g, then saved.</summary>
        string RecordAndSave()
        {
            Record("0 0 1 0\n2 0 1 -0.2\n", 150);
            return Save();
        }

        string Save()
        {
            // The name is read before saving, as the file the save then writes to.
            string name = App.Static<string>("saveDataFileName");
            App.Click("fileSaveMenu");
            App.Expect(() => App.Static<DataStatus>("dataStatus") == DataStatus.SAVED);
            // The wait box must also be gone within 5 s before the next click.
            App.Expect(() => !WaitBox.Visible, 5000);
            return name;
        }

        [Fact]
        public void SaveWritesHeaderNoteAndOneRowPerSampleThenLoadReadsItBack()
        {
            Setting.note = "round trip";
            // outputRawData adds the Gx, Gy and Gz columns, giving eight per row. It is reset
            // right after the first save, so the second save below and later tests write without
            // it.
            Setting.outputRawData = true;
            string first;
            try
            {
                first = RecordAndSave();
            }
            finally
            {
                Setting.outputRawData = false;
            }
            first = first.Replace('\\', '/');
            Assert.Equal(dataDir, Path.GetDirectoryName(first));
            Assert.Equal("Saved", App.Text(main, "fileStatusLabel"));
            string[] lines = File.ReadAllLines(first);
            long n = SampleCount;
            Assert.Contains("# Mode:\tCONT", lines);
            Assert.Contains("# Note:\tround trip", lines);
            Assert.Contains("# time\tG\tlat. G\tmph\tft\tGx\tGy\tGz", lines);
            string[] rows = lines.Where(l => l.Length > 0 && !l.StartsWith("#")).ToArray();
            Assert.Equal(n, rows.Length);
            Assert.Equal(8, rows[0].Split('\t').Length);
            float[] v = Data("speedData");
            float lastMph = v[n - 1] * 2.2369318f;
            // The file keeps three decimals.
            Assert.InRange(float.Parse(rows[n - 1].Split('\t')[3]) - lastMph, -0.0006f, 0.0006f);

            // The next run takes the next free number.
            int number = int.Parse(Path.GetFileNameWithoutExtension(first));
            // Names are three-digit numbers: a first file 007.txt makes the next save 008.txt in
            // the same folder.
            Assert.Equal(string.Format("{0}/{1:000}.txt", dataDir, number + 1), RecordAndSave().Replace('\\', '/'));

            // Loading the first file restores its samples, settings lines and mode.
            Setting.note = "changed";
            // Changing the note and the mode first shows that loading puts both back from the
            // file.
            App.Click("modeBrakeMenu");
            App.Click("fileLoadDataMenu");
            App.ChooseFile(first);
            App.Expect(() => App.Text(main, "fileStatusLabel") == "Loaded");
            Assert.Equal(n, SampleCount);
            // Speed is compared within 0.0003, the three-decimal mph tolerance divided by the
            // factor.
            Assert.InRange(Data("speedData")[n - 1] - lastMph / 2.2369318f, -0.0003f, 0.0003f);
            Assert.Equal("round trip", Setting.note);
            Assert.Equal("Mode: Continuous", App.Text(main, "modeLabel"));
            Assert.Equal(Path.GetFileName(first), App.Text(main, "fileTextLabel"));
            Setting.note = "";
        }

        [Fact]
        public void SaveToAFolderThatIsGoneShowsTheErrorAndLeavesTheDataUnsaved()
        {
            Record("0 0 1 0\n", 20);
            // As when the storage card holding the data folder is taken out.
            Directory.Delete(dataDir);
            try
            {
                App.Click("fileSaveMenu");
                // The error appears in the wait box, which then closes on its own within 5 s.
                App.Expect(() => WaitBox.Visible && WaitBox.message.StartsWith("Error saving data"));
                App.Expect(() => !WaitBox.Visible, 5000);
                Assert.Equal("Unsaved", App.Text(main, "fileStatusLabel"));
                Assert.Equal(DataStatus.NOT_SAVED, App.Static<DataStatus>("dataStatus"));
            }
            finally
            {
                // Recreated so that Dispose can delete it.
                Directory.CreateDirectory(dataDir);
            }
        }

        [Fact]
        public void SummaryAndTableShowTheFiguresOfTheSamples()
        {
            Record("0 0 1 0\n2 0 1 -0.2\n", 150);
            long n = SampleCount;
            float[] g = Data("gGdata"), v = Data("speedData");

            App.Click("viewSummaryMenu");
            Form summary = App.WaitForForm(f => f is SummaryWnd);
            // The summary's values are one per CRLF line: index 2 is the mode, 5 the top speed in
            // mph with one decimal, and 7 the mean G with two.
            string[] values = App.Get(() => App.Field<Label>(summary, "valuesLabel").Text).Split(new[] { "\r\n" }, StringSplitOptions.None);
            Assert.Equal("CONT", values[2]);
            Assert.Equal(string.Format("{0:0.0} mph", v.Take((int)n).Max() * 2.2369318f), values[5]);
            Assert.Equal(string.Format("{0:0.00}", g.Take((int)n).Average()), values[7]);
            App.Run(() => summary.Close());

            // One row every 0.1 s: averages of 10 samples.
            App.Click("viewTableMenu");
            TblWnd table = (TblWnd)App.WaitForForm(f => f is TblWnd);
            DataTable rows = App.Get(() => table.dataTabel);
            // n / 10 is integer division, so a last group of fewer than 10 samples makes no row,
            // and row 5 averages samples 50 to 59. The .00 format drops the leading zero on both
            // sides alike.
            Assert.Equal(n / 10, rows.Rows.Count);
            Assert.Equal(string.Format("{0:.00}", g.Skip(50).Take(10).Average()), (string)rows.Rows[5][1]);
            Assert.Equal("Continuous Mode Data Table", App.Get(() => table.title));
            App.Run(() => table.Close());
        }

        [Fact]
        public void GraphMarkersShowASampleThenAveragesBetweenMarkers()
        {
            Record("0 0 1 0\n2 0 1 -0.2\n", 150);
            TimeGraph graph = App.Field<TimeGraph>(main, "timeGraph");
            float[] g = Data("gGdata");
            // tap sends a left press at x and y = 50 straight to the graph's private mouse
            // handler.
            Action<int> tap = x => App.Run(() => App.Call(graph, "graphBox_MouseDown", null,
                new MouseEventArgs(MouseButtons.Left, 1, x, 50, 0)));

            tap(40);
            // Here an x of 40 lands on sample 40, and the G label shows that one sample.
            Assert.Equal(40, App.Static<long>("marker1X"));
            Assert.Equal(string.Format("{0:0.00}", g[40]), App.Text(main, "gXValueLabel"));

            App.Run(() => App.Call(graph, "setMarkerMenu_Click", null, EventArgs.Empty));
            tap(120);
            Assert.Equal("avg G", App.Text(main, "gXTextLabel"));
            // After setMarkerMenu, a second tap at 120 turns the label to avg G over samples 40 to
            // 119: 80 values, with the second marker left out.
            Assert.Equal(string.Format("{0:0.00}", g.Skip(40).Take(80).Average()), App.Text(main, "gXValueLabel"));
        }

        [Fact]
        public void GraphShowsAOneSampleFileAndItsLegendMenuPicksEachChannel()
        {
            string file = Path.Combine(dataDir, "one.txt");
            // A single line with five tab columns is enough for a load.
            File.WriteAllText(file, "0\t0.1\t0\t0\t0\n");
            App.Click("fileLoadDataMenu");
            App.ChooseFile(file);
            App.Expect(() => App.Text(main, "fileStatusLabel") == "Loaded");
            Assert.Equal(1, SampleCount);

            // Menu texts given to the graph make its legend menu; the last item picks the last channel.
            TimeGraph graph = App.Field<TimeGraph>(main, "timeGraph");
            ContextMenu menu = App.Field<ContextMenu>(graph, "legendCntMenu");
            // Four names make four items; the last shows the fourth unit name, and the first item
            // is clicked again to leave the graph on its first channel.
            App.Run(() => graph.legendMenus = new[] { "G", "speed", "distance", "latitude G" });
            App.Run(() => menu.MenuItems[menu.MenuItems.Count - 1].PerformClick());
            Assert.Equal(App.Field<string[]>(typeof(TimeGraph), "_unitNames")[3], App.Text(graph, "unitLabel"));
            App.Run(() => menu.MenuItems[0].PerformClick());
        }

        [Fact]
        public void ExitConfirmsThenSavesSettingsAndClosesTheCard()
        {
            Record("0 0 1 0\n", 20);
            var closing = new System.ComponentModel.CancelEventArgs();
            // With unsaved data, OnClosing asks Do you really want to exit?, and the Cancel answer
            // sets closing.Cancel.
            App.Post(() => App.Call(main, "OnClosing", closing));
            App.Answer(App.WaitForMessage("Do you really want to exit?"), "Cancel");
            App.Expect(() => closing.Cancel);

            // Saved, then Save Data As cancelled in its name dialog.
            Save();
            // Save As on saved data asks first; Yes and then Cancel in the name dialog leaves the
            // data saved, so closing asks the other question.
            App.Click("fileSaveAsMenu");
            App.Answer(App.WaitForMessage("already been saved"), "Yes");
            App.Answer(App.WaitForForm(f => f.GetType().Name == "DialogForm"), "Cancel");
            Setting.saveConfigOnExit = true;
            Setting.vehicleId = "Exit car";
            try
            {
                closing = new System.ComponentModel.CancelEventArgs();
                App.Post(() => App.Call(main, "OnClosing", closing));
                App.Answer(App.WaitForMessage("Are you sure you want to exit?"), "No");
                App.Expect(() => closing.Cancel);
                // This one starts with Cancel true, so the Yes answer is seen clearing it.
                closing = new System.ComponentModel.CancelEventArgs(true);
                App.Post(() => App.Call(main, "OnClosing", closing));
                App.Answer(App.WaitForMessage("Are you sure you want to exit?"), "Yes");
                App.Expect(() => !closing.Cancel);
                // With saveConfigOnExit, exiting writes settings.txt with the vehicle ID and
                // closes the card's device stream.
                Assert.Contains("# Vehicle ID:\tExit car", File.ReadAllLines(App.InstallDir + "settings.txt"));
                Assert.False(App.Field<Stream>(typeof(CFCardSource), "deviceStream").CanRead);
            }
            finally
            {
                Setting.saveConfigOnExit = false;
                Setting.vehicleId = "";
                // The shipped settings.txt is copied back over the one that exit wrote.
                File.Copy(Environment.GetEnvironmentVariable("HP_ROOT") + "/install/settings.txt",
                    App.InstallDir + "settings.txt", true);
            }
            // The next run opens the card again.
            Run("modeContMenu", "0 0 1 0\n");
            App.Expect(() => SampleCount > 20, 15000);
        }

        [Fact]
        public void ValueLabelMenuHidesAndShowsItsCurve()
        {
            Label speed = App.Field<Label>(main, "speedValueLabel");
            ContextMenu menu = App.Field<ContextMenu>(main, "showHideCntMenu");
            MenuItem item = App.Field<MenuItem>(main, "gShowMenu");
            System.Collections.Generic.List<int> curves = App.Field<System.Collections.Generic.List<int>>(typeof(TimeGraph), "displayList");
            App.Run(() =>
            {
                // src_control is set to the speed label so the popup acts on its curve, as if the
                // menu had opened over that label.
                App.SetField(menu, "src_control", speed);
                App.Call(menu, "OnPopup", EventArgs.Empty);
            });
            Assert.Equal("Hide", App.Get(() => item.Text));
            App.Run(() => item.PerformClick());
            Assert.Equal(System.Drawing.Color.Black, App.Get(() => speed.ForeColor));
            // Hiding paints the label black and drops curve 1 from displayList; showing brings
            // back green and 1.
            Assert.DoesNotContain(1, curves);
            App.Run(() => App.Call(menu, "OnPopup", EventArgs.Empty));
            Assert.Equal("Show", App.Get(() => item.Text));
            App.Run(() => item.PerformClick());
            Assert.Equal(System.Drawing.Color.Green, App.Get(() => speed.ForeColor));
            Assert.Contains(1, curves);
        }
    }
}
