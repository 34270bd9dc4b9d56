using System.Windows.Controls;

namespace OPlanner
{
	// An item of a combo box that shows a text (its Content) and stands for a value
	public class TextValueComboBoxItem : ComboBoxItem
	{
		private string itemValue;

		/// <summary>
		/// Holds the name of a CreateMode or a ToolType; ToolsPanel parses it back into that enum.
		/// </summary>
		public string Value
		{
			get { return itemValue; }
			set { itemValue = value; }
		}
	}
}
