using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using QuaviLor.Dashboard.Components.Attributes;
namespace Belnenix.RecycleBin
{
    /// <summary>
    /// Panel that shows the Recycle Bin totals for all drives. The counts come only from
    /// GetRecycleBinInformation, which runs on each timer tick, so the numbers lag the real bin by
    /// up to 30 seconds.
    /// </summary>
    [InitialHeight(70)]
    [ComponentIcon("RecycleBin16.bmp")]
    [ComponentTitle("Recycle Bin")]
    public class RecycleBinControl : QuaviLor.Dashboard.Components.ComponentControl
    {
        // Create the image objects
        Bitmap bmpFull = new Bitmap(Application.StartupPath + @"/Images/bin-full.png");
        /// <summary>
        /// Both bitmaps are loaded from the Images folder next to the executable when the control
        /// is constructed. If either file is absent, the Bitmap constructor throws and the control
        /// cannot be created.
        /// </summary>
        Bitmap bmpEmpty = new Bitmap(Application.StartupPath + @"/Images/bin-empty.png");
        // Create a local boolean
        bool isMinimized = false;

        /// <summary>
        /// Structure for information about the Recycle Bin.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SHQUERYRBINFO
        {
            /// <summary>Size of structure. Pointer-sized, so that in a 64-bit process the totals
            /// start at offset 8 as in the shell's layout there.</summary>
            public IntPtr cbSize;
            /// <summary>Total size of all objects in the Recycle Bin, in bytes.</summary>
            public long i64Size;
            /// <summary>Total number of items in the Recycle Bin.</summary>
            public long i64NumItems;
        };

        // This function calls the function SHQueryRecycleBin from Shell32.dll.
        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        public static extern int SHQueryRecycleBin(string pszRootPath, ref SHQUERYRBINFO pSHQueryRBInfo);
        // This function calls the function SHEmptyRecycleBin from Shell32.dll
        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        public static extern int SHEmptyRecycleBin(int hwnd, string pszRootPath, int dwFlags);
        // This function calls the function ShellExecute from Shell32.dll. It is used for the opening of the recycle bin.
        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        public static extern int ShellExecute(int hwnd, string lpOperation, string lpFile, string lpParameters, string lpDirectory, int nShowCmd);

        /// <summary>
        /// Structure for a file operation of the shell.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct SHFILEOPSTRUCT
        {
            /// <summary>Owner window of the shell's dialogs.</summary>
            public IntPtr hwnd;
            /// <summary>The operation, such as FO_DELETE.</summary>
            public int wFunc;
            /// <summary>The source paths, NUL-separated and ending in two NULs.</summary>
            public IntPtr pFrom;
            /// <summary>The destination, unused by FO_DELETE.</summary>
            public string pTo;
            /// <summary>Flags such as FOF_ALLOWUNDO.</summary>
            public short fFlags;
            /// <summary>Set by the shell when the user aborted.</summary>
            public bool fAnyOperationsAborted;
            /// <summary>Name mappings, unused here.</summary>
            public IntPtr hNameMappings;
            /// <summary>Title of the progress dialog, unused here.</summary>
            public string lpszProgressTitle;
        };
        // FO_DELETE deletes the files; with FOF_ALLOWUNDO the shell moves them to the recycle bin.
        const int FO_DELETE = 3;
        const short FOF_ALLOWUNDO = 0x40;
        // This function calls the function SHFileOperation from Shell32.dll. It is used for the files dropped on the control.
        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        public static extern int SHFileOperation(ref SHFILEOPSTRUCT lpFileOp);

        // Create the Local Structure for the RecycleBin.
        SHQUERYRBINFO SHRB = new SHQUERYRBINFO();

        /// <summary>
        /// Instantiates a new instance of the RecycleBinControl class.
        /// </summary>
        public RecycleBinControl()
        {
        }

        /// <summary>
        /// Create the local counts of Bytes and Items.
        /// </summary>
        long nItems = 0;
        /// <summary>
        /// These hold the last queried totals. Until the first timer tick both are 0, so the panel
        /// draws the empty bin.
        /// </summary>
        long nSize = 0;

        /// <summary>
        /// This function gets information about the Recycle Bin and puts it into two
        /// local variables.
        /// </summary>
        public void GetRecycleBinInformation()
        {
            // Set the size of our structure and get the information...
            SHRB.cbSize = (IntPtr)Marshal.SizeOf(SHRB);
            // With Pack = 1, cbSize is 20 (4 + 8 + 8) in a 32-bit process and 24 (8 + 8 + 8) in a
            // 64-bit one. The shell checks it against the layout it expects, so it must be set
            // before the call. The empty root path asks for the combined totals of every drive's
            // bin.
            SHQueryRecycleBin("", ref SHRB);

            // Put the items into our local variables...
            nItems = SHRB.i64NumItems;
            nSize = SHRB.i64Size;
        }

        /// <summary>
        /// This function gets the information and sets the Title of the Component.
        /// </summary>
        public void UpdateTitle()
        {
            // The size is copied to a double so the divisions below keep fractions. With G3, 1536
            // bytes shows as 1.5 kB and 5,000,000 bytes as 4.77 MB.
            double nNewSize = nSize;

            // Check to see if the control is minimized...
            if (!isMinimized)
            {
                // If not ( Maximized ), put static text in the title...
                this.ComponentTitle = "Recycle Bin";
            }
            else
            {
                // If it is minimized, check to see if the number of items is 0
                if (nItems == 0)
                {
                    // This branch runs only while minimised. Zero items gives "Empty" whatever the
                    // size.
                    this.ComponentTitle = String.Format("Empty");
                }
                else
                {
                    // If the number of items is not 0, check to see if it is more than 1
                    if (nItems > 1)
                    {
                        // Check to see how many Bytes it is, what format we need...
                        // If it is a size other than 1 ...
                        if (nSize < 1024)
                        {
                            // The thresholds are powers of 1024: below 1024 bytes, below 1024²,
                            // below 1024³, and everything above counts as GB.
                            if (nSize != 1)
                                this.ComponentTitle = String.Format("{0} Items, {1} Bytes", nItems, nSize);
                            else
                                this.ComponentTitle = String.Format("{0} Items, {1} Byte", nItems, nSize);
                        }
                        else
                        {
                            // If the size is between 1024 and 1024*1024...
                            if (nSize < 1048576)
                            {
                                nNewSize = nNewSize / 1024;
                                // For example, 2048 bytes gives 2 kB and 1,000,000 bytes gives 977
                                // kB.
                                this.ComponentTitle = String.Format("{0} Items, {1:G3} kB", nItems, nNewSize);
                            }
                            else
                            {
                                // If the size is between 1024*1024 and 1024*1024*1024...
                                if (nSize < 1073741824)
                                {
                                    nNewSize = nNewSize / 1048576;
                                    this.ComponentTitle = String.Format("{0} Items, {1:G3} MB", nItems, nNewSize);
                                }
                                else
                                {
                                    // The GB tier has no upper bound. Past 999 GB, G3 switches to
                                    // exponent form, so 5120 GB shows as 5.12E+03 GB.
                                    nNewSize = nNewSize / 1073741824;
                                    this.ComponentTitle = String.Format("{0} Items, {1:G3} GB", nItems, nNewSize);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Check to see how many Bytes it is, what format we need...
                        // If it is a size other than 1 ...
                        if (nSize < 1024)
                        {
                            // This is the one-item branch. It matches the plural branch above
                            // except for "Item".
                            if (nSize != 1)
                                this.ComponentTitle = String.Format("{0} Item, {1} Bytes", nItems, nSize);
                            else
                                this.ComponentTitle = String.Format("{0} Item, {1} Byte", nItems, nSize);
                        }
                        else
                        {
                            // If the size is between 1024 and 1024*1024...
                            if (nSize < 1048576)
                            {
                                nNewSize = nNewSize / 1024;
                                this.ComponentTitle = String.Format("{0} Item, {1:G3} kB", nItems, nNewSize);
                            }
                            else
                            {
                                // If the size is between 1024*1024 and 1024*1024*1024...
                                if (nSize < 1073741824)
                                {
                                    nNewSize = nNewSize / 1048576;
                                    this.ComponentTitle = String.Format("{0} Item, {1:G3} MB", nItems, nNewSize);
                                }
                                else
                                {
                                    nNewSize = nNewSize / 1073741824;
                                    this.ComponentTitle = String.Format("{0} Item, {1:G3} GB", nItems, nNewSize);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Create the Timer object and the EventHandler for the main time loop.
        /// This timer periodically refreshes the Recycle Bin information...
        /// </summary>
        Timer mainTimer = new Timer();
        /// <summary>
        /// A Windows Forms timer raises Tick on the UI thread, so the title can be set here
        /// directly.
        /// </summary>
        private void mainTimer_Tick(object sender, System.EventArgs e)
        {
            // This updates every 30 seconds with the latest Recycle Bin information...
            this.GetRecycleBinInformation();
            // The title is refreshed, and the control is invalidated so that OnPaint draws the
            // picture and text of the new totals.
            this.UpdateTitle();
            this.Invalidate();
        }

        /// <summary>
        /// Create the event handlers for the two items in the component context menu.
        /// </summary>
        private void OpenRecycleBin(object sender, System.EventArgs e)
        {
            // hwnd 0 gives the window no owner. nShowCmd 1 is SW_SHOWNORMAL. The /root argument
            // opens Explorer rooted at the shell folder named by that class id.
            ShellExecute(0, "Open", "explorer.exe", "/root,::{645FF040-5081-101B-9F08-00AA002F954E}", "", 1);
        }
        private void EmptyRecycleBin(object sender, System.EventArgs e)
        {
            // Flags 0 let the shell show its confirmation, progress and sound. The empty root path
            // empties the bins on all drives. The displayed counts stay unchanged until the next
            // timer tick.
            SHEmptyRecycleBin(0, "", 0);
        }

        /// <summary>
        /// Updates the menu with the empty Recycle Bin and Open Recycle Bin options.
        /// </summary>
        public override void CreateComponentMenu()
        {
            base.CreateComponentMenu();
            // Each item is inserted at index 0, so the final order is reversed: Open, Empty, the
            // separator, then the menu items from the base class.
            thisComponentMenu.MenuItems.Add(0, new MenuItem("-"));
            thisComponentMenu.MenuItems.Add(0, new MenuItem("Empty Recycle Bin", new System.EventHandler(EmptyRecycleBin)));
            thisComponentMenu.MenuItems.Add(0, new MenuItem("Open Recycle Bin", new System.EventHandler(OpenRecycleBin)));
        }

        /// <summary>
        /// Starts the refresh timer and enables drag-and-drop.
        /// </summary>
        public override void InitializeControl()
        {
            // Call the base InitializeControl()
            base.InitializeControl();

            // Create the eventhandler for the Timer...
            mainTimer.Tick += new System.EventHandler(this.mainTimer_Tick);
            // Every 30 seconds, check for renewals...
            mainTimer.Interval = 30 * 1000;
            // The first tick comes 30 seconds after start. No query runs before that.
            mainTimer.Start();

            // Enable Drag-and-Drop
            this.AllowDrop = true;
            this.DragEnter += new DragEventHandler(RecycleBin_DragEnter);
            this.DragDrop += new DragEventHandler(RecycleBin_DragDrop);
        }

        /// <summary>
        /// Stops the refresh timer and releases both bitmaps when the control is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.mainTimer.Dispose();
                this.bmpFull.Dispose();
                this.bmpEmpty.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Component Maximized is called when the control moves into the full size panel ( Maximum ).
        /// </summary>
        public override void ComponentMaximized()
        {
            // Call the base ComponentMaximized()
            base.ComponentMaximized();

            // Set the localized boolean to tell OnPaint and UpdateTitle that the control is Maximized...
            isMinimized = false;

            // Update the component title...
            this.UpdateTitle();
        }

        /// <summary>
        /// Minimizes the recycle bin.
        /// </summary>
        public override void ComponentMinimized()
        {
            // Call the base ComponentMinimized()
            base.ComponentMinimized();

            // Set the localized boolean to tell OnPaint and UpdateTitle that the control is Minimized...
            isMinimized = true;

            // Update the component title...
            this.UpdateTitle();
        }

        /// <summary>
        /// Paints the bin and text in the recycle bin.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            // The size text is rebuilt on every paint from the last queried nSize. It is drawn
            // only when the panel is not minimised.
            base.OnPaint(e);

            // The scaling here matches UpdateTitle, so the title and the panel show the same
            // figure for the same size.
            double nNewSize = nSize;
            string szSize = "";
            
            // Grab the local structure into string format for easier use...
            // Check to see how many Bytes it is, what format we need...
            // If it is a size other than 1 ...
            if (nSize < 1024)
            {
                if (nSize != 1)
                    szSize = String.Format("{0} Bytes", nSize);
                else
                    szSize = String.Format("{0} Byte", nSize);
            }
            else
            {
                // If the size is between 1024 and 1024*1024...
                if (nSize < 1048576)
                {
                    nNewSize = nNewSize / 1024;
                    szSize = String.Format("{0:G3} kB", nNewSize);
                }
                else
                {
                    // If the size is between 1024*1024 and 1024*1024*1024...
                    if (nSize < 1073741824)
                    {
                        nNewSize = nNewSize / 1048576;
                        szSize = String.Format("{0:G3} MB", nNewSize);
                    }
                    else
                    {
                        nNewSize = nNewSize / 1073741824;
                        szSize = String.Format("{0:G3} GB", nNewSize);
                    }
                }
            }

            // Check to see if the control is minimized...
            if (isMinimized == false)
            {
                // If it is not minimized...

                // First off, check to see if the RecycleBin is empty...
                if (nItems == 0)
                    e.Graphics.DrawImage(bmpEmpty, 5, 25);
                else
                    e.Graphics.DrawImage(bmpFull, 5, 25);
                // Draw the item count and the amount of space taken up by the items...
                using (SolidBrush textBrush = new SolidBrush(ComponentTextColor))
                {
                    e.Graphics.DrawString(nItems.ToString() + " Items", this.Font, textBrush, 40, 25);
                    // The size line is drawn one font height below the item count, so both lines start
                    // at x = 40 beside the 5,25 image.
                    e.Graphics.DrawString(szSize, this.Font, textBrush, 40, 25 + this.Font.Height);
                }
            }
        }

        // Drag-and-Drop functions for Recycle Bin

        private void RecycleBin_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
        {
            // Only a drag that carries files is accepted; the files move to the Recycle Bin...
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
                e.Effect = DragDropEffects.Move;
            else
                e.Effect = DragDropEffects.None;
        }
        private void RecycleBin_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
        {
            // The shell takes the paths NUL-separated, and the copy adds the second, final NUL. A
            // string field would be cut at the first NUL by Mono's marshaller, so the copy is made
            // here. The counts change on the next timer tick.
            SHFILEOPSTRUCT fileOp = new SHFILEOPSTRUCT();
            fileOp.wFunc = FO_DELETE;
            fileOp.pFrom = Marshal.StringToCoTaskMemAuto(String.Join("\0", (string[])e.Data.GetData(DataFormats.FileDrop)) + "\0");
            fileOp.fFlags = FOF_ALLOWUNDO;
            SHFileOperation(ref fileOp);
            Marshal.FreeCoTaskMem(fileOp.pFrom);
        }
    }
}
