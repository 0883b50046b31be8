using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace allatro.Tests
{
    /// <summary>
    /// The GPS indicator, GPS speed and distance, the GPS file and the Setting dialog's GPS Test,
    /// with the receiver stand-in (stubs/gps/gpssim) on COM7 in the working directory.
    /// </summary>
    public class GpsTests
    {
        const string Port = "COM7";
        static readonly Type HP = typeof(HandheldPerformer);

        [DllImport("libc")] internal static extern int posix_openpt(int flags);
        [DllImport("libc")] internal static extern int grantpt(int fd);
        [DllImport("libc")] internal static extern int unlockpt(int fd);
        [DllImport("libc")] internal static extern IntPtr ptsname(int fd);
        [DllImport("libc")] internal static extern int symlink(string target, string link);
        [DllImport("libc")] internal static extern IntPtr write(int fd, byte[] buf, IntPtr n);
        [DllImport("libc")] internal static extern int close(int fd);
        [DllImport("libc")] internal static extern int kill(int pid, int sig);
        [DllImport("libc")] internal static extern long readlink(string path, byte[] buf, long size);

        static Process StartReceiver(string track)
        {
            File.WriteAllText("track.txt", track);
            var p = Process.Start(new ProcessStartInfo(Environment.GetEnvironmentVariable("HP_ROOT") + "/bin/Debug/net48/gpssim",
                Port + " track.txt") { UseShellExecute = false, WorkingDirectory = Environment.CurrentDirectory });
            Assert.True(App.WaitUntil(() => File.Exists(Port)), "no receiver link");
            return p;
        }

        /// <summary>Leaves the program as found even after a failure: run stopped, GPS closed, receiver gone.</summary>
        static void Finish(Process receiver)
        {
            if (App.Get(() => App.Field<Button>(App.Main, "startBtn").Text) == "Stop")
                App.Click("startBtn");
            Assert.True(App.WaitUntil(() => App.Field<Button>(App.Main, "startBtn").Text == "Start"));
            if (App.Field<bool>(HP, "gpsThreadRunning"))
                CloseGps();
            if (receiver != null && !receiver.HasExited)
            {
                kill(receiver.Id, 15);
                receiver.WaitForExit(5000);
                File.Delete("track.txt");
            }
        }

        /// <summary>Taps the GPS indicator, as the stylus does, without waiting.</summary>
        static void TapIndicator()
        {
            Control pb = App.Field<Control>(App.Main, "gpsLegendPB");
            App.Post(() => App.Call(pb, "OnClick", EventArgs.Empty));
        }

        static Color Indicator()
        {
            return App.Get(() => App.Field<Bitmap>(App.Main, "gpsLegendMap").GetPixel(1, 1));
        }

        static bool Is(Color c, Color expected) { return c.ToArgb() == expected.ToArgb(); }

        static void OpenGps()
        {
            TapIndicator();
            Assert.True(App.WaitUntil(() => Is(Indicator(), Color.Yellow)), "indicator did not turn yellow");
        }

        static void CloseGps()
        {
            TapIndicator();
            App.Answer(App.WaitForMessage("stop using GPS"), "Yes");
            Assert.True(App.WaitUntil(() => Is(Indicator(), Color.Red) && !HandheldPerformer.gpsPort.IsOpen));
        }

        static void SetKickin(int seconds)
        {
            Setting.gpsKickinThreshold = seconds;
            App.Run(() => App.Call(App.Main, "updateSettingData"));
            App.Run(() => App.Field<Setting>(App.Main, "hsSettings").setAllSettings());
        }

        /// <summary>A Continuous run that stops after the reader has taken the given number of engaged fixes.</summary>
        static void RunUntilEngagedFixes(int fixes)
        {
            HandheldPerformer main = App.Main;
            App.Profile("0 0 1 0\n");
            int loops = App.Field<int>(main, "gpsLoopCount");
            App.ClickDiscarding("modeContMenu", "startBtn");
            bool green = false;
            Assert.True(App.WaitUntil(() => (green |= Is(Indicator(), Color.Green))
                && App.Field<int>(main, "gpsLoopCount") >= loops + fixes, 15000), "GPS did not engage");
            App.Click("startBtn");
            Assert.True(App.WaitUntil(() => App.Field<Button>(main, "startBtn").Text == "Start"));
        }

        [Fact]
        public void IndicatorOpensGpsAndAfterKickinSpeedAndDistanceFollowGps()
        {
            HandheldPerformer main = App.Main;
            Process gps = StartReceiver("48.1173 11.5167\n0 20 0\n");  // 20 knots due north
            try
            {
                TapIndicator();
                WaitBox waitBox = App.Field<WaitBox>(HP, "waitBox");
                Assert.True(App.WaitUntil(() => waitBox.Visible && waitBox.message.Contains("Turning on GPS")));
                Assert.True(App.WaitUntil(() => Is(Indicator(), Color.Yellow)));
                Assert.True(HandheldPerformer.gpsPort.IsOpen);
                Assert.Equal("COM7", HandheldPerformer.gpsPort.PortName);

                SetKickin(1);
                // At rest on the card, so speed and distance can only come from GPS; the indicator
                // blinks green/yellow on engaged fixes.
                RunUntilEngagedFixes(2);
                long engaged = App.Field<long>(HP, "sampleCountGPSStart");
                long count = App.Field<long>(HP, "sampleCount");
                Assert.InRange(engaged, 100, count - 50);
                float[] speed = App.Field<float[]>(HP, "speedData");
                float[] distance = App.Field<float[]>(HP, "distanceData");
                Assert.True(speed[engaged - 1] < 0.01f && distance[engaged - 1] < 0.01f);
                // 20 knots = 10.29 m/s; distance from the first fix grows by that each second.
                Assert.InRange(speed[count - 1], 10.285f, 10.292f);
                // The program keeps latitude as a float: about 0.4 m resolution.
                float steps = distance[count - 1] / 10.289f;
                Assert.True(Math.Round(steps) >= 1 && Math.Abs(steps - Math.Round(steps)) < 0.1, "distance " + distance[count - 1]);

                CloseGps();
            }
            finally
            {
                Finish(gps);
                SetKickin(20);
                App.SetField(HP, "dataStatus", DataStatus.NO_DATA);
            }
        }

        [Fact]
        public void SaveDataWithGpsOutputWritesTheGpsFile()
        {
            HandheldPerformer main = App.Main;
            // Turn on GPS output and a 1 s kick-in on the Setting dialog.
            Form dialog = App.OpenSetting();
            App.Run(() =>
            {
                App.Field<CheckBox>(dialog, "outputGPSCB").Checked = true;
                App.Field<TextBox>(dialog, "gpsKickinTB").Text = "1";
            });
            App.CloseSetting(dialog);
            Assert.NotNull(App.Field(HP, "gpsTimeData"));
            string folder = Path.Combine(Path.GetTempPath(), "hp-gps-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Setting.fileFolder = folder;
            Process gps = StartReceiver("48.1173 11.5167\n0 20 0\n");
            try
            {
                OpenGps();
                RunUntilEngagedFixes(3);
                CloseGps();
                long records = App.Field<long>(HP, "gpsRecordCount");
                Assert.InRange(records, 3, 5);

                int index = App.Field<int>(HP, "fileNameIndex");
                App.Click("fileSaveMenu");
                string gpsFile = string.Format("{0}/{1:000}_gps.txt", folder, index);
                Assert.True(App.WaitUntil(() => App.Field<DataStatus>(HP, "dataStatus") == DataStatus.SAVED));
                string[] rows = File.ReadAllLines(gpsFile).Where(l => l.Length > 0 && !l.StartsWith("#")).ToArray();
                Assert.Equal(records, rows.Length);
                float lastTime = 0;
                foreach (string row in rows)
                {
                    // time, longitude, latitude, speed in mph: due north, so longitude stays.
                    double[] v = row.Split('\t').Select(double.Parse).ToArray();
                    Assert.Equal(4, v.Length);
                    Assert.True(v[0] >= 1 && v[0] > lastTime);
                    lastTime = (float)v[0];
                    Assert.InRange(v[1], 11.51669, 11.51671);
                    Assert.InRange(v[2], 48.1173, 48.1190);
                    Assert.InRange(v[3], 23.0, 23.03);
                }
                WaitBox waitBox = App.Field<WaitBox>(HP, "waitBox");
                Assert.True(App.WaitUntil(() => !waitBox.Visible));
            }
            finally
            {
                Finish(gps);
                Setting.outputGps = false;
                SetKickin(20);
                Setting.fileFolder = "\\My Documents\\Personal";
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void TappingTheIndicatorWithNoReceiverShowsFailedToOpen()
        {
            HandheldPerformer main = App.Main;
            Assert.False(File.Exists(Port));
            TapIndicator();
            MsgBox msgBox = App.Field<MsgBox>(main, "msgBox");
            Assert.True(App.WaitUntil(() => msgBox.Visible
                && App.Field<Label>(msgBox, "captionLabel").Text == "Failed to open GPS Port"));
            Assert.True(Is(Indicator(), Color.Red));
            Assert.False(App.Field<bool>(HP, "gpsThreadRunning"));
            App.Run(() => App.Field<Button>(msgBox, "dismissBtn").PerformClick());

            // With a receiver there, a stop bit setting that no port takes ("None") fails the same way.
            Process receiver = StartReceiver("48.1173 11.5167\n0 0 0\n");
            App.SetField(typeof(Setting), "_gpsStopBitIndex", 0);
            try
            {
                Assert.True(App.WaitUntil(() => !msgBox.Visible));
                TapIndicator();
                Assert.True(App.WaitUntil(() => msgBox.Visible
                    && App.Field<Label>(msgBox, "captionLabel").Text == "Failed to open GPS Port"));
                App.Run(() => App.Field<Button>(msgBox, "dismissBtn").PerformClick());
            }
            finally
            {
                App.SetField(typeof(Setting), "_gpsStopBitIndex", 1);
                Finish(receiver);
            }
        }

        /// <summary>Whether this process has the device open, as /proc lists its descriptors.</summary>
        static bool Holds(string device)
        {
            byte[] buf = new byte[256];
            return Directory.GetFiles("/proc/self/fd").Any(fd =>
            {
                long n = readlink(fd, buf, buf.Length);
                return n > 0 && Encoding.ASCII.GetString(buf, 0, (int)n) == device;
            });
        }

        [Fact]
        public void GpsTestButtonReportsWhetherGprmcArrives()
        {
            Form dialog = App.OpenSetting();
            Button test = App.Field<Button>(dialog, "gpsTestBT");
            Action<string, int> select = (combo, index) => App.Run(() => App.Field<ComboBox>(dialog, combo).SelectedIndex = index);
            TabPage gpsTab = App.Field<TabPage>(dialog, "gpsTab");
            App.Run(() => App.Field<TabControl>(dialog, "settingTabs").SelectedTab = gpsTab);
            // A click counts once the last test has given the tab back, as it does for the stylus.
            Action click = () => { App.Expect(() => gpsTab.Enabled); App.Post(test.PerformClick); };
            Process gps = StartReceiver("48.1173 11.5167\n");
            int master = -1;
            try
            {
                // The port is tested as the tab shows it, before closing stores it; a stop bit
                // that no port takes is reported.
                select("serialPortCB", 3);
                click();
                App.Answer(App.WaitForMessage("cannot open port"), "OK");
                select("serialPortCB", 7);
                select("serialStopBitCB", 0);
                click();
                App.Answer(App.WaitForMessage("cannot open port"), "OK");
                select("serialStopBitCB", 1);
                click();
                App.Answer(App.WaitForMessage("GPS Test Succeeded!"), "OK");
                Finish(gps);
                Assert.False(File.Exists(Port));
                click();
                App.Answer(App.WaitForMessage("cannot open port"), "OK");

                // A receiver without $GPRMC fails the test, and the port is closed again.
                master = posix_openpt(0x102);  // O_RDWR | O_NOCTTY
                Assert.True(master >= 0 && grantpt(master) == 0 && unlockpt(master) == 0);
                string slave = Marshal.PtrToStringAnsi(ptsname(master));
                Assert.Equal(0, symlink(slave, Port));
                click();
                // The window's thread is reading the port, so this thread watches for the open.
                for (int i = 0; i < 100 && !Holds(slave); i++)
                    System.Threading.Thread.Sleep(50);
                Assert.True(Holds(slave), "the test did not open the port");
                System.Threading.Thread.Sleep(500);
                byte[] line = Encoding.ASCII.GetBytes("$GPGGA,123519,4807.038,N,01131.000,E,1,08,0.9,545.4,M,46.9,M,,*47\r\n");
                write(master, line, (IntPtr)line.Length);
                App.Answer(App.WaitForMessage("required $GPRMC"), "OK");
                Assert.False(Holds(slave));
            }
            finally
            {
                Finish(gps);
                if (master >= 0)
                {
                    close(master);
                    File.Delete(Port);
                }
                App.CloseSetting(dialog);
            }
        }

        /// <summary>
        /// $GPRMC rules, with sentences written by the test into a pseudo-terminal on COM7: a
        /// sentence without a fix is skipped, the first fix after a start is the origin, ddmm.mmmm
        /// turns into degrees, knots into m/s, and distance is flat-earth from the origin.
        /// </summary>
        [Fact]
        public void GprmcFixesGiveDegreesSpeedAndDistanceFromTheFirstFix()
        {
            HandheldPerformer main = App.Main;
            int master = posix_openpt(0x102);  // O_RDWR | O_NOCTTY
            Assert.True(master >= 0 && grantpt(master) == 0 && unlockpt(master) == 0);
            Assert.Equal(0, symlink(Marshal.PtrToStringAnsi(ptsname(master)), Port));
            try
            {
                App.SetField(HP, "lastDataFromGPS", new SampleData());
                TapIndicator();
                Assert.True(App.WaitUntil(() => HandheldPerformer.gpsPort != null && HandheldPerformer.gpsPort.IsOpen));
                App.SetField(typeof(HandheldPerformer).Assembly.GetType("allatro.ProgState"), "gpsJustStart", true);
                byte[] lines = Encoding.ASCII.GetBytes(
                    "$GPGGA,123519,4807.038,N,01131.000,E,1,08,0.9,545.4,M,46.9,M,,*47\r\n" +  // read by the open
                    "$GPRMC,123519,V,,,,,,,230394,,,N*51\r\n" +
                    "$GPRMC,123520,A,4807.038,N,01131.000,E,000.0,000.0,230394,,,A*7A\r\n" +
                    "$GPRMC,123521,A,4807.098,N,01131.090,E,020.0,045.0,230394,,,A*7B\r\n");
                write(master, lines, (IntPtr)lines.Length);
                Assert.True(App.WaitUntil(() => App.Field<SampleData>(HP, "lastDataFromGPS").distance > 0));

                object origin = App.Field(main, "gpsStartReading");
                Assert.Equal(48.1173, App.Field<double>(origin, "latitude"), 5);      // 48° 07.038'
                Assert.Equal(11.516667, App.Field<double>(origin, "longitude"), 5);   // 11° 31.000'
                Assert.Equal(1L, App.Field<long>(HP, "gpsSampleCount"));
                SampleData last = App.Field<SampleData>(HP, "lastDataFromGPS");
                Assert.Equal(10.2888f, last.speed, 3);
                // 0.001° north and 0.0015° east at 48.1173° N: 69.1 mi × 0.001 = 0.0691 mi and
                // 69.1 mi × 0.0015 × cos(48.1173°) = 0.0692 mi, together 0.0978 mi = 157.4 m
                // (latitude is kept as a float: about 0.4 m resolution).
                Assert.InRange(last.distance, 156.9f, 157.9f);

                // After a new start, a fix marked void (with its last position) is skipped, and
                // south and west are negative.
                App.SetField(typeof(HandheldPerformer).Assembly.GetType("allatro.ProgState"), "gpsJustStart", true);
                lines = Encoding.ASCII.GetBytes(
                    "$GPRMC,123522,V,4807.158,N,01131.180,E,020.0,045.0,230394,,,N*6F\r\n" +
                    "$GPRMC,123523,A,3351.000,S,15112.000,W,000.0,000.0,230394,,,A*7C\r\n");
                write(master, lines, (IntPtr)lines.Length);
                Assert.True(App.WaitUntil(() => Math.Abs(App.Field<double>(App.Field(main, "gpsStartReading"), "latitude")) < 40
                    && Math.Abs(App.Field<double>(App.Field(main, "gpsStartReading"), "longitude")) > 100), "the void fix became the origin");
                origin = App.Field(main, "gpsStartReading");
                Assert.Equal(-33.85, App.Field<double>(origin, "latitude"), 5);
                Assert.Equal(-151.2, App.Field<double>(origin, "longitude"), 4);
                CloseGps();
            }
            finally
            {
                Finish(null);
                close(master);
                File.Delete(Port);
            }
        }
    }
}
