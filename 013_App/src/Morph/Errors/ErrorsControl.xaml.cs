/*
 * Lists errors as a vertical, scrollable stack of ErrorControl items inside a border. Refresh
 * throws away the old items and builds new ones from the current Mode, Project and TempPath, so
 * these must be set before it is called; later changes do not touch items already shown. Each
 * item's request events are re-raised from this control, so a parent subscribes once here instead
 * of to every item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Errors;
using Morph.CSContracts.InputState;
using Morph.CSContracts.Util;
using Morph.Util;
using Morph.CSContracts;

namespace Morph.Errors
{
  internal class ErrorsControl : UserControl
  {
    private StackPanel _stackPanel = new StackPanel();
    private Border _border;
    private ErrorControlMode _mode;

    public Project Project { get; set; }
    public string TempPath { get; set; } = string.Empty;

    public ErrorsControl()
    {
      ScrollViewer scrollViewer = ControlFactories.CreateScrollViewerEx(_stackPanel,
        verticalScrollBarVisibility: ScrollBarVisibility.Auto);

      _border = ControlFactories.CreateBorder(scrollViewer, "NormalBackgroundBrush", "LightBorderBrush");

      Content = _border;
    }

    /// <summary>
    /// Shows the errors the action reports, through the enumerable overload.
    /// </summary>
    public void Refresh(ActionBase action)
    {
      Error[] errors = action.GetErrors();

      Refresh(errors);
    }

    public void Refresh(IEnumerable<Error> errors)
    {
      _stackPanel.Children.Clear();

      // A null or empty set leaves the panel empty.
      if (CollectionUtil.IsEnumerableNullOrEmpty(errors))
      {
        return;
      }

      foreach (var error in errors)
      {
        // Only the first error gets a 5-pixel top margin, and the rest rely on the previous item's
        // 5-pixel bottom margin. The check uses ==, so a repeat of the first error also gets it.
        double topMargin = error == errors.First() ? 5 : 0;

        ErrorControl errorControl = new ErrorControl(error, _mode, Project, TempPath)
                                        {Margin = new Thickness(5, topMargin, 5, 5)};

        // The forwarders re-raise with this control as sender, passing the item's event arguments
        // on unchanged.
        errorControl.NavigateToActionRequest += (s, e) => OnNavigateToActionRequest(e);
        errorControl.NavigateToModuleRequest += (s, e) => OnNavigateToModuleRequest(e);
        errorControl.OpenProjectInNewInstanceRequest += (s, e) => OnOpenProjectInNewInstanceRequest(e);
        errorControl.OpenModuleRequest += (s, e) => OnOpenModuleRequest(e);
        errorControl.CopyRequest += (s, e) => OnCopyRequest(e);
        errorControl.ShowErrorsDialogRequest += (s, e) => OnShowErrorsDialogRequest(e);

        _stackPanel.Children.Add(errorControl);
      }
    }

    public ErrorControlMode Mode
    {
      get { return _mode; }

      set
      {
        _mode = value;

        // Only the launcher draws a 1-pixel border; other modes show none.
        _border.BorderThickness = new Thickness(_mode == ErrorControlMode.Launcher ? 1 : 0);
      }
    }

    public string AllToString()
    {
      StringBuilder str = new StringBuilder();

      var children = _stackPanel.Children.OfType<ErrorControl>().ToList();

      // Joins each item's Error text with a blank line between items and none after the last: two
      // errors give the first, two line breaks, then the second.
      for (int i = 0; i <= children.Count - 1; i++)
      {
        str.Append(children[i].Error);
        if (i < children.Count - 1)
        {
          str.AppendLine();
          str.AppendLine();
        }
      }

      return str.ToString();
    }
    
    public event ObjectEventHandler<ActionBase> NavigateToActionRequest;
    public event ObjectEventHandler<Module> NavigateToModuleRequest;
    public event ObjectEventHandler<Tuple<string, string>> OpenProjectInNewInstanceRequest;
    public event ObjectEventHandler<Tuple<string, InputState>> OpenModuleRequest;
    public event StringEventHandler CopyRequest;
    public event ObjectEventHandler<Tuple<Error, Project>> ShowErrorsDialogRequest;
    protected virtual void OnNavigateToActionRequest(ObjectEventArgs<ActionBase> e)
    {
      NavigateToActionRequest?.Invoke(this, e);
    }
    protected virtual void OnNavigateToModuleRequest(ObjectEventArgs<Module> e)
    {
      NavigateToModuleRequest?.Invoke(this, e);
    }

    protected virtual void OnOpenProjectInNewInstanceRequest(ObjectEventArgs<Tuple<string, string>> e)
    {
      OpenProjectInNewInstanceRequest?.Invoke(this, e);
    }

    protected virtual void OnOpenModuleRequest(ObjectEventArgs<Tuple<string, InputState>> e)
    {
      OpenModuleRequest?.Invoke(this, e);
    }

    protected virtual void OnCopyRequest(StringEventArgs e)
    {
      CopyRequest?.Invoke(this, e);
    }

    protected virtual void OnShowErrorsDialogRequest(ObjectEventArgs<Tuple<Error, Project>> e)
    {
      ShowErrorsDialogRequest?.Invoke(this, e);
    }

  }

}
