/*
 * Tests the Recycle Bin component against a real bin on disk: each test points XDG_DATA_HOME at a
 * fresh folder, fills its Trash folders, and builds the component through Program.CreateComponent
 * as the host would. The tests then drive it through menu clicks, a timer tick raised by
 * reflection, and drag events raised by reflection, and check the title, the picture drawn, the
 * files on disk and what reaches stderr. A query of the bin happens only on a tick, so the tests
 * tick after any change they want the title or picture to show.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Belnenix.RecycleBin;
using RecycleBinExample;
using Xunit;

// XDG_DATA_HOME, which points the shell32 stand-in at a bin, is one per process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RecycleBin.Tests
{
    /// <summary>
    /// The component's jobs on a bin of each test's own, in a fresh XDG_DATA_HOME.
    /// </summary>
    public class BinTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own random folder under
        /// the temp path.
        /// </summary>
        readonly string dataHome = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        readonly string files;
        readonly string info;

        public BinTests()
        {
            // The bin's items go in Trash/files and their .trashinfo records in Trash/info.
            this.files = Path.Combine(this.dataHome, "Trash", "files");
            this.info = Path.Combine(this.dataHome, "Trash", "info");
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", this.dataHome);
        }

        public void Dispose()
        {
            // A test that never writes to the bin leaves no folder behind, so this check is
            // needed.
            if (Directory.Exists(this.dataHome))
                Directory.Delete(this.dataHome, true);
        }

        /// <summary>
        /// dup and dup2 let OpenAsksTheShellToOpenTheBin point descriptor 2 at a file and back.
        /// </summary>
        [DllImport("libc")]
        static extern int dup(int fd);
        [DllImport("libc")]
        static extern int dup2(int fd, int fd2);

        static void Click(RecycleBinControl control, string text)
        {
            // Finds the item by its text rather than its index; PerformClick raises its Click as a
            // user's choice would.
            control.ContextMenu.MenuItems.Cast<MenuItem>().First(item => item.Text == text).PerformClick();
        }

        /// <summary>
        /// Raises the Tick of the timer that InitializeControl started, once.
        /// </summary>
        static void Tick(RecycleBinControl control)
        {
            // The field is private, so it is read by reflection; the asserts check that
            // InitializeControl started it at 30000 ms before the tick is forced.
            Timer timer = (Timer)typeof(RecycleBinControl).GetField("mainTimer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(control);
            Assert.True(timer.Enabled);
            Assert.Equal(30000, timer.Interval);
            // OnTick is protected on Timer, so invoking it raises Tick at once without waiting 30
            // seconds.
            typeof(Timer).GetMethod("OnTick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(timer, new object[] { EventArgs.Empty });
        }

        /// <summary>
        /// Whether the panel draws the picture of the given Images file at its place, 5,25.
        /// </summary>
        static bool ShowsPicture(RecycleBinControl control, string image)
        {
            // The pictures are read from the Images folder beside the test binary.
            using (Bitmap panel = new Bitmap(control.Width, control.Height))
            using (Bitmap picture = new Bitmap(Application.StartupPath + "/Images/" + image))
            {
                control.DrawToBitmap(panel, new Rectangle(0, 0, control.Width, control.Height));
                // The picture is drawn at 5,25, so its pixel 16,16 lands at 5 + 16 = 21 and 25 +
                // 16 = 41 on the panel.
                return panel.GetPixel(21, 41) == picture.GetPixel(16, 16);
            }
        }

        [Fact]
        public void TickQueriesTheBinAndEmptyEmptiesIt()
        {
            // The bin gets three 512-byte files, one of them in a subfolder, and one empty info
            // record.
            Directory.CreateDirectory(Path.Combine(this.files, "folder"));
            Directory.CreateDirectory(this.info);
            File.WriteAllBytes(Path.Combine(this.files, "a.txt"), new byte[512]);
            File.WriteAllBytes(Path.Combine(this.files, "b.txt"), new byte[512]);
            File.WriteAllBytes(Path.Combine(this.files, "folder", "c.txt"), new byte[512]);
            File.WriteAllText(Path.Combine(this.info, "a.txt.trashinfo"), "");
            RecycleBinControl control = Program.CreateComponent();
            // No tick has queried the bin yet, so the empty picture shows even though the bin
            // holds items.
            Assert.True(ShowsPicture(control, "bin-empty.png"));

            // Invalidated is raised only once the control has a handle.
            control.CreateControl();
            Rectangle repainted = Rectangle.Empty;
            // The rectangles of every repaint are unioned, so the assert below checks that the
            // picture's pixel was among them.
            control.Invalidated += (sender, e) => repainted = Rectangle.Union(repainted, e.InvalidRect);
            Tick(control);
            Assert.True(repainted.Contains(21, 41));
            Assert.True(ShowsPicture(control, "bin-full.png"));
            Click(control, "Minimize");
            // 3 × 512 = 1536 bytes, and 1536 / 1024 gives 1.5 kB.
            Assert.Equal("3 Items, 1.5 kB", control.ComponentTitle);

            Click(control, "Empty Recycle Bin");
            // GetFileSystemEntries would throw on a missing folder, so these asserts also require
            // both folders to survive emptying.
            Assert.Empty(Directory.GetFileSystemEntries(this.files));
            Assert.Empty(Directory.GetFileSystemEntries(this.info));
            Tick(control);
            Assert.Equal("Empty", control.ComponentTitle);
        }

        [Fact]
        public void OpenAsksTheShellToOpenTheBin()
        {
            RecycleBinControl control = Program.CreateComponent();
            // The test's folder is created here because nothing else in this test makes it.
            string log = Path.Combine(Directory.CreateDirectory(this.dataHome).FullName, "stderr");
            // A copy of descriptor 2 is kept so stderr can be restored after the click.
            int stderr = dup(2);
            using (FileStream stream = File.Create(log))
            {
                // On Linux the handle of a FileStream is its file descriptor.
                dup2((int)stream.SafeFileHandle.DangerousGetHandle(), 2);
                Click(control, "Open Recycle Bin");
                // Restored before the stream is disposed, so nothing written later goes to the
                // closed file.
                dup2(stderr, 2);
            }
            Assert.Equal("ShellExecute: Open explorer.exe /root,::{645FF040-5081-101B-9F08-00AA002F954E}\n", File.ReadAllText(log));
        }

        /// <summary>
        /// Raises the control's own drag event (OnDragEnter or OnDragDrop) with the given data.
        /// </summary>
        static DragEventArgs Drag(RecycleBinControl control, string raise, IDataObject data)
        {
            // The effect starts as None, so any other effect afterwards was set by the control.
            DragEventArgs e = new DragEventArgs(data, 0, 0, 0, DragDropEffects.All, DragDropEffects.None);
            // The method is looked up on Control, where it is declared, and invoked on the
            // control, so its override runs.
            typeof(Control).GetMethod(raise, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { e });
            return e;
        }

        [Fact]
        public void DroppedFilesGoToTheBinBesideItsItems()
        {
            string folder = Directory.CreateDirectory(Path.Combine(this.dataHome, "folder")).FullName;
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(this.files).FullName, "a.txt"), "old");
            string[] paths = { Path.Combine(folder, "a.txt"), Path.Combine(folder, "b.txt") };
            foreach (string path in paths)
                File.WriteAllText(path, "new");
            RecycleBinControl control = Program.CreateComponent();
            DragEventArgs drag = Drag(control, "OnDragEnter", new DataObject(DataFormats.FileDrop, paths));
            Assert.Equal(DragDropEffects.Move, drag.Effect);
            Drag(control, "OnDragDrop", drag.Data);

            Assert.Empty(Directory.GetFiles(folder));
            // The old a.txt is kept, so the dropped a.txt went in beside it.
            Assert.Equal("old", File.ReadAllText(Path.Combine(this.files, "a.txt")));
            Click(control, "Minimize");
            Tick(control);
            // The old a.txt holds 3 bytes and the two dropped files 3 each, giving 3 items and 9
            // bytes.
            Assert.Equal("3 Items, 9 Bytes", control.ComponentTitle);
        }

        [Fact]
        public void DragOfTextIsRefused()
        {
            RecycleBinControl control = Program.CreateComponent();
            // Only a file drop is accepted.
            Assert.Equal(DragDropEffects.None, Drag(control, "OnDragEnter", new DataObject(DataFormats.Text, "text")).Effect);
        }

        /// <summary>
        /// 2 × 2500000 = 5000000 bytes, which is 4.77 MB at 1048576 bytes per MB; 5368709120 bytes
        /// is exactly 5 GB.
        /// </summary>
        [Theory]
        [InlineData(0, 0L, "Empty")]
        [InlineData(1, 0L, "1 Item, 0 Bytes")]
        [InlineData(2, 100L, "2 Items, 200 Bytes")]
        [InlineData(1, 1536L, "1 Item, 1.5 kB")]
        [InlineData(2, 2500000L, "2 Items, 4.77 MB")]
        [InlineData(1, 5368709120L, "1 Item, 5 GB")]
        public void MinimisedTitleGivesCountAndSize(int count, long size, string title)
        {
            // With no item the bin folder is missing altogether.
            for (int i = 0; i < count; i++)
            {
                // Sparse files give the large sizes cheaply.
                using (FileStream stream = File.Create(Path.Combine(Directory.CreateDirectory(this.files).FullName, i.ToString())))
                    stream.SetLength(size);
            }
            RecycleBinControl control = Program.CreateComponent();
            // The title gives the count and size only while minimised, and only after a tick has
            // queried the bin.
            Click(control, "Minimize");
            Tick(control);
            Assert.Equal(title, control.ComponentTitle);
        }
    }
}
