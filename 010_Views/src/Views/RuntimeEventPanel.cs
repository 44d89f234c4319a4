using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using Morph.Wpf.Common;
using InputState = Morph.CSContracts.InputState;

namespace Views;

/// <summary>
/// A base class for a panel displaying a set of relevant RuntimeEvent instances.
/// </summary>
internal abstract class RuntimeEventPanel
  : UserControl
{
  /// <summary>
  /// Initializes a new instance of the RuntimeEventPanel class.
  /// </summary>
  public RuntimeEventPanel()
  {
    _errorListControl = new StackPanel();
    // Vertical scrolling only; horizontal scrolling is disabled so event controls are laid out to
    // the panel's width.
    var uc = ControlFactory.CreateContentScroller( _errorListControl, false, null, ScrollBarVisibility.Disabled, ScrollBarVisibility.Auto, null );
    _rectBase = ControlFactory.CreateBorder( uc, ResMan.BgND, ResMan.BdND, null, null, null, null );
    Content = _rectBase;
  }

  /// <summary>
  /// Gets the Project instance passed to the created controls.
  /// </summary>
  public Project GetProject() => _project;

  /// <summary>
  /// Sets the Project instance passed to the created controls.
  /// </summary>
  public void SetProject( Project project ) => _project = project;

  /// <summary>
  /// Gets the context text passed to the created controls.
  /// </summary>
  public string GetContextText() => _namespace;

  /// <summary>
  /// Sets the context text passed to the created controls.
  /// </summary>
  public void SetContextText( string text ) => _namespace = text;

  /// <summary>
  /// Fills the panel with a collection of runtime events, rendering a control for each of them.
  /// </summary>
  public void ShowEvents( IEnumerable<RuntimeEvent> events )
  {
    _errorListControl.Children.Clear();
    // The old children are removed before this check, so passing null or an empty sequence leaves
    // the panel blank rather than showing stale events.
    if ( events.IsEnumerableNullOrEmpty() )
      return;

    foreach ( RuntimeEvent rte in events )
    {
      // Margin settings: left, top, right, bottom.
      var extraSpace = rte == events.First() ? 5 : 0;
      // The display mode, project and context text are read once per control here, so setting them
      // after ShowEvents does not change controls already built.
      var erc = CreateControlFor( rte, _activeType, GetProject(), GetContextText() );
      erc.Margin = new Thickness( 5, extraSpace, 5, 5 );
      // Each control's requests are routed through the virtual On methods, so a subclass can
      // intercept them before the public events fire.
      erc.AddActionHandler( ( _, e ) => OnActionRequested( e ) );
      erc.AddModuleHandler( ( _, e ) => OnModuleRequested( e ) );
      erc.AddMessageHandler( ( _, e ) => OnValuePairRequested( e ) );
      erc.AddInputHandler( ( _, e ) => OnInputStateRequested( e ) );
      _errorListControl.Children.Add( erc );
    }
  }

  /// <summary>
  /// Clears the panel of any prior content.
  /// </summary>
  public void ClearEvents()
  {
    _errorListControl.Children.Clear();
  }

  /// <summary>
  /// Gets or sets the display mode for this panel.
  /// </summary>
  public ErrorDisplayTarget DisplayMode
  {
    get => _activeType;
    set
    {
      _activeType = value;
      // Only the errors-dialog mode draws a one-unit border; every other mode sets the thickness
      // to zero.
      _rectBase.BorderThickness = new Thickness( _activeType == ErrorDisplayTarget.ErrorsDialog ? 1 : 0 );
    }
  }

  /// <summary>
  /// Gets the text displayed in this panel, concatenated.
  /// </summary>
  public string GetAllText()
  {
    var sb = new StringBuilder();
    // Only children that are RuntimeEventPanelBase are read, so anything else in the list adds no
    // text.
    var ls = _errorListControl.Children.OfType<RuntimeEventPanelBase>().ToList();
    // With no children the loop never runs and an empty string is returned.
    for ( int i = 0; i <= ls.Count - 1; i++ )
    {
      sb.Append( ls[ i ].GetErrorEvent().ToString() );
      // A blank line goes between entries but not after the last one, so three events give text,
      // blank, text, blank, text, and one event gives its text alone.
      if ( i >= ls.Count - 1 )
        continue;
      sb.AppendLine();
      sb.AppendLine();
    }

    return sb.ToString();
  }

  /// <summary>
  /// Event triggered when an action is requested from an event control.
  /// </summary>
  public event ObjectEventHandler<ActionBase> ActionRequested;

  /// <summary>
  /// Event triggered when a module is requested from an event control.
  /// </summary>
  public event ObjectEventHandler<Module> ModuleRequested;

  /// <summary>
  /// Event triggered when a pair of values is requested from an event control.
  /// </summary>
  public event ObjectEventHandler<Tuple<string, string>> ValuePairRequested;

  /// <summary>
  /// Event triggered when an input state is requested from an event control.
  /// </summary>
  public event ObjectEventHandler<Tuple<string, InputState.InputState>> InputStateRequested;

  /// <summary>
  /// The default implementation triggers the ActionRequested event.
  /// </summary>
  protected virtual void OnActionRequested( ObjectEventArgs<ActionBase> e ) => ActionRequested?.Invoke( this, e );

  /// <summary>
  /// The default implementation triggers the ModuleRequested event.
  /// </summary>
  protected virtual void OnModuleRequested( ObjectEventArgs<Module> e ) => ModuleRequested?.Invoke( this, e );

  /// <summary>
  /// The default implementation triggers the ValuePairRequested event.
  /// </summary>
  protected virtual void OnValuePairRequested( ObjectEventArgs<Tuple<string, string>> e ) => ValuePairRequested?.Invoke( this, e );

  /// <summary>
  /// The default implementation triggers the InputStateRequested event.
  /// </summary>
  protected virtual void OnInputStateRequested( ObjectEventArgs<Tuple<string, InputState.InputState>> e ) => InputStateRequested?.Invoke( this, e );

  /// <summary>
  /// A method that creates an event control based on a provided RuntimeEvent.
  /// </summary>
  protected abstract RuntimeEventPanelBase CreateControlFor( RuntimeEvent errorRte, ErrorDisplayTarget displayMode, Project project, string contextText );

  private Project _project;
  /// <summary>
  /// Starts empty rather than null, so controls get an empty context text until SetContextText is
  /// called.
  /// </summary>
  private string _namespace = string.Empty;
  private readonly Border _rectBase;
  private ErrorDisplayTarget _activeType;
  private readonly StackPanel _errorListControl;
}
