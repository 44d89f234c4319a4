using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Markup;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.ServiceNow;

namespace Views
{
	sealed class ServiceNowTableFieldsEditor : ServiceNowImportControlBase, IComponentConnector
	{
		public ServiceNowTableFieldsEditor(ImportServiceNowCommandTableFields command)
			: base(command)
		{
			InitializeComponent();
		}

		public ImportServiceNowCommandTableFields GetTableFieldsCommand()
		{
			return (ImportServiceNowCommandTableFields)GetImportCommand();
		}

		public override void ShowProperties()
		{
			SetTableName(GetTableFieldsCommand().TableName.Clone());
			Connect();
			SetAvailabilityOfControls();
		}

		public override void GetPropertyChanges(NamedItemCollection changes)
		{
			if (!GetTableName().Equals(GetTableFieldsCommand().TableName))
			{
				changes.AddItem(GetTableFieldsCommand(), ResourceStrings.ResolveString(548610962), GetTableFieldsCommand().TableName, GetTableName());
			}
		}

		public override void Apply()
		{
			GetTableFieldsCommand().TableName = GetTableName();
		}

		public override void SetAvailabilityOfControls()
		{
		}

		public void ResetEditor()
		{
			TableSelector.CancelLoad();
		}

		public override void Connect()
		{
			try
			{
				driver?.Dispose();
				driver = null;
				connector = GetConnectorFactory().Invoke();
				if (connector != null)
				{
					driver = new ServiceNowDriver(connector);
				}
				TableSelector.SetServiceNowDriver(driver);
			}
			catch (Exception)
			{
				driver?.Dispose();
				driver = null;
				TableSelector.SetServiceNowDriver(null);
			}
		}

		public override void Dispose()
		{
			ResetEditor();
			driver?.Dispose();
			base.Dispose();
		}

		private ServiceNowDriver driver;

		private ServiceNowDataConnector connector;

		private TypifiedText GetTableName()
		{
			return TableSelector.TypifiedText;
		}

		private void SetTableName(TypifiedText value)
		{
			TableSelector.SetValueWithColumns(value, InputDataset);
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
		public void InitializeComponent()
		{
			if (contentLoaded)
			{
				return;
			}
			contentLoaded = true;
			Uri resourceLocator = new Uri(ResourceStrings.ResolveString(548565348), UriKind.Relative);
			Application.LoadComponent(this, resourceLocator);
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
		internal Delegate CreateEventDelegate(Type delegateType, string name)
		{
			return Delegate.CreateDelegate(delegateType, this, name);
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		void IComponentConnector.Connect(int connectionId, object target)
		{
			if (connectionId == 1)
			{
				TableSelector = (TableNameSelector)target;
				return;
			}
			contentLoaded = true;
		}

		internal TableNameSelector TableSelector;

		private bool contentLoaded;
	}
}
