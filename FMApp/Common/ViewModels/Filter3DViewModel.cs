/*
 * Builds the form sections for picking how the 3D model is shown. When free viewing is supported,
 * there is a full-model entry plus one entry per filter. When cube viewing is supported, there is
 * a simple-viewer entry. Picking an entry raises FilterSelected with that filter, or with null for
 * the full model, or raises WhiteModelSelected. CurrentFilterID, IsCubeSelected and
 * CheckmarkSelectedMode only decide which entry gets a checkmark. They are read when GetSections
 * builds the cells, so they must be set before it is called.
 */
using System;
using System.Collections.Generic;
using Common.ViewModels;
using Common.Extensions;
using FM.Service;
using FMApp.DependencyServices;
using Common.Controls.Form;

namespace FMApp.Common.ViewModels
{
	class Filter3DViewModel : global::Common.ViewModels.ViewModelBase
	{
		public EventHandler<BIMProxy.ViewElementFilter> FilterSelected;
		public EventHandler WhiteModelSelected;

		List<BIMProxy.ViewElementFilter> _filters;
		public List<BIMProxy.ViewElementFilter> Filters
		{
			get
			{
				return _filters;
			}
			set
			{
				if (object.Equals(_filters, value))
					return;
				_filters = value;
				// HasFilters is derived from Filters, so its change is announced here too.
				OnPropertyChanged("HasFilters");
				OnPropertyChanged();
			}
		}

		int? _currentFilterID;
		public int? CurrentFilterID
		{
			get
			{
				return _currentFilterID;
			}
			set
			{
				if (_currentFilterID == value)
					return;
				_currentFilterID = value;
				OnPropertyChanged();
			}
		}

		bool _isCubeSelected;
		public bool IsCubeSelected
		{
			get
			{
				return _isCubeSelected;
			}
			set
			{
				if (_isCubeSelected == value)
					return;
				_isCubeSelected = value;
				OnPropertyChanged();
			}
		}

		BimSelection _selection;
		public BimSelection Selection
		{
			get
			{
				return _selection;
			}
			set
			{
				if (object.Equals(_selection, value))
					return;
				_selection = value;
				OnPropertyChanged();
			}
		}

		bool _cubeSupported;
		public bool CubeSupported
		{
			get
			{
				return _cubeSupported;
			}
			set
			{
				if (_cubeSupported == value)
					return;
				_cubeSupported = value;
				OnPropertyChanged();
			}
		}

		bool _freeSupported;
		public bool FreeSupported
		{
			get
			{
				return _freeSupported;
			}
			set
			{
				if (_freeSupported == value)
					return;
				_freeSupported = value;
				OnPropertyChanged();
			}
		}

		bool _checkmarkSelectedMode;
		public bool CheckmarkSelectedMode
		{
			get
			{
				return _checkmarkSelectedMode;
			}
			set
			{
				if (_checkmarkSelectedMode == value)
					return;
				_checkmarkSelectedMode = value;
				OnPropertyChanged();
			}
		}

		public bool HasFilters
		{
			get
			{
				return Filters != null;
			}
		}

		public Filter3DViewModel()
		{
			this.PageTitle = global::Common.Utilities.L.T("Select");
		}

		public List<FormSection> GetSections()
		{
			var noFilters = !this.HasFilters;

			var section = new FormSection();

			if (FreeSupported)
			{ 
				// Checked when no positive filter is current, the cube is not chosen and checkmark
				// mode is on. A null CurrentFilterID makes the <= 0 test false, so null gives no
				// checkmark, while 0 or -1 gives one.
				section.Children.Add(new NavigateFormEntry
				{
					CellAccessory = CellExtensions.BoolToCheckmark(CurrentFilterID <= 0 && !IsCubeSelected && CheckmarkSelectedMode),
					Label = noFilters ? global::Common.Utilities.L.T("Full viewer") : global::Common.Utilities.L.T("Entire model"),
					Image = noFilters ? null : "FullModel.png",
					Clicked = FullModelClicked
				});

				foreach (var filter in Filters ?? new List<BIMProxy.ViewElementFilter>())
				{
					// Each Clicked lambda captures its own filter through this local.
					var thisFilter = filter;
					section.Children.Add(new NavigateFormEntry
					{
						CellAccessory = CellExtensions.BoolToCheckmark(CurrentFilterID == filter.ID && !IsCubeSelected && CheckmarkSelectedMode),
						ImageBytes = filter.Icon,
						Label = filter.Name,
						Clicked = () => this.FilterSelected.Invoke(this, thisFilter)
					});
				}
			}
			var subHeaderSection = new FormSection();

			if (CubeSupported)
			{ 
				subHeaderSection.Children.Add(new NavigateFormEntry
				{
					CellAccessory = CellExtensions.BoolToCheckmark(IsCubeSelected && CheckmarkSelectedMode),
					Label = global::Common.Utilities.L.T("Simple viewer") ?? "",
					Image = noFilters ? null : "WhiteModel.png",
					Clicked = () => WhiteModelSelected?.Invoke(this, EventArgs.Empty)
				});
			}


			// With no filters, both sections' entries merge under one titled header; with both
			// modes supported, that header has two rows. Otherwise two untitled sections are
			// returned, even if one is empty.
			if (noFilters)
			{
				var header = new FormSection
				{
					Title = global::Common.Utilities.L.T("3D modes")
				};
				header.Children.AddRange(section.Children);
				header.Children.AddRange(subHeaderSection.Children);
				return new List<FormSection>
				{
					header
				};
			}
			return new List<FormSection>
			{
				section,
				subHeaderSection
			};
		}

		void FullModelClicked()
		{
			// Null tells FilterSelected handlers that the entire model was chosen rather than a
			// filter.
			this.FilterSelected?.Invoke(this, null);
		}
	}
}
