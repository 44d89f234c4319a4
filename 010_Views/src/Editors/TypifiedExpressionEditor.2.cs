/*
 * Pairs an ExpressionEditor with a drop-down that switches it between expression and text mode,
 * both editing one TypifiedExpression object. A new object arrives through the bindable property
 * or SetExpression, which loads its value and type into the two controls. Edits flow back through
 * UpdateExpression, which writes the trimmed text and the mode into that same object before
 * ExpressionChanged or ModeChanged is raised. Because the object is changed in place, the property
 * value is not set again on edits.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Util;

namespace Editors
{
  /// <summary>
  /// An expression editor with a drop down that switches between expression and text mode.
  /// </summary>
  internal sealed class TypifiedExpressionEditor : UserControl
  {
    public TypifiedExpressionEditor()
    {
      Grid mainGrid = new Grid();

      // The editor fills the star column, and the 24-wide mode selector sits at its natural size
      // in column 1.
      mainGrid.ColumnDefinitions.Add( new ColumnDefinition { Width = new GridLength( 1, GridUnitType.Star ) } );
      mainGrid.ColumnDefinitions.Add( new ColumnDefinition { Width = GridLength.Auto } );

      this._modeSelector = new DropDownSelector
                           {
                             Width = 24,
                             Height = 24,
                             Margin = new Thickness( 0 ),
                             ToolTip = ResourceStrings.Get( -272388398 ),
                             SelectedText = ResourceStrings.Get( -272388363 )
                           };

      this._modeSelector.DropDownClosed += this.ModeSelector_DropDownClosed;

      WpfUtil.AddToGrid( this._modeSelector, mainGrid, 1, 0, 1, 1 );

      this._expressionEditor = new ExpressionEditor { Height = 24 };

      this._expressionEditor.ExpressionChanged += this.ExpressionEditor_ExpressionChanged;

      WpfUtil.AddToGrid( this._expressionEditor, mainGrid, 0, 0, 1, 1 );

      this.Content = mainGrid;
    }


    #region Dependency Properties

    /// <summary>
    /// Binds two-way by default, and the change callback passes every new value to SetExpression.
    /// </summary>
    public static readonly DependencyProperty TypifiedExpressionProperty = DependencyProperty.Register( ResourceStrings.Get( -272388476 ), typeof( TypifiedExpression ), typeof( TypifiedExpressionEditor ), new FrameworkPropertyMetadata( null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnTypifiedExpressionChanged ) );

    #endregion


    #region Event handlers

    private void ExpressionEditor_ExpressionChanged( object sender, EventArgs e )
    {
      // Writing back first means ExpressionChanged handlers already see the updated object.
      UpdateExpression();

      OnExpressionChanged( e );
    }


    private void ModeSelector_DropDownClosed( object sender, EventArgs e )
    {
      // Drop-down index 0 selects expression mode and any other index selects text mode. The sync
      // call then stores that mode in the held object; its return value is not needed here.
      this._expressionEditor.SetExpressionMode( this._modeSelector.SelectedIndex == 0 );

      SyncAndGetExpression();

      OnModeChanged( EventArgs.Empty );
    }

    #endregion


    private void UpdateExpression()
    {
      if ( this._expression != null )
      {
        // Nothing is stored while no object is held. The text is trimmed, so "  a + b " is stored
        // as "a + b", and the type follows the editor's current mode.
        this._expression.Value = this._expressionEditor.Expression.Trim();
        this._expression.Type = this._expressionEditor.IsExpressionMode() ? TypifiedExpressionType.Expression : TypifiedExpressionType.Text;
      }
    }


    public bool ValidateExpression( string expression )
    {
      return this._expressionEditor.Validate( expression );
    }


    public void FocusExpression()
    {
      this._expressionEditor.Focus();
    }


    public ParameterEditMode ExpressionKind
    {
      get
      {
        return this._expressionEditor.ExpressionKind;
      }

      set
      {
        this._expressionEditor.ExpressionKind = value;
      }
    }


    public int ExpressionMode
    {
      get
      {
        return this._expressionEditor.MaxLength;
      }

      set
      {
        this._expressionEditor.MaxLength = value;
      }
    }


    #region DependencyProperty wrappers

    private static void OnTypifiedExpressionChanged( DependencyObject o, DependencyPropertyChangedEventArgs e )
    {
      ( (TypifiedExpressionEditor)o ).SetExpression( (TypifiedExpression)e.NewValue );
    }


    public TypifiedExpression TypifiedExpression
    {
      get
      {
        return (TypifiedExpression)GetValue( TypifiedExpressionProperty );
      }

      set
      {
        SetValue( TypifiedExpressionProperty, value );
      }
    }

    #endregion


    public TypifiedExpression SyncAndGetExpression()
    {
      UpdateExpression();

      return this._expression;
    }


    public void SetExpression( TypifiedExpression expression )
    {
      // Calling this directly changes the held object but not the TypifiedExpression property
      // value.
      this._expression = expression;

      if ( this._expression != null )
      {
        this._expressionEditor.SetExpressionMode( this._expression.Type == TypifiedExpressionType.Expression );
        this._expressionEditor.Expression = this._expression.Value;
        // The drop-down index is the numeric value of Type, the same index that
        // ModeSelector_DropDownClosed maps back to a mode.
        this._modeSelector.SelectedIndex = (int)this._expression.Type;
        return;
      }

      // With null, the controls reset to expression mode with empty text. Since no object is held,
      // later edits are not stored anywhere until a new one is set.
      this._expressionEditor.SetExpressionMode( true );
      this._expressionEditor.Expression = string.Empty;
      this._modeSelector.SelectedIndex = 0;
    }


    public IEnumerable<string> GetSuggestions()
    {
      return this._expressionEditor.GetSuggestions();
    }


    public void SetSuggestions( IEnumerable<string> suggestions )
    {
      this._expressionEditor.SetSuggestions( suggestions );
    }


    public string Value
    {
      get
      {
        if ( this._expression == null )
        {
          return null;
        }

        return this._expression.Value;
      }

      set
      {
        // Setting is ignored while no object is held; otherwise the object is updated first and
        // the editor then shows its value.
        if ( this._expression != null )
        {
          this._expression.Value = value;
          this._expressionEditor.Expression = this._expression.Value;
        }
      }
    }


    #region Events

    public event EventHandler ExpressionChanged;

    public event EventHandler ModeChanged;

    #endregion


    #region Event invokers

    protected void OnExpressionChanged( EventArgs e )
    {
      if ( ExpressionChanged != null )
      {
        ExpressionChanged( this, e );
      }
    }


    protected void OnModeChanged( EventArgs e )
    {
      if ( ModeChanged != null )
      {
        ModeChanged( this, e );
      }
    }

    #endregion


    #region Fields

    private DropDownSelector _modeSelector;
    private ExpressionEditor _expressionEditor;
    private TypifiedExpression _expression;

    #endregion
  }
}
