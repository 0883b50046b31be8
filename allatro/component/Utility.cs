/*
 * Windows CE helpers called through coredll.dll: a screen capture that saves the screen as a
 * bitmap file, and a sound player that plays a named file on a background thread. captureScreen
 * copies the whole screen with GDI calls into a managed Image, picks a file name with dialogs when
 * needed, and saves it. playSoundSingleton and playSoundFile share two static fields, running and
 * fileName, so a new player thread starts only when none is marked running.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Threading;
using System.IO;
using System.Windows.Forms;

namespace allatro.component
{
    public class Utility
    {
        /// <summary>
        /// Values for the PlaySound flags argument; the shown code passes only SND_FILENAME.
        /// </summary>
        public enum PlaySoundFlags : int
        {
            SND_SYNC = 0x0000,
            SND_ASYNC = 0x0001,
            SND_NODEFAULT = 0x0002,
            SND_MEMORY = 0x0004,
            SND_LOOP = 0x0008,
            SND_NOSTOP = 0x0010,
            SND_NOWAIT = 0x00002000,
            SND_ALIAS = 0x00010000,
            SND_ALIAS_ID = 0x00110000,
            SND_FILENAME = 0x00020000,
            SND_RESOURCE = 0x00040004
        }

        /// <summary>
        /// Raster operation for BitBlt that copies source pixels unchanged.
        /// </summary>
        public const int SRCCOPY = 0x00CC0020;
        /// <summary>
        /// Captures are saved under this folder with a .bmp extension.
        /// </summary>
        private static String fileFolder = "\\My Documents\\Personal";
        private static String saveFileExtension = ".bmp";

        private static IntPtr hdcDest;
        private static IntPtr hdcSrc;
        private static IntPtr hBitmap;

        [DllImport("coredll.dll")]
        public static extern bool BitBlt(IntPtr hdcDest, int nXDest, int nYDest,
            int nWidth, int nHeight, IntPtr hdcSrc, int nXSrc, int nYSrc, int dwRop);

        [DllImport("coredll.dll")]
        public static extern IntPtr CreateCompatibleBitmap(IntPtr hdc, int nWidth,
            int nHeight);

        [DllImport("coredll.dll")]
        public static extern IntPtr CreateCompatibleDC(IntPtr hdc);

        [DllImport("coredll.dll")]
        public static extern bool DeleteDC(IntPtr hdc);

        [DllImport("coredll.dll")]
        public static extern bool DeleteObject(IntPtr hObject);

        [DllImport("coredll.dll")]
        public static extern int GetDeviceCaps(IntPtr hdc, int nIndex);

        [DllImport("coredll.dll")]
        public static extern IntPtr SelectObject(IntPtr hdc, IntPtr hgdiobj);

        [DllImport("coredll.dll")]
        public static extern IntPtr GetDesktopWindow();
        [DllImport("coredll.dll")]
        public static extern IntPtr GetWindowDC(IntPtr hWnd);

        [DllImport("coredll.dll")]
        public static extern IntPtr ReleaseDC(IntPtr hWnd, IntPtr hDC);

        [DllImport("coredll.dll")]
        public static extern int PlaySound(string szSound, IntPtr hModule, int flags);

        public static void dummyCall()
        {
        }

        /// <summary>
        /// Returns at once; a null fn makes the worker show a save dialog.
        /// </summary>
        public static void captureScreen(String fn)
        {
            // The capture runs on a worker thread after a delay, so the caller's UI can finish
            // repainting before the screen is grabbed. Each thread is handed its own file name.
            Thread thd = new Thread(new ParameterizedThreadStart(captureScreenThread));
            thd.Start(fn);
        }

        private static void captureScreenThread(object fn)
        {
            Thread.Sleep(500);
            // Waits 500 ms, then always saves in BMP format, matching the .bmp extension the saver
            // appends.
            captureScreen((string)fn, ImageFormat.Bmp);
        }

        /// <summary>
        /// Runs synchronously on the calling thread. fileName is a bare name without folder or
        /// extension, or null to choose one with a dialog.
        /// </summary>
        public static void captureScreen(string fileName, ImageFormat imageFormat)
        {
            // Show the wait cursor
            Cursor.Current = Cursors.WaitCursor;

            // Get the HDC of the screen
            hdcSrc = GetWindowDC(IntPtr.Zero);

            // Create a compatible HDC for drawing
            hdcDest = CreateCompatibleDC(hdcSrc);

            // Get the width and height of the screen
            int Width = GetDeviceCaps(hdcSrc, 8 /*HORZRES*/);
            int Height = GetDeviceCaps(hdcSrc, 10/*VERTRES*/);

            // Create a compatible bitmap
            hBitmap = CreateCompatibleBitmap(hdcSrc, Width, Height);

            // Select the new bitmap into the destination HDC
            SelectObject(hdcDest, hBitmap);

            // Draw to the bitmap, copying from the source surface
            BitBlt(hdcDest, 0, 0, Width, Height, hdcSrc, 0, 0, SRCCOPY);

            // We don't need to keep the destination HDC around
            DeleteDC(hdcDest);

            // Free the source HDC
            ReleaseDC(IntPtr.Zero, hdcSrc);

            // Make a .NET Image out of the bitmap handle
            Image img = Image.FromHbitmap(hBitmap);

            // The image is a copy, so the bitmap handle is freed at once
            DeleteObject(hBitmap);

            string sfn;
            // Null: suggest the first free name among Screen1.bmp, Screen2.bmp and so on in the
            // folder, and let the user confirm or change it.
            if (fileName == null)
            {
                int count = 0;
                do
                {
                    ++count;
                    sfn = fileFolder + "\\Screen" + count + saveFileExtension;
                } while (System.IO.File.Exists(sfn));

                SaveFileDialog dlg = new SaveFileDialog();
                dlg.Filter = string.Format("BMP files (*{0})|*{0}|All files (*.*)|*.*", saveFileExtension);
                dlg.InitialDirectory = fileFolder;
                dlg.FileName = sfn;
                // Cancelling discards the capture and restores the cursor.
                if (dlg.ShowDialog() != DialogResult.OK)
                {
                    img.Dispose();
                    Cursor.Current = Cursors.Default;
                    return;
                }
                fileName = dlg.FileName;
            }
            else
            {
                // Example: "gauge" becomes \My Documents\Personal\gauge.bmp.
                fileName = fileFolder + "\\" + fileName + saveFileExtension;
            }

            // Also applies to a name chosen in the dialog. No is the default button; Yes
            // overwrites, No opens a save dialog seeded with the existing path.
            if (System.IO.File.Exists(fileName))
            {
                DialogResult res = MessageBox.Show("This file already exists. Do you want to replace it?",
                    "Save As", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
                if (res == DialogResult.No)
                {
                    SaveFileDialog dlg = new SaveFileDialog();
                    dlg.Filter = string.Format("BMP files (*{0})|*{0}|All files (*.*)|*.*", saveFileExtension);
                    dlg.InitialDirectory = fileFolder;
                    dlg.FileName = fileName;
                    if (dlg.ShowDialog() != DialogResult.OK)
                    {
                        img.Dispose();
                        Cursor.Current = Cursors.Default;
                        return;
                    }
                    fileName = dlg.FileName;
                }
            }

            // Save the image
            using (Stream s = File.Create(fileName))
                img.Save(s, imageFormat);
            img.Dispose();

            // Restore the default cursor
            Cursor.Current = Cursors.Default;

            MessageBox.Show("Captured screen has been saved as \r\n" + fileName);
        }

        /// <summary>
        /// Shared by playSoundSingleton and the player thread: running is true while a thread is
        /// playing, fileName is the sound name looked up in the Windows folder.
        /// </summary>
        private static bool running;
        private static string fileName;

        /// <summary>
        /// Without SND_ASYNC the PlaySound call blocks until the sound finishes, so running stays
        /// true for the whole playback; any exception is swallowed, so running is still cleared.
        /// </summary>
        private static void playSoundFile()
        {
            try
            {
                // Example: "siren" plays \Windows\siren.
                PlaySound("\\Windows\\" + fileName, System.IntPtr.Zero, (int)Utility.PlaySoundFlags.SND_FILENAME);
            }
            catch
            {
            }
            running = false;
        }
        /// <summary>
        /// While a sound is playing, a new call only overwrites fileName and starts no thread, so
        /// that request is not played unless the running thread has not yet read the name. Returns
        /// the running flag as seen right after the check.
        /// </summary>
        public static bool playSoundSingleton(string f)
        {
            fileName = f;
            if (!running)
            {
                running = true;
                Thread thd = new Thread(new ThreadStart(playSoundFile));
                thd.Start();
            }
            return running;
        }

    }
}
