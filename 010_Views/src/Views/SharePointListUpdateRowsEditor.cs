using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.DataDrivers.SharePoint;
using Morph.Wpf.Common.Utils;

namespace Views
{
	internal sealed class SharePointListUpdateRowsEditor : SharePointListCommandControlBase, global::System.Windows.Markup.IComponentConnector
	{
		internal global::Views.FilterSortHost RowIdsColumnBox;

		internal global::Views.RadioButtonGroup LookupModeBox;

		internal global::Views.RadioButtonGroup ColumnMappingModeBox;

		internal global::Views.SharePointColumnMappingsGrid MappingsGrid;

		private bool _contentLoaded;

		public SharePointListUpdateRowsEditor(SharePointListCommandBase command)
			: base(command)
		{
			InitializeComponent();
			MappingsGrid.SetAllowSelection(true);
			MappingsGrid.SetShowHidden(true);
		}

		public SharePointListCommandUpdateRows GetCommand4()
		{
			return (SharePointListCommandUpdateRows)GetCommand();
		}

		public override void BuildContent()
		{
			RowIdsColumnBox.LoadItemsFromStrings(MetaDataset.GetKnownColumnNames((MetaDataset)((ActionBase)Action).FirstInput, GetCommand4().RowIdsColumnName), GetCommand4().RowIdsColumnName, false);
			SetColumnMappingMode(GetCommand4().ColumnMappingMode);
			SetLookupResolutionMode(GetCommand4().LookupResolutionMode);
			MappingsGrid.LoadMappings(GetCommand4().ColumnMappings, ((SharePointListCommandBase)GetCommand4())?.Action?.FirstInput);
			UpdateMappingsVisibility();
		}

		public override void ApplyDataSource(NamedItemCollection changes)
		{
			if (GetLookupResolutionMode() != GetCommand4().LookupResolutionMode)
			{
				changes.AddItem(GetCommand4(), ResourceStrings.ResolveString(548606838), GetCommand4().LookupResolutionMode, GetLookupResolutionMode());
			}
			if (GetRowIdsColumnName() != GetCommand4().RowIdsColumnName)
			{
				changes.AddItem(GetCommand4(), ResourceStrings.ResolveString(548610946), GetCommand4().RowIdsColumnName, GetRowIdsColumnName());
			}
			if (GetColumnMappingMode() != GetCommand4().ColumnMappingMode)
			{
				changes.AddItem(GetCommand4(), ResourceStrings.ResolveString(548611832), GetCommand4().ColumnMappingMode, GetColumnMappingMode());
			}
			if (GetColumnMappingMode() == ExportDbColumnMappingMode.ManuallyMapped && !MappingsGrid.BuildColumnMappings().SequenceEqual(GetCommand4().ColumnMappings, new NamePairComparer()))
			{
				changes.AddItem(GetCommand4(), ResourceStrings.ResolveString(548611808), GetCommand4().ColumnMappings, MappingsGrid.BuildColumnMappings());
			}
		}

		public override void RefreshContent()
		{
			GetCommand4().RowIdsColumnName = GetRowIdsColumnName();
			GetCommand4().ColumnMappingMode = GetColumnMappingMode();
			GetCommand4().LookupResolutionMode = GetLookupResolutionMode();
			if (GetColumnMappingMode() == ExportDbColumnMappingMode.ManuallyMapped)
			{
				GetCommand4().ColumnMappings = MappingsGrid.BuildColumnMappings();
			}
		}

		public override void OnTextSet(TypifiedText text)
		{
			MappingsGrid.SetSelectedText(text);
		}

		public override void OnDriverSet(SharePointListDriver driver)
		{
			MappingsGrid.SetDriver(driver);
		}

		public override void OnReset()
		{
			MappingsGrid.ResetRows();
		}

		private void UpdateMappingsVisibility()
		{
			WpfUtil.SetVisibility(GetColumnMappingMode() == ExportDbColumnMappingMode.ManuallyMapped, new UIElement[1] { MappingsGrid });
			GetActionContainer().Resize();
		}

		private void dje_zM72XV52VDLF5W5MV7RTBF_ejd(object sender, StringEventArgs e)
		{
			UpdateMappingsVisibility();
		}

		private string GetRowIdsColumnName()
		{
			return RowIdsColumnBox.SelectedValue;
		}

		private SharePointLookupResolutionMode GetLookupResolutionMode()
		{
			if (LookupModeBox.SelectedIndex != 0)
			{
				return SharePointLookupResolutionMode.UseLookupColumnValues;
			}
			return SharePointLookupResolutionMode.UseLookupValueIds;
		}

		private void SetLookupResolutionMode(SharePointLookupResolutionMode mode)
		{
			LookupModeBox.SelectedIndex = ((mode != SharePointLookupResolutionMode.UseLookupValueIds) ? 1 : 0);
		}

		private ExportDbColumnMappingMode GetColumnMappingMode()
		{
			return (ExportDbColumnMappingMode)ColumnMappingModeBox.SelectedIndex;
		}

		private void SetColumnMappingMode(ExportDbColumnMappingMode mode)
		{
			ColumnMappingModeBox.SelectedIndex = (int)mode;
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
		public void InitializeComponent()
		{
			if (!_contentLoaded)
			{
				_contentLoaded = true;
				Uri resourceLocator = new Uri(ResourceStrings.ResolveString(548559927), UriKind.Relative);
				Application.LoadComponent(this, resourceLocator);
			}
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
		internal Delegate CreateHandler(Type delegateType, string handler)
		{
			return Delegate.CreateDelegate(delegateType, this, handler);
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
		{
			switch (connectionId)
			{
			case 1:
				RowIdsColumnBox = (global::Views.FilterSortHost)target;
				break;
			case 2:
				LookupModeBox = (global::Views.RadioButtonGroup)target;
				break;
			case 3:
				ColumnMappingModeBox = (global::Views.RadioButtonGroup)target;
				break;
			case 4:
				MappingsGrid = (global::Views.SharePointColumnMappingsGrid)target;
				break;
			default:
				_contentLoaded = true;
				break;
			}
		}
	}

}
