/*
 * Settings view for a delimited-text import transformation, made of two check boxes and a
 * max-lines number. CopyFromTransformation fills the controls and CheckValidity checks the
 * max-lines box. ReportChanges records each control that differs from the transformation, and
 * CopyToTransformation writes all three values back.
 */
using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.Transformations;

namespace Editors
{
	internal sealed partial class ImportDelimitedTextEditor : ContentView
	{
		public ImportDelimitedTextEditor()
		{
			InitializeComponent();
		}

		public ImportDelimitedTextTransformation GetTransformation()
		{
			return (ImportDelimitedTextTransformation) TypedElement;
		}

		#region Interface Implementation

		public override void CopyFromTransformation()
		{
			SetShowParsingErrors( GetTransformation().ShowParsingErrors );
			SetIgnoreQuoting( GetTransformation().IgnoreQuoting );
			SetMaxLines( GetTransformation().MaxLines.Clone() );
		}

		public override bool CheckValidity()
		{
			if ( !this.MaxLinesBox.Validate( "Max lines" ) )
			{
				return false;
			}
			return true;
		}

		public override void CopyToTransformation()
		{
			GetTransformation().ShowParsingErrors = GetShowParsingErrors();
			GetTransformation().IgnoreQuoting = GetIgnoreQuoting();
			GetTransformation().MaxLines = GetMaxLines();
		}

		public override void FocusFirstField()
		{
			ShowParsingErrorsBox.Focus();
		}

		public override void ReportChanges ( ChangeRecorder c )
		{
			if ( ! ( GetShowParsingErrors() == GetTransformation().ShowParsingErrors ) )
			{
				// Unlike the command editors, changes here are recorded without passing the
				// element itself.
				c.RecordChange( "Show parsing errors" , GetTransformation().ShowParsingErrors , GetShowParsingErrors() );
			}
			if ( ! ( GetIgnoreQuoting() == GetTransformation().IgnoreQuoting ) )
			{
				c.RecordChange( "Ignore quoting" , GetTransformation().IgnoreQuoting , GetIgnoreQuoting() );
			}
			if ( !GetMaxLines().Equals( GetTransformation().MaxLines ) )
			{
				c.RecordChange( "Max lines" , GetTransformation().MaxLines , GetMaxLines() );
			}
		}

		public override Size InitialSize
		{
			get
			{
				// Fixed starting size, 450 wide by 190 high, independent of the transformation's
				// values.
				return new Size( 450.0 , 190.0 );
			}
		}

		#endregion Interface Implementation

		#region Internal Logic

		public bool GetShowParsingErrors()
		{
			// IsChecked is nullable, so .Value throws if the box is ever indeterminate;
			// SetShowParsingErrors never produces that state since it assigns only true or false.
			return ShowParsingErrorsBox.IsChecked.Value;
		}

		public void SetShowParsingErrors( bool value )
		{
			ShowParsingErrorsBox.IsChecked = value;
		}

		public bool GetIgnoreQuoting()
		{
			// Same rule as GetShowParsingErrors: an indeterminate box would throw here.
			return IgnoreQuotingBox.IsChecked.Value;
		}

		public void SetIgnoreQuoting( bool value )
		{
			IgnoreQuotingBox.IsChecked = value;
		}

		public TypifiedNumber GetMaxLines()
		{
			return MaxLinesBox.TypifiedNumber;
		}

		public void SetMaxLines( TypifiedNumber value )
		{
			MaxLinesBox.TypifiedNumber = value;
		}

		#endregion Internal Logic
	}
}
