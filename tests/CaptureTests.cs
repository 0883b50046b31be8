using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace allatro.Tests
{
    public class CaptureTests
    {
        /// <summary>The capture file the program names after fileNameIndex.</summary>
        static string CaptureFile()
        {
            return String.Format("/My Documents/Personal/{0:000}.bmp", App.Field<int>(typeof(HandheldPerformer), "fileNameIndex"));
        }

        [Fact]
        public void CaptureScreenFromTheMenuSavesTheScreenWithTheMainWindow()
        {
            HandheldPerformer main = App.Main;
            string file = CaptureFile();
            File.Delete(file);
            Button start = App.Field<Button>(main, "startBtn");
            Point at = App.Get(() => start.PointToScreen(new Point(start.Width / 2, 3)));
            Color green = App.Get(() => start.BackColor);
            try
            {
                App.Click("menuCaptureScreen");
                App.Answer(App.WaitForMessage("Captured screen has been saved as"), "OK");
                using (Bitmap bmp = new Bitmap(file))
                {
                    Assert.Equal(Screen.PrimaryScreen.Bounds.Size, bmp.Size);
                    Assert.Equal(green.ToArgb(), bmp.GetPixel(at.X, at.Y).ToArgb());
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void ApplicationKeyFourCapturesKeyOneShowsItsMessageOtherKeysNothing()
        {
            HandheldPerformer main = App.Main;
            string file = CaptureFile();
            App.Post(() => App.Call(main, "OnKeyDown", new KeyEventArgs((Keys)193)));
            App.Answer(App.WaitForMessage("button 1"), "OK");
            App.Post(() => App.Call(main, "OnKeyDown", new KeyEventArgs(Keys.A)));
            Assert.False(App.WaitUntil(() => Application.OpenForms.Cast<Form>().Any(f => f.Visible && App.MessageText(f) != null), 1000));

            // Key 4 captures; an existing file is replaced only when the user agrees.
            File.WriteAllText(file, "");
            try
            {
                App.Post(() => App.Call(main, "OnKeyDown", new KeyEventArgs((Keys)196)));
                App.Answer(App.WaitForMessage("This file already exists"), "Yes");
                App.Answer(App.WaitForMessage("Captured screen has been saved as"), "OK");
                Assert.True(new FileInfo(file).Length > 0);

                // Declined, then the save dialog cancelled: the wait cursor goes and the bitmap is freed.
                App.Post(() => App.Call(main, "OnKeyDown", new KeyEventArgs((Keys)196)));
                App.Answer(App.WaitForMessage("This file already exists"), "No");
                Form dialog = App.WaitForForm(f => f.GetType().Name == "DialogForm");
                // Mono's dialog lists the folder, then makes the bitmap's thumbnail, on threads of its own, and
                // a dialog closed before both are done takes the process down; so Cancel waits, as a user sees the list first.
                ListView files = dialog.Controls.OfType<ListView>().First();
                Assert.True(App.WaitUntil(() => files.Items.Cast<ListViewItem>()
                    .Any(i => App.Field(App.Field(i, "fsEntry"), "<Image>k__BackingField") != null), 10000, dialog));
                App.Answer(dialog, "Cancel");
                Assert.True(App.WaitUntil(() => Cursor.Current == Cursors.Default), "the wait cursor stays");
                Assert.False(allatro.component.Utility.DeleteObject(App.Field<IntPtr>(typeof(allatro.component.Utility), "hBitmap")));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
