/*
 * Edits one TableauAssetFilter bound through a two-way dependency property. Each new filter value
 * is copied into the controls by SetValues, and the caller writes the edited values back with
 * ApplyToFilter, usually after ValidateInputs has passed. The filter's TypeHint selects the
 * layout. FilterByExpression uses a two-entry combo box for Value. Other hints use a parameter
 * text box, the multiple-values check box and a separator. UpdateVisibilityControls shows the set
 * that matches and shows the separator only while multiple values are checked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Catalog.Results;
using Morph.CSContracts.Util;
using Morph.Controls;


namespace App.Dialogs
{
	/// <summary>
	/// Interaction logic for Page_pihTBFJ5H5V90SQCaQsHxD.xaml
	/// </summary>
    internal sealed partial class TableauFilterEditor: System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Two-way binding is the default, and each new value goes through
        /// TableauAssetFilterChanged into SetTableauAssetFilter.
        /// </summary>
        public static readonly DependencyProperty TableauAssetFilterProperty =
            DependencyProperty.Register( StringTable.Get( 1113298355 ), typeof( TableauAssetFilter ), typeof( TableauFilterEditor ),
				new FrameworkPropertyMetadata( null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, TableauAssetFilterChanged ) );
		/// <summary>
		/// Holds the same filter as the dependency property, so the helpers can read it without a
		/// property lookup. ApplyToFilter writes into this object directly.
		/// </summary>
		TableauAssetFilter _tAssetFilter;



		public TableauFilterEditor()
		{
			InitializeComponent();
		}


		private void SetValues()
		{
			// A null filter leaves the controls as they are.
			if( _tAssetFilter != null )
			{
				SetNameText( _tAssetFilter.Name );
				// Expression filters load only the combo box. The multiple-values state and
				// separator are loaded only for other hints.
				if( _tAssetFilter.TypeHint == TableauFilterTypeHint.FilterByExpression )
				{
					SetFilterExpValue( _tAssetFilter.Value );
				}
				else
				{
					SetValue( _tAssetFilter.Value );
					SetMultipleValues( _tAssetFilter.MultipleValues );
					// The stored separator string is turned into the enum value that the separator
					// combo box selects.
					SetMultipleValuesSeparator( TextSeparator.TextSeparatorTypeFromString( _tAssetFilter.Separator ) );
				}

				// The watermark is shown only for the AddParameterBeforeFilter hint. Every other
				// hint sets it to an empty string.
				if( _tAssetFilter.TypeHint == TableauFilterTypeHint.AddParameterBeforeFilter )
				{
					ParameterTextBox.SetWatermark( StringTable.Get( 1113298312 ) );
				}
				else
				{
					ParameterTextBox.SetWatermark( string.Empty );
				}

				typeIcon.Source = GetTypeIcon( _tAssetFilter.TypeHint );
				typeIcon.ToolTip = EnumUtil.GetEnumDescription( _tAssetFilter.TypeHint );
				UpdateVisibilityControls();
			}
		}
		public bool ValidateInputs( Action focusOnControl )
		{
			// focusOnControl is passed to each validator. The name is checked first, so a failing
			// name stops the check before the parameter box.
			if( !NameTextBox.ValidateString( StringTable.Get( 1113232974 ), false, focusOnControl, false ) )
			{
				return false;
			}
			// The parameter box is required only for non-expression filters, because expression
			// filters hide it.
			if( _tAssetFilter.TypeHint != TableauFilterTypeHint.FilterByExpression &&
				!ParameterTextBox.ValidateString( StringTable.Get( 1113251933 ), false, focusOnControl, false ) )
			{
				return false;
			}
			return true;
		}
		public void ApplyToFilter()
		{
			_tAssetFilter.Name = GetNameText();

			if( _tAssetFilter.TypeHint == TableauFilterTypeHint.FilterByExpression )
			{
				_tAssetFilter.Value = GetFilterExpValue();
			}
			else
			{
				_tAssetFilter.Value = GetValue();
				_tAssetFilter.MultipleValues = GetMultipleValues();
				// When multiple values is unchecked, the separator is stored as NoSeparator
				// whatever the combo box shows.
				_tAssetFilter.Separator = _tAssetFilter.MultipleValues
					? TextSeparator.TextSeparatorToString( GetMultipleValuesSeparator() )
					: TextSeparator.TextSeparatorToString( TextSeparatorType.NoSeparator );
			}
		}
		public void FocusNameBox()
		{
			NameTextBox.Focus();
		}



		void UpdateVisibilityControls()
		{
			// The separator row follows the check box even when no filter is set, which is why
			// this line comes before the null check.
			WpfUtil.SetVisibility( GetMultipleValues(), separatorLabel, SeparatorComboBox );
			if( _tAssetFilter == null )
			{
				return;
			}
			WpfUtil.SetVisibility( _tAssetFilter.TypeHint == TableauFilterTypeHint.FilterByExpression, ColumnFilterComboBox );
			// Exactly one of the combo box and the value controls is visible at a time, depending
			// on whether the hint is FilterByExpression.
			WpfUtil.SetVisibility( _tAssetFilter.TypeHint != TableauFilterTypeHint.FilterByExpression, valueGrid, ParameterTextBox );
		}
		void TableauFilterControl_Loaded( object sender, RoutedEventArgs e )
		{
			// Re-applying on Loaded sets the separator visibility even when no filter has been set
			// yet.
			UpdateVisibilityControls();
		}



	#region Get + Set
		public string GetNameText()
		{
			return NameTextBox.Text;
		}
		public void SetNameText( string value )
		{
			NameTextBox.Text = value;
		}

		string GetValue()
		{
			return ParameterTextBox.Text;
		}
		void SetValue( string value )
		{
			ParameterTextBox.Text = value;
		}

		string GetFilterExpValue()
		{
			// Index 0 and any other index map to two fixed strings, so only those two values can
			// be stored for expression filters.
			if( ColumnFilterComboBox.SelectedIndex == 0 )
			{
				return StringTable.Get( 1113298413 );
			}
			return StringTable.Get( 1113298329 );
		}
		void SetFilterExpValue( string value )
		{
			ColumnFilterComboBox.SelectedIndex = StringUtil.AreStringsEqualCaseInsensitive( _tAssetFilter.Value, StringTable.Get( 1113298416 ) ) ? 0 : 1;
		}

		bool GetMultipleValues()
		{
			return multipleCheck.IsChecked.Value;
		}
		void SetMultipleValues( bool value )
		{
			multipleCheck.IsChecked = value;
		}

		TextSeparatorType GetMultipleValuesSeparator()
		{
			return SeparatorComboBox.SelectedEnumValue<TextSeparatorType>();
		}
		#endregion // Get + Set



		/// <summary>
		/// AddParameterBeforeFilter and FilterByExpression have their own icons. Every other hint
		/// falls through to the default icon.
		/// </summary>
		public static ImageSource GetTypeIcon( TableauFilterTypeHint typeHint )
		{
			switch( typeHint )
			{
				case TableauFilterTypeHint.AddParameterBeforeFilter:
					return ResourceKeys.GetImage( StringTable.Get( 1113298375 ) );

				case TableauFilterTypeHint.FilterByExpression:
					return ResourceKeys.GetImage( StringTable.Get( 1113298385 ) );
			}
			return ResourceKeys.GetImage( StringTable.Get( 1113208281 ) );
		}

        /// <summary>
        /// Represents the TableauAssetFilter this user control uses to get and set values for.
        /// </summary>
		public TableauAssetFilter TableauAssetFilter
		{
			get => (TableauAssetFilter)GetValue( TableauAssetFilterProperty );
			set => SetValue( TableauAssetFilterProperty, value );
		}

		void SetTableauAssetFilter( TableauAssetFilter filter )
		{
			_tAssetFilter = filter;
			SetValues();
		}

		static void TableauAssetFilterChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
		{
			( (TableauFilterEditor)d ).SetTableauAssetFilter( (TableauAssetFilter)e.NewValue );
		}
    }
}
