/*
 * Shows and edits the properties of the single selected object, driven by OCurrentInfo events.
 * LoadObject runs when data is loaded, when the selection changes, and on updates that ask for the
 * panel. It asks the object for each capability through GetObject and shows only the editors whose
 * part exists, filling them while the loading flag is set so that their change events are ignored.
 * Each edit is validated, wrapped between InvokeDataChanging and InvokeDataChanged with one label,
 * then announced by InvokeObjectsUpdated with the matching UpdateType. A rejected value reloads
 * the panel to the stored values and shows an error.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace OPlanner
{
	// The properties of the selected object that the course file keeps: a reference edits its target
	public partial class ObjectProperties : UserControl
	{
		/// <summary>
		/// Null until SetInfo; until then LoadObject finds no object, so every editor stays hidden
		/// and every edit is ignored.
		/// </summary>
		private OCurrentInfo info;
		/// <summary>
		/// Null until LoadDescriptions; ShowDescriptions then shows every column empty.
		/// </summary>
		private DescriptionManager descriptionManager;
		/// <summary>
		/// Columns C to H in order; the array index is not the column number, which each header's
		/// Column property gives.
		/// </summary>
		private DescriptionsHeader[] headers;

		// the object whose properties are shown; null for none or several
		private OBaseObject currentObject;
		/// <summary>
		/// True while LoadObject writes into the editors; ApplyEdit and the header handlers return
		/// at once, so filling a box is not taken as a user edit.
		/// </summary>
		private bool loading;

		public ObjectProperties()
		{
			InitializeComponent();
			// Must be built before LoadObject, whose ShowDescriptions walks these headers whenever
			// a description part exists.
			headers = new DescriptionsHeader[] { column3Header, column4Header, column5Header, column6Header, column7Header, column8Header };
			LoadObject();
		}

		public void SetInfo(OCurrentInfo newInfo)
		{
			info = newInfo;
			info.DataLoaded += DataLoadedHandler;
			info.ObjectsSelected += ObjectsSelectedHandler;
			// A deselection reloads too, which leaves no current object and collapses every
			// editor.
			info.ObjectsDeselected += ObjectsSelectedHandler;
			info.ObjectsUpdated += ObjectsUpdatedHandler;
		}

		// The symbols that the description columns C to H offer
		public void LoadDescriptions(DescriptionManager manager)
		{
			descriptionManager = manager;
			for (int i = 0; i < headers.Length; i++)
			{
				headers[i].LoadDescriptions(manager);
			}
		}

		// Shows an error to the user, in front of the window of the element
		public static void ShowError(string message, DependencyObject element)
		{
			ErrorManager manager = new ErrorManager();
			manager.AddError(message);
			manager.ShowErrors(Window.GetWindow(element));
		}

		#region Event handlers

		private void DataLoadedHandler()
		{
			LoadObject();
		}

		private void ObjectsSelectedHandler(object sender)
		{
			LoadObject();
		}

		private void ObjectsUpdatedHandler(object sender, UpdateType updateType, List<OBaseObject> objects, bool updatePropertiesPanel)
		{
			// Only updates whose sender asked for the panel reload it; EndChange always asks, so
			// after its own edit the panel shows the values as the object stored them.
			if (updatePropertiesPanel)
				LoadObject();
		}

		#endregion

		#region Show

		// The part of the selected object of the type: the object, its target, or null
		private OData GetPart(Type type)
		{
			if (currentObject == null)
				return null;
			// The result decides both which editor is shown and which object an edit changes.
			return currentObject.GetObject(type);
		}

		// An editor is shown when the object has its part
		private static bool ShowEditor(UIElement editor, object part)
		{
			if (part != null)
				editor.Visibility = Visibility.Visible;
			else
				editor.Visibility = Visibility.Collapsed;
			return part != null;
		}

		private void LoadObject()
		{
			loading = true;
			currentObject = null;
			// With zero or several objects selected, currentObject stays null, every GetPart below
			// returns null, and all editors collapse.
			if (info != null && info.Data != null && info.SelectedObjects.Count == 1)
				currentObject = info.SelectedObjects[0];

			// the code is edited on the object that has it, through GetPart
			OBaseObject codeObject = (OBaseObject)GetPart(typeof(ICodeObject));
			if (ShowEditor(codePanel, codeObject))
				codeBox.Text = codeObject.ObjectCode;

			IText text = (IText)GetPart(typeof(IText));
			if (ShowEditor(textPanel, text))
				objectTextBox.Text = text.Text;

			ITextDescription textDescription = (ITextDescription)GetPart(typeof(ITextDescription));
			if (ShowEditor(textDescriptionPanel, textDescription))
				textDescriptionBox.Text = textDescription.TextDescription;

			ISymbolDescription description = (ISymbolDescription)GetPart(typeof(ISymbolDescription));
			if (ShowEditor(descriptionsPanel, description))
				ShowDescriptions(description);

			OCourseControl control = (OCourseControl)GetPart(typeof(OCourseControl));
			// The three number editors share one test; only the last call's result is used to fill
			// them.
			ShowEditor(numberTypePanel, control);
			ShowEditor(numberTextPanel, control);
			if (ShowEditor(numberOffsetPanel, control))
			{
				// SelectedIndex is the enum value cast to int, so the box's items must follow the
				// enum's order; SetNumberText casts back the same way.
				numberTypeBox.SelectedIndex = (int)control.NumberType;
				numberTextBox.Text = control.NumberText;
				// The number text can be typed only when the number is manual.
				numberTextBox.IsEnabled = control.NumberType == AutoManualNone.Manual;
				numberOffsetBox.SelectedIndex = (int)control.NumberOffsetType;
			}

			IOpacityObject opacityObject = (IOpacityObject)GetPart(typeof(IOpacityObject));
			if (ShowEditor(opacityPanel, opacityObject))
				opacityBox.Text = opacityObject.Opacity.ToString();

			IRotatableObject rotatableObject = (IRotatableObject)GetPart(typeof(IRotatableObject));
			if (ShowEditor(rotationPanel, rotatableObject))
				rotationBox.Text = rotatableObject.Rotation.ToString();

			IOneSizeable sizeable = (IOneSizeable)GetPart(typeof(IOneSizeable));
			if (ShowEditor(sizePanel, sizeable))
				sizeBox.Text = sizeable.Size.ToString();

			OAreaBlock areaBlock = (OAreaBlock)GetPart(typeof(OAreaBlock));
			if (ShowEditor(fillColorPanel, areaBlock))
				fillColorBox.Text = areaBlock.FillColor;

			OCourseDescriptions courseDescriptions = (OCourseDescriptions)GetPart(typeof(OCourseDescriptions));
			ShowEditor(titlePanel, courseDescriptions);
			ShowEditor(maxRowsPanel, courseDescriptions);
			if (ShowEditor(isTextBox, courseDescriptions))
			{
				titleBox.Text = courseDescriptions.Title;
				maxRowsBox.Text = courseDescriptions.MaxRows.ToString();
				isTextBox.IsChecked = courseDescriptions.IsText;
			}

			IGlobalObject globalObject = (IGlobalObject)GetPart(typeof(IGlobalObject));
			if (ShowEditor(globalBox, globalObject))
				globalBox.IsChecked = globalObject.DisplayGlobally;

			IAutoJoin autoJoin = (IAutoJoin)GetPart(typeof(IAutoJoin));
			if (ShowEditor(autoJoinBox, autoJoin))
				autoJoinBox.IsChecked = autoJoin.AutoJoin;

			// Cleared last so that change events raised while filling any editor above are
			// ignored.
			loading = false;
		}

		// Each column shows its symbol; column F (6) also the size of the feature
		private void ShowDescriptions(ISymbolDescription description)
		{
			for (int i = 0; i < headers.Length; i++)
			{
				DescriptionSymbol symbol = null;
				// Without a manager every column is cleared, even when the object has codes.
				if (descriptionManager != null)
					symbol = descriptionManager.GetSymbolByCode(description.GetDescription(headers[i].Column));

				if (symbol != null)
					headers[i].SetDescription(symbol.GetSymbol(OPlannerDefaults.DescriptionSize, Brushes.Black));
				else
					headers[i].SetDescription(null);
			}

			Size featureSize = description.GetFeatureSize();
			// Only column F takes the feature size; the other headers get the symbol alone.
			column6Header.SetFeatureSize(featureSize.Width, featureSize.Height);
		}

		#endregion

		#region Edit

		// Tells the main window that the edit is done, then the canvas and the panels what it changed
		private void EndChange(string label, UpdateType updateType)
		{
			// The label matches the one given to InvokeDataChanging before the object was changed.
			info.InvokeDataChanged(this, label);

			List<OBaseObject> objects = new List<OBaseObject>();
			objects.Add(currentObject);
			// Passing true asks every panel, this one included, to reload through its
			// ObjectsUpdated handler.
			info.InvokeObjectsUpdated(this, updateType, objects, true);
		}

		/// <summary>
		/// Text boxes apply on losing focus or on Enter; check boxes apply on click and combo boxes
		/// on selection change, all through ApplyEdit.
		/// </summary>
		private void editBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			ApplyEdit(sender);
		}

		private void editBox_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Enter)
				ApplyEdit(sender);
		}

		private void editBox_Click(object sender, RoutedEventArgs e)
		{
			ApplyEdit(sender);
		}

		private void editBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			ApplyEdit(sender);
		}

		// The value of an editor goes to the object; one that cannot be used is reported and changes nothing
		private void ApplyEdit(object sender)
		{
			// Blocks events raised while LoadObject fills the editors, and edits when nothing
			// single is selected.
			if (loading || currentObject == null)
				return;

			string error;
			// Routing is by sender: the code, the four numeric boxes, and everything else, which
			// includes the three number editors through SetNumberText.
			if (sender == codeBox)
				error = SetCode();
			else if (sender == opacityBox || sender == rotationBox || sender == sizeBox || sender == maxRowsBox)
				error = SetNumber((TextBox)sender);
			else
				error = SetValue(sender);

			if (error != null)
			{
				// Reload first so the box shows the stored value again instead of the rejected
				// text, then report.
				LoadObject();
				ShowError(error, this);
			}
		}

		// The code is unique among the objects of its container
		private string SetCode()
		{
			OBaseObject codeObject = (OBaseObject)GetPart(typeof(ICodeObject));
			string code = codeBox.Text;
			// An unchanged code returns before the lookup, so re-entering the object's own code is
			// not reported as taken.
			if (code == codeObject.ObjectCode)
				return null;
			if (code == "")
				return "Code is required";
			// Any object the parent's lookup returns for this code rejects the change.
			if (codeObject.Parent.GetObjectByCode(code) != null)
				return "Code \"" + code + "\" is used by another object";

			info.InvokeDataChanging(this, "Change Code");
			codeObject.ObjectCode = code;
			EndChange("Change Code", UpdateType.Code);
			return null;
		}

		private string SetNumber(TextBox box)
		{
			double value;
			// Parsing uses the current culture, the same one the editors use when LoadObject fills
			// them with ToString.
			if (!double.TryParse(box.Text, out value))
				return "Value must be a number";

			if (box == opacityBox)
			{
				IOpacityObject opacityObject = (IOpacityObject)GetPart(typeof(IOpacityObject));
				// The range is inclusive: 0 and 100 are accepted, 100.5 is not.
				if (value < 0 || value > 100)
					return "Opacity must be between 0 and 100";
				if (value == opacityObject.Opacity)
					return null;

				info.InvokeDataChanging(this, "Change Opacity");
				opacityObject.Opacity = value;
				EndChange("Change Opacity", UpdateType.Redraw);
			}
			else if (box == rotationBox)
			{
				IRotatableObject rotatableObject = (IRotatableObject)GetPart(typeof(IRotatableObject));
				if (value == rotatableObject.Rotation)
					return null;

				info.InvokeDataChanging(this, "Rotate Object");
				rotatableObject.Rotation = value;
				EndChange("Rotate Object", UpdateType.Rotate);
			}
			else if (box == sizeBox)
			{
				IOneSizeable sizeable = (IOneSizeable)GetPart(typeof(IOneSizeable));
				// Zero and negative sizes are rejected; 0.5 passes.
				if (value <= 0)
					return "Size must be a number greater than 0";
				if (value == sizeable.Size)
					return null;

				info.InvokeDataChanging(this, "Change Size");
				sizeable.Size = value;
				EndChange("Change Size", UpdateType.Redraw);
			}
			else
			{
				OCourseDescriptions courseDescriptions = (OCourseDescriptions)GetPart(typeof(OCourseDescriptions));
				// For example 2.5 fails because Math.Floor gives 2, while 0 passes and, by the
				// message, means all rows.
				if (value != Math.Floor(value) || value < 0)
					return "Rows must be a whole number, 0 for all";
				if (value == courseDescriptions.MaxRows)
					return null;

				info.InvokeDataChanging(this, "Change Rows");
				// After the Floor check the cast drops no fraction, so 12.0 becomes 12.
				courseDescriptions.MaxRows = (int)value;
				EndChange("Change Rows", UpdateType.Description);
			}
			return null;
		}

		// A text, a check box or a choice
		private string SetValue(object sender)
		{
			if (sender == objectTextBox)
			{
				IText text = (IText)GetPart(typeof(IText));
				string oldValue = text.Text;
				// A null text counts as empty, so an empty box over a null value records no
				// change.
				if (oldValue == null)
					oldValue = "";
				if (objectTextBox.Text == oldValue)
					return null;

				info.InvokeDataChanging(this, "Change Text");
				text.Text = objectTextBox.Text;
				EndChange("Change Text", UpdateType.Redraw);
			}
			else if (sender == textDescriptionBox)
			{
				ITextDescription textDescription = (ITextDescription)GetPart(typeof(ITextDescription));
				string oldValue = textDescription.TextDescription;
				if (oldValue == null)
					oldValue = "";
				if (textDescriptionBox.Text == oldValue)
					return null;

				info.InvokeDataChanging(this, "Change Text Description");
				textDescription.TextDescription = textDescriptionBox.Text;
				EndChange("Change Text Description", UpdateType.Description);
			}
			else if (sender == fillColorBox)
			{
				OAreaBlock areaBlock = (OAreaBlock)GetPart(typeof(OAreaBlock));
				string oldValue = areaBlock.FillColor;
				if (oldValue == null)
					oldValue = "";
				if (fillColorBox.Text == oldValue)
					return null;

				info.InvokeDataChanging(this, "Change Fill Colour");
				areaBlock.FillColor = fillColorBox.Text;
				EndChange("Change Fill Colour", UpdateType.Redraw);
			}
			else if (sender == titleBox)
			{
				OCourseDescriptions courseDescriptions = (OCourseDescriptions)GetPart(typeof(OCourseDescriptions));
				string oldValue = courseDescriptions.Title;
				if (oldValue == null)
					oldValue = "";
				if (titleBox.Text == oldValue)
					return null;

				info.InvokeDataChanging(this, "Change Title");
				courseDescriptions.Title = titleBox.Text;
				EndChange("Change Title", UpdateType.Description);
			}
			else if (sender == isTextBox)
			{
				info.InvokeDataChanging(this, "Change Descriptions In Text");
				((OCourseDescriptions)GetPart(typeof(OCourseDescriptions))).IsText = isTextBox.IsChecked == true;
				EndChange("Change Descriptions In Text", UpdateType.Description);
			}
			else if (sender == globalBox)
			{
				info.InvokeDataChanging(this, "Change Shown On Every Course");
				((IGlobalObject)GetPart(typeof(IGlobalObject))).DisplayGlobally = globalBox.IsChecked == true;
				// which objects a course shows is decided when the canvas is built
				info.InvokeDataChanged(this, "Change Shown On Every Course");
				// Instead of EndChange, ObjectsCreated is raised so the panels that listen for it
				// rebuild; this panel is not asked to reload.
				info.InvokeObjectsCreated(this);
			}
			else if (sender == autoJoinBox)
			{
				info.InvokeDataChanging(this, "Change Join");
				((IAutoJoin)GetPart(typeof(IAutoJoin))).AutoJoin = autoJoinBox.IsChecked == true;
				EndChange("Change Join", UpdateType.Redraw);
			}
			else
			{
				// Anything else is one of the three number editors.
				SetNumberText(sender);
			}
			return null;
		}

		// The number of a control in a course: automatic, manual (a text) or none, and where it is drawn
		private void SetNumberText(object sender)
		{
			OCourseControl control = (OCourseControl)GetPart(typeof(OCourseControl));
			// All three boxes are read for every sender, but only the sender's value is compared
			// and stored.
			AutoManualNone numberType = (AutoManualNone)numberTypeBox.SelectedIndex;
			AutoManual offsetType = (AutoManual)numberOffsetBox.SelectedIndex;
			if (sender == numberTypeBox && numberType == control.NumberType)
				return;
			if (sender == numberTextBox && numberTextBox.Text == control.NumberText)
				return;
			if (sender == numberOffsetBox && offsetType == control.NumberOffsetType)
				return;

			info.InvokeDataChanging(this, "Change Number");
			if (sender == numberTypeBox)
				control.NumberType = numberType;
			else if (sender == numberTextBox)
				control.NumberText = numberTextBox.Text;
			else
			{
				// the offsets are not set until the number is placed by hand: it starts where it is drawn now
				if (offsetType == AutoManual.Manual)
				{
					// The current drawn offset becomes the stored manual offset, so switching to
					// manual leaves the number in place.
					Point offset = control.GetNumberOffset();
					control.NumberXOffset = offset.X;
					control.NumberYOffset = offset.Y;
				}
				control.NumberOffsetType = offsetType;
			}
			EndChange("Change Number", UpdateType.Redraw);
		}

		#endregion

		#region Descriptions

		/// <summary>
		/// Raised by a header when a symbol is chosen; the code is stored in that header's column.
		/// </summary>
		private void header_DescriptionSelected(string code, int column)
		{
			ISymbolDescription description = (ISymbolDescription)GetPart(typeof(ISymbolDescription));
			// The same guards as ApplyEdit, applied after the part is looked up.
			if (loading || description == null)
				return;

			info.InvokeDataChanging(this, "Change Description");
			description.SetDescription(column, code);
			EndChange("Change Description", UpdateType.Description);
		}

		private void header_FeatureSizeSet(double x, double y)
		{
			ISymbolDescription description = (ISymbolDescription)GetPart(typeof(ISymbolDescription));
			if (loading || description == null)
				return;

			// The size comes from column F's header, the only one given a feature size in
			// ShowDescriptions.
			info.InvokeDataChanging(this, "Change Feature Size");
			description.SetFeatureSize(x, y);
			EndChange("Change Feature Size", UpdateType.Description);
		}

		#endregion
	}
}
