/*
 * Opens the main window's Other Tools dialog and works each of its tabs. These are the signal
 * generator and its gauge, the gain and input-mode panel, GPS reading over a serial port, linear
 * calibration saved to the card, and sending samples over TCP. Each test opens the dialog on one
 * tab, drives private controls through F and Press, and polls the results or answers message boxes
 * through App. The constructor records the card's input-mode arrays. Dispose closes any visible
 * Tools form before writing those arrays back, because closing sends the Gain tab's modes to the
 * card.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using allatro.component;
using Xunit;

namespace allatro.Tests
{
    /// <summary>
    /// Tool > Other Tools: each tab joined to its partner, and the mended rules of its controls.
    /// Closing the dialog sends the Gain tab's input modes to the card.
    /// </summary>
    public class ToolsTests : IDisposable
    {
        /// <summary>
        /// The card's input-mode arrays as they stood before the test; Dispose writes them back
        /// into the card's fields.
        /// </summary>
        readonly bool[] singleEnded, uniPolar;

        public ToolsTests()
        {
            // The main window opens the card.
            Assert.NotNull(App.Main);
            singleEnded = App.Field<bool[]>(typeof(CFCardSource), "_singleEndded");
            uniPolar = App.Field<bool[]>(typeof(CFCardSource), "_uniPolar");
        }

        /// <summary>Closes the dialog, even after a failure, and puts the card's input modes back.</summary>
        public void Dispose()
        {
            // Taken as an array, so that closing forms does not change the collection while it is
            // being walked.
            foreach (Tools tools in App.Get(() => Application.OpenForms.OfType<Tools>().Where(f => f.Visible).ToArray()))
                Close(tools);
            // Written back after the closes, because each close sends the Gain tab's modes to the
            // card and would overwrite them.
            App.SetField(typeof(CFCardSource), "_singleEndded", singleEnded);
            App.SetField(typeof(CFCardSource), "_uniPolar", uniPolar);
        }

        /// <summary>Tool > Other Tools, then the tab as a user picks it.</summary>
        static Tools Open(string tab)
        {
            // Clicks the menu item, then waits for the dialog to appear among the open forms.
            App.Click("menuOtherTools");
            var tools = (Tools)App.WaitForForm(f => f is Tools);
            App.Run(() => F<TabControl>(tools, "toolTabs").SelectedTab = F<TabPage>(tools, tab));
            return tools;
        }

        static void Close(Tools tools)
        {
            App.Run(() => tools.Close());
            // Waits until the form is neither visible nor modal, so a following Open or assertion
            // finds it fully closed.
            Assert.True(App.WaitUntil(() => !tools.Visible && !tools.Modal));
        }

        /// <summary>
        /// Reads a private field by name, either from an instance or, when given a Type, a static
        /// field.
        /// </summary>
        static T F<T>(object target, string name) { return App.Field<T>(target, name); }
        /// <summary>
        /// Clicks without posting, so it suits buttons that open no message box.
        /// </summary>
        static void Press(object target, string button) { App.Run(() => F<Button>(target, button).PerformClick()); }

        [Fact]
        public void GeneratedSamplesDriveTheGauge()
        {
            Tools tools = Open("signalTab");
            RoundGauge gauge = F<RoundGauge>(tools, "roundGauge1");
            var seen = new HashSet<float>();
            // Each tick shows the generator's channel 1 on the gauge: needle input and label.
            Assert.True(App.WaitUntil(() =>
            {
                // Channel 1 is element 0 of the generator's static data.
                float channel1 = F<float[]>(typeof(SignalGenerator), "data")[0];
                // A value counts only when the needle input and the label, at one decimal, both
                // match it.
                if (channel1 == F<float>(gauge, "_input") && string.Format("{0:0.0}", channel1) == F<Label>(gauge, "outputLabel").Text)
                    seen.Add(channel1);
                // Five distinct values show the gauge following samples that change; the wait
                // gives up after 5000 ms.
                return seen.Count >= 5;
            }, 5000));
        }

        [Fact]
        public void GainsAndInputModesReachTheCardOnClosing()
        {
            Tools tools = Open("gainTab");
            GainControl gain = F<GainControl>(tools, "gainControl1");
            App.Run(() =>
            {
                // Index 1 is channel 2.
                F<ComboBox>(gain, "channelCB").SelectedIndex = 1;
                F<RadioButton>(gain, "gain8RB").Checked = true;
                F<RadioButton>(gain, "singleRB").Checked = true;
                F<RadioButton>(gain, "uniPolarRB").Checked = true;
            });
            // The gain 8 button is stored as gain index 4 for that channel.
            Assert.Equal(4, gain.gainIndexes[1]);
            // The modes reach the card only when the dialog closes.
            Close(tools);
            bool[] cardSingle = F<bool[]>(typeof(CFCardSource), "_singleEndded");
            bool[] cardUni = F<bool[]>(typeof(CFCardSource), "_uniPolar");
            // Three channels, of which only channel 2 is single-ended and uni-polar.
            Assert.Equal(new[] { false, true, false }, cardSingle);
            Assert.Equal(new[] { false, true, false }, cardUni);

            // Channel 2 back to gain 1, differential, bi-polar.
            App.Run(() =>
            {
                F<RadioButton>(gain, "gain1RB").Checked = true;
                F<RadioButton>(gain, "diffRB").Checked = true;
                F<RadioButton>(gain, "biPolarRB").Checked = true;
            });
        }

        [Fact]
        public void OtherGainPanelsLeaveTheDialogsPanelWorking()
        {
            Tools tools = Open("gainTab");
            GainControl gain = F<GainControl>(tools, "gainControl1");
            // The dialog panel's channel count, used again for the second temporary panel.
            int channels = gain.gainIndexes.Length;
            App.Run(() =>
            {
                // A one-channel panel, then one like the dialog's, each set up afresh.
                foreach (int count in new[] { 1, channels })
                    using (var other = new GainControl())
                    {
                        // Each temporary panel gets its count before init and is disposed at the
                        // end of its using block.
                        other.channelCount = count;
                        other.init();
                    }
                F<ComboBox>(gain, "channelCB").SelectedIndex = 1;
                F<RadioButton>(gain, "gain8RB").Checked = true;
            });
            // The dialog's own panel still maps gain 8 to index 4 after the other panels were
            // built and disposed.
            Assert.Equal(4, gain.gainIndexes[1]);
            // Puts channel 2 back to gain 1.
            App.Run(() => F<RadioButton>(gain, "gain1RB").Checked = true);
        }

        /// <summary>Needs the GPS stand-in (gpssim and its pty shim) beside the exe.</summary>
        [Fact]
        public void GpsTabShowsTheReceiversReadings()
        {
            // Heading east at 10 knots.
            File.WriteAllText("track.txt", "48.1173 11.5167\n0 10 90\n");
            // Declared outside the try so the finally block can kill the process if it was
            // started.
            Process sim = null;
            try
            {
                // Started with the port name and the track file, in the working directory where
                // the test waits for COM7 and later deletes it.
                sim = Process.Start(new ProcessStartInfo(
                    Environment.GetEnvironmentVariable("HP_ROOT") + "/bin/Debug/net48/gpssim", "COM7 track.txt")
                    { UseShellExecute = false, WorkingDirectory = Directory.GetCurrentDirectory() });
                Tools tools = Open("gpsTab");
                // The port link appears once the simulator is ready.
                Assert.True(App.WaitUntil(() => File.Exists("COM7")), "no COM7");
                // Port index 7 selects COM7.
                App.Run(() => F<ComboBox>(F<SerialConfig>(tools, "serialConfig1"), "portCB").SelectedIndex = 7);
                Press(tools, "gpsBT");
                Label label = F<Label>(tools, "gpsLabel");
                // Allows up to 15 s for a first fix, and uses the label text as the failure
                // message.
                Assert.True(App.WaitUntil(() => label.Text.StartsWith("Latitude"), 15000), App.Get(() => label.Text));
                string text = App.Get(() => label.Text);
                // Reads the number that follows each name in the label.
                Func<string, float> value = name => float.Parse(Regex.Match(text, name + @": ([-\d.]+)").Groups[1].Value);
                Assert.InRange(value("Latitude"), 48.116f, 48.118f);
                Assert.InRange(value("Longitude"), 11.516f, 11.518f);
                // 10 knots is about 5.14 m/s, so the speed is shown in metres per second.
                Assert.InRange(value("Speed"), 5.1f, 5.2f);

                // A second press closes the port.
                Press(tools, "gpsBT");
                Assert.Equal("Open GPS", App.Get(() => F<Button>(tools, "gpsBT").Text));
                Assert.False(F<GpsReceiver>(tools, "gpsReceiver1").isPortOpen);
            }
            finally
            {
                if (sim != null)
                {
                    // Kills the simulator and waits for it to exit before its files are deleted.
                    sim.Kill();
                    sim.WaitForExit();
                }
                File.Delete("track.txt");
                File.Delete("COM7");
            }
        }

        /// <summary>A receiver of the test's own, on a pseudo-terminal linked as COM8, sends what the stand-in does not.</summary>
        [Fact]
        public void GpsTabReadsTheHemispheresAndSkipsVoidFixes()
        {
            // Opens a pseudo-terminal master through the native calls that GpsTests declares.
            int master = GpsTests.posix_openpt(0x102); // O_RDWR | O_NOCTTY
            Assert.True(master >= 0 && GpsTests.grantpt(master) == 0 && GpsTests.unlockpt(master) == 0);
            // COM8 in the working directory becomes a symbolic link to the slave device, and the
            // receiver opens it by that name.
            Assert.Equal(0, GpsTests.symlink(Marshal.PtrToStringAnsi(GpsTests.ptsname(master)), "COM8"));
            Action<string> send = line =>
            {
                // Each sentence is sent as ASCII and ends with a newline.
                byte[] b = Encoding.ASCII.GetBytes(line + "\n");
                GpsTests.write(master, b, (IntPtr)b.Length);
            };
            try
            {
                Tools tools = Open("gpsTab");
                GpsReceiver gps = F<GpsReceiver>(tools, "gpsReceiver1");
                Label label = F<Label>(tools, "gpsLabel");
                // Index 8 selects COM8.
                App.Run(() => F<ComboBox>(F<SerialConfig>(tools, "serialConfig1"), "portCB").SelectedIndex = 8);
                Press(tools, "gpsBT");
                // South and west, sent until the reader takes one (those before it starts are dropped).
                for (int i = 0; i < 20 && !App.Get(() => label.Text).StartsWith("Latitude"); i++)
                {
                    // 3352.1280,S is 33 degrees 52.128 minutes south: -(33 + 52.128 / 60) =
                    // -33.8688. Likewise 15112.5580,W gives -(151 + 12.558 / 60) = -151.2093.
                    send("$GPRMC,120000.00,A,3352.1280,S,15112.5580,W,10.0,90.0,010124,,,A");
                    // Each attempt waits up to a second before sending again, for at most 20
                    // attempts.
                    App.WaitUntil(() => label.Text.StartsWith("Latitude"), 1000);
                }
                string text = App.Get(() => label.Text);
                Func<string, float> value = name => float.Parse(Regex.Match(text, name + @": ([-\d.]+)").Groups[1].Value);
                Assert.InRange(value("Latitude"), -33.869f, -33.868f);
                Assert.InRange(value("Longitude"), -151.210f, -151.209f);

                // Without a fix the receiver repeats a position marked V; only the valid fix after it counts.
                long count = F<long>(gps, "gpsSampleCount");
                send("$GPRMC,120001.00,V,4807.0380,N,01131.0000,E,0.0,0.0,010124,,,N");
                send("$GPRMC,120002.00,A,3400.0000,S,15100.0000,W,10.0,90.0,010124,,,A");
                // 3400.0000,S is exactly 34 degrees south, shown with five decimals.
                App.Expect(() => label.Text.Contains("34.00000"));
                // Exactly one sample was counted, for the A sentence only.
                Assert.Equal(count + 1, F<long>(gps, "gpsSampleCount"));
                // Closes the port before the finally block removes the link.
                Press(tools, "gpsBT");
            }
            finally
            {
                GpsTests.close(master);
                File.Delete("COM8");
            }
        }

        [Fact]
        public void GpsPortTestReportsSettingsThePortRefuses()
        {
            Tools tools = Open("gpsTab");
            SerialConfig serial = F<SerialConfig>(tools, "serialConfig1");
            // Reset restores the default serial settings, with 9600 baud.
            Press(serial, "resetBT");
            Assert.Equal(9600, App.Get(() => (int)F<ComboBox>(serial, "baudCB").SelectedItem));
            try
            {
                // No stop bits, then 9 data bits: both offered, both refused by the port.
                foreach (string box in new[] { "stopBitCB", "dataBitCB" })
                {
                    Press(serial, "resetBT");
                    // Stop bits at index 0, or data bits at index 2, so each case differs from the
                    // reset defaults in one box only.
                    App.Run(() => F<ComboBox>(serial, box).SelectedIndex = box == "stopBitCB" ? 0 : 2);
                    // Posted, because the failed test shows a message box.
                    App.Post(() => F<Button>(serial, "testBT").PerformClick());
                    App.Answer(App.WaitForMessage("port test failed"), "OK");
                    // Waits until the test button is enabled again before the next case.
                    Assert.True(App.WaitUntil(() => F<Button>(serial, "testBT").Enabled));
                }
            }
            finally
            {
                Press(serial, "resetBT");
            }
        }

        static void AddPoint(LinearCalibration cali, string x, string y)
        {
            // Both fields are set before Add reads them.
            App.Run(() =>
            {
                F<TextBox>(cali, "xTB").Text = x;
                F<TextBox>(cali, "yTB").Text = y;
                F<Button>(cali, "addBT").PerformClick();
            });
        }

        /// <summary>Deletes the channel's points and sets A=1, B=0 in the fields.</summary>
        static void ResetChannel(LinearCalibration cali)
        {
            App.Run(() =>
            {
                // Clicks Delete until the point list is empty.
                while (F<ListBox>(cali, "dataLB").Items.Count > 0)
                    F<Button>(cali, "delBT").PerformClick();
                F<TextBox>(cali, "aTB").Text = "1";
                F<TextBox>(cali, "bTB").Text = "0";
                // closing() runs with A=1 and B=0 already in the fields.
                cali.closing();
            });
        }

        static void SaveToCard(Tools tools)
        {
            // Posted, because saving shows a message that has to be answered.
            App.Post(() => F<Button>(tools, "caliSaveBT").PerformClick());
            App.Answer(App.WaitForMessage("saved to the card"), "OK");
        }

        [Fact]
        public void FittedCoefficientsAreSavedToTheCardAndReadBack()
        {
            // A pair already on the card, as the Setting dialog's calibration saves it.
            CFCardSource.saveCaliCoeff(2, 1.5f, 0.25f);
            // The static coefficients are reloaded from the card, so the dialog starts from the
            // card's values.
            CFCardSource.coeff = CFCardSource.loadCaliCoeff();
            Tools tools = Open("caliTab");
            LinearCalibration cali = F<LinearCalibration>(tools, "linearCalibration1");
            ComboBox channel = F<ComboBox>(cali, "channelCB");
            try
            {
                App.Run(() => channel.SelectedIndex = 2);
                // Channel index 2 shows the pair saved on the card.
                Assert.Equal("1.5 0.25", App.Get(() => F<TextBox>(cali, "aTB").Text + " " + F<TextBox>(cali, "bTB").Text));
                App.Run(() => channel.SelectedIndex = 1);
                AddPoint(cali, "0", "1");
                // The points (0, 1) and (1, 3) fit y = 2x + 1, so A = 2 and B = 1.
                AddPoint(cali, "1", "3");
                Press(cali, "compBT");
                SaveToCard(tools);

                float[,] card = CFCardSource.loadCaliCoeff();
                // Rows follow channel indexes 0 to 2 as {A, B}: index 0 still 1 and 0, index 1 the
                // fit, index 2 the pair saved before opening.
                Assert.Equal(new float[,] { { 1, 0 }, { 2, 1 }, { 1.5f, 0.25f } }, card);
                // Saving also leaves CFCardSource.coeff equal to the card.
                Assert.Equal(card, CFCardSource.coeff);

                // Shown again, the dialog starts from the card, also for the channel on screen.
                Close(tools);
                // Card row 1 is changed while the dialog is closed.
                CFCardSource.saveCaliCoeff(1, 3, 0.5f);
                CFCardSource.coeff = CFCardSource.loadCaliCoeff();
                Open("caliTab");
                // The test relies on reopening showing the same panel that cali refers to, with
                // channel index 1 still selected.
                Assert.Equal("3 0.5", App.Get(() => F<TextBox>(cali, "aTB").Text + " " + F<TextBox>(cali, "bTB").Text));
            }
            finally
            {
                // Resets the selected channel, index 1, then channel 2, and saves them all to the
                // card.
                ResetChannel(cali);
                App.Run(() => channel.SelectedIndex = 2);
                ResetChannel(cali);
                SaveToCard(tools);
            }
            Assert.Equal(new float[,] { { 1, 0 }, { 1, 0 }, { 1, 0 } }, CFCardSource.loadCaliCoeff());
            Assert.Equal(new float[,] { { 1, 0 }, { 1, 0 }, { 1, 0 } }, CFCardSource.coeff);
        }

        [Fact]
        public void SentLinesReachTheListener()
        {
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Tools tools = Open("sendTab");
            try
            {
                App.Run(() =>
                {
                    F<TextBox>(tools, "ipTB").Text = "127.0.0.1";
                    F<TextBox>(tools, "portTB").Text = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
                });
                Press(tools, "connectBT");
                // Waits for the dialog's connection attempt.
                Assert.True(App.WaitUntil(() => listener.Pending()), "no connection");
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    // A read that waits longer than 5 s throws, instead of hanging the test.
                    client.ReceiveTimeout = 5000;
                    var reader = new StreamReader(client.GetStream());
                    for (int i = 0; i < 5; i++)
                    {
                        // One sample a line: channel 1 the sine on the gauge, channel 2 the square wave.
                        string[] values = reader.ReadLine().Split('\t');
                        Assert.Equal(2, values.Length);
                        // Channel 1 stays within the sine's ±0.8.
                        Assert.InRange(float.Parse(values[0]), -0.8f, 0.8f);
                        // The square wave is always at ±0.8.
                        Assert.Equal(0.8f, Math.Abs(float.Parse(values[1])));
                    }
                    Press(tools, "connectBT");
                    Assert.Equal("Connect", App.Get(() => F<Button>(tools, "connectBT").Text));
                    // A line added after the disconnect is dropped.
                    App.Run(() => F<Transmitter>(tools, "transmitter1").addData("0.000\t0.000"));
                    // Reads lines until the dialog's side closes the connection; if it stays open,
                    // the read timeout throws.
                    while (reader.ReadLine() != null) { }
                }
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void ModifyKeepsTheDutyAndSelectsTheModifiedSignal()
        {
            Tools tools = Open("signalTab");
            SignalGenerator gen = F<SignalGenerator>(tools, "signalGenerator1");
            ListBox signals = F<ListBox>(gen, "signalLB");
            // Channel 2's signal list, taken from the generator's static array.
            List<Signal> channel2 = F<List<Signal>[]>(typeof(SignalGenerator), "_signals")[1];
            // Channel 2 holds the square wave with duty 0.5; a triangle (skew 0.5) is added after it.
            App.Run(() => F<ComboBox>(gen, "channelCB").SelectedIndex = 1);
            Press(gen, "newBT");
            // Type index 1 is the triangle.
            App.Run(() => F<ComboBox>(gen, "typeCB").SelectedIndex = 1);
            Press(gen, "addBT");
            try
            {
                // Selecting the square loads its duty of 0.50 into the parameter box.
                App.Run(() => signals.SelectedIndex = 0);
                Assert.Equal("0.50", App.Get(() => F<TextBox>(gen, "paraTB").Text));
                // Add with an entry selected modifies that entry.
                Press(gen, "addBT");

                // The modified square now sits after the triangle. Both signals hold 0.5 in phase:
                // the triangle's skew and the square's kept duty.
                Assert.Equal(new[] { SIGNAL_TYPE.Triangular, SIGNAL_TYPE.Rectangular }, channel2.ConvertAll(s => s.type).ToArray());
                Assert.Equal(new[] { 0.5f, 0.5f }, channel2.ConvertAll(s => s.phase).ToArray());
                // The selection follows the square to index 1, and the type box shows its type.
                Assert.Equal(1, App.Get(() => signals.SelectedIndex));
                Assert.Equal(SIGNAL_TYPE.Rectangular, App.Get(() => F<ComboBox>(gen, "typeCB").SelectedItem));
            }
            finally
            {
                // Deletes the triangle at whatever index it ended up.
                App.Run(() => signals.SelectedIndex = channel2.FindIndex(s => s.type == SIGNAL_TYPE.Triangular));
                Press(gen, "delBT");
            }
        }

        [Fact]
        public void UnreadableFieldsAddNothingAndFastSignalsOrMoreChannelsStillGenerate()
        {
            Tools tools = Open("signalTab");
            SignalGenerator gen = F<SignalGenerator>(tools, "signalGenerator1");
            List<Signal> channel1 = F<List<Signal>[]>(typeof(SignalGenerator), "_signals")[0];
            App.Run(() =>
            {
                // Stops the dialog's ticks, so only the calls below drive the generator.
                F<Timer>(tools, "timer1").Enabled = false;
                F<ComboBox>(gen, "channelCB").SelectedIndex = 0;
                F<Button>(gen, "newBT").PerformClick();
                // Type index 0 is used for every signal added below.
                F<ComboBox>(gen, "typeCB").SelectedIndex = 0;
            });
            try
            {
                // An empty amplitude, then a lone minus for the frequency: nothing is added.
                App.Run(() => F<TextBox>(gen, "ampTB").Text = "");
                Press(gen, "addBT");
                App.Run(() => { F<TextBox>(gen, "ampTB").Text = "1"; F<TextBox>(gen, "freqTB").Text = "-"; });
                Press(gen, "addBT");
                // Channel 1 still holds only its sine.
                Assert.Single(channel1);

                // A 50 Hz square wave, faster than the 100 ms ticks, joins the 1 Hz sine of 0.8.
                App.Run(() => F<TextBox>(gen, "freqTB").Text = "50");
                Press(gen, "addBT");
                Assert.Equal(2, channel1.Count);
                // The sine within ±0.8 plus the square of amplitude 1: the range expects the
                // square at +1, giving 0.2 to 1.8.
                Assert.InRange(App.Get(() => gen.readData(100))[0], 0.2f, 1.8f);

                // Told of a third channel after it was built, it still generates its two.
                gen.channelCount = 3;
                // readData returns one value for each channel that was built, which is two here.
                Assert.Equal(2, App.Get(() => gen.readData(100)).Length);
            }
            finally
            {
                // Back to two channels, then every channel 1 signal after the first is deleted.
                gen.channelCount = 2;
                App.Run(() =>
                {
                    F<ComboBox>(gen, "channelCB").SelectedIndex = 0;
                    while (channel1.Count > 1)
                    {
                        F<ListBox>(gen, "signalLB").SelectedIndex = 1;
                        F<Button>(gen, "delBT").PerformClick();
                    }
                });
            }
        }

        [Fact]
        public void GaugeKeepsItsValueOverARepaintAndSettings()
        {
            Tools tools = Open("signalTab");
            RoundGauge gauge = F<RoundGauge>(tools, "roundGauge1");
            App.Run(() =>
            {
                // With the timer stopped, nothing overwrites the value drawn next.
                F<Timer>(tools, "timer1").Enabled = false;
                gauge.redraw(0.6f);
                gauge.Refresh();
            });
            // Lets the repaint run before the label is read.
            App.Run(() => Application.DoEvents());
            Assert.Equal("0.6", App.Get(() => F<Label>(gauge, "outputLabel").Text));

            App.Post(() => F<MenuItem>(gauge, "configCntMenu").PerformClick());
            // OK with the settings left unchanged.
            App.Answer(App.WaitForForm(f => f is RoundGaugeSetting), "OK");
            // Waits for the setting form to close fully.
            Assert.True(App.WaitUntil(() => !App.Field<Form>(gauge, "setting").Visible && !App.Field<Form>(gauge, "setting").Modal));
            Assert.Equal("0.6", App.Get(() => F<Label>(gauge, "outputLabel").Text));

            // OK with a cleared value field is refused with a message and changes nothing.
            App.Post(() => F<MenuItem>(gauge, "configCntMenu").PerformClick());
            Form setting = App.WaitForForm(f => f is RoundGaugeSetting);
            App.Run(() =>
            {
                // A new unit and an empty minimum are entered.
                F<ComboBox>(setting, "unitCB").SelectedIndex = 1;
                F<TextBox>(setting, "minTB").Text = "";
            });
            App.Post(() => F<Button>(setting, "okBT").PerformClick());
            App.Answer(App.WaitForMessage("number"), "OK");
            // The refused OK leaves the form open.
            Assert.True(App.Get(() => setting.Visible));
            App.Answer(setting, "Cancel");
            Assert.True(App.WaitUntil(() => !setting.Visible && !setting.Modal));
            // After Cancel the gauge still has unit V and minimum -1, so neither edit was applied.
            Assert.Equal("V", App.Get(() => gauge.Z_HD_Unit));
            Assert.Equal(-1f, App.Get(() => gauge.Z_HD_MinValue));
        }

        [Fact]
        public void FittedCoefficientsKeepTheirPrecisionAcrossChannels()
        {
            Tools tools = Open("caliTab");
            LinearCalibration cali = F<LinearCalibration>(tools, "linearCalibration1");
            ComboBox channel = F<ComboBox>(cali, "channelCB");
            App.Run(() => channel.SelectedIndex = 2);
            AddPoint(cali, "0", "0.0123");
            // The points (0, 0.0123) and (1, 1.0246) give A = 1.0246 - 0.0123 = 1.0123 and B =
            // 0.0123.
            AddPoint(cali, "1", "1.0246");
            // Pairs that cannot be read are not added.
            AddPoint(cali, "", "1");
            AddPoint(cali, "1-2", "1");
            // Only the two readable pairs are in the list.
            Assert.Equal(2, App.Get(() => F<ListBox>(cali, "dataLB").Items.Count));
            Press(cali, "compBT");
            try
            {
                // Leaving the channel stores A and B from their fields.
                App.Run(() => channel.SelectedIndex = 0);
                // Both coefficients are checked to five decimal places.
                Assert.Equal(1.0123f, cali.coeff[2][0], 5);
                Assert.Equal(0.0123f, cali.coeff[2][1], 5);
                // A field left empty keeps its coefficient.
                float b0 = cali.coeff[0][1];
                App.Run(() =>
                {
                    F<TextBox>(cali, "bTB").Text = "";
                    channel.SelectedIndex = 2;
                });
                Assert.Equal(b0, cali.coeff[0][1]);
            }
            finally
            {
                App.Run(() => channel.SelectedIndex = 2);
                ResetChannel(cali);
            }
        }
    }
}
