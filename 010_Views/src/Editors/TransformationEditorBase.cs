using System;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;

namespace Editors
{
  /// <summary>
  /// The base type for each editor that shows the properties of a transformation.
  /// </summary>
  public abstract class TransformationEditorBase : UserControl, IDisposable
  {
    public TransformationEditorBase()
    {
    }


    internal TransformationDialog GetEditorContext()
    {
      return this._editorContext;
    }


    internal void SetEditorContext( TransformationDialog editorContext )
    {
      this._editorContext = editorContext;
    }


    /// <summary>
    /// The transformation being displayed in this control.
    /// </summary>
    public TransformationBase GetTransformation()
    {
      return this._transformationBase;
    }


    public void SetTransformation( TransformationBase transformationBase )
    {
      this._transformationBase = transformationBase;
    }


    /// <summary>
    /// Shows the properties of the transformation; while doing so, property changes are not handled.
    /// </summary>
    public void ShowProperties()
    {
      // isLoading makes HandlePropertyChange ignore changes raised while the values are being
      // filled in.
      this.isLoading = true;

      // Handlers are removed around ShowPropertiesOverride and attached again afterwards, so
      // user edits after this call raise changes. If the override throws, isLoading stays true.
      this.UnsubscribePropertyChangedHandlers();
      this.ShowPropertiesOverride();
      this.SubscribePropertyChangedHandlers();

      this.isLoading = false;
    }


    #region Property change notifications

    /// <summary>
    /// Ignored while loading; otherwise passed to the derived editor.
    /// </summary>
    public void HandlePropertyChange( DifferenceSink propertyChanges )
    {
      if ( this.isLoading == true )
      {
        return;
      }

      this.GetPropertyChangesOverride( propertyChanges );
    }

    #endregion


    #region Virtual methods to be implemented by the inheritors

    public virtual void ShowPropertiesOverride()
    {
    }


    public virtual void Apply()
    {
    }


    public virtual bool Validate()
    {
      return true;
    }


    public virtual bool ValidateRelativePath()
    {
      return true;
    }


    public virtual void GetPropertyChangesOverride( DifferenceSink propertyChanges )
    {
    }


    public virtual void Revert()
    {
    }


    public virtual void SetInitialFocus()
    {
    }


    public virtual void PerformInitialActions()
    {
    }


    /// <summary>
    /// Derived classes that override this should call the base so that handlers are removed.
    /// </summary>
    public virtual void Dispose()
    {
      this.UnsubscribePropertyChangedHandlers();
    }


    public virtual bool UsesDataConnectors
    {
      get
      {
        return false;
      }
    }


    public virtual bool HasExtender
    {
      get
      {
        return false;
      }
    }


    public virtual void ShowExtender( bool show )
    {
    }


    public virtual string ShowExtenderText
    {
      get
      {
        return "Toon datapoolregister >>";
      }
    }


    public virtual string HideExtenderText
    {
      get
      {
        return "Verberg datapoolregister <<";
      }
    }


    public virtual int ExtenderButtonWidth
    {
      get
      {
        return 100;
      }
    }

    #endregion


    #region Helper methods

    /// <summary>
    /// Inheritors can override this method if they need to add event subscriptions that are not just of the basic edit control types (such as TextBox, ComboBox, CheckBox).
    /// </summary>
    protected virtual void SubscribePropertyChangedHandlers()
    {
      if ( this.Content is Grid )
      {
        Grid mainGridPanel = (Grid)this.Content;
        this.SubscribeChildren( mainGridPanel.Children );
      }
      else if ( this.Content is StackPanel )
      {
        StackPanel mainGridPanel = (StackPanel)this.Content;
        this.SubscribeChildren( mainGridPanel.Children );
      }
    }


    /// <summary>
    /// Inheritors can override this method if they need to remove event subscriptions that are not just of the basic edit control types (such as TextBox, ComboBox, CheckBox).
    /// </summary>
    protected virtual void UnsubscribePropertyChangedHandlers()
    {
      if ( this.Content is Grid )
      {
        Grid mainStackPanel = (Grid)this.Content;
        this.UnsubscribeChildren( mainStackPanel.Children );
      }
      else if ( this.Content is StackPanel )
      {
        StackPanel mainStackPanel = (StackPanel)this.Content;
        this.UnsubscribeChildren( mainStackPanel.Children );
      }
    }


    /// <summary>
    /// utility method.
    /// </summary>
    /// <param name="children">The elements whose change events must be subscribed</param>
    protected void SubscribeChildren( System.Collections.IEnumerable children )
    {
      ConversionHelper.SubscribeChangeHandlers( children, this.OnChanged, new string[ 0 ] );
    }


    /// <summary>
    /// utility method
    /// </summary>
    /// <param name="children">The elements whose change events must be unsubscribed</param>
    protected void UnsubscribeChildren( System.Collections.IEnumerable children )
    {
      ConversionHelper.UnsubscribeChangeHandlers( children, this.OnChanged, new string[ 0 ] );
    }


    public string GetTransformationDisplayName()
    {
      // Throws if no transformation has been set.
      return ContractsUtil.GetDisplayName( GetTransformation().GetType() );
    }


    public Project GetProject()
    {
      // Requires SetEditorContext to have been called first; otherwise it throws.
      return this.GetEditorContext().GetProject();
    }


    protected System.Collections.Generic.IEnumerable<string> GetInputOptions( string name )
    {
      return ConversionHelper.GetFieldNames( GetTransformation().FirstInput, name );
    }


    /// <param name="combo"></param>
    /// <param name="propertyValue"></param>
    /// <param name="propertyName"></param>
    protected void SelectItem( ItemsControl combo, object propertyValue, string propertyName )
    {
      ControlHelpers.SetComboSelectedItem( combo, propertyValue, propertyName );
    }


    protected void SelectIndex( ItemsControl combo, int propertyValue, string propertyName )
    {
      ControlHelpers.SetComboSelectedIndex( combo, propertyValue, propertyName );
    }

    #endregion


    #region Events

    /// <summary>
    /// The event is private, so outside code attaches through AddChangedHandler and
    /// RemoveChangedHandler.
    /// </summary>
    private event EventHandler Changed;


    public void AddChangedHandler( EventHandler handler )
    {
      this.Changed += handler;
    }


    public void RemoveChangedHandler( EventHandler handler )
    {
      this.Changed -= handler;
    }

    #endregion


    #region Event invokers

    protected virtual void OnChanged( EventArgs e )
    {
      if ( this.Changed != null )
      {
        this.Changed( this, e );
      }
    }

    #endregion


    #region Fields

    private TransformationDialog _editorContext;

    /// <summary>
    /// The transformation being displayed in this control.
    /// </summary>
    private TransformationBase _transformationBase;

    protected bool isLoading;
    #endregion
  }
}
