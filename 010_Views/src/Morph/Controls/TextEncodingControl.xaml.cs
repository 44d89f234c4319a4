/*
 * Edits a TextEncoding object in place: the encoding-type combo writes into it, and a code-page
 * button, shown only for ANSI, opens a dialog for its code page. Assigning TextEncoding loads the
 * combo with its selection handler detached, then reattaches it, and each later edit raises
 * PropertyChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Actions;
using Morph.Wpf.Common.Utils;

namespace Morph.Controls;

/// <summary>
/// Interaction logic for TextEncodingControl.xaml
/// </summary>
internal partial class TextEncodingControl : System.Windows.Controls.UserControl
	{
	#region -- Control State

	private TextEncoding _textEncoding = null;

	#endregion

	#region -- Evs

	// PropertyChanged

	public event EventHandler PropertyChanged;

	protected virtual void OnPropertyChanged(EventArgs e)
		{
		if (PropertyChanged != null)
			{
			PropertyChanged(this, e);
			}
		}

	#endregion

	#region -- Cons

	public TextEncodingControl()
		{
		InitializeComponent();
		}

	#endregion

	#region -- Init

	/// <summary>
	/// The handler is off while the combo loads, so loading neither writes back nor raises
	/// PropertyChanged; with no encoding it stays off, so combo changes go nowhere.
	/// </summary>
	private void ShowProperties()
		{
		// encoding type

		if (_textEncoding is null)
			{
			this.cboEncodingType.SelectionChanged -= cboEncodingType_SelectionChanged;
			return;
			}

		this.cboEncodingType.SelectionChanged -= cboEncodingType_SelectionChanged;
		cboEncodingType.Initialize(_textEncoding.EncodingType);
		this.cboEncodingType.SelectionChanged += cboEncodingType_SelectionChanged;
		WpfUtil.SetVisibility(_textEncoding.EncodingType == CSContracts.TextEncodingType.ANSI, this.btnCodePage);
		}

	#endregion

	#region -- Methods

	public void Focus()
		{
		this.cboEncodingType.Focus();
		}

	// ----- UI events

	private void btnCodePage_Click(object sender, RoutedEventArgs e)
		{
		var code = _textEncoding.CodePage;
		// The code page is changed and PropertyChanged raised only when the dialog returns true.
		if (CodePageDialog.ShowCodePageDialog(ref code, Window.GetWindow(this)))
			{
			this._textEncoding.CodePage = code;
			OnPropertyChanged(EventArgs.Empty);
			}
		}

	private void cboEncodingType_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
		_textEncoding.EncodingType = EncodingType;
		WpfUtil.SetVisibility(_textEncoding.EncodingType == CSContracts.TextEncodingType.ANSI, this.btnCodePage);
		OnPropertyChanged(EventArgs.Empty);
		}

	#endregion

	#region -- Properties

	public CSContracts.TextEncodingType EncodingType
		{
		get => cboEncodingType.SelectedEnumValue<CSContracts.TextEncodingType>();
		// While an encoding is assigned, a change of selection here fires the combo handler, which
		// writes the type into that encoding.
		set => cboEncodingType.SelectedValue = value;
		}

	public TextEncoding TextEncoding
		{
		set
			{
			_textEncoding = value;
			ShowProperties();
			}
		get => _textEncoding;
		}

	public double ComboBoxWidth
		{
		set => cboEncodingType.Width = value;
		get => cboEncodingType.Width;
		}

	#endregion
	}
