/*
 * Builds Xamarin.Forms form sections from layer field definitions and binds each entry to the
 * shared LayerData list. Each field type is routed to its own entry builder. The builder reads the
 * field's current value from LayerData and, when the field has a default value, writes that value
 * back. It then subscribes a handler that stores later edits. Enum and tree fields instead open a
 * selection page through Navigation, and the page's events store the choice, pop the page and
 * refresh the entry's text.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Xamarin.Forms;

using Common.Controls;
using Common.Controls.Form;
using Common.Controls.Tree;
using Common.Extensions;
using Common.Utilities;
using Common.Controls.Form.Entries;
using FM.Common.Views;
using FM.Service;

namespace FM.Common.Helpers
{
	public class LayerFieldFormViewHelper
	{
		/// <summary>
		/// Holds the field values that every entry reads and writes. Setters receive it by ref, so
		/// they can replace the list object, and the caller's own reference is not updated if that
		/// happens.
		/// </summary>
		private List<LayerFieldInstanceMobile> LayerData;
		private INavigation Navigation;

		public LayerFieldFormViewHelper(List<LayerFieldInstanceMobile> layerData, INavigation navigation)
		{
			LayerData = layerData;
			Navigation = navigation;
		}

		/// <summary>
		/// Returns an empty list for null or empty input. Whether the first field is a CATEGORY
		/// decides the layout for the whole list.
		/// </summary>
		public List<FormSection> GetFormSections(List<LayerFieldMobile> layerFields)
		{
			var formSections = new List<FormSection>();
			if (layerFields == null || !layerFields.Any())
				return formSections;

			if (layerFields.First().LayerFieldType == LayerFieldTypeEnum.CATEGORY)
			{
				// Only CATEGORY fields become sections here, each built from its own Children, so
				// non-category siblings in the same list are dropped.
				foreach (var layerField in layerFields)
				{
					if (layerField.LayerFieldType == LayerFieldTypeEnum.CATEGORY)
						formSections.Add(AddLayerFieldSection(layerField));
				}
			}
			else
			{
				// In the flat layout, all fields go into one "Properties" section.
				var formSection = new FormSection()
				{
					Title = L.T("Properties"),
					UID = "Layerfields"
				};

				GetFormSection(layerFields, formSection);

				formSections.Add(formSection);
			}

			return formSections;
		}

		/// <summary>
		/// Fills the given section in place and returns it, so callers can chain or ignore the
		/// result. Null fields are skipped, and types not handled by the switch add nothing.
		/// </summary>
		public FormSection GetFormSection(IEnumerable<LayerFieldMobile> layerFields, FormSection section)
		{
			if (layerFields == null)
				return section;

			foreach (var layerField in layerFields)
			{
				if (layerField == null)
					continue;

				switch (layerField.LayerFieldType)
				{
					// These types produce no entry. Using continue here or break below has the
					// same effect, because nothing follows the switch.
					case LayerFieldTypeEnum.TYPE_IMAGE:
					case LayerFieldTypeEnum.TYPE_FILENAME:
					case LayerFieldTypeEnum.TYPE_CHAR:
					case LayerFieldTypeEnum.TYPE_SYSINT:
					case LayerFieldTypeEnum.CATEGORY:
					case LayerFieldTypeEnum.TYPE_VIRTUAL:
					case LayerFieldTypeEnum.TYPE_GROUP:
						continue;
					case LayerFieldTypeEnum.TYPE_HEADER:
						AddLayerFieldHeader(layerField, section);
						continue;
					case LayerFieldTypeEnum.TYPE_URL:
						AddLayerFieldUrl(layerField, section);
						break;
					case LayerFieldTypeEnum.TYPE_DATE:
						AddLayerFieldDate(layerField, section);
						break;
					case LayerFieldTypeEnum.TYPE_ENUM:
						AddLayerFieldEnum(layerField, section);
						break;
					case LayerFieldTypeEnum.TYPE_TREE:
						AddLayerFieldTree(layerField, section);
						break;
					case LayerFieldTypeEnum.TYPE_TEXT:
						AddLayerFieldText(layerField, section);
						break;
					case LayerFieldTypeEnum.TYPE_NOTES:
						AddLayerFieldNote(layerField, section);
						break;
					case LayerFieldTypeEnum.TYPE_FLOAT:
						AddLayerFieldFloat(layerField, section);
						break;
					case LayerFieldTypeEnum.TYPE_BOOLEAN:
						AddLayerFieldBoolean(layerField, section);
						break;
					case LayerFieldTypeEnum.TYPE_INTEGER:
						AddLayerFieldInteger(layerField, section);
						break;
				}
			}

			return section;
		}

		/// <summary>
		/// Turns one CATEGORY field into a section whose title is the field's Name and whose UID is
		/// its MatchName. Its Children are laid out as in the flat case.
		/// </summary>
		private FormSection AddLayerFieldSection(LayerFieldMobile layerFieldMobile)
		{
			var childSection = new FormSection()
			{
				Title = layerFieldMobile.Name,
				UID = layerFieldMobile.MatchName
			};

			GetFormSection(layerFieldMobile.Children, childSection);

			return childSection;
		}

		/// <summary>
		/// Read-only counterpart of GetFormSection: every field except headers becomes a label.
		/// There is no null check, so a null sequence throws at the foreach.
		/// </summary>
		public FormSection GetViewFormSection(IEnumerable<LayerFieldMobile> layerFields)
		{
			var formSection = new FormSection()
			{
				UID = "LayerFields",
				Title = Language.Translate("Properties")
			};

			foreach (var layerField in layerFields)
			{
				if (layerField.LayerFieldType != LayerFieldTypeEnum.TYPE_HEADER)
					AddLayerfieldView(layerField, formSection);
			}

			return formSection;
		}

		private void AddLayerfieldView(LayerFieldMobile layerField, FormSection section)
		{
			var value = LayerFieldUtil.GetLayerFieldStringValue(LayerData, layerField);

			// When a default value exists, the value just read is written back, so LayerData holds
			// an entry for the field even though it is only displayed.
			if (!string.IsNullOrEmpty(layerField.DefaultValue))
				LayerFieldUtil.SetLayerFieldStringValue(ref LayerData, layerField, value);

			var entry = new LabelFormEntry
			{
				Value = value,
				Label = layerField.Name,
				UID = "LayerField_" + layerField.MasterID.ToString()
			};
			section.Children.Add(entry);
		}

		private void AddLayerFieldHeader(LayerFieldMobile layerField, FormSection section)
		{
			// A header is a navigate cell with no accessory and no value, so it acts as a black
			// caption row and has no Clicked handler.
			var entry = new NavigateFormEntry(layerField.Name, "")
			{
				Label = layerField.Name,
				LabelColor = Xamarin.Forms.Color.Black,
				CellAccessory = AccessoryType.None
			};
			section.Children.Add(entry);
		}

		private void AddLayerFieldUrl(LayerFieldMobile layerField, FormSection section)
		{
			var value = LayerFieldUtil.GetLayerFieldStringValue(LayerData, layerField);

			if (!string.IsNullOrEmpty(layerField.DefaultValue))
				LayerFieldUtil.SetLayerFieldStringValue(ref LayerData, layerField, value);

			// The UID "LayerField_" plus MasterID is the pattern every editable entry uses.
			// DataObject carries the field so the shared handlers can find which field changed.
			var entry = new TextFormEntry
			{
				UID = "LayerField_" + layerField.MasterID.ToString(),
				Value = value,
				Label = layerField.Name,
				IsRequired = layerField.IsObligatory,
				Placeholder = layerField.UnitName,
				Keyboard = Xamarin.Forms.Keyboard.Url,
				DataObject = layerField
			};
			entry.ValueChanged += UrlTextFormEntry_ValueChanged;
			section.Children.Add(entry);
		}

		private void UrlTextFormEntry_ValueChanged(object sender, string text)
		{
			// The sender is always an entry created above, so its DataObject is the
			// LayerFieldMobile that was attached when the entry was built.
			var layerField = (LayerFieldMobile)((FormEntry)sender).DataObject;
			LayerFieldUtil.SetLayerFieldStringValue(ref LayerData, layerField, text);
		}

		private void AddLayerFieldBoolean(LayerFieldMobile layerField, FormSection section)
		{
			var boolValue = LayerFieldUtil.GetLayerFieldBooleanValue(LayerData, layerField);

			if (!string.IsNullOrEmpty(layerField.DefaultValue))
				LayerFieldUtil.SetLayerFieldBooleanValue(ref LayerData, layerField, boolValue);

			var entry = new BoolFormEntry
			{
				UID = "LayerField_" + layerField.MasterID.ToString(),
				Value = boolValue,
				Label = layerField.Name,
				IsRequired = layerField.IsObligatory,
				DataObject = layerField
			};
			// Shows the required-field text as the cell's detail line.
			entry.Detail = entry.RequiredText;
			entry.ValueChanged += BoolFormEntry_ValueChanged;
			section.Children.Add(entry);
		}

		private void BoolFormEntry_ValueChanged(object sender, bool boolValue)
		{
			var layerField = (LayerFieldMobile)((FormEntry)sender).DataObject;
			LayerFieldUtil.SetLayerFieldBooleanValue(ref LayerData, layerField, boolValue);
		}

		private void AddLayerFieldDate(LayerFieldMobile layerField, FormSection section)
		{
			var dateValue = LayerFieldUtil.GetLayerFieldDateValue(LayerData, layerField);

			// The default is written back only when a date was actually read, because
			// SetLayerFieldDateValue takes a non-null DateTime.
			if (!string.IsNullOrEmpty(layerField.DefaultValue) && dateValue.HasValue)
				LayerFieldUtil.SetLayerFieldDateValue(ref LayerData, layerField, dateValue.Value);

			var entry = new DateFormEntry
			{
				UID = "LayerField_" + layerField.MasterID.ToString(),
				Value = dateValue,
				Label = layerField.Name,
				IsRequired = layerField.IsObligatory,
				DataObject = layerField
			};
			entry.ValueChanged += DateFormEntry_ValueChanged;
			section.Children.Add(entry);
		}

		private void DateFormEntry_ValueChanged(object sender, DateTime? dateValue)
		{
			var layerField = (LayerFieldMobile)((FormEntry)sender).DataObject;
			// A cleared picker arrives as null and removes the stored value instead of writing a
			// date.
			if (dateValue.HasValue)
				LayerFieldUtil.SetLayerFieldDateValue(ref LayerData, layerField, dateValue.Value);
			else
				LayerFieldUtil.ClearLayerFieldValue(LayerData, layerField);
		}

		private void AddLayerFieldEnum(LayerFieldMobile layerField, FormSection section)
		{
			var value = LayerFieldUtil.GetLayerFieldEnumValue(LayerData, layerField);
			var valueString = LayerFieldUtil.GetLayerFieldStringValue(LayerData, layerField);
			// A positive stored id or any stored text, including an empty string, counts as an
			// existing value. Only when neither is present is the default applied.
			if (value > 0 || valueString != null)
			{
				// The Layer contains a value. Try to find it
				valueString = SetValueForLayerFieldEnum(layerField, value, valueString);
			}
			else if (!string.IsNullOrEmpty(layerField.DefaultValue))
			{
				// The Layer not contains any value. Set the default value
				valueString = SetDefaultValueForLayerFieldEnum(layerField);
			}

			var entry = new NavigateFormEntry(layerField.Name, valueString)
			{
				UID = "LayerField_" + layerField.MasterID.ToString(),
				Orientation = NavigateFormEntry.CellOrientation.Horizontal,
				IsRequired = layerField.IsObligatory
			};
			entry.Clicked = () => Enum_Tapped(entry, layerField);
			section.Children.Add(entry);
		}

		/// <summary>
		/// Looks up the list entry by id first and then by text. For example, stored id 7 with no
		/// match and text "Red" matching an entry stores that entry. If neither matches, null is
		/// stored and returned, so the cell shows no value.
		/// </summary>
		private string SetValueForLayerFieldEnum(LayerFieldMobile layerField, int value, string valueString)
		{
			var enumValue = layerField.LayerFieldValues.FirstOrDefault(l => l.MasterID == value);
			if (enumValue == null)
				enumValue = layerField.LayerFieldValues.FirstOrDefault(l => l.Value == valueString);
			LayerFieldUtil.SetLayerFieldEnumValue(ref LayerData, layerField, enumValue);
			return enumValue?.Value;
		}

		/// <summary>
		/// Example: DefaultValue "12" picks the entry with MasterID 12. If no entry has that id, it
		/// falls through and matches the text "12" against entry values. A non-numeric default such
		/// as "Red" is matched by text only. No match stores null.
		/// </summary>
		private string SetDefaultValueForLayerFieldEnum(LayerFieldMobile layerField)
		{
			if (int.TryParse(layerField.DefaultValue, out int masterID))
			{
				// defaultvalue is numeric
				var enumValue = layerField.LayerFieldValues.FirstOrDefault(l => l.MasterID == masterID);
				if (enumValue != null)
				{
					// Found defaultvalue in valuelist
					LayerFieldUtil.SetLayerFieldEnumValue(ref LayerData, layerField, enumValue);
					return enumValue?.Value;
				}
			}
			// Try find the value in the valuelist
			var enumDefaultValue = layerField.LayerFieldValues.FirstOrDefault(l => l.Value == layerField.DefaultValue);
			LayerFieldUtil.SetLayerFieldEnumValue(ref LayerData, layerField, enumDefaultValue);
			return enumDefaultValue?.Value;
		}

		/// <summary>
		/// The lambdas capture this entry and field, so several enum cells can each open their own
		/// page without sharing state, unlike the tree path.
		/// </summary>
		private async void Enum_Tapped(NavigateFormEntry entry, LayerFieldMobile layerField)
		{
			var selectedValue = LayerFieldUtil.GetLayerFieldEnumValue(LayerData, layerField);

			var selectLayerView = new EditLayerFieldEnumPage(layerField, selectedValue);
			selectLayerView.ItemSelected += (o, e) => Enum_ItemSelected(entry, layerField, e);
			selectLayerView.ItemDeselected += (o, e) => Enum_ItemDeselected(entry, layerField);
			await Navigation.PushAsyncFixed(selectLayerView);
		}

		private void Enum_ItemSelected(NavigateFormEntry entry, LayerFieldMobile layerField, LayerFieldValueMobile selectedValue)
		{
			// The page is popped before the value is stored. The cell then shows the string read
			// back from LayerData rather than the selected object's text.
			Navigation.PopAsyncFixed();

			LayerFieldUtil.SetLayerFieldEnumValue(ref LayerData, layerField, selectedValue);
			var value = LayerFieldUtil.GetLayerFieldStringValue(LayerData, layerField);
			entry.Value = value;
		}

		private void Enum_ItemDeselected(NavigateFormEntry entry, LayerFieldMobile layerField)
		{
			Navigation.PopAsyncFixed();

			// Deselecting stores null and blanks the cell.
			LayerFieldUtil.SetLayerFieldEnumValue(ref LayerData, layerField, null);
			var value = "";
			entry.Value = value;
		}

		private void AddLayerFieldTree(LayerFieldMobile layerField, FormSection section)
		{
			var value = LayerFieldUtil.GetLayerFieldStringValue(LayerData, layerField);

			// The default is applied only when nothing is stored and DefaultValue parses as an
			// integer id to be searched for in the hierarchy.
			if (string.IsNullOrEmpty(value) && int.TryParse(layerField.DefaultValue, out int defaultValueMasterID))
			{
				// Find default value in hierarchy
				List<LayerFieldValueMobile> defaultValues = new List<LayerFieldValueMobile>();
				var defaultValue = GetDefaultValueRec(layerField.LayerFieldValues, defaultValueMasterID, defaultValues).FirstOrDefault();

				if (defaultValue != null)
				{
					LayerFieldUtil.SetLayerFieldTreeValue(ref LayerData, layerField, defaultValue.MasterID);
					value = defaultValue.Value;
				}
			}

			var entry = new NavigateFormEntry(layerField.Name, value)
			{
				UID = "LayerField_" + layerField.MasterID.ToString(),
				Orientation = NavigateFormEntry.CellOrientation.Horizontal,
				IsRequired = layerField.IsObligatory
			};
			entry.Clicked = () => Tree_Tapped(entry, layerField);
			section.Children.Add(entry);
		}

		/// <summary>
		/// Depth-first search that collects matches into defaultValues. A match stops the scan of
		/// its own sibling list, but a node's children are searched before its later siblings.
		/// Example: [A(1, children [B(5)]), C(5)] searching for 5 yields [B, C], and the caller
		/// takes B. Every node's Children is enumerated, so it needs to be non-null.
		/// </summary>
		private List<LayerFieldValueMobile> GetDefaultValueRec(List<LayerFieldValueMobile> layerFieldValues, int defaultValueMasterID, List<LayerFieldValueMobile> defaultValues)
		{
			foreach (var layerFieldValue in layerFieldValues)
			{
				if (layerFieldValue.MasterID == defaultValueMasterID)
				{
					defaultValues.Add(layerFieldValue);
					break;
				}
				GetDefaultValueRec(layerFieldValue.Children, defaultValueMasterID, defaultValues);
			}
			return defaultValues;
		}

		/// <summary>
		/// Remembers the tree cell and field from the most recent tap, because the page handlers
		/// are method groups that must be detachable with -=. Each tap overwrites them, so only one
		/// tree page is served at a time.
		/// </summary>
		NavigateFormEntry _entry;
		LayerFieldMobile _layerfield;
		private void Tree_Tapped(NavigateFormEntry entry, LayerFieldMobile layerField)
		{
			_entry = entry;
			_layerfield = layerField;
			// The current stored id is passed so the page can mark the existing selection.
			var selectedEnumValue = LayerFieldUtil.GetLayerFieldEnumValue(LayerData, layerField);
			var selectTree = new SelectTreeItemPage(layerField.Name, LayerFieldUtil.GetHierarchicalTree(layerField), selectedEnumValue);
			//iPad workaround, prevent double invokation
			selectTree.ItemSelected += TreeItemSelected;
			selectTree.ClearItem += TreeItemCleared;

			Navigation.PushAsyncFixed(selectTree);
		}

		private void TreeItemCleared(object sender, EventArgs e)
		{
			(sender as SelectTreeItemPage).ItemSelected -= TreeItemSelected;
			Navigation.PopAsyncFixed();

			LayerFieldUtil.SetLayerFieldTreeValue(ref LayerData, _layerfield, -1);
			_entry.Value = null;
		}

		private void TreeItemSelected(object sender, TreeNode e)
		{
			(sender as SelectTreeItemPage).ItemSelected -= TreeItemSelected;
			Navigation.PopAsyncFixed();
			TreeItemSelected(_entry, _layerfield, e);
		}

		private void TreeItemSelected(NavigateFormEntry entry, LayerFieldMobile layerField, TreeNode selectedNode)
		{
			// The node's ID is stored as the tree value, and the cell shows the string LayerData
			// then yields for the field.
			LayerFieldUtil.SetLayerFieldTreeValue(ref LayerData, layerField, selectedNode.ID);
			var value = LayerFieldUtil.GetLayerFieldStringValue(LayerData, layerField);
			entry.Value = value;
		}

		private void AddLayerFieldText(LayerFieldMobile layerField, FormSection section)
		{
			var value = LayerFieldUtil.GetLayerFieldStringValue(LayerData, layerField);

			if (!string.IsNullOrEmpty(layerField.DefaultValue) )
				LayerFieldUtil.SetLayerFieldStringValue(ref LayerData, layerField, value);

			var entry = new TextFormEntry
			{
				UID = "LayerField_" + layerField.MasterID.ToString(),
				Value = value,
				Label = layerField.Name,
				IsRequired = layerField.IsObligatory,
				Placeholder = layerField.Name,
				DataObject = layerField
			};
			entry.ValueChanged += TextFormEntry_ValueChanged;
			section.Children.Add(entry);
		}

		private void TextFormEntry_ValueChanged(object sender, string text)
		{
			var layerField = (LayerFieldMobile)((FormEntry)sender).DataObject;
			LayerFieldUtil.SetLayerFieldStringValue(ref LayerData, layerField, text);
		}

		private void AddLayerFieldNote(LayerFieldMobile layerField, FormSection section)
		{
			var value = LayerFieldUtil.GetLayerFieldStringValue(LayerData, layerField);

			if (!string.IsNullOrEmpty(layerField.DefaultValue))
				LayerFieldUtil.SetLayerFieldStringValue(ref LayerData, layerField, value);

			// Same flow as plain text, but the editor is multi-line and starts at one visible
			// line.
			var entry = new TextMultiLineFormEntry
			{
				UID = "LayerField_" + layerField.MasterID.ToString(),
				Value = value,
				Label = layerField.Name,
				IsRequired = layerField.IsObligatory,
				Placeholder = layerField.Name,
				MinimumLines = 1,
				DataObject = layerField
			};
			entry.ValueChanged += TextMultiLineEntry_ValueChanged;
			section.Children.Add(entry);
		}

		private void TextMultiLineEntry_ValueChanged(object sender, string text)
		{
			var layerField = (LayerFieldMobile)((FormEntry)sender).DataObject;
			LayerFieldUtil.SetLayerFieldStringValue(ref LayerData, layerField, text);
		}

		private void AddLayerFieldInteger(LayerFieldMobile layerField, FormSection section)
		{
			var value = LayerFieldUtil.GetLayerFieldStringValue(LayerData, layerField);

			if (!string.IsNullOrEmpty(layerField.DefaultValue) )
				LayerFieldUtil.SetLayerFieldStringValue(ref LayerData, layerField, value);

			var entry = new IntegerFormEntry
			{
				UID = "LayerField_" + layerField.MasterID.ToString(),
				TypedValue = value,
				Label = layerField.Name,
				IsRequired = layerField.IsObligatory,
				Placeholder = layerField.UnitName,
				DataObject = layerField
			};
			entry.ValueChanged += IntegerFormEntry_ValueChanged;
			section.Children.Add(entry);
		}

		/// <summary>
		/// The int? argument is ignored. The entry's TypedValue string is stored, which keeps the
		/// text form used when the entry was filled.
		/// </summary>
		private void IntegerFormEntry_ValueChanged(object sender, int? e)
		{
			var intFormEntry = (IntegerFormEntry)sender;
			var layerField = (LayerFieldMobile)((FormEntry)sender).DataObject;
			LayerFieldUtil.SetLayerFieldStringValue(ref LayerData, layerField, intFormEntry.TypedValue);
		}

		private void AddLayerFieldFloat(LayerFieldMobile layerField, FormSection section)
		{
			var value = LayerFieldUtil.GetLayerFieldStringValue(LayerData, layerField);

			if (!string.IsNullOrEmpty(layerField.DefaultValue) )
				LayerFieldUtil.SetLayerFieldStringValue(ref LayerData, layerField, value);

			var entry = new FloatFormEntry
			{
				UID = "LayerField_" + layerField.MasterID.ToString(),
				TypedValue = value,
				Label = layerField.Name,
				IsRequired = layerField.IsObligatory,
				Placeholder = layerField.UnitName,
				DataObject = layerField
			};
			entry.ValueChanged += FloatFormEntry_ValueChanged;
			section.Children.Add(entry);
		}

		/// <summary>
		/// As with integers, the entry's TypedValue string is stored instead of the double?
		/// argument.
		/// </summary>
		private void FloatFormEntry_ValueChanged(object sender, double? value)
		{
			var floatFormEntry = (FloatFormEntry)sender;
			var layerField = (LayerFieldMobile)((FormEntry)sender).DataObject;
			LayerFieldUtil.SetLayerFieldStringValue(ref LayerData, layerField, floatFormEntry.TypedValue);
		}
	}
}
