using System;
using System.Windows;

using Morph.Controls;
using Morph.CSContracts;
using Morph.Wpf.Common.Services;
using Morph.Wpf.Common.Utils;

namespace Views
{

	/// <summary>
	/// Interaction logic for TextSeparatorDialog2.xaml
	/// </summary>
	internal sealed partial class TextSeparatorDialog2 : DialogWindowBase
	{

		#region Constructor and kin

		/// <summary>
		/// Initializes a new instance of the <see cref="TextSeparatorDialog2"/> class.
		/// </summary>
		public TextSeparatorDialog2()
		{
			// Controls must exist before the combo box is filled and before clipboard events can
			// call UpdateState.
			InitializeComponent();

			SeparatorComboBox.Initialize<TextSeparatorType>(TextSeparatorType.UnixLf,
				TextSeparatorType.Comma,
				TextSeparatorType.Semicolon,
				TextSeparatorType.Tab,
				TextSeparatorType.Space,
				TextSeparatorType.Pipe,
				TextSeparatorType.WindowsCrLf,
				TextSeparatorType.Custom
				);

			// ClipboardMonitor is a shared singleton, so this subscription keeps the dialog
			// reachable until OnClosed removes it.
			ClipboardMonitor.Instance.ClipboardChanged += ClipboardChanged;
		}

		protected override void OnClosed(EventArgs e)
		{
			// Unsubscribing here releases the dialog from the singleton's event; without it,
			// closed dialogs would keep reacting to clipboard changes.
			ClipboardMonitor.Instance.ClipboardChanged -= ClipboardChanged;

			base.OnClosed(e);
		}

		private void ClipboardChanged(object sender, EventArgs e)
		{
			UpdateState();
		}

		#endregion Constructor and kin


		#region Event handlers

		private void OkButton_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}

		#endregion Event handlers


		#region Private methods

		/// <summary>
		/// Обновить состояние контролов.
		/// </summary>
		private void UpdateState()
		{
			// The preview panel is enabled only while the clipboard holds text, and is
			// re-evaluated on every clipboard change.
			WpfUtil.EnableControls(WpfUtil.ClipboardContainsText(),
				PreviewPanel);
		}


		/// <summary>
		/// Получить выбранный в комбо-боксе разделитель.
		/// </summary>
		/// <returns>
		/// Выбранный в комбо-боксе разделитель.
		/// </returns>
		private TextSeparatorType GetSeparatorType()
		{
			return SeparatorComboBox.SelectedEnumValue<TextSeparatorType>();
		}

		#endregion Private methods

		#region Public methods

		/// <summary>
		/// Выбран ли второй вариант в группе переключателей.
		/// </summary>
		/// <returns>
		/// <see langword="true"/>, если выбран второй вариант.
		/// </returns>
		public bool IsSecondOptionSelected()
		{
			// Index 1 of the position group means a trailing separator; any other index, including
			// -1 for no selection, means none.
			return SeparatorPositionGroup.SelectedIndex == 1;
		}


		/// <summary>
		/// Установить текст вариантов группы переключателей.
		/// </summary>
		/// <param name="value">Текст вариантов</param>
		public void SetInputText(string value)
		{
			SeparatorPositionGroup.ItemsText = value;
		}


		#endregion Public methods


		#region Static methods

		/// <summary>
		/// Spawn the dialog.
		/// </summary>
		/// <param name="leadingSeparator">
		/// Промежуточный разделитель строк текста - будет вставляться между каждыми двумя блоками из буфера обмена.
		/// </param>
		/// <param name="hasTrailingSeparator">
		/// Будет ли добавлятьться разделитель в конец каждого блока.
		/// </param>
		/// <param name="title">
		/// Заголовок окна.
		/// </param>
		/// <param name="optionsText">
		/// Текст вариантов группы переключателей.
		/// </param>
		/// <param name="owner">
		/// The parent window.
		/// </param>
		/// <returns>
		/// <see langword="true"/> if the dialog completed OK; <see langword="false"/> otherwise. 
		/// </returns>
		public static bool Prompt(
			out TextSeparatorType leadingSeparator,
			out bool hasTrailingSeparator,
			string title,
			string optionsText,
			Window owner
			)
		{
			// The out parameters are set first so a cancelled dialog reports UnixLf with no
			// trailing separator.
			hasTrailingSeparator = false;
			leadingSeparator = TextSeparatorType.UnixLf;

			var pasteTextDialog = new TextSeparatorDialog2 { Owner = owner };
			// A null or empty title or options text keeps the values defined in XAML.
			if (!string.IsNullOrEmpty(title))
			{
				pasteTextDialog.Title = title;
			}
			if (!string.IsNullOrEmpty(optionsText))
			{
				pasteTextDialog.SetInputText(optionsText);
			}

			// ShowDialog returns a nullable bool, and a null result is treated as a cancel.
			if (pasteTextDialog.ShowDialog().GetValueOrDefault())
			{
				leadingSeparator = pasteTextDialog.GetSeparatorType();
				hasTrailingSeparator = pasteTextDialog.IsSecondOptionSelected();
				return true;
			}

			return false;
		}

		#endregion Static methods

	}

}
