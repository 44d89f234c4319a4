using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Util;
using Morph.DataDrivers.MorphServer;

namespace AnalysisPanel
{
	internal sealed class EnableDisableTaskControl : PropertyEditorBase, IComponentConnector
	{
		internal TaskSelector taskSelector;

		internal InfoLabel taskFilterBox;

		internal ConflictSelector modeComboBox;

		internal TextBlock modeLabel;

		internal ConflictSelector optionComboBox;

		private bool contentLoaded;

		public override bool RequiresConnection => true;

		public EnableDisableTaskControl()
		{
			InitializeComponent();
			modeComboBox.zio<MorphServerTaskEnableDisableMode>();
			optionComboBox.zio<MorphServerTaskAlreadyEnabledDisabledOption>();
		}

		public MorphServerCommandEnableDisableTask GetTaskCommand()
		{
			return (MorphServerCommandEnableDisableTask)fbi();
		}

		public override void ShowProperties()
		{
			taskSelector.ahua(fbk());
			taskSelector.ahuc(GetTaskCommand().Task.Clone());
			SetMode(GetTaskCommand().Mode);
			SetAlreadyOption(GetTaskCommand().TaskAlreadyEnabledDisabledOption);
			UpdateInfo();
		}

		public override void GetPropertyChanges(PropertyChangeList changes)
		{
			if (!GetTaskCommand().Task.Equals(taskSelector.ahub()))
			{
				changes.hmw(GetTaskCommand(), ResourceStrings.hfd(-472250214), GetTaskCommand().Task, taskSelector.ahub());
			}
			if (GetMode() != GetTaskCommand().Mode)
			{
				changes.hmw(GetTaskCommand(), ResourceStrings.hfd(-472216811), GetTaskCommand().Mode, GetMode());
			}
			if (GetAlreadyOption() != GetTaskCommand().TaskAlreadyEnabledDisabledOption)
			{
				changes.hmw(GetTaskCommand(), ResourceStrings.hfd(-472135323), GetTaskCommand().TaskAlreadyEnabledDisabledOption, GetAlreadyOption());
			}
		}

		public override void Apply()
		{
			GetTaskCommand().Task = taskSelector.ahub();
			GetTaskCommand().Mode = GetMode();
			GetTaskCommand().TaskAlreadyEnabledDisabledOption = GetAlreadyOption();
		}

		public override bool Validate()
		{
			return taskSelector.ahtn(null, null);
		}

		public override void Dispose()
		{
			taskSelector.ahtp();
		}

		public override void SetServerSession(IServerConnection connection)
		{
			taskSelector.ahto(connection);
		}

		private void dje_zFLGJXQ3UB9FGZAYBVSXE4_ejd(object sender, EventArgs e)
		{
			taskFilterBox.Text = string.Empty;
			UpdateInfo();
		}

		private void dje_zV47HV3EJK9EX3APVPH72E_ejd(object sender, StringEventArgs e)
		{
			taskFilterBox.Text = e.Value;
			UpdateInfo();
		}

		private void dje_z2CBDVDS5L3EDRCVXNTJFD_ejd(object sender, StringEventArgs e)
		{
			UpdateInfo();
		}

		private void UpdateInfo()
		{
			WpfUtil.SetVisibility(!string.IsNullOrEmpty(taskFilterBox.Text), taskFilterBox);
			modeLabel.Text = ResourceStrings.hfd(-472135294) + ((GetMode() == MorphServerTaskEnableDisableMode.Enable) ? ResourceStrings.hfd(-472135204) : ResourceStrings.hfd(-472135249));
			base.Container.Resize();
		}

		private MorphServerTaskEnableDisableMode GetMode()
		{
			return (MorphServerTaskEnableDisableMode)modeComboBox.SelectedIndex;
		}

		private void SetMode(MorphServerTaskEnableDisableMode mode)
		{
			modeComboBox.SelectedIndex = (int)mode;
		}

		private MorphServerTaskAlreadyEnabledDisabledOption GetAlreadyOption()
		{
			return (MorphServerTaskAlreadyEnabledDisabledOption)optionComboBox.SelectedIndex;
		}

		private void SetAlreadyOption(MorphServerTaskAlreadyEnabledDisabledOption option)
		{
			optionComboBox.SelectedIndex = (int)option;
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		public void InitializeComponent()
		{
			if (!contentLoaded)
			{
				contentLoaded = true;
				Uri resourceLocator = new Uri(ResourceStrings.hfd(-472135214), UriKind.Relative);
				Application.LoadComponent(this, resourceLocator);
			}
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		internal Delegate CreateHandler(Type delegateType, string handler)
		{
			return Delegate.CreateDelegate(delegateType, this, handler);
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		void IComponentConnector.Connect(int connectionId, object target)
		{
			switch (connectionId)
			{
			case 1:
				taskSelector = (TaskSelector)target;
				break;
			case 2:
				taskFilterBox = (InfoLabel)target;
				break;
			case 3:
				modeComboBox = (ConflictSelector)target;
				break;
			case 4:
				modeLabel = (TextBlock)target;
				break;
			case 5:
				optionComboBox = (ConflictSelector)target;
				break;
			default:
				contentLoaded = true;
				break;
			}
		}
	}
}
