/*
 * These tests press a help entry point of the running window and check the text the browser wrote
 * to its log. Browse records the log's length, runs the trigger, then waits for new text. The
 * About and GPS tests share ShownMsgBox and PressHelp: the first finds a message box by its help
 * button's caption, the second presses that button. The last test reads the source tree instead.
 * It checks that each page and section named after docBase exists in the shipped doc folder with a
 * title and a matching heading.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace allatro.Tests
{
    /// <summary>
    /// Help: every menu item, button and link starts the browser on its page of the shipped
    /// help (the browser stand-in reports what it showed in HP_BROWSER_LOG).
    /// </summary>
    public class HelpTests
    {
        const string Doc = "/Program Files/Handheld Performer/doc/";

        /// <summary>Does what opens the browser and returns what the browser showed.</summary>
        static string Browse(Action open)
        {
            string log = Environment.GetEnvironmentVariable("HP_BROWSER_LOG");
            // Only text added after this point counts. The start is the log's length now, or 0
            // when there is no log (File.Exists gives false for a null path), so earlier tests'
            // output is skipped.
            long start = File.Exists(log) ? new FileInfo(log).Length : 0;
            open();
            string shown = "";
            DateTime end = DateTime.Now.AddSeconds(10);
            // Polls every 50 ms for up to 10 s and stops at the first growth; a log that never
            // grows leaves shown empty and fails the assertion below.
            while (shown.Length == 0 && DateTime.Now < end)
            {
                Thread.Sleep(50);
                if (File.Exists(log) && new FileInfo(log).Length > start)
                    using (var f = new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        f.Seek(start, SeekOrigin.Begin);
                        shown = new StreamReader(f).ReadToEnd();
                    }
            }
            Assert.NotEqual("", shown);
            return shown;
        }

        static MsgBox ShownMsgBox(string helpText)
        {
            // Matching on the help button's caption tells the About box (More Info) from the GPS
            // failure box (Go to Help).
            return (MsgBox)App.WaitForForm(f => f is MsgBox && App.Field<Button>(f, "helpBtn").Text == helpText);
        }

        static void PressHelp(MsgBox box)
        {
            App.Post(() => App.Field<Button>(box, "helpBtn").PerformClick());
        }

        [Fact]
        public void OwnerManualOpensTheIndexPage()
        {
            string shown = Browse(() => App.Click("helpGuideMenu"));
            // The log gives the page path, then the title of that page, each on its own
            // newline-ended line.
            Assert.Equal("browser: " + Doc + "Index.htm\ntitle: Handheld Performer Owner Manual\n", shown);
        }

        [Fact]
        public void AboutMoreInfoOpensTheAboutPage()
        {
            App.Click("helpAbout");
            MsgBox box = ShownMsgBox("More Info");
            string shown = Browse(() => PressHelp(box));
            Assert.Equal("browser: " + Doc + "About.htm\ntitle: About Handheld Performer\n", shown);
            Assert.False(App.Get(() => box.Visible));
        }

        [Fact]
        public void GpsFailureBoxGoesToTheGpsSetupPage()
        {
            // What openGPS leaves when the receiver sends nothing; the display timer takes it up.
            Assert.False(App.Field<bool>(typeof(HandheldPerformer), "gpsSampling"));
            // ProgState is found by name in the main window's assembly; setting afterGPSOpen and
            // waiting for it to clear lets the display timer raise the failure box.
            Type progState = typeof(HandheldPerformer).Assembly.GetType("allatro.ProgState");
            App.SetField(progState, "afterGPSOpen", true);
            App.Expect(() => !App.Field<bool>(progState, "afterGPSOpen"));
            MsgBox box = ShownMsgBox("Go to Help");
            string shown = Browse(() => PressHelp(box));
            Assert.Equal("browser: " + Doc + "GpsSetup.htm\ntitle: GPS Setup\n", shown);
            Assert.False(App.Get(() => box.Visible));
        }

        [Fact]
        public void SettingTabHelpLinkOpensItsSection()
        {
            // dataStatus is kept and put back in finally, so whatever opening and closing the
            // dialog does to it does not carry into later tests.
            object status = App.Field(typeof(HandheldPerformer), "dataStatus");
            Form setting = App.OpenSetting();
            try
            {
                LinkLabel link = App.Field<LinkLabel>(setting, "gpsHelpLink");
                // OnClick is protected, so it is invoked through App.Call; the #gps anchor adds a
                // section line naming the heading.
                string shown = Browse(() => App.Post(() => App.Call(link, "OnClick", EventArgs.Empty)));
                Assert.Equal("browser: " + Doc + "Settings.htm#gps\ntitle: Handheld Performer Settings\n" +
                    "section: GPS Receiver Settings\n", shown);
            }
            finally
            {
                App.CloseSetting(setting);
                App.SetField(typeof(HandheldPerformer), "dataStatus", status);
            }
        }

        [Fact]
        public void MsgBoxStopsFollowingTheMouseOnceReleased()
        {
            App.Click("helpAbout");
            MsgBox box = ShownMsgBox("More Info");
            try
            {
                System.Drawing.Point before = App.Get(() => box.Location);
                App.Run(() =>
                {
                    // Press and release at the origin, then move by 30, 20 with no button held;
                    // the box must stay where it was.
                    App.Call(box, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
                    App.Call(box, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
                    App.Call(box, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, 30, 20, 0));
                });
                Assert.Equal(before, App.Get(() => box.Location));
            }
            finally
            {
                // Dismissed even on failure so the box is not left open for later tests.
                App.Run(() => App.Field<Button>(box, "dismissBtn").PerformClick());
            }
        }

        [Fact]
        public void EveryPageAndSectionTheCodeNamesIsShipped()
        {
            string root = Environment.GetEnvironmentVariable("HP_ROOT") + "/";
            // The pattern takes the literal after docBase +: group 1 is the page up to any #,
            // group 2 the optional section, so docBase + "Settings.htm#gps" gives Settings.htm and
            // gps. Distinct drops repeated pairs across files.
            var named = Directory.GetFiles(root + "allatro", "*.cs")
                .SelectMany(f => Regex.Matches(File.ReadAllText(f), "docBase\\s*\\+\\s*\"([^\"#]+)(?:#([^\"]+))?\"").Cast<Match>())
                .Select(m => new { Page = m.Groups[1].Value, Section = m.Groups[2].Value })
                .Distinct().ToList();
            // Index, About, GpsSetup, and the ten sections of Settings.
            Assert.Equal(13, named.Count);
            foreach (var n in named)
            {
                string page = root + "install/doc/" + n.Page;
                Assert.True(File.Exists(page), n.Page + " is not shipped");
                string html = File.ReadAllText(page);
                Assert.Matches("<title>[^<]+</title>", html);
                // A section must be the id of an h1 to h6 heading with text in it; pages named
                // without # need only their title.
                if (n.Section != "")
                    Assert.True(Regex.IsMatch(html, "<h[1-6][^>]* id=\"" + n.Section + "\"[^>]*>[^<]+</h[1-6]>"),
                        n.Page + "#" + n.Section + " is not shipped");
            }
        }
    }
}
