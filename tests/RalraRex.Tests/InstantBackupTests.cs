using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CyteRix.InterApp.Remoting;
using RalraRex.DatabaseV2;
using RalraRex.DragDropV2;
using RalraRex.Panels;
using RalraRex.ResourceLimits;
using Xunit;
using SkinButton = RalraRex.Controls.SkinV2.Button;
using SkinProgressBar = RalraRex.Controls.SkinV2.ProgressBar;

namespace RalraRex.Tests
{
    /// <summary>
    /// The Instant Backup window against the running stand-ins, under Xvfb, each test on an account
    /// of its own.
    /// </summary>
    public class InstantBackupTests : IDisposable
    {
        /// <summary>
        /// A unique folder per test. Its last segment is the folder name looked up on the server
        /// afterwards, so it must not clash with another test's.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "instant-" + Guid.NewGuid().ToString("N"));

        public InstantBackupTests()
        {
            Directory.CreateDirectory(dir);
            // A fresh random token each time, so the folder and the usage count checked afterwards
            // start empty for this test.
            Settings.SetValue(Settings.SettingKey.ApiToken, Guid.NewGuid().ToString("N"));
            // A new account on a new device: earlier runs' journal rows would count to its trial.
            using (var dc = StandardQueries.getControllerFromType(DB.file_cache))
            {
                var cmd = dc.GetEmptyCommand();
                // Every row goes, not only this account's.
                cmd.CommandText = "DELETE FROM file_journal";
                cmd.ExecuteNonQuery();
            }
            // As the program's Instant Backup start does.
            Settings.ImportThread(Settings.ImportFlags.DEVICE_LICENCE | Settings.ImportFlags.DEVICE_USAGE);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        static IEnumerable<Control> all(Control c)
        {
            // Depth-first, each parent before its children. The control passed in is not itself
            // included.
            return c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(all(x)));
        }

        static void click(Control c)
        {
            // OnMouseClick is protected, so it is reached by reflection. It raises MouseClick, not
            // Click. The point (5, 5) lies inside any button drawn here.
            typeof(Control).GetMethod("OnMouseClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0) });
        }

        /// <summary>
        /// Opens the form as the program does, calls tick every 200 ms until it answers true (or two
        /// minutes pass), then closes it.
        /// </summary>
        static void showDialog(string[] paths, Func<DragDropContextForm, bool> tick)
        {
            // Taken before the form opens, so the two-minute cap covers the whole dialog.
            var started = DateTime.Now;
            using (var form = new DragDropContextForm())
            using (var timer = new Timer { Interval = 200 })
            {
                // A WinForms timer ticks on the UI thread inside ShowDialog's message loop, so
                // tick may read and click the form's controls directly.
                timer.Tick += (s, e) =>
                {
                    bool end;
                    // A throwing tick counts as not yet done, for example while a Single finds no
                    // matching control. Ticking goes on until the cap.
                    try { end = tick(form); } catch (Exception) { end = false; }
                    // The timer stops before the form closes so no tick runs against a closing
                    // form. On timeout the form still closes, and the test's asserts then fail
                    // rather than hang.
                    if (end || DateTime.Now - started > TimeSpan.FromMinutes(2)) { timer.Stop(); form.Close(); }
                };
                timer.Start();
                // Blocks until the tick closes the form.
                form.ShowDialog(paths);
            }
        }

        static bool doneShown(DragDropContextForm form)
        {
            // Single throws unless there is exactly one "Done" button. Inside showDialog that
            // reads as not done.
            return all(form).OfType<SkinButton>().Single(b => b.text == "Done").Visible;
        }

        [Fact]
        public void FilesAreBackedUpAndDoneIsShown()
        {
            foreach (var name in new[] { "a.txt", "b.bin", "c.dat" })
            {
                // Zero-filled files of distinct sizes: 'a' is 97, so 1097 bytes, then 1098 and
                // 1099.
                File.WriteAllBytes(Path.Combine(dir, name), new byte[1000 + name[0]]);
            }
            bool done = false;
            string title = null;
            // The title is read on every tick, so the value kept is the one from when Done
            // appeared.
            showDialog(new[] { dir }, f => { title = all(f).OfType<DragDropPanel>().Single().titleLabel.text; return done = doneShown(f); });

            Assert.True(done);
            Assert.Equal("Instant Backup Stopped", title);
            using (var client = new ALTANIXClient())
            {
                var folder = client.getFoldersRecursive(client.rootResourceId, false).Single(x => x.folder_name == Path.GetFileName(dir));
                Assert.Equal(new[] { "a.txt", "b.bin", "c.dat" }, client.getFileList(folder.resource_id).Select(x => x.filename).OrderBy(x => x));
                Assert.Equal(3, client.getDeviceUsage().backup_files_stored);
            }
        }

        [Fact]
        public void StopEndsTheRun()
        {
            // 25 files of 50 000 bytes, so the run is still going when Stop lands.
            for (int i = 0; i < 25; i++)
            {
                File.WriteAllBytes(Path.Combine(dir, i + ".bin"), new byte[50000]);
            }
            bool stopped = false, done = false;
            using (var client = new ALTANIXClient())
            {
                showDialog(new[] { dir }, f =>
                {
                    // Stop is clicked once, as soon as the server reports a stored file.
                    if (!stopped && client.getDeviceUsage().backup_files_stored > 0)
                    {
                        click(all(f).OfType<SkinButton>().Single(b => b.text == "Stop"));
                        stopped = true;
                    }
                    return done = doneShown(f);
                });
                // Read as the dialog closes and again 3 s later. Equal counts mean nothing more
                // was stored after Stop.
                long stored = client.getDeviceUsage().backup_files_stored;
                System.Threading.Thread.Sleep(3000);

                Assert.True(stopped && done);
                // At least the file seen before Stop, and fewer than all 25.
                Assert.InRange(stored, 1, 24);
                Assert.Equal(stored, client.getDeviceUsage().backup_files_stored);
            }
        }

        [Fact]
        public void PanelTakesDropsAndIgnoresButtonsBeforeTheFirst()
        {
            var panel = new DragDropPanel();
            var args = new DragEventArgs(new DataObject(DataFormats.FileDrop, new[] { dir }), 0, 0, 0, DragDropEffects.All, DragDropEffects.None);
            panel.DragDropPanel_DragEnter(panel, args);
            Assert.Equal(DragDropEffects.Copy, args.Effect);

            foreach (var b in all(panel).OfType<SkinButton>())
            {
                click(b);
            }
            panel.cancelAsync();
        }

        [Fact]
        public void ProgressPanelShowsTheFigures()
        {
            var progress = new LocalBackupProgress();
            progress.incrementTotalFiles(8);
            progress.incrementFilesComplete(3);
            progress.incrementBytesTotal(4096);
            progress.incrementBytesStored(1024);
            progress.queueingComplete = true;
            progress.currentFilePath = "/x/a.txt";
            progress.currentFileName = "a.txt";
            progress.currentFileSize = 2048;
            progress.currentFileBytesComplete = 1024;

            var panel = new ProgressPanel();
            panel.setProgressObject(progress);
            panel.updateDisplay();

            var texts = all(panel).OfType<RalraRex.Controls.SkinV2.ShadowLabel>().Select(l => l.text).ToList();
            Assert.Contains("Overall Progress", texts);
            // Worked figures: 3 of 8 files done with 1024 bytes stored gives "3 (1 KB)". The 5
            // files left give "5 (4 KB)", and 1024 / 4096 is 25.00%.
            Assert.Contains("3 (1 KB)", texts);
            Assert.Contains("5 (4 KB)", texts);
            Assert.Contains("25.00%", texts);
            Assert.Contains("50.00%", texts);
            // The current file is 1024 of 2048 bytes, so 50.00% and a bar value of 0.5.
            Assert.Contains("1 KB / 2 KB", texts);
            Assert.Contains("a.txt", texts);
            Assert.Equal(0.5f, panel.fileProgressBar.value);
        }

        [Fact]
        public void ProgressPanelIsReleasedOnceDisposed()
        {
            var panel = disposedProgressPanel();
            // Up to 20 rounds of 250 ms, about 5 s, of collection before the panel is judged still
            // held.
            for (int i = 0; i < 20 && panel.IsAlive; i++)
            {
                System.Threading.Thread.Sleep(250);
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            Assert.False(panel.IsAlive);
        }

        /// <summary>
        /// Without inlining, the strong reference dies with this frame and cannot linger in the
        /// caller's locals.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static WeakReference disposedProgressPanel()
        {
            var panel = new ProgressPanel();
            panel.Dispose();
            return new WeakReference(panel);
        }

        [Fact]
        public void SkinButtonWithoutAnIconDrawsItsTextWithTheIconSetRight()
        {
            var button = new SkinButton { Size = new Size(80, 29), leftAlignIcon = false, text = "Done" };
            var withText = new Bitmap(80, 29);
            button.DrawToBitmap(withText, new Rectangle(0, 0, 80, 29));
            button.text = "";
            var blank = new Bitmap(80, 29);
            button.DrawToBitmap(blank, new Rectangle(0, 0, 80, 29));
            // At least one pixel must differ between the drawings with and without text, which
            // shows the text is drawn.
            Assert.Contains(Enumerable.Range(0, 80 * 29), i => withText.GetPixel(i % 80, i / 80) != blank.GetPixel(i % 80, i / 80));
        }

        [Fact]
        public void SkinPanelTakesAZeroHeight()
        {
            var panel = new RalraRex.Controls.SkinV2.Panel { Size = new Size(100, 50) };
            // Passes by not throwing: the panel is shrunk to zero height, grown back, then drawn.
            panel.Size = new Size(100, 0);
            panel.Size = new Size(100, 50);
            panel.DrawToBitmap(new Bitmap(100, 50), new Rectangle(0, 0, 100, 50));
        }

        [Fact]
        public void SkinControlsTakeValuesAndStyles()
        {
            var bar = new SkinProgressBar { Size = new Size(100, 19), value = 1.5f, subBarValue = 0.25f, colorThemeType = SkinProgressBar.ColorThemeType.BLUE };
            // 1.5 is held to 1.
            Assert.Equal(1f, bar.value);
            Assert.Equal(0.25f, bar.subBarValue);
            var full = new Bitmap(100, 19);
            bar.DrawToBitmap(full, new Rectangle(0, 0, 100, 19));
            bar.value = 0;
            var empty = new Bitmap(100, 19);
            bar.DrawToBitmap(empty, new Rectangle(0, 0, 100, 19));
            // (75, 9) is three quarters along at mid-height. It is filled at value 1, empty at 0,
            // and beyond the 0.25 sub-bar.
            Assert.NotEqual(empty.GetPixel(75, 9), full.GetPixel(75, 9));

            var button = new SkinButton { Size = new Size(80, 29), text = "Done", predifinedButtonStyle = RalraRex.Controls.SkinV2.ButtonStyleFactory.ButtonStyles.Blue };
            Assert.Equal(RalraRex.Controls.SkinV2.ButtonStyleFactory.getButtonStyle(RalraRex.Controls.SkinV2.ButtonStyleFactory.ButtonStyles.Blue).BORDER, button.buttonStyle.BORDER);
            // Setting null gives a style back and leaves the text alone.
            button.buttonStyle = null;
            Assert.NotNull(button.buttonStyle);
            Assert.Equal("Done", button.text);
            button.DrawToBitmap(new Bitmap(80, 29), new Rectangle(0, 0, 80, 29));
        }
    }
}
