/*
 * Keeps a list of parameter names plus a final entry that opens the parameter dialogue instead of
 * becoming the selection. OnSelectionChanged quietly puts back the earlier selection and shows the
 * dialogue with the name, type and value held in the fields. When the dialogue returns a
 * parameter, it reloads the names from the current project with the new one selected.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using Morph.Controls;
using Morph.CSContracts.Parameters;

namespace Editors
{
  /// <summary>
  /// A missable combo box of parameter names; its last item opens the parameter dialogue.
  /// </summary>
  internal sealed class ParameterNameComboBox : Morph.Controls.MissableComboBox
  {
    public ParameterNameComboBox()
    {
    }


    public string ParameterName
    {
      get
      {
        return this._parameterName;
      }

      set
      {
        this._parameterName = value;
      }
    }


    public ParameterType GetParameterType()
    {
      return this._parameterType;
    }


    public void SetParameterType( ParameterType parameterType )
    {
      this._parameterType = parameterType;
    }


    public string GetCurrentValue()
    {
      return this._currentValue;
    }


    public void SetCurrentValue( string currentValue )
    {
      this._currentValue = currentValue;
    }


    /// <summary>
    /// Fills the list with the given names, followed by the item that opens the parameter dialogue.
    /// </summary>
    public void LoadItems( IEnumerable<string> names, string selectedName )
    {
      Clear();

      foreach ( MissableListItem<string> item in GetItemList( names, selectedName ) )
      {
        this.Items.Add( item );
      }

      // The dialogue entry is added after all names, so OnSelectionChanged finds it at index
      // Items.Count - 1.
      this.Items.Add( new MissableListItem<string>( ResourceStrings.Get( -272381319 ), null, null ) );

      SelectedValue = selectedName;
    }


    protected override void OnSelectionChanged( SelectionChangedEventArgs e )
    {
      if ( this.SelectedIndex >= 0 && this.SelectedIndex == this.Items.Count - 1 )
      {
        // Setting SelectedIndex re-enters this method through the else branch, and the flag keeps
        // that restore from reaching the base handler. Listeners therefore never see the dialogue
        // entry picked or the selection put back. Example: with three names the entry is index 3,
        // and picking it while index 1 was selected sets index 1 again silently.
        this._suppressSelectionChanged = true;
        this.SelectedIndex = this._lastSelectedIndex;
        this._suppressSelectionChanged = false;

        Parameter parameter = ParameterEditorWindow.ShowParameterDialog( this.ParameterName, GetParameterType(), GetCurrentValue() );

        if ( parameter != null )
        {
          LoadItems( AppActions.GetCurrentProject().Parameters.Names, parameter.Name );
        }
      }
      else
      {
        this._lastSelectedIndex = this.SelectedIndex;

        if ( !this._suppressSelectionChanged )
        {
          base.OnSelectionChanged( e );
        }
      }
    }


    #region Fields

    private bool _suppressSelectionChanged;
    private ParameterType _parameterType;
    /// <summary>
    /// -1 is the no-selection index, so picking the dialogue entry before anything was chosen
    /// restores an empty selection.
    /// </summary>
    private int _lastSelectedIndex = -1;
    private string _parameterName = "Parameter";
    private string _currentValue = string.Empty;

    #endregion
  }
}
