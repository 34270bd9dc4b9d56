/*
 * Renumbers the codes of all controls from a first number the user gives, prefilled with the
 * data's current minimum code number for controls. On OK the codes are either shifted or
 * renumbered outright, that number becomes the new minimum, and every control is then reported as
 * updated in its code. SetInfo must be called before OK.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace OPlanner
{
    /// <summary>
    /// Interaction logic for RenumberControls.xaml: gives the controls codes from a first number on
    /// </summary>
    public partial class RenumberControls : Window
    {
        private OCurrentInfo info;

        public RenumberControls()
        {
            InitializeComponent();
        }

        public void SetInfo(OCurrentInfo newInfo)
        {
            info = newInfo;
            firstNumberBox.Text = Convert.ToString(info.Data.GetMinCodeNum(typeof(OControl)));
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            int firstNumber;
            if (!int.TryParse(firstNumberBox.Text, out firstNumber))
            {
                ErrorManager manager = new ErrorManager();
                manager.AddError("First number must be a whole number");
                manager.ShowErrors(this);
                return;
            }

            OPlannerData data = info.Data;
            info.InvokeDataChanging(this, "Renumber Controls");
            // IsChecked is a nullable bool, so an unset shift button counts as unchecked and leads
            // to the total renumbering.
            if (shiftButton.IsChecked == true)
                data.ShiftControlCodes(firstNumber);
            else
                data.TotallyRenumberControls(firstNumber);

            // new controls are numbered from here on
            data.SetMinCodeNum(firstNumber, typeof(OControl));
            info.InvokeDataChanged(this, "Renumber Controls");

            // The controls are gathered from the renumbered data and passed as a Code update.
            List<OBaseObject> controls = new List<OBaseObject>();
            for (int i = 0; i < data.OObjects.Count; i++)
            {
                if (data.OObjects[i] is OControl)
                    controls.Add(data.OObjects[i]);
            }
            info.InvokeObjectsUpdated(this, UpdateType.Code, controls, true);
            Close();
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
