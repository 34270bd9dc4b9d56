/*
 * Extends ListBox with drag and drop of items within one list and between DragListBox instances,
 * without changing Items itself. It reports insert positions and drop actions through
 * CustomDropPreview and CustomDrop, and subscribers perform the actual move or copy. On Loaded it
 * finds the items host panel and the ScrollViewer around it, and attaches its mouse and drag
 * handlers only if both are found. A left press on an item arms a drag, and moving past the system
 * drag distance starts DoDragDrop with a CustomDragData payload. The list under the pointer
 * validates that payload in GetDragData, tracks the insert index on DragOver and auto-scrolls near
 * its edges with a timer. It resets its state in DragLeaveCleanUp on leave or drop.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace OPlanner
{
    /// <summary>
    /// Raised with this list as sender. A preview with InsertIndex -1 and DropAction None is sent
    /// when the drag leaves or drops.
    /// </summary>
    public delegate void CustomDropHandler(object sender, CustomDragData data);
    /// <summary>
    /// A subscriber refuses a drop onto this list by leaving allowDrop false; with several
    /// subscribers, only the last one's out value counts.
    /// </summary>
    public delegate void AllowDropCheckHandler(CustomDragData data, out bool allowDrop);

    public class DragListBox : ListBox
    {
        #region CopyOutgoing Property

        /// <summary>
        /// Read from the source list when its item is dropped on another list: true gives a Copy
        /// action, false a Move.
        /// </summary>
        public static DependencyProperty CopyOutgoingProperty = DependencyProperty.Register("CopyOutgoing", typeof(bool), typeof(DragListBox));

        public bool CopyOutgoing
        {
            get { return (bool)GetValue(CopyOutgoingProperty); }
            set { SetValue(CopyOutgoingProperty, value); }
        }

        #endregion

        #region Allow Reorder

        /// <summary>
        /// When false, drags from this list back into itself are refused. Drops from other lists
        /// then get InsertIndex Items.Count instead of a position under the pointer.
        /// </summary>
        public static DependencyProperty AllowReorderProperty = DependencyProperty.Register("AllowReorder", typeof(bool), typeof(DragListBox));

        public bool AllowReorder
        {
            get { return (bool)GetValue(AllowReorderProperty); }
            set { SetValue(AllowReorderProperty, value); }
        }

        #endregion

        #region Allow Drag Out

        /// <summary>
        /// When false, pressing an item never arms a drag, so this list cannot be a drag source,
        /// not even for reordering.
        /// </summary>
        public static DependencyProperty AllowDragOutProperty = DependencyProperty.Register("AllowDragOut", typeof(bool), typeof(DragListBox));

        public bool AllowDragOut
        {
            get { return (bool)GetValue(AllowDragOutProperty); }
            set { SetValue(AllowDragOutProperty, value); }
        }

        #endregion

        public event CustomDropHandler CustomDropPreview = null;
        public event CustomDropHandler CustomDrop = null;
        public event AllowDropCheckHandler AllowDropCheck = null;

        /// <summary>
        /// The pressed item and the box around the press point that the pointer must leave before a
        /// drag starts; LostMouseCaptureHandler clears both.
        /// </summary>
        private object dragItem;
        private Rect dragRect;

        private Panel itemsHost;

        /// <summary>
        /// True from the first DragOver in this list until DragLeaveCleanUp. It marks that first
        /// DragOver and suppresses selection changes in the meantime.
        /// </summary>
        private bool dragEntered;

        private ScrollViewer scrollViewer;
        /// <summary>
        /// Non-null only while auto-scroll runs; scrollUp holds the direction.
        /// </summary>
        private DispatcherTimer scrollTimer;
        private bool scrollUp;

        private bool isScrolling;
        /// <summary>
        /// ScrollDelay is the wait before the first scroll step and ScrollInterval the wait between
        /// later steps. ScrollOffset is the band, in pixels, at the items host's top and bottom
        /// edges that starts scrolling.
        /// </summary>
        public TimeSpan ScrollDelay;
        public TimeSpan ScrollInterval;
        public double ScrollOffset;

        public DragListBox()
        {
            dragRect = Rect.Empty;
            dragEntered = false;
            CopyOutgoing = true;
            AllowReorder = true;
            AllowDragOut = true;
            isScrolling = false;
            this.Loaded += new RoutedEventHandler(LoadedHandler);
            ScrollDelay = TimeSpan.FromSeconds(0.1);
            ScrollInterval = TimeSpan.FromSeconds(0.2);
            ScrollOffset = 6;
        }

        #region Event Overrides

        // called when this is loaded
        // it sets the events and gets references to item host and scroll viewer
        private void LoadedHandler(object sender, RoutedEventArgs e)
        {
            // FindScrollViewer needs itemsHost, so this search must come first. If either part is
            // missing, no handlers are attached and the list neither starts nor accepts these
            // drags.
            itemsHost = FindItemsHost(this);
            if (itemsHost == null)
            {
                return;
            }

            scrollViewer = FindScrollViewer(this);
            if (scrollViewer == null)
            {
                return;
            }

            this.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(PreviewMouseLeftButtonDownHandler);
            this.LostMouseCapture += new MouseEventHandler(LostMouseCaptureHandler);
            this.PreviewMouseMove += new MouseEventHandler(PreviewMouseMoveHandler);
            this.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(PreviewMouseLeftButtonUpHandler);
            this.DragEnter += new DragEventHandler(PreviewDragEnterHandler);
            this.DragOver += new DragEventHandler(PreviewDragOverHandler);
            this.DragLeave += new DragEventHandler(PreviewDragLeaveHandler);
            this.Drop += new DragEventHandler(PreviewDropHandler);
        }

        private void PreviewMouseLeftButtonDownHandler(object sender, MouseButtonEventArgs e)
        {
            if (!AllowDragOut)
            {
                return;
            }

            dragItem = GetItem(e.OriginalSource);
            if (dragItem == null)
            {
                dragRect = Rect.Empty;
                return;
            }

            Size dragSize = new Size(SystemParameters.MinimumHorizontalDragDistance, SystemParameters.MinimumVerticalDragDistance);
            // A box of the system minimum drag size centred on the press point. For example, with
            // both minimums 4 and a press at (50, 20), the box spans (48, 18) to (52, 22).
            dragRect = new Rect(new Point(e.GetPosition(this).X - dragSize.Width / 2.0, e.GetPosition(this).Y - dragSize.Height / 2.0), dragSize);
            // SubTree capture keeps mouse moves and the button release routed to this list and its
            // descendants even after the pointer leaves it.
            Mouse.Capture(this, CaptureMode.SubTree);
        }

        private void LostMouseCaptureHandler(object sender, MouseEventArgs e)
        {
            dragItem = null;
            dragRect = Rect.Empty;
        }

        private void PreviewMouseMoveHandler(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed || dragItem == null || dragRect == Rect.Empty || dragRect.Contains(e.GetPosition(this).X, e.GetPosition(this).Y))
            {
                return;
            }

            // if mouse is no longer over original drag item then exit
            object itemSource = GetItem(e.OriginalSource);
            // If the pointer is over another item or blank space when it leaves the drag box, the
            // drag is abandoned.
            if (itemSource != dragItem)
            {
                dragItem = null;
                dragRect = Rect.Empty;
                return;
            }

            if (this.IsMouseCaptureWithin)
            {
                // Releasing capture raises LostMouseCapture, which clears dragItem and dragRect,
                // so later moves cannot start a second drag; itemSource still holds the item for
                // this one.
                Mouse.Capture(null);
            }
            else
            {
                return;
            }

            int originalIndex = this.Items.IndexOf(itemSource);

            // The index in Items at drag start. DoDragDrop below blocks until the drop completes
            // or is cancelled.
            CustomDragData customDragData = new CustomDragData(this, itemSource, originalIndex);

            // start custom drag and drop
            // source should always be this
            // data is a custom object containing this item, source and index
            DragDrop.DoDragDrop(this, new DataObject(typeof(CustomDragData), customDragData), DragDropEffects.All);
        }

        private void PreviewMouseLeftButtonUpHandler(object sender, MouseButtonEventArgs e)
        {
            // if mouse was not moved then we need to clear capture
            //    otherwise we will want to keep it
            if (this.IsMouseCaptured)
            {
                // A press that never turned into a drag ends here, and LostMouseCapture then
                // disarms it.
                Mouse.Capture(null);
            }
        }

        private void PreviewDragEnterHandler(object sender, DragEventArgs e)
        {
            CustomDragData dragData = GetDragData(e);
            if (dragData == null)
            {
                return;
            }

            // Hit testing on the scroll viewer's children stays off while a valid drag is over
            // this list; DragLeaveCleanUp turns it back on.
            SetHitTest(false);
        }

        private void PreviewDragOverHandler(object sender, DragEventArgs e)
        {
            CustomDragData dragData = GetDragData(e);
            if (dragData == null)
            {
                return;
            }

            // if we are reordering
            if (AllowReorder)
            {
                int index = -1;

                // if this is first dragover sent for this listbox
                if (dragEntered == false)
                {
                    dragEntered = true;

                    // if this is reorder drag then get the original index
                    if (dragData.ListBoxSource == this)
                    {
                        // When a drag enters its own list, the preview starts at the dragged
                        // item's current index rather than at the pointer.
                        index = this.Items.IndexOf(dragData.ItemSource);
                    }
                }

                // if have not found index yet then calculate it based on current drag location
                if (index == -1)
                {
                    index = GetInsertIndex(e);
                }

                // Subscribers get both the previous and the new insert position on each preview.
                dragData.OldInsertIndex = dragData.InsertIndex;
                dragData.InsertIndex = index;

                OnCustomDropPreview(dragData);
            }
            else
            {
                if (dragEntered == false)
                {
                    dragEntered = true;

                    // if we are only hinting then just set to the end of the list
                    dragData.InsertIndex = this.Items.Count;
                    // Without reordering, the preview is sent only once per entry, always at the
                    // end of the list.
                    OnCustomDropPreview(dragData);
                }
            }
            
            // Scroll up
            if (ShouldScrollUp(e))
            {
                // A running scroll keeps its direction. It stops only when the pointer leaves both
                // edge bands or the end is reached.
                if (isScrolling == false)
                {
                    StartScroll(true);
                }
            }
                // Scroll down
            else if (ShouldScrollDown(e))
            {
                if (isScrolling == false)
                {
                    StartScroll(false);
                }
            }
            else
            {
                StopScroll();
            }
        }

        private void PreviewDragLeaveHandler(object sender, DragEventArgs e)
        {
            CustomDragData dragData = GetDragData(e);
            // Effects starts as None; GetDragData may overwrite it for valid data.
            e.Effects = DragDropEffects.None;

            if (dragData == null)
            {
                return;
            }

            DragLeaveCleanUp(dragData);
        }

        private void PreviewDropHandler(object sender, DragEventArgs e)
        {
            CustomDragData dragData = GetDragData(e);
            e.Effects = DragDropEffects.None;

            if (dragData == null)
            {
                return;
            }

            // save data for event
            int oldInsertIndex = dragData.OldInsertIndex;
            // DragLeaveCleanUp resets these values and raises a clearing preview, so they are
            // saved and restored for CustomDrop. Preview subscribers therefore see the clear
            // before drop subscribers see the final position.
            int insertIndex = dragData.InsertIndex;
            CustomDropAction dropAction = dragData.DropAction;

            // cleanup data
            DragLeaveCleanUp(dragData);

            // recreate data for event
            dragData.DropAction = dropAction;
            dragData.OldInsertIndex = oldInsertIndex;
            dragData.InsertIndex = insertIndex;
            
            // notify client that a valid drop was completed
            OnCustomDrop(dragData);
        }

        #endregion

        #region Drag Drop Aid Methods

        // gets the drag data from the DragEventArgs if valid
        // also sets the allowed drop effects based on if data exists and if AllowReorder/CopyOutgoing is true
        private CustomDragData GetDragData(DragEventArgs e)
        {
            // Handlers attached with += later on the route are not called for a handled event, so
            // only the first DragListBox the event reaches acts on it. Marking it handled here
            // also covers every early return below.
            if (e.Handled)
            {
                return null;
            }

            e.Handled = true;

            // dragging only applies to the items host
            // for full drag coverage we check the scroll viewer's boundaries
            // if we only test if over items host then 
            //    part of dragging area is within listbox but not over itemshost
            //    so dragging in this area would not effect dragdrop
            if (scrollViewer == null)
            {
                e.Effects = DragDropEffects.None;
                return null;
            }

            // over an empty list, or while the items are hidden from hit-testing, the mouse is over the list's own border
            if (this.IsAncestorOf(e.OriginalSource as DependencyObject) == false)
            {
                e.Effects = DragDropEffects.None;
                return null;
            }

            // see if the new custom data is valid
            CustomDragData dragData = (CustomDragData)e.Data.GetData(typeof(CustomDragData));
            if (dragData == null)
            {
                e.Effects = DragDropEffects.None;
                return null;
            }

            // Reset before the checks, so AllowDropCheck subscribers see None and a refused drag
            // leaves no stale action.
            dragData.DropAction = CustomDropAction.None;

            // if anything is listening for AllowDropCheck
            if (AllowDropCheck != null)
            {
                // send event 
                bool allowDrop = false;
                AllowDropCheck(dragData, out allowDrop);

                // if not a valid modification there is no need to go any further
                if (allowDrop == false)
                {
                    e.Effects = DragDropEffects.None;
                    return null;
                }
            }

            // if in the same ListBox
            if (dragData.ListBoxSource == this)
            {
                if (AllowReorder)
                {
                    e.Effects = DragDropEffects.Move;

                    // drop action defaults to move
                    dragData.DropAction = CustomDropAction.Move;
                }
                else
                {
                    // if AllowReorder is false then there is no reason to do anything with this carry on
                    e.Effects = DragDropEffects.None;
                    return null;
                }
            }
            else
            {
                // Example: an item dragged from list A to list B gives Copy when A.CopyOutgoing is
                // true and Move when it is false; B's own setting is not consulted.
                if (dragData.ListBoxSource.CopyOutgoing)
                {
                    e.Effects = DragDropEffects.Copy;
                    dragData.DropAction = CustomDropAction.Copy;
                }
                else
                {
                    e.Effects = DragDropEffects.Move;
                    dragData.DropAction = CustomDropAction.Move;
                }
            }

            return dragData;
        }

        // returns insert index in the range of [0, Items.Count]
        // expects e to be relative to this
        private int GetInsertIndex(DragEventArgs e)
        {
            ListBoxItem item;
            // Walks the realized containers in order and picks the first one whose bottom edge is
            // at or below the pointer; items with no container are skipped.
            for (int x = 0; x < this.Items.Count; x++)
            {
                item = this.ItemContainerGenerator.ContainerFromItem(this.Items[x]) as ListBoxItem;
                if (item != null)
                {
                    // calculate drop location
                    double itemHeight = item.ActualHeight;
                    double tempDropY = e.GetPosition(item).Y;
                    // y <= height also holds when the pointer is above the item, which then yields
                    // x. Example: with height 20, y 15 gives x + 1 and y 8 gives x.
                    if (tempDropY <= itemHeight)
                    {
                        if (tempDropY > itemHeight / 2.0)
                        {
                            return x + 1;
                        }
                        else
                        {
                            return x;
                        }
                    }
                }
            }

            // The pointer is below every realized item, so the insert goes at the end.
            return this.Items.Count;
        }

        private void SetHitTest(bool val)
        {
            if (scrollViewer == null)
            {
                return;
            }

            // Only the direct visual children are changed, but IsHitTestVisible false also takes
            // their descendants out of hit testing.
            for (int x = 0; x < VisualTreeHelper.GetChildrenCount(scrollViewer); x++)
            {
                DependencyObject item = VisualTreeHelper.GetChild(scrollViewer, x);
                UIElement ui = item as UIElement;
                if (ui != null)
                {
                    ui.IsHitTestVisible = val;
                }
            }
        }

        // do not place this in the drag leave event 
        //    as it keeps getting reset to -1 even when 
        //    clearly still in the listbox
        private void DragLeaveCleanUp(CustomDragData obj)
        {
            StopScroll();

            // -1 and None, sent through the preview below, tell subscribers that this list no
            // longer holds an insert position.
            obj.OldInsertIndex = -1;
            obj.InsertIndex = -1;
            obj.DropAction = CustomDropAction.None;

            OnCustomDropPreview(obj);

            SetHitTest(true);

            // The next DragOver counts as the first again, so a drag that re-enters its own list
            // restarts at the item's index.
            dragEntered = false;
        }

        #region On Event Handlers

        protected virtual void OnCustomDrop(CustomDragData dragData)
        {
            if (CustomDrop != null)
            {
                CustomDrop(this, dragData);
            }
        }

        protected virtual void OnCustomDropPreview(CustomDragData dragData)
        {
            if (CustomDropPreview != null)
            {
                CustomDropPreview(this, dragData);
            }
        }

        #endregion

        #endregion

        #region Visual Tree Shortcuts and Methods

        // searches down tree to find ItemsHost
        private Panel FindItemsHost(DependencyObject obj)
        {
            // Depth-first search that returns the first Panel with IsItemsHost set, or null.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child != null)
                {
                    if (child is Panel && ((Panel)child).IsItemsHost)
                    {
                        return (Panel)child;
                    }

                    Panel panel = FindItemsHost(child);
                    if (panel != null)
                    {
                        return panel;
                    }
                }
            }

            return null;
        }

        // searches down the tree to find scrollviewer that contains items host
        private ScrollViewer FindScrollViewer(DependencyObject obj)
        {
            // Needs itemsHost already found. A ScrollViewer that does not contain it is searched
            // through rather than returned.
            if (itemsHost == null)
            {
                return null;
            }

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child != null)
                {
                    if (child is ScrollViewer && ((ScrollViewer)child).IsAncestorOf(itemsHost))
                    {
                        return (ScrollViewer)child;
                    }
                    else
                    {
                        ScrollViewer sv = FindScrollViewer(child);
                        if (sv != null)
                        {
                            return sv;
                        }
                    }
                }
            }

            return null;
        }

        // searches up the tree to see if source is in a ListboxItem
        private Object GetItem(object source)
        {
            DependencyObject depSource = source as DependencyObject;
            if (depSource == null)
            {
                return null;
            }

            ListBoxItem item;
            // Checks each realized container for being an ancestor of the source and returns the
            // data item, not the container, so Items.IndexOf works on the result.
            for (int x = 0; x < this.Items.Count; x++)
            {
                item = this.ItemContainerGenerator.ContainerFromItem(this.Items[x]) as ListBoxItem;
                if (item != null && item.IsAncestorOf(depSource))
                {
                    return this.Items[x];
                }
            }

            return null;
        }

        #endregion

#region AutoScroll

        private bool ShouldScrollUp(DragEventArgs e)
        {
            if (scrollViewer == null)
            {
                return false;
            }

            // When not scrolled there is nothing above. Otherwise a pointer within ScrollOffset of
            // the host's top triggers scrolling, including positions above the host.
            if (scrollViewer.VerticalOffset <= 0)
            {
                return false;
            }

            double pos = e.GetPosition(itemsHost).Y;
            if (pos <= ScrollOffset)
            {
                return true;
            }

            return false;
        }

        private bool ShouldScrollDown(DragEventArgs e)
        {
            if (scrollViewer == null)
            {
                return false;
            }

            // Example: with host height 200 and ScrollOffset 6, a pointer at Y 196 gives 4 <= 6
            // and scrolls down; Y 190 gives 10 and does not.
            if (scrollViewer.VerticalOffset >= scrollViewer.ScrollableHeight)
            {
                return false;
            }

            double pos = e.GetPosition(itemsHost).Y;
            if (itemsHost.ActualHeight - pos <= ScrollOffset)
            {
                return true;
            }

            return false;
        }

        // stops scrolling
        private void StopScroll()
        {
            if (scrollTimer == null)
            {
                return;
            }

            // isScrolling is true exactly while scrollTimer is non-null.
            isScrolling = false;
            scrollTimer.Stop();
            scrollTimer = null;
        }

        // starts up scrolling
        private void StartScroll(bool up)
        {
            // Any earlier timer is discarded before the new one is made.
            StopScroll();

            if (scrollViewer == null)
            {
                return;
            }

            scrollUp = up;
            scrollTimer = new DispatcherTimer();
            scrollTimer.Interval = ScrollDelay;
            scrollTimer.Tick += new EventHandler(scrollTimer_Tick);
            isScrolling = true;
            scrollTimer.Start();
        }

        // dispatcher timer execution when scrolling
        private void scrollTimer_Tick(object sender, EventArgs e)
        {
            // The first tick comes after ScrollDelay and later ticks use ScrollInterval. Each tick
            // scrolls one line and stops the timer at either end.
            scrollTimer.Interval = ScrollInterval;
            if (scrollUp)
            {
                if (scrollViewer.VerticalOffset <= 0)
                {
                    StopScroll();
                }
                else
                {
                    scrollViewer.LineUp();
                }
            }
            else
            {
                if (scrollViewer.VerticalOffset >= scrollViewer.ScrollableHeight)
                {
                    StopScroll();
                }
                else
                {
                    scrollViewer.LineDown();
                }
            }
        }

#endregion

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            // While a drag is over this list, the selection change is marked handled before base
            // raises it, so SelectionChanged handlers that do not take handled events are skipped.
            if (dragEntered == true)
            {
                e.Handled = true;
            }

            base.OnSelectionChanged(e);
        }
    }
}
