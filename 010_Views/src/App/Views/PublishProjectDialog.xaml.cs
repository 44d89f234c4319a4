using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.CSContracts.Configuration;
using Morph.CSContracts.FileBrowser;
using Morph.CSContracts.FileSystemBrowser;
using Morph.CSContracts.Util;
using Morph.Server.Sdk.Client;
using Morph.Server.Sdk.Events;
using Morph.Server.Sdk.Helper;
using Morph.Server.Sdk.Model.Commands;

namespace App.Views
{
	/// <summary>
	/// Interaction logic for PublishProjectDialog.xaml
	/// </summary>
	// ReSharper disable once RedundantExtendsListEntry
	internal sealed partial class PublishProjectDialog : DialogWindowBase
	{
		#region Public methods

        /// <summary>
        /// Получить проект
        /// </summary>
        public Project GetProject()
        {
            return _project;
        }

        /// <summary>
		/// Переустановить проект
		/// </summary>
		public void SetProject(Project value)
		{
			_project = value;
		}

		#endregion

		#region Private fields

		private Project _project;
		private CancellationTokenSource _cts;

		/// <summary>
		/// Выгружаются ли сейчас данные с сервера?
		/// </summary>
		private bool _isWorking;

		/// <summary>
		/// Путь к временному файлу
		/// </summary>
		private string filePathTemp = String.Empty;

		#endregion

		#region Constructors

		/// <summary>
		/// Инициализировать экземпляр класса
		/// </summary>
		public PublishProjectDialog()
		{
			InitializeComponent();

			Loaded += OnPublishProjectDialogLoaded;

			// The saved location and size are applied in the constructor, before the window is
			// shown.
			ReadWindowLocationAndSize();
		}

		/// <summary>
		/// Событие вызывается, когда элемент был инициализирован
		/// </summary>
		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);

			// Manual sizing and a resize grip keep the size restored by ReadWindowLocationAndSize
			// instead of sizing to content.
			ResizeMode = ResizeMode.CanResizeWithGrip;
			SizeToContent = SizeToContent.Manual;
		}

		/// <summary>
		/// Вызывается текущий элемент при закрытии
		/// </summary>
		protected override void OnClosing(CancelEventArgs e)
		{
			// Closing the dialog cancels a running upload or validation through the shared token.
			_cts?.Cancel();

			viewModel.StartServerLinkSetup();

			SaveWindowLocationAndSize();

			// удаляем временный файл
			if (!String.IsNullOrEmpty(this.filePathTemp))
			{
				// The temp copy exists only after an export has started, and deletion is retried
				// rather than done once.
				FileSystemUtil.DeleteTempFileWithSeveralAttempts(this.filePathTemp, CancellationToken.None);
			}

			base.OnClosing(e);
		}

		#endregion

		#region Event handling methods

		/// <summary>
		/// Событие происходит после инициализации собственных компонентов элемента
		/// </summary>
		private void OnPublishProjectDialogLoaded(object sender, EventArgs e)
		{
			WpfUtil.RemoveWindowMinimizeButton(this);

			// The browser is loaded with the ".mlproj" extension, the same extension appended to
			// names on export.
			viewModel.Load(".mlproj");

			UpdateControlsStates();
		}

		/// <summary>
		/// Происходит при изменении выделенного элемента
		/// </summary>
		private void OnFileBrowserSelectedItemChanged(object sender, EventArgs e)
		{
			UpdateControlsStates();
		}

		/// <summary>
		/// Происходит при изменении выделенного элемента
		/// </summary>
		private void OnFileBrowserSelectedItemChangedInternal(object sender, EventArgs e)
		{
			// во избежание циклический событий отключаем обработчик события
			FileNameBox.TextChanged -= OnTbNameTextChanged;

			if (viewModel.GetSelectedFile() != null)
			{
				FileNameBox.Text = viewModel.GetSelectedFile().NameWithoutExtension;
				DestinationBar.Text = viewModel.GetSelectedFile().FullPath;
			}
			else
			{
				if (viewModel.GetSelectedFolder() != null)
				{
					if (viewModel.GetSelectedFolder().IsRoot)
					{
						DestinationBar.Text = GetProject().FileNameWithExtension;
					}
					else
					{
						// Here the preview always uses the project's current file name; typing in
						// FileNameBox replaces it afterwards.
						DestinationBar.Text = viewModel.GetSelectedFolder().FullPath + "\\" + GetProject().FileNameWithExtension;
					}

					FileNameBox.Text = GetProject().FileName;
				}
				else
				{
					DestinationBar.Text = String.Empty;
				}
			}

			// возвращаем обработчик события
			FileNameBox.TextChanged += OnTbNameTextChanged;

			UpdateControlsStates();
		}

		/// <summary>
		/// Происходит при изменении имени проекта
		/// </summary>
		private void OnTbNameTextChanged(object sender, TextChangedEventArgs e)
		{
			// A blank or whitespace-only name falls back to the project's file name; otherwise
			// surrounding spaces are trimmed.
			var name = String.IsNullOrWhiteSpace(FileNameBox.Text) ? GetProject().FileName : FileNameBox.Text.Trim();

			if (viewModel.GetSelectedFile() != null)
			{
				var path = viewModel.GetSelectedFile().Path;
				if (!String.IsNullOrEmpty(path))
				{
					// The separator is added only when the folder path is non-empty. For example,
					// "Reports" and "q1" give "Reports\q1.mlproj", while an empty path gives
					// "q1.mlproj".
					path += "\\";
				}

				DestinationBar.Text = path + name + ".mlproj";
			}
			else if (viewModel.GetSelectedFolder() != null)
			{
				if (viewModel.GetSelectedFolder().IsRoot)
				{
					// A root folder contributes no prefix, so the preview is just the file name.
					DestinationBar.Text = name + ".mlproj";
				}
				else
				{
					DestinationBar.Text = viewModel.GetSelectedFolder().FullPath + "\\" + name + ".mlproj";
				}
			}
			else
			{
				DestinationBar.Text = String.Empty;
			}
		}

		/// <summary>
		/// Действие при нажатии на кнопку сохранить
		/// </summary>
		private void OnBtnSaveAsClick(object sender, RoutedEventArgs e)
		{
			SaveData();
		}

		/// <summary>
		/// Под асинхронным методом понимается метод, 
		/// который содержит модификатор async и выражения await,
		/// поэтому для соответствующего метода необходимо добавить модификатор async 
		/// </summary>
		private async void SaveData()
		{
			if (viewModel.ShowsFileBrowser() && viewModel.GetSelectedItem() != null)
			{
				// The raw text is checked before trimming. Any character that
				// Path.GetInvalidFileNameChars reports stops the export.
				if (FileNameBox.Text.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
				{
					Dialogs.ErrorMsgOk("Недопустимые символы в имени проекта", this);
					return;
				}

				var message = $"Экспорт проекта {GetProject().FilePath} на сервер {viewModel.GetServerConnector().ServerUrl}";

				try
				{
					// A blank name falls back to the project's name with its extension; otherwise
					// ".mlproj" is appended, so "q1 " becomes "q1.mlproj".
					var fileName = (string.IsNullOrWhiteSpace(FileNameBox.Text) ? GetProject().FileNameWithExtension : FileNameBox.Text.Trim() + ".mlproj"); // имя файла на сервере
					// When a file is selected, its containing path is used as the target folder;
					// otherwise the selected folder is used.
					var filePath = viewModel.GetSelectedFile() != null ? viewModel.GetSelectedFile().Path : viewModel.GetSelectedFolder().FullPath; // папка на сервере
					var serverPath = FileBrowserItem.CombinePath(filePath, fileName, viewModel.GetPathSeparator()); // файл на сервере

					// проверка на равенство имен файлов
					var isNamesOfFilesEqual = viewModel.GetSelectedFile() != null && StringUtil.AreStringsEqualCaseInsensitive(viewModel.GetSelectedFile().Name, fileName);
					// When the target has the same name as the selected file, the server existence
					// check is skipped and the user is only asked to confirm. The file browser
					// refresh further down is also skipped in that case.
					if (isNamesOfFilesEqual)
					{
						if (!Dialogs.QuestionYesNoDialog("Целевой файл совпадает с исходным. Продолжить выполнение операции?", this))
						{
							return;
						}
					}
					else
					{
						// проверка на наличие файла с таким именем в выбранной папке
						var spaceFileExistsResult = await viewModel.GetApiClient().
							SpaceFileExistsAsync(viewModel.GetApiSession(), serverPath, CancellationToken.None).
							ConfigureAwait(true);
						if (spaceFileExistsResult)
						{
							if (!Dialogs.QuestionYesNoDialog("Выбранный файл уже существует. Заменить его?", this))
							{
								return;
							}
						}
					}

					Mouse.OverrideCursor = Cursors.Wait;

					DialogService2.Info(message);
					viewModel.GetApiClient().OnDataDownloadProgress += OnDataTransferFileTransferCompleted;
					viewModel.GetApiClient().OnDataUploadProgress += OnDataTransferFileTransferCompleted;

					// создаем объект для прерывания процесса выгрузки
					_cts = new CancellationTokenSource();	// создаем объект для прерывания процесса выгрузки

					// While _isWorking is true, UpdateControlsStates disables the export button
					// and the file browser.
					_isWorking = true;
					UpdateControlsStates();

					var filePath2 = GetProject().FilePath;

					// удаляем временный файл предыдущей попытки
					if (!String.IsNullOrEmpty(this.filePathTemp))
					{
						FileSystemUtil.DeleteTempFileWithSeveralAttempts(this.filePathTemp, CancellationToken.None);
					}

					// создаем временный файл
					filePathTemp = Path.Combine(AppServices.GetTempDirectory(), Guid.NewGuid().ToString());

					// копируем проект во временный файл
					File.Copy(filePath2, this.filePathTemp);

					DataTransferUtility dataTransferUtility = new DataTransferUtility(viewModel.GetApiClient(), viewModel.GetApiSession());

					try
					{
						// выгружается файл с компьютера на сервер
						await dataTransferUtility.SpaceUploadFileAsync(
							this.filePathTemp,
							filePath,
							fileName,
							_cts.Token,
							isFileExportRequested: true);
					}
					catch (OperationCanceledException)
					{
						Mouse.OverrideCursor = null;

						return;
					}

					// The bar is forced to 100 and repainted at once, because the refresh and
					// validation that follow are awaited before the dialog closes.
					DestinationBar.Value = 100d;

					WpfUtil.Refresh(DestinationBar);

					if (viewModel.GetSelectedItem() != null && !isNamesOfFilesEqual)
					{
						await viewModel.RefreshFileBrowserAsync();

						// After the refresh, the newly uploaded file is selected in the browser.
						viewModel.SetSelectedPath(serverPath);
					}

					ValidateTasksResult validateTasksResult;
					try
					{
						validateTasksResult = await viewModel.GetApiClient().ValidateTasksAsync(
								viewModel.GetApiSession(), serverPath, _cts.Token).
								ConfigureAwait(true);
					}
					catch (OperationCanceledException)
					{
						return;
					}

					// отписываемся от событий
					viewModel.GetApiClient().OnDataDownloadProgress -= OnDataTransferFileTransferCompleted;
					viewModel.GetApiClient().OnDataUploadProgress -= OnDataTransferFileTransferCompleted;

					Mouse.OverrideCursor = null;

					// A null or empty FailedTasks list counts as success.
					if (CollectionUtil.IsListNullOrEmpty(validateTasksResult.FailedTasks))
					{
						Dialogs.InformOk("Данные экспортированы успешно.", this);
					}
					else
					{
						DialogService2.Warning("Операция завершилась с ошибкой: " + validateTasksResult.Message, message);

						Dialogs.ErrorMsgOk(validateTasksResult.Message, this);
					}

					DialogResult = true;
				}
				catch (Exception ex)
				{
					Mouse.OverrideCursor = null;

					DialogService2.Error(ex, message);

					Dialogs.ErrorMsgOk(StringLookup.Get(1634042529) + ex.Message, this);
				}
				finally
				{
					// This block also runs on the early returns after cancellation, so the working
					// flag, the token source, the progress bar and the cursor are always reset.
					viewModel.GetApiClient().OnDataDownloadProgress -= OnDataTransferFileTransferCompleted;
					viewModel.GetApiClient().OnDataUploadProgress -= OnDataTransferFileTransferCompleted;
					_isWorking = false;
					_cts = null;
					UpdateControlsStates();
					DestinationBar.Value = 0d;
					Mouse.OverrideCursor = null;
				}
			}
		}

		/// <summary>
		/// Происходит по завершении процесса выгрузки файла
		/// </summary>
		private void OnDataTransferFileTransferCompleted(object sender, FileTransferProgressEventArgs e)
		{
			// Progress events can be raised off the UI thread, so the progress bar value is set
			// through the dispatcher.
			Application.Current.Dispatcher.Invoke(() => DestinationBar.Value = e.Percent);
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Обновить состояние элементов управления на форме
		/// (доступность, видимый и т.д.)
		/// </summary>
		private void UpdateControlsStates()
		{
			// Controls are touched only after initialization, because the event handlers that call
			// this method can run earlier.
			if (IsInitialized)
			{
				// отображение компонентов для выбора файла
				WpfUtil.SetVisibility(viewModel.ShowsFileBrowser(), new UIElement[]
				{
					LocationLabel,
					FileNameBox,
					NameCaption,
					PathCaption,
					DestinationBar
				});

				// доступность кнопки экспорта
				SpaceSelector.IsEnabled = viewModel.ShowsFileBrowser() && viewModel.GetSelectedItem() != null && !_isWorking;

				// доступность FileBrowser
				viewModel.IsEnabled = !_isWorking;
			}
		}

		/// <summary>
		/// Прочитать сохраненное местоположение и размер окна
		/// </summary>
		private void ReadWindowLocationAndSize()
		{
			ConfigurationUtil.ReadWindowLocationAndSize(this,
				AppServices.GetConfig().PublishProjectDialogLocationAndSize, false);
		}

		/// <summary>
		/// Сохранить местоположение и размер окна
		/// </summary>
		private void SaveWindowLocationAndSize()
		{
			ConfigurationUtil.SaveWindowLocationAndSize(this,
				AppServices.GetConfig().PublishProjectDialogLocationAndSize);
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Вызвать диалоговое окно "Экспорт проекта"
		/// </summary>
		public static bool ShowPublishDialog(Project project)
		{
			PublishProjectDialog dlg = new PublishProjectDialog();
			dlg.SetProject(project);
			return dlg.ShowDialog().Value;
		}
        #endregion
    }
}
