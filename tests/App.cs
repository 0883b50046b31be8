using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The program keeps its state in statics, so all tests share one main window and run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace allatro.Tests
{
    /// <summary>
    /// The program as a user starts it: the shipped install files in place, then one main window
    /// on its own thread with a message loop. Tests act through that thread, the way clicks arrive,
    /// and answer the program's message boxes and dialogs as a user would.
    /// </summary>
    static class App
    {
        public const string InstallDir = "/Program Files/Handheld Performer/";
        const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        static HandheldPerformer main;

        /// <summary>Samples the buffers held when the program had started.</summary>
        public static int StartupBufferLength;

        public static HandheldPerformer Main
        {
            get
            {
                if (main == null)
                    Start();
                return main;
            }
        }

        static void Start()
        {
            string root = Environment.GetEnvironmentVariable("HP_ROOT") + "/";
            Directory.CreateDirectory(InstallDir);
            Directory.CreateDirectory("/My Documents/Personal");
            foreach (string f in Directory.GetFiles(root + "install", "*.txt"))
                File.Copy(f, InstallDir + Path.GetFileName(f), true);
            Directory.CreateDirectory(InstallDir + "doc");
            foreach (string f in Directory.GetFiles(root + "install/doc"))
                File.Copy(f, InstallDir + "doc/" + Path.GetFileName(f), true);
            Profile("0 0 1 0\n");
            var ready = new ManualResetEvent(false);
            var thread = new Thread(() =>
            {
                main = new HandheldPerformer();
                main.Load += (s, e) => ready.Set();
                Application.Run(main);
            });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Assert.True(ready.WaitOne(30000), "main window did not start");
            StartupBufferLength = Field<float[]>(typeof(HandheldPerformer), "timeStamp").Length;
        }

        /// <summary>Writes the card stand-in's acceleration profile; the card restarts it at once.</summary>
        public static void Profile(string lines)
        {
            File.WriteAllText(Environment.GetEnvironmentVariable("HP_CARD_PROFILE"), lines);
        }

        public static void Run(Action a) { Main.Invoke(a); }
        public static T Get<T>(Func<T> f) { return (T)Main.Invoke(f); }
        public static void Post(Action a) { Main.BeginInvoke(a); }

        public static object Field(object target, string name)
        {
            Type t = target as Type ?? target.GetType();
            for (; t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, All);
                if (f != null)
                    return f.GetValue(target is Type ? null : target);
            }
            throw new MissingFieldException(name);
        }

        public static T Field<T>(object target, string name) { return (T)Field(target, name); }

        public static void SetField(object target, string name, object value)
        {
            Type t = target as Type ?? target.GetType();
            t.GetField(name, All).SetValue(target is Type ? null : target, value);
        }

        public static object Call(object target, string name, params object[] args)
        {
            Type t = target as Type ?? target.GetType();
            return t.GetMethod(name, All).Invoke(target is Type ? null : target, args);
        }

        /// <summary>Clicks a menu item or button of the main window on its thread, without waiting.</summary>
        public static void Click(string control)
        {
            object c = Field(Main, control);
            Post(() =>
            {
                if (c is MenuItem) ((MenuItem)c).PerformClick();
                else ((Button)c).PerformClick();
            });
        }

        /// <summary>
        /// Clicks, in one go on the window's thread, as a user who has let go of the last run's
        /// data (so no "not saved" prompt comes between).
        /// </summary>
        public static void ClickDiscarding(params string[] controls)
        {
            object[] c = controls.Select(n => Field(Main, n)).ToArray();
            Post(() =>
            {
                SetField(typeof(HandheldPerformer), "dataStatus", DataStatus.NO_DATA);
                foreach (object o in c)
                {
                    if (o is MenuItem) ((MenuItem)o).PerformClick();
                    else ((Button)o).PerformClick();
                }
            });
        }

        /// <summary>Checks the condition on the thread of the window given, by default the main one.</summary>
        public static bool WaitUntil(Func<bool> condition, int timeoutMs = 10000, Control window = null)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (DateTime.Now < end)
            {
                if ((bool)(window ?? Main).Invoke(condition))
                    return true;
                Thread.Sleep(50);
            }
            return false;
        }

        /// <summary>Waits for the condition; a failure tells what the screen shows.</summary>
        public static void Expect(Func<bool> condition, int timeoutMs = 10000)
        {
            Assert.True(WaitUntil(condition, timeoutMs), "condition not met; " + Screen());
        }

        static string Screen()
        {
            return "open: " + Get(() => string.Join(" | ", Application.OpenForms.Cast<Form>()
                .Where(f => f.Visible).Select(f => f.GetType().Name + " " + (MessageText(f) ?? f.Text)))
                + "; " + Field<Label>(main, "modeLabel").Text + ", " + Field(main, "currentState")
                + ", samples " + Field(typeof(HandheldPerformer), "sampleCount")
                + ", menus " + Field<MenuItem>(main, "mainSettingMenu").Enabled
                + ", setting " + Field<Form>(typeof(HandheldPerformer), "hsSettings").Visible + "/" + Field<Form>(typeof(HandheldPerformer), "hsSettings").Modal);
        }

        /// <summary>Waits for a shown window other than the main one that matches.</summary>
        public static Form WaitForForm(Func<Form, bool> match, int timeoutMs = 10000)
        {
            Form found = null;
            Assert.True(WaitUntil(() => (found = Application.OpenForms.Cast<Form>()
                .FirstOrDefault(f => f != main && f.Visible && match(f))) != null, timeoutMs),
                "no such window appeared; " + Screen());
            return found;
        }

        public static Form WaitForMessage(string contains, int timeoutMs = 10000)
        {
            return WaitForForm(f => MessageText(f) != null && MessageText(f).Contains(contains), timeoutMs);
        }

        /// <summary>The text of a message box, or null for other windows.</summary>
        public static string MessageText(Form f)
        {
            FieldInfo text = f.GetType().GetField("msgbox_text", All);
            return text == null ? null : (string)text.GetValue(f);
        }

        public static T Static<T>(string name) { return Field<T>(typeof(HandheldPerformer), name); }

        public static string Text(object owner, string control)
        {
            object c = Field(owner, control);
            return Get(() => ((Control)c).Text);
        }

        /// <summary>Types a path into the open or save file dialog that is showing and confirms it.</summary>
        public static void ChooseFile(string path)
        {
            Form dialog = WaitForForm(f => f.GetType().Name == "DialogForm");
            Run(() =>
            {
                dialog.Controls.OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
                dialog.Controls.OfType<Button>().First(b => b.Text == "Open" || b.Text == "Save").PerformClick();
            });
        }

        /// <summary>Opens the Setting dialog, as a user who has let go of the last run's data.</summary>
        public static Setting OpenSetting()
        {
            SetField(typeof(HandheldPerformer), "dataStatus", DataStatus.NO_DATA);
            Click("mainSettingMenu");
            return (Setting)WaitForForm(f => f is Setting);
        }

        /// <summary>Closes the Setting dialog and waits until the Setting menu has applied it.</summary>
        public static void CloseSetting(Form dialog)
        {
            Post(() => dialog.Close());
            SettingApplied();
        }

        /// <summary>The Setting menu hands key 4 back to the main window once the dialog has returned.</summary>
        public static void SettingApplied()
        {
            Expect(() => Field<Microsoft.WindowsCE.Forms.HardwareButton>(main, "hb4").AssociatedControl == main);
        }

        /// <summary>
        /// Presses the button with this text on a dialog. A box of another thread, as the screen
        /// capture shows, is pressed on that thread, once it is taking input.
        /// </summary>
        public static void Answer(Form dialog, string button)
        {
            Action press = () => dialog.Controls.OfType<Button>().First(b => b.Text.Replace("&", "") == button).PerformClick();
            if (Get(() => dialog.InvokeRequired))
                dialog.Invoke(press);
            else
                Run(press);
        }
    }
}
