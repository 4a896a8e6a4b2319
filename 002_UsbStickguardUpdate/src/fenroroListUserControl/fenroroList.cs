/*
 * A scrollable list control that shows one item control per download entry, starts their downloads
 * and raises events as single downloads and then the whole list finish. AddItem appends entry data
 * and an item control to two parallel arrays indexed from 0 to _itemCount, and the first entry
 * reuses the designer's item control. The panel pictlst holds the item controls and is moved up
 * through a negative Top by the scroll bar and the mouse wheel. startDownload runs the start loop
 * on a new thread, and each completion marks its entry and checks the whole list. Clear disposes
 * the added controls and empties both arrays.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using UsbStickguard_Update.UserControlXY;

namespace UsbStickguard_Update.fenroroListUserControl
{
    public partial class fenroroList : UserControl
    {
        /// <summary>
        /// Index of the last entry, not a count: -1 means empty, and every loop runs up to and
        /// including it.
        /// </summary>
        private int _itemCount = -1;

        public fenroroList()
        {
            InitializeComponent();
        }

        private void fenroroList_Resize(object sender, EventArgs e)
        {
            // Keeps the control at least as wide as the item plus the scroll bar, and as tall as
            // the item.
            if (this.Width < (pictlistitem.Width + pictlstScrollBar.Width)) this.Width = pictlistitem.Width + pictlstScrollBar.Width + 10;
            if (this.Height < (pictlistitem.Height)) this.Height = pictlistitem.Height + 20;
            pictlistitem.Left = 5;
            pictlistitem.Top = 5;
            pictlst.Left = 0;
            pictlst.Top = 0;

            // The panel and the scroll bar fill the full height, and the scroll bar sits against
            // the panel's right edge.
            pictlst.Height = pictlstScrollBar.Height = this.Height;
            pictlst.Width = this.Width - pictlstScrollBar.Width;
            pictlstScrollBar.Left = pictlst.Width;
            pictlstScrollBar.Top = 0;

            // Attached once, however often the control is resized.
            this.pictlst.MouseWheel -= new MouseEventHandler(pictlst_MouseWheel);
            this.pictlst.MouseWheel += new MouseEventHandler(pictlst_MouseWheel);
        }

        private void pictlst_MouseWheel(object sender, MouseEventArgs e)
        {

            // The offset the list would have after this notch; a step is taken only while it stays
            // inside 0 to the scroll bar Maximum. For example, Top -240 and Delta 120 give 120, so
            // Top becomes -120.
            int cwd = Math.Abs(pictlst.Top) - e.Delta;

            // Snaps to the top when less than one notch remains. For example, Top -60 and Delta
            // 120 set Top to 0, and cwd -60 then blocks the step.
            if (Math.Abs(pictlst.Top) < e.Delta)
                pictlst.Top = 0;

            if (cwd >= 0 && cwd < pictlstScrollBar.Maximum)
                pictlst.Top += e.Delta;

            // Keeps the scroll bar thumb matched to the wheel position and repaints.
            pictlstScrollBar.Value = -pictlst.Top;
            pictlstScrollBar_Scroll_1(null, null);
        }

        private void pictlst_MouseMove(object sender, MouseEventArgs e)
        {
            // Focus goes to the panel under the mouse so it receives MouseWheel events.
            pictlst.Focus();
            pictlst.Select();
        }

        private void pictlstScrollBar_Scroll_1(object sender, ScrollEventArgs e)
        {
            pictlst.Refresh();
            this.Refresh();
            this.Invalidate();
        }

        #region Delegates and Events

        /// <summary>
        /// Carries the entry index plus the URL and target that were given to AddItem.
        /// </summary>
        public delegate void DownloadHandler2(int object_id, string _url,string _targ);
        public event DownloadHandler2 DownloadFileCompleted;

        public delegate void _ListLoad();
        
        public event _ListLoad ListLoad;
        public event _ListLoad DownloadListCompleted;
        #endregion


        #region Class Method's and Property's


        public void Clear()
        {
            // After a Clear, the start loop waits between downloads again.
            isWaitable = true;

            if (neWlistitem != null)
            {
                foreach (Control c in neWlistitem)
                {
                    // The designer's item control stays on the panel and is reused by the next
                    // first AddItem.
                    if (!c.Equals(pictlistitem))
                    {
                        pictlst.Controls.Remove(c);
                        c.Dispose();
                    }
                }
            }

            _itemCount = -1;
            neWitemz = null;
            neWlistitem = null;
        }

        public void Stop()
        {
            // With an empty list _itemCount is -1, so nothing runs.
            for (int i = 0; i <= _itemCount; i++)
            {
                neWlistitem[i].Stop();
            }
        }

        private void fenroroList_DownloadFileCompleted(int object_id,AsyncCompletedEventArgs e)
        {
            int onlyLastOneChecker = 1;

            // object_id is the index passed to StartDownload, so it selects the matching entry.
            neWitemz[object_id].downloadCompleted = true;

            if (DownloadFileCompleted != null)
            {
                DownloadFileCompleted(object_id, neWitemz[object_id]._url , neWitemz[object_id]._targ);


            }
            // Stays 1 if any entry is still incomplete or the list is empty; it becomes 0 only
            // when every entry is completed.
            for (int i = 0; i <= _itemCount; i++)
            {
                onlyLastOneChecker = 0;
                
                if (!neWitemz[i].downloadCompleted)
                {
                onlyLastOneChecker = 1;
                    //toplam indirmis bilgisini false dondur
                    break;
                }
            }

            // Raised on each completion that leaves all entries completed.
            if (onlyLastOneChecker.Equals(0))
            {
                //toplam indirme islemi tamamdir
                if (DownloadListCompleted != null)
                {
                    DownloadListCompleted();
                }
            }
        }

        public void startDownload()
        {
            // Runs the start loop on a separate thread.
            new Thread(new ThreadStart(
                                            delegate()
                                            {
                                                startDownloadThread();
                                            }

            )).Start();
        }
        
        /// <summary>
        /// download islemini baslat
        /// </summary>
        public void startDownloadThread()
        {
            Stopwatch watch = new Stopwatch();
            watch.Start();
            // Pumps messages for about one second before any download starts.
            while (watch.Elapsed.Seconds < 1)
            {
                Application.DoEvents();
            }
            watch.Stop();

            // Entries already marked as started are skipped, so a second call starts only entries
            // added since the last run, and the completion handler is attached once per entry,
            // also to the first item control, which stays across a Clear.
            for (int i = 0; i <= _itemCount; i++)
            {
                if (!neWitemz[i].downloadStarted)
                {
                    neWitemz[i].downloadStarted = true;
                    neWlistitem[i].DownloadFileCompleted -= new utklistitem.DownloadHandler(fenroroList_DownloadFileCompleted);
                    neWlistitem[i].DownloadFileCompleted += new utklistitem.DownloadHandler(fenroroList_DownloadFileCompleted);
                    neWlistitem[i].StartDownload(neWitemz[i]._url, neWitemz[i]._targ, i, true);
                    // When isWaitable is set, globalclass.Wait(1) is called after each start.
                    if (this.isWaitable) globalclass.Wait(1);
                }
            }


        }

        public int itemCount
        {
            get
            {
                return _itemCount;
            }
            // Stores the value without resizing the arrays, which other methods index up to this
            // value.
            set
            {
                _itemCount = value;
            }
        }

        public void AddItem(string _url, string _targ)
        {
            // Every row is sized from the designer item's height.
            int H = pictlistitem.Height;
            _itemCount++;

            
            // Array.Resize creates the array when it is null, so this also works right after a
            // Clear.
            Array.Resize(ref neWitemz, _itemCount + 1);
            Array.Resize(ref neWlistitem, _itemCount + 1);
            
            if (_itemCount.Equals(0))
            {
                neWitemz[_itemCount] = new Listitemz();
                neWlistitem[_itemCount] = pictlistitem;
            }
            else
            {
                neWitemz[_itemCount] = new Listitemz();
                neWlistitem[_itemCount] = new utklistitem { Visible = true };
            }

            neWitemz[_itemCount]._targ = _targ;
            neWitemz[_itemCount]._url = _url;
            neWlistitem[_itemCount].BringToFront();
            
            // A small scroll step moves half a row and a large step moves a whole row.
            pictlstScrollBar.SmallChange = H / 2;
            pictlstScrollBar.LargeChange = H;
            pictlstScrollBar.Scroll += new ScrollEventHandler(pictlstScrollBar_Scroll);

            pictlst.Controls.Add(neWlistitem[_itemCount]);

            int atop = H * _itemCount;
            if (!_itemCount.Equals(0))
            {
                neWlistitem[_itemCount].Height = 0;
                // Rows stack with a 5-pixel gap per index. For example, with H 74 and index 2,
                // atop is 148 and Top is 163.
                neWlistitem[_itemCount].Top = atop + ((_itemCount + 1) * 5);
                neWlistitem[_itemCount].Left = pictlistitem.Left;



                // For example, with H 74 and index 2 this gives 94.
                pictlstScrollBar.Maximum = (H * (_itemCount - 1)) + 20;
                pictlstScrollBar.Visible = true;
                pictlstScrollBar.Minimum = 0;
                pictlst.Height = neWlistitem[_itemCount].Top + neWlistitem[_itemCount].Height;
            }
            else
            {
                pictlstScrollBar.Visible = false;
            }

            pictlst.Focus();

            // Replaces the visibility set above: the scroll bar shows once the rows reach past its
            // height. For example, with height 196 and H 74, index 1 gives 148 and stays hidden,
            // while index 2 gives 222 and becomes visible.
            pictlstScrollBar.Visible = pictlstScrollBar.Height <= atop + H;

            // Raised after every added entry.
            if (ListLoad != null)
                ListLoad();


        }


        #region AddItemExt
        /// <summary>
        /// Per-entry data; index i matches neWlistitem[i].
        /// </summary>
        internal class Listitemz
        {
            public string _url;
            public string _targ;
            public bool downloadCompleted;
            /// <summary>
            /// Set when the download starts, so a later startDownloadThread skips this entry.
            /// </summary>
            public bool downloadStarted;

        }
        #endregion
        private utklistitem[] neWlistitem;
        private Listitemz[] neWitemz;
        /// <summary>
        /// Public switch for pausing between downloads; Clear turns it on.
        /// </summary>
        public bool isWaitable;
        #endregion


        private void fenroroList_Load(object sender, EventArgs e)
        {

        }

        private void pictlstScrollBar_Scroll(object sender, ScrollEventArgs e)
        {
            // Sliding the panel upward by the scroll value shows later rows.
            pictlst.Top = -e.NewValue;
        }

        private void pictlistitem_Load(object sender, EventArgs e)
        {

        }





    }
}
