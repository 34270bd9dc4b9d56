/*
 * Provides a drop-down picker of description symbols for one column. LoadDescriptions fills the
 * popup's panel with one button per symbol from a DescriptionManager, a "None" button, and two
 * feature-size text boxes when Column is 6. Picking a button raises DescriptionSelected with its
 * code and Column, then closes the popup. Leaving a size box raises FeatureSizeSet, but only when
 * the parsed pair differs from the stored size. SetDescription and SetFeatureSize push the owner's
 * current values back into the control.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace OPlanner
{
    /// <summary>
    /// Receives the picked symbol code, which is empty for the None button, and the header's
    /// Column.
    /// </summary>
    public delegate void DescriptionSelectedEventHandler(string code, int column);
    /// <summary>
    /// Receives the feature width and height; 0 stands for a cleared box.
    /// </summary>
    public delegate void FeatureSizeSetEventHandler(double x, double y);
    
    /// <summary>
    /// Interaction logic for DescriptionsHeader.xaml
    /// </summary>
    public partial class DescriptionsHeader : UserControl
    {
        #region Column Property

        /// <summary>
        /// Selects which column's symbols LoadDescriptions requests, and 6 also adds the size
        /// boxes. Changing it does not rebuild the panel by itself.
        /// </summary>
        public static DependencyProperty ColumnProperty = DependencyProperty.Register("Column", typeof(int), typeof(DescriptionsHeader));
                
        public int Column
        {
            get { return (int)GetValue(ColumnProperty); }
            set { SetValue(ColumnProperty, value); }
        }
        
        #endregion

        public event DescriptionSelectedEventHandler DescriptionSelected = null;
        public event FeatureSizeSetEventHandler FeatureSizeSet = null;

        /// <summary>
        /// Both stay null until LoadDescriptions runs with Column 6, so every use checks them
        /// first.
        /// </summary>
        private TextBox xBox = null;
        private TextBox yBox = null;

        /// <summary>
        /// Last size that was set or accepted from the boxes; FeatureSizeLostFocus compares new
        /// input against it.
        /// </summary>
        private System.Windows.Size featureSize;

        public DescriptionsHeader():base() 
        {
            InitializeComponent();
            featureSize = new Size(0, 0);
        }

        public Size GetFeatureSize()
        {
            return featureSize;
        }

        /// <summary>
        /// Mirrors the size into any existing boxes and writes 0 as empty text, so a cleared box
        /// maps back to 0. It raises no event.
        /// </summary>
        public void SetFeatureSize(double x, double y)
        {
            featureSize.Width = x;
            featureSize.Height = y;
            if (xBox != null)
            {
                if (x == 0)
                    xBox.Text = "";
                else
                    xBox.Text = x.ToString();
            }
            if (yBox != null)
            {
                if (y == 0)
                    yBox.Text = "";
                else
                    yBox.Text = y.ToString();
            }
        }

        /// <summary>
        /// Rebuilds the popup content from scratch on each call. Each button carries Column and
        /// SymbolCode so the one shared click handler can report the pick. A null manager still
        /// yields the None button.
        /// </summary>
        public void LoadDescriptions(DescriptionManager descriptionManager)
        {
            mainPanel.Children.Clear();

            if (descriptionManager != null)
            {
                List<DescriptionSymbol> symbols = descriptionManager.GetSymbols(Column);
                Panel panel = mainPanel;
                for (int i = 0; i < symbols.Count; i++)
                {
                    DescriptionSymbolButton b = new DescriptionSymbolButton();
                    b.Template = (ControlTemplate)this.FindResource("DescriptionButtonTemplate");
                    b.Content = symbols[i].GetSymbol(OPlannerDefaults.DescriptionSize, Brushes.Black);
                    b.Column = Column;
                    b.SymbolCode = symbols[i].SymbolCode;
                    b.Click += new RoutedEventHandler(DescriptionButtonClick);
                    if ((symbols[i].Text != null) && (symbols[i].Text != ""))
                    {
                        ToolTip t = new ToolTip();
                        t.Content = symbols[i].Text;
                        b.ToolTip = t;
                    }
                    panel.Children.Add(b);
                }
            }
            // Add none button
            DescriptionSymbolButton db = new DescriptionSymbolButton();
            db.Template = (ControlTemplate)this.FindResource("DescriptionButtonTemplate");
            db.Column = Column;
            // This empty code is what marks the None choice for DescriptionSelected subscribers.
            db.SymbolCode = "";
            db.Click += new RoutedEventHandler(DescriptionButtonClick);
            Border dbBorder = new Border();
            dbBorder.Width = OPlannerDefaults.DescriptionSize;
            dbBorder.Height = OPlannerDefaults.DescriptionSize;
            dbBorder.BorderBrush = Brushes.Black;
            dbBorder.BorderThickness = new Thickness(1);
            db.Content = dbBorder;
            ToolTip dbToolTip = new ToolTip();
            dbToolTip.Content = "None";
            db.ToolTip = dbToolTip;
            mainPanel.Children.Add(db);
            // Add Dimensions if column 6
            if (Column == 6)
            {
                // The new boxes start empty whatever featureSize holds; calling SetFeatureSize
                // afterwards fills them.
                StackPanel sp = new StackPanel();
                sp.Orientation = Orientation.Horizontal;
                TextBlock t = new TextBlock();
                t.Text = "Feature Size:";
                t.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                sp.Children.Add(t);
                xBox = new TextBox();
                xBox.Width = 30;
                xBox.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                xBox.Margin = new Thickness(5, 0, 0, 3);
                xBox.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(FeatureSizeLostFocus);
                sp.Children.Add(xBox);
                yBox = new TextBox();
                yBox.Width = 30;
                yBox.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                yBox.Margin = new Thickness(5, 0, 5, 3);
                yBox.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(FeatureSizeLostFocus);
                sp.Children.Add(yBox);
                mainPanel.Children.Add(sp);
            }
        }

        private void DescriptionButtonClick(object sender, RoutedEventArgs e)
        {
            DescriptionSymbolButton b = (DescriptionSymbolButton)sender;
            OnDescriptionSelected(b.SymbolCode, Column);
            mainPopup.IsOpen = false;
        }

        /// <summary>
        /// Unparseable text falls back to the stored value and empty text becomes 0. Example:
        /// stored (10, 5), x box "abc", y box "". x stays 10; y fails to parse and then becomes 0.
        /// The pair differs, so the boxes are rewritten to "10" and "" and FeatureSizeSet(10, 0)
        /// fires.
        /// </summary>
        private void FeatureSizeLostFocus(Object sender, RoutedEventArgs e)
        {
            if ((xBox == null) || (yBox == null))
                return;
            double x;
            if (!double.TryParse(xBox.Text, out x))
            {
                x = featureSize.Width;
            }
            double y;
            if (!double.TryParse(yBox.Text, out y))
            {
                y = featureSize.Height;
            }
            if (xBox.Text == "")
                x = 0;
            if (yBox.Text == "")
                y = 0;
            // Both branches normalise the boxes to the accepted values, so "abc" reverts to the
            // stored number; only a real change raises the event.
            if ((x == featureSize.Width) && (y == featureSize.Height))
            {
                SetFeatureSize(x, y);
            }
            else
            {
                SetFeatureSize(x, y);
                OnFeatureSizeSet(x, y);
            }
        }

        private void OnDescriptionSelected(string code, int column)
        {
            if (DescriptionSelected != null)
                DescriptionSelected(code, column);
        }

        private void OnFeatureSizeSet(double x, double y)
        {
            if (FeatureSizeSet != null)
                FeatureSizeSet(x, y);
        }

        public void SetDescription(object description)
        {
            mainButton.Content = description;
        }

        /// <summary>
        /// The popup opens only when the panel has children, which holds once LoadDescriptions has
        /// run.
        /// </summary>
        private void mainButton_Click(object sender, RoutedEventArgs e)
        {
            if (mainPanel.Children.Count > 0)
            {
                mainPopup.IsOpen = true;
            }
        }

        private void mainPopup_Opened(object sender, EventArgs e)
        {
            // While the popup is open, mouse clicks on the main button cannot reach
            // mainButton_Click; mainPopup_Closed turns hit testing back on.
            mainButton.IsHitTestVisible = false;
        }

        private void mainPopup_Closed(object sender, EventArgs e)
        {
            mainButton.IsHitTestVisible = true;
        }
    }

    /// <summary>
    /// A button that records the column and symbol code it stands for; an empty SymbolCode marks
    /// the None button.
    /// </summary>
    public class DescriptionSymbolButton : Button
    {
        public int Column;
        public string SymbolCode;

        public DescriptionSymbolButton()
        {
        }
    }
}
