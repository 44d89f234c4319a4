/*
 * A dialog that transfers a list of paths from a source location (the inherited Location) to a
 * destination location, while FileWindowBase runs the operation itself. The static Open overloads
 * fill the source location, the source and target path lists and the destination, then show the
 * window. InternalRefreshInitialState reads these to fill the labels and the message. The start
 * button sets up the progress view and calls BeginPerform, and the retry, skip and cancel buttons
 * pass straight to the base class. UpdateButtons chooses which panels are shown from PerformStart
 * and PerformEnd.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Morph.CSContracts.Util;
using Morph.DataDrivers.FileManager;
using Morph.DataDrivers.FileManager.Conflicts;
using Morph.DataDrivers.FileManager.Locations;
using Morph.DataDrivers.FileManager.Progress;

namespace CharInput
{
	/// <summary>
	/// Элемент управления, с помощью которого можно скопировать файл откуда-то куда-то
	/// </summary>
	internal sealed partial class FileTransfer : FileWindowBase
	{
		/// <summary>
		/// Target of the transfer, kept apart from the inherited Location, which holds the source.
		/// </summary>
		private ILocation destination;
		/// <summary>
		/// Both lists start empty, and the setters replace the list reference rather than copy its
		/// items.
		/// </summary>
		private List<string> sourceList = new List<string>();
		private List<string> destList = new List<string>();

		public FileTransfer()
		{
			InitializeComponent();
			onCopiedFileExistsComboBox.Initialize<OnCopiedFileExists>();
			newNameTextBox.Configure(null, false);
		}

		public ILocation GetLocation()
		{
			return destination;
		}

		public void SetLocation(ILocation value)
		{
			destination = value;
		}

		public List<string> GetSourcePaths()
		{
			return sourceList;
		}

		public void SetSourcePaths(List<string> value)
		{
			sourceList = value;
		}

		public List<string> GetTargetPaths()
		{
			return destList;
		}

		public void SetTargetPaths(List<string> value)
		{
			destList = value;
		}

		protected override void InternalRefreshInitialState()
		{
			sourceLocationLabel.SetLocation(Location);
			messageText.SetText(ResourceIds.GetString(33339578), 7);
			// The else branch reads element 0, so at least one target path must be set before the
			// window refreshes; with two or more, a count phrase is shown instead of a path.
			if (GetTargetPaths().Count > 1)
			{
				messageText.Set(
					ResourceIds.GetString(33354347) + ContractsUtil.QuantityString(GetTargetPaths().Count,
						ResourceIds.GetString(33434607)), string.Empty);
			}
			else
			{
				messageText.Set(ResourceIds.GetString(33446147), GetTargetPaths()[0]);
			}

			targetLocationLabel.SetLocation(GetLocation());
			UpdateButtons();
		}

		protected override void UpdateButtons()
		{
			// Before start (both flags false) the target label, action grid and footer are shown;
			// while running (start true, end false) only the progress grid is shown; once
			// PerformEnd is true the rename box and skip button appear and the source label and
			// message are hidden.
			WpfUtil.SetVisibility(!PerformStart() && !PerformEnd(), 
				targetLocationLabel, actionGrid);
			WpfUtil.SetVisibility(!PerformStart() && !PerformEnd(), 
				footer);
			WpfUtil.SetVisibility(PerformStart() && !PerformEnd(), 
				progressGrid);
			WpfUtil.SetVisibility(PerformEnd(), 
				newNameTextBox, skipButton);
			WpfUtil.SetVisibility(!PerformEnd(), 
				sourceLocationLabel, messageText);
			
			RefreshTryCloseButtonState(retryButton);
		}

		protected override void SetNewName(string name)
		{
			newNameTextBox.Text = name;
			UpdateButtons();
		}

		protected override void AddMessage(string message)
		{
			messageText.Set(message, string.Empty);
		}

		protected override void ShowFileTask(FileTask task)
		{
			fileTaskView.SetFileTask(task);
			WpfUtil.SetVisibility(fileTaskView.IsTaskExists(), 
				fileTaskView);
		}

		protected override void ShowProgress(IFileTaskProgress progress)
		{
			ShowProgress(progressView, progress);
		}

		private void BeginTransfer(object sender, RoutedEventArgs e)
		{
			StartTransfer();
		}

		private void RetryButton_Click(object sender, RoutedEventArgs e)
		{
			RetryPerform();
		}

		private void SkipButton_Click(object sender, RoutedEventArgs e)
		{
			SkipPerform();
		}

		private void Footer_Cancel(object sender, EventArgs e)
		{
			CancelPerform();
		}

		private void FileTaskView_Closed(object sender, EventArgs e)
		{
			WpfUtil.SetVisibility(false, fileTaskView);
		}

		/// <summary>
		/// Получает выбор, что делать, если файл с таким именем уже есть
		/// </summary>
		public OnCopiedFileExists GetConflictChoice()
		{
			// Casts the selected index straight to the enum, so the combo's item order must match
			// the enum's values.
			return (OnCopiedFileExists) onCopiedFileExistsComboBox.SelectedIndex;
		}

		private void StartTransfer()
		{
			// Reads the destination's DisplayPath, so SetLocation must have been called before the
			// transfer starts.
			progressView.SetImage(ImageLoader.Load(ResourceIds.GetString(33339735)));
			progressView.SetLocationText(GetLocation().DisplayPath);
			messageText.ClearText();
			// UpdateButtons runs after BeginPerform so that the panels reflect the new
			// PerformStart state.
			BeginPerform(WindowHelper.GetOwner(this));
			UpdateButtons();
		}

		public static void Open(
			ILocation source, 
			List<string> sourceList, 
			List<string> destList, 
			ILocation destination, 
			Window owner)
		{
			// Location is set in the initializer before the paths and destination are set and
			// before Show.
			FileTransfer dlg = new FileTransfer {Location = source};
			dlg.SetSourcePaths(sourceList);
			dlg.SetTargetPaths(destList);
			dlg.SetLocation(destination);
			dlg.Owner = owner;
			dlg.Show();
		}

		public static void Open(ConflictRequest shared,
			ILocation destination,
			Window owner)
		{
			// A null request opens no window.
			if (shared != null)
			{
				Open(shared.Location, shared.GetSourcePaths(), shared.GetTargetPaths(), destination, owner);
			}
		}
	}
}
