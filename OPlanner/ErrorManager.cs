using System;
using System.Collections.Generic;
using System.Windows;

namespace OPlanner
{
    // Collects the problems found in an action and shows them together
    public class ErrorManager
    {
        /// <summary>
        /// Messages are kept in the order they were added, and ShowErrors lists them one per line
        /// in that order.
        /// </summary>
        private List<string> errors;

        public ErrorManager()
        {
            errors = new List<string>();
        }

        public void AddError(string message)
        {
            errors.Add(message);
        }

        public bool HasErrors
        {
            get { return errors.Count > 0; }
        }

        // One message box with every error; nothing when there is none
        public void ShowErrors(Window owner)
        {
            if (!HasErrors)
                return;

            MessageBox.Show(owner, String.Join(Environment.NewLine, errors), "OPlanner", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
