/*
 * Modal dialog for choosing text, decimal and thousand separators, a no-header option, and whether
 * a pasted list replaces the existing one. The paste button tracks the clipboard and is enabled
 * only while it holds text. The static ShowPasteListDialog overloads show the dialog and copy the
 * choices back through ref and out parameters only when the user confirms; on cancel the ref
 * values stay as passed.
 */
namespace Morph;

using System.Windows;
using System.Windows.Controls;

using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Localization;
using Morph.Wpf.Common.Services;
using Morph.Wpf.Common.Utils;

using static Morph.CSContracts.Actions.TextSeparator;

internal partial class PasteListDialog {
	#region Constructor

	public PasteListDialog(DecimalSeparator defaultDecimalSeparator = DecimalSeparator.FullStop) {
		InitializeComponent();

		// The text separator starts at Space, and the two BackspaceCR types are passed as
		// exceptions; the thousand separator starts at None.
		this.cboSeparator.Initialize(
			TextSeparatorType.Space,
			/*exceptions:*/TextSeparatorType.BackspaceCR, TextSeparatorType.BackspaceCRLF);
		this.cboDecimalSeparator.Initialize(defaultDecimalSeparator);
		this.cboThousandSeparator.Initialize(ThousandSeparator.None);

		// The singleton's event keeps this dialog referenced until OnClosed removes the handler,
		// so both steps must stay paired.
		ClipboardMonitor.Instance.ClipboardChanged += clipboardMonitor_ClipboardChanged;

		// Sets the initial button state, because no clipboard change has fired yet.
		SetAvailabilityOfControls();
	}

	#endregion

	#region Event Handlers

	protected override void OnClosed(EventArgs e) {
		ClipboardMonitor.Instance.ClipboardChanged -= clipboardMonitor_ClipboardChanged;

		base.OnClosed(e);
	}

	#endregion

	#region Methods

	private void SetAvailabilityOfControls() {
		WpfUtil.EnableControls(WpfUtil.ClipboardContainsText(), this.btnPaste);
	}

	#endregion

	#region Event Handlers

	private void clipboardMonitor_ClipboardChanged(object? sender, EventArgs e) {
		SetAvailabilityOfControls();
	}

	private void btnPaste_Click(object sender, RoutedEventArgs e) {
		// If the decimal and thousand choices fail CompareSeparators, the dialog stays open and
		// DialogResult stays unset.
		if (!this.DecimalSeparator.CompareSeparators(this.ThousandSeparator, this.cboDecimalSeparator))
			return;

		// Closes the modal dialog and makes ShowDialog return true.
		this.DialogResult = true;
	}

	#endregion

	#region Public properties

	public bool ShowNoHeader {
		get { return this.chkNoHeader.Visibility == Visibility.Visible; }
		set { WpfUtil.SetVisibility(value, this.chkNoHeader); }
	}

	public bool NoHeader {
		// Reading Value throws InvalidOperationException when IsChecked is null, so the check box
		// must not be left indeterminate.
		get { return this.chkNoHeader.IsChecked!.Value; }
		set { this.chkNoHeader.IsChecked = value; }
	}

	public bool ShowTextSeparator {
		get { return this.tbSeparator.Visibility == Visibility.Visible; }
		set { WpfUtil.SetVisibility(value, this.tbSeparator, this.cboSeparator); }
	}

	#endregion

	#region Private properties

	private TextSeparator TextSeparator => new(this.TextSeparatorType);

	private TextSeparatorType TextSeparatorType => this.cboSeparator.SelectedEnumValue<TextSeparatorType>();

	public DecimalSeparator DecimalSeparator => this.cboDecimalSeparator.SelectedEnumValue<DecimalSeparator>();

	private ThousandSeparator ThousandSeparator => this.cboThousandSeparator.SelectedEnumValue<ThousandSeparator>();

	/// <summary>
	/// Index 0 means replace; any other index yields false.
	/// </summary>
	public bool ReplaceList => this.rsAppendReplace.SelectedIndex == 0;

	#endregion

	#region Show dialog

	public static bool ShowPasteListDialog(
		ref DecimalSeparator decimalSeparator,
		out TextSeparator textSeparator,
		out ThousandSeparator thousandSeparator,
		ref bool noHeader,
		out bool replaceList,
		bool showNoHeader,
		Window owner) {
		// Out parameters need values on every path, including cancel.
		textSeparator = new TextSeparator(TextSeparatorType.Space);
		thousandSeparator = ThousandSeparator.None;
		replaceList = false;

		var dialog = new PasteListDialog(decimalSeparator) {
			ShowNoHeader = showNoHeader,
			NoHeader = noHeader,
			Owner = owner
		};

		if (dialog.ShowDialog() == true) {
			noHeader = dialog.NoHeader;

			textSeparator = dialog.TextSeparator;
			decimalSeparator = dialog.DecimalSeparator;
			thousandSeparator = dialog.ThousandSeparator;
			replaceList = dialog.ReplaceList;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Same flow as the overload above, but the text separator controls are hidden and no text
	/// separator is returned.
	/// </summary>
	public static bool ShowPasteListDialog(
		ref DecimalSeparator decimalSeparator,
		out ThousandSeparator thousandSeparator,
		ref bool noHeader,
		out bool replaceList,
		bool showNoHeader,
		Window owner) {
		thousandSeparator = ThousandSeparator.None;
		replaceList = false;

		var dialog = new PasteListDialog(decimalSeparator) {
			ShowNoHeader = showNoHeader,
			NoHeader = noHeader,
			ShowTextSeparator = false,
			Owner = owner
		};

		if (dialog.ShowDialog() == true) {
			noHeader = dialog.NoHeader;

			decimalSeparator = dialog.DecimalSeparator;
			thousandSeparator = dialog.ThousandSeparator;
			replaceList = dialog.ReplaceList;
			return true;
		}
		return false;
	}

	#endregion
}
