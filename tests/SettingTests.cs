/*
 * Drives the Setting dialog from the main window as a user would, then checks what it applied: the
 * Setting statics, the run's buffers, settings.txt, config.txt, the data folder and the
 * calibration coefficients on the card. Each test opens the dialog with Open and changes controls
 * through Type, Select, Tick and Press. It answers any message box the dialog raises, then closes
 * the dialog and asserts on the results. Dispose copies the shipped settings and config files back
 * from HP_ROOT and reloads them into the main window and the shared hsSettings dialog, so the next
 * test starts from the same values.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using allatro.component;
using Xunit;

namespace allatro.Tests
{
    /// <summary>
    /// Jobs 17 to 19 and 21: the Setting dialog as the main window's Setting menu opens it.
    /// </summary>
    public class SettingTests : IDisposable
    {
        /// <summary>
        /// The main window, whose config and setting data Dispose reloads.
        /// </summary>
        readonly HandheldPerformer main = App.Main;
        /// <summary>
        /// xUnit builds a new instance for each test, so this stays null until that test calls
        /// Open; Dispose checks for that.
        /// </summary>
        Setting dialog;

        public void Dispose()
        {
            // Closes a dialog that a failed test left open, before the files are restored and
            // reloaded.
            if (dialog != null && App.Get(() => dialog.Visible))
                Close();
            // Back to the shipped settings and configuration.
            string root = Environment.GetEnvironmentVariable("HP_ROOT") + "/install/";
            // The true argument overwrites the copies that Save Now and the config switches
            // rewrite during the tests.
            File.Copy(root + "settings.txt", App.InstallDir + "settings.txt", true);
            File.Copy(root + "config.txt", App.InstallDir + "config.txt", true);
            // The folder is reset before the reload, because the folder box below is filled from
            // it.
            Setting.fileFolder = "\\My Documents\\Personal";
            App.Run(() =>
            {
                // The settings file is read first and the config file next, and only then does
                // updateSettingData run. Last, setAllSettings refills the shared dialog's controls
                // from the restored statics.
                App.Call(typeof(HandheldPerformer), "loadSettingFromFile");
                App.Call(main, "loadConfigFile");
                App.Call(main, "updateSettingData");
                Setting s = App.Static<Setting>("hsSettings");
                s.setAllSettings();
                // Puts the reset folder into the folder box, undoing the folders that the browse
                // test typed there.
                App.Field<TextBox>(s, "settingDefaultDir").Text = Setting.fileFolder;
            });
        }

        void Open()
        {
            dialog = App.OpenSetting();
        }

        void Close()
        {
            App.CloseSetting(dialog);
        }

        /// <summary>
        /// Looks the control up by its field name on the open dialog, so each name must match one
        /// of the dialog's fields.
        /// </summary>
        T Control<T>(string name) where T : Control { return App.Field<T>(dialog, name); }
        /// <summary>
        /// Sets Text directly. The dialog reads the boxes when it applies or saves, so an empty box
        /// is only caught then.
        /// </summary>
        void Type(string box, string text) { App.Run(() => Control<Control>(box).Text = text); }
        /// <summary>Shows the button's tab, as a user must, then presses it.</summary>
        void Press(string button)
        {
            // The Parent is cast to TabPage, so this only works for buttons placed straight on a
            // tab page.
            App.Run(() => Control<TabControl>("settingTabs").SelectedTab = (TabPage)Control<Button>(button).Parent);
            // Posted rather than run, so the test can go on and answer any message box the click
            // opens.
            App.Post(() => Control<Button>(button).PerformClick());
        }
        /// <summary>
        /// Calls the protected OnClick. With AutoCheck this toggles the box and raises Click as a
        /// tap does, so a second Tick undoes the first.
        /// </summary>
        void Tick(string box) { App.Run(() => App.Call(Control<CheckBox>(box), "OnClick", EventArgs.Empty)); }
        /// <summary>
        /// SelectedIndexChanged is raised only when the index actually changes.
        /// </summary>
        void Select(string combo, int index) { App.Run(() => Control<ComboBox>(combo).SelectedIndex = index); }

        /// <summary>
        /// Fills every tab, checks that an empty number box blocks closing, then asserts the values
        /// as Setting and the run hold them.
        /// </summary>
        [Fact]
        public void ClosingAppliesEveryTabToTheRun()
        {
            Open();
            Type("vehicleIdTB", "Car 7");
            Type("vehicleWeightTB", "3000");
            Type("limitTimeTB", "30");
            Type("limitSpeedTB", "100");
            Type("limitDistTB", "1320");
            Type("acceTriggerTB", "0.15");
            // Index 3 is the custom entry, so the box below supplies the trigger, which is applied
            // as -0.07.
            Select("brakingTriggerCB", 3);
            Type("customBrakingTriggerTB", "0.07");
            // With index 5, the 0.95 in the custom box is the pitch factor applied, as asserted
            // below.
            Select("pitchFactorCB", 5);
            Type("customPitchTB", "0.95");
            Type("rollFactorTB", "0.90");
            Tick("outputRawDataCB");
            Tick("useYCB");
            Tick("outputGPSCB");
            // The 5 typed here is applied as a threshold of 500.
            Type("gpsKickinTB", "5");
            // Port index 3 is applied as COM3.
            Select("serialPortCB", 3);
            Type("noteTB", "wet road");
            // A cleared number box keeps the dialog open until it holds a number again.
            Type("limitTimeTB", "");
            // The close is posted so the refusal message can be answered while the close is
            // pending.
            App.Post(() => dialog.Close());
            App.Answer(App.WaitForMessage("enter a number"), "OK");
            // The refused close has ended before the next tap, as it has for a user; until then Mono
            // takes a second close for the same one and hides the dialog without its closing handler.
            App.Expect(() => !App.Field<bool>(dialog, "close_raised"));
            Assert.True(App.Get(() => dialog.Visible));
            Type("limitTimeTB", "30");
            Close();

            Assert.Equal("Car 7", Setting.vehicleId);
            // Weight, speed and distance are stored scaled by the factors written in these lines
            // and compared to 2 or 3 decimals. The values after them are stored as typed.
            Assert.Equal(3000 * 0.45359236f, Setting.vehicleWeight, 2);
            Assert.Equal(100 * 0.4470409f, App.Static<float>("speedLimit"), 3);
            Assert.Equal(1320 * 0.304801f, App.Static<float>("distanceLimit"), 3);
            Assert.Equal(0.15f, App.Static<float>("acceTrigger"));
            // The braking trigger, typed as 0.07, is stored negative.
            Assert.Equal(-0.07f, App.Static<float>("brakingTrigger"));
            Assert.Equal(0.95f, App.Static<float>("pitchFactor"));
            Assert.Equal(0.90f, App.Static<float>("rollFactor"));
            Assert.Equal(500, App.Static<int>("gpsKickinThreshold"));
            Assert.True(Setting.outputRawData && Setting.useYInAllMode && Setting.outputGps);
            Assert.Equal("COM3", Setting.gpsPortName);
            Assert.Equal("wet road", Setting.note);
            // Buffers only grow, so a shorter time limit keeps them; the run stops at 3000.
            Assert.Equal(3000, App.Static<int>("timeLimitInSample"));
            Assert.Equal(4000, App.Static<float[]>("timeStamp").Length);
        }

        /// <summary>
        /// Save refuses an empty limit and then writes settings.txt. Load reads the file back into
        /// the boxes, replacing the vehicle ID typed after the save.
        /// </summary>
        [Fact]
        public void SaveNowWritesTheSettingsFileAndLoadNowReadsItBack()
        {
            Open();
            Type("vehicleIdTB", "Saved car");
            Type("limitTimeTB", "");
            Press("saveNowBT");
            // The save is refused until the box holds a number again.
            App.Answer(App.WaitForMessage("enter a number"), "OK");
            Type("limitTimeTB", "60");
            Press("saveNowBT");
            App.Answer(App.WaitForMessage("Settings have been saved"), "OK");
            string[] lines = File.ReadAllLines(App.InstallDir + "settings.txt");
            Assert.Contains("# Vehicle ID:\tSaved car", lines);
            // The limit line joins four values with slashes, and its first value is the 60 typed
            // here.
            Assert.Contains("# Limits:\t60/500/1.5/120", lines);
            Assert.Contains("# GpsPort: \t75031", lines);

            Type("vehicleIdTB", "Other car");
            Press("loadNowBT");
            App.Answer(App.WaitForMessage("Settings have been loaded"), "OK");
            Assert.Equal("Saved car", App.Text(dialog, "vehicleIdTB"));
            // The time limit is shown back with one decimal.
            Assert.Equal("60.0", App.Text(dialog, "limitTimeTB"));
            Close();
            // A longer time limit reallocates the buffers.
            Assert.Equal(6000, App.Static<float[]>("timeStamp").Length);
        }

        /// <summary>
        /// Each switch rewrites config.txt as soon as it is ticked, so the file is read before
        /// Close.
        /// </summary>
        [Fact]
        public void ConfigSwitchesRewriteConfigAndTheNextStartObeysThem()
        {
            Open();
            Tick("noPromptOnExitCB");
            Tick("saveConfigOnExitCB");
            Tick("promptOnSavingCB");
            Tick("loadConfigOnStartCB");
            string[] config = File.ReadAllLines(App.InstallDir + "config.txt");
            Assert.Contains("NoExitConfirm: yes", config);
            Assert.Contains("Autosave: prompt", config);
            Assert.Contains("Autoload: no", config);
            // Two of the switches bear on Autosave, yet the file keeps a single Autosave line.
            Assert.Equal(1, config.Count(l => l.StartsWith("Autosave")));
            Close();

            // Clearing the statics by hand shows that loadConfigFile sets every one of them from
            // the file.
            Setting.noPromptOnExit = Setting.saveConfigOnExit = Setting.promptOnSaving = false;
            Setting.loadConfigOnStart = true;
            App.Run(() => App.Call(main, "loadConfigFile"));
            Assert.True(Setting.noPromptOnExit && Setting.saveConfigOnExit && Setting.promptOnSaving);
            // The file's "Autoload: no" turns loadConfigOnStart off.
            Assert.False(Setting.loadConfigOnStart);
        }

        [Fact]
        public void BrowseChoosesTheDataFolderAndAMissingFolderIsCreatedOnClosing()
        {
            // A unique temporary tree, top/a/b, deleted again in the finally block.
            string top = Path.Combine(Path.GetTempPath(), "hp-browse-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(top, "a", "b"));
            try
            {
                Open();
                // A folder that does not exist yet is reported, and ".." leads out of it.
                Type("settingDefaultDir", top + "/new");
                Press("browseBT");
                App.Answer(App.WaitForMessage("new"), "OK");
                // The selector is a form of its own, found among the open forms; its list and
                // buttons are driven through their fields.
                DirSelector selector = (DirSelector)App.WaitForForm(f => f is DirSelector);
                ListBox list = App.Field<ListBox>(selector, "dirLB");
                // pick selects a list entry by its text, and press clicks one of the selector's
                // buttons.
                Action<string> pick = name => App.Run(() => list.SelectedItem = name);
                Action<string> press = button => App.Run(() => App.Field<Button>(selector, button).PerformClick());
                pick("..");
                // Expanding ".." from the missing top/new lands on top, its existing parent.
                press("expandBT");
                Assert.Equal(top, App.Text(selector, "dirTB"));
                pick("a");
                press("expandBT");
                // A folder's list starts with ".." and then holds its subfolders.
                Assert.Equal(new[] { "..", "b" }, App.Get(() => list.Items.Cast<string>().ToArray()));
                // ".." climbs one folder at a time, and Up then goes on from the folder reached.
                pick("b");
                press("expandBT");
                pick("..");
                press("expandBT");
                Assert.Equal(top + "/a", App.Text(selector, "dirTB"));
                pick("..");
                press("expandBT");
                Assert.Equal(top, App.Text(selector, "dirTB"));
                press("upBT");
                Assert.Equal(Path.GetDirectoryName(top), App.Text(selector, "dirTB"));
                pick(Path.GetFileName(top));
                press("expandBT");
                pick("a");
                press("expandBT");
                pick("b");
                // With b selected inside top/a, Up leaves the path at top/a.
                press("upBT");
                Assert.Equal(top + "/a", App.Text(selector, "dirTB"));
                pick("b");
                // OK is posted, and the dialog's folder box is polled until it holds the chosen
                // top/a/b.
                App.Post(() => App.Field<Button>(selector, "okBT").PerformClick());
                App.Expect(() => App.Field<TextBox>(dialog, "settingDefaultDir").Text == top + "/a/b");
                Close();
                // A folder that exists is applied on closing without a question.
                Assert.Equal(top + "/a/b", Setting.fileFolder);

                Open();
                Type("settingDefaultDir", top + "/new");
                // Closing with a missing folder asks whether to create it; Yes creates it and
                // applies it.
                App.Post(() => dialog.Close());
                App.Answer(App.WaitForMessage("does not exist"), "Yes");
                // Waits for the close to be applied before the folder and the static are checked.
                App.SettingApplied();
                Assert.True(Directory.Exists(top + "/new"));
                Assert.Equal(top + "/new", Setting.fileFolder);

                // A typed folder that exists is taken as it is.
                Open();
                Type("settingDefaultDir", top + "/a");
                Close();
                Assert.Equal(top + "/a", Setting.fileFolder);
            }
            finally
            {
                // Deletes the whole tree, including the folder the dialog created.
                Directory.Delete(top, true);
            }
        }

        [Fact]
        public void CalibrationTabRetrievesComputesAndSavesCoefficientsThatTheNextRunApplies()
        {
            // Card channel 2 gets A=1.02 and B=0.01 before the dialog opens; the finally block
            // puts 1 and 0 back.
            CFCardSource.saveCaliCoeff(2, 1.02f, 0.01f);
            try
            {
                Open();
                // Selecting 1 first makes the move to 0 a real change, so SelectedIndexChanged
                // fires. Index 0 here is card channel 2, as the final checks on coeff[2, ...]
                // show.
                Select("channelCB", 1);
                Select("channelCB", 0);
                Press("retrieveBtn");
                App.Answer(App.WaitForMessage("retrieved"), "OK");
                Assert.Equal("1.020", App.Text(dialog, "coeffATB"));
                // min is B minus A: 0.01 - 1.02 = -1.010.
                Assert.Equal("-1.010", App.Text(dialog, "minTB"));

                Type("minTB", "-0.98");
                Type("maxTB", "1.02");
                // A is half the span and B the midpoint: (1.02 - (-0.98)) / 2 = 1.000 and (1.02 +
                // (-0.98)) / 2 = 0.020, which is shown as .020.
                Press("computeBtn");
                App.Expect(() => Control<TextBox>("coeffATB").Text == "1.000");
                Assert.Equal(".020", App.Text(dialog, "coeffBTB"));

                // Ticking the advanced switch enables Save.
                Tick("allowAdvCB");
                Assert.True(App.Get(() => Control<Button>("saveBtn").Enabled));
                // Coefficients that do not fit min/max are only saved after confirmation.
                Type("coeffATB", "1.1");
                Press("saveBtn");
                // An A of 1.1 disagrees with the 1.000 that min and max give. Cancel declines, and
                // A is set back to 1.000 before the next save.
                App.Answer(App.WaitForMessage("not consistent"), "Cancel");
                Type("coeffATB", "1.000");
                Press("saveBtn");
                App.Answer(App.WaitForMessage("saved to the card"), "OK");
                // The second tick turns the advanced switch off again.
                Tick("allowAdvCB");
                Close();
                // After Close, CFCardSource.coeff holds the pair saved to the card.
                Assert.Equal(1.0f, CFCardSource.coeff[2, 0]);
                Assert.Equal(0.02f, CFCardSource.coeff[2, 1]);
            }
            finally
            {
                // Restores card channel 2 to A=1 and B=0 and reloads the main window's card source
                // from the card.
                CFCardSource.saveCaliCoeff(2, 1f, 0f);
                App.Run(() => App.Field<CFCardSource>(main, "cfCardSource1").reloadCaliCoeff());
            }
        }

        [Fact]
        public void UnitsPresetsAndPortDigitsFollowTheirRules()
        {
            Open();
            App.Run(() => Control<RadioButton>("unitMetricRB").PerformClick());
            // Changing units resets the limits to that system's maxima.
            Assert.Equal("200", App.Text(dialog, "limitSpeedTB"));
            Assert.Equal("150", App.Text(dialog, "limitDistTB"));
            Assert.Equal("(km/h)", App.Text(dialog, "speedUnitLabel"));
            // A weight typed in metric units is stored as typed.
            Type("vehicleWeightTB", "1000");
            Close();
            Assert.False(Setting.isEnglishUnit);
            Assert.Equal(1000f, Setting.vehicleWeight);
            // The speed limit is stored as 200 times the factor written here, while the distance
            // is stored as typed.
            Assert.Equal(200 * 0.2777778f, Setting.speedLimit, 3);
            Assert.Equal(150f, Setting.distLimit);

            // A stored factor equal to a preset selects it; any other selects the custom entry.
            Setting.pitchFactor = 0.94f;
            Setting.brakingTrigger = -0.07f;
            Setting.gpsPort = "92426";
            // setAllSettings rebuilds the shared dialog's controls from the statics just set, and
            // they are read through hsSettings.
            App.Run(() => App.Static<Setting>("hsSettings").setAllSettings());
            Setting s = App.Static<Setting>("hsSettings");
            // 0.94 matches a preset at index 2, so the custom box is disabled.
            Assert.Equal(2, App.Get(() => App.Field<ComboBox>(s, "pitchFactorCB").SelectedIndex));
            Assert.False(App.Get(() => App.Field<TextBox>(s, "customPitchTB").Enabled));
            // -0.07 matches no braking preset, so index 3, the custom entry, is chosen and its box
            // shows 0.07 without the sign.
            Assert.Equal(3, App.Get(() => App.Field<ComboBox>(s, "brakingTriggerCB").SelectedIndex));
            Assert.Equal("0.07", App.Get(() => App.Field<TextBox>(s, "customBrakingTriggerTB").Text));
            // Each port digit applies only within its table: 6 is past the stop bit table.
            Assert.Equal("COM9", Setting.gpsPortName);
            Assert.Equal(9600, Setting.gpsBaudRate);
            Assert.Equal(System.IO.Ports.Parity.Space, Setting.gpsParity);
            Assert.Equal(7, Setting.gpsDataBit);
            // The last digit, which has no entry in its table, comes back as 1, turning 92426 into
            // 92421.
            Assert.Equal("92421", Setting.gpsPort);
        }
    }
}
