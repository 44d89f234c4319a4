using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Markup;

using Morph.CSContracts.Facets;
using Morph.CSContracts.Filters;
using Morph.FSContracts;
using Morph.Wpf.Common.Utils;
using Morph.CSContracts.Localization;

namespace Views;

internal sealed class TextLengthFacetControl 
  : FacetControlBase, IComponentConnector
{
  internal FacetHostControl facetHost;
  internal StatusLabelControl statusLabel;
  private bool _contentLoaded;

  public TextLengthFacetControl()
  {
    InitializeComponent();
  }

  public TextLengthFacetView GetTextLengthView()
  {
    return (TextLengthFacetView) FacetView;
  }
  
  public override async Task LoadFacetAsync( string name, int columnIndex, MetaColumn metaColumn, FacetViewBase facetView, FacetPresentationInfo presentationInfo, DatasetFacetService facetService )
  {
    await base.LoadFacetAsync( name, columnIndex, metaColumn, facetView, presentationInfo, facetService );
    if (facetView==null)
    {
      EnableControls();
      TextLengthFacetView createdView = await FacetService.CreateTextLengthFacetViewAsync( columnIndex );
      FacetView = createdView;
    }

    EnableControls();
    facetHost.FacetingStateChanged( GetTextLengthView(), metaColumn );
    SetPresentationInfo(presentationInfo);      
    ReDoTheFilter();
  }
  
  public override void OnActivated()
  {
    facetHost.FacetingStateChanged();
    ReDoTheFilter();
  }  

  public override void OnDeactivated()
  {
    base.OnDeactivated();
    facetHost.FacetingStateStarted();
  }

  public override void OnDispatchedRefresh()
  {
    Dispatcher.BeginInvoke(new System.Action(RefreshFacet));
  }

  public override bool IsFacetValid()
  {
    return facetHost.IsActive;
  }

  public override bool IsFilterable()
  {
    return facetHost.IsFilterable;
  }

  public override bool IsEnabledState()
  {
    return facetHost.IsUpdating;
  }

  public override string GetDisplayName()
  {
    string displayName = facetHost.Localize("NPreds");
    if (!string.IsNullOrEmpty(displayName))
    {
      return displayName;
    }
    return "preds";
  }

  private void ReDoTheFilter()
  {
    if (FacetView!=null && !FacetView.IsInvalid && !FacetView.IsUpdating)
    {
      if (IsFilterable())
      {
        statusLabel.SetStatus( IsFilterable(), IsEnabledState(), facetHost.Localize("redoNeeded"), null );
        return;
      }  

      int predicateCount = ((ListBasedFacetView)GetTextLengthView()).Length - 1;
      if (predicateCount<0) { predicateCount = 0; }

      string statusText = string.Format( Localizer.Localize(LocalizedText.GetString(-1439091032)), predicateCount.ToString() );
      statusLabel.SetStatus( IsFilterable(), IsEnabledState(), statusText, null );
    }
  }

  private void EnableControls()
  {
    WpfUtil.EnableControls( FacetView!=null, facetHost );
  }  

  private void FacetHost_StateChanged( object sender, EventArgs e )
  {
    ReDoTheFilter();
  }

  private void FacetHost_FilterChanged( object sender, EventArgs e )
  {
    OnFilterChanged( e );
  }

  private void FacetHost_SelectionChanged( object sender, EventArgs e )
  {
    OnSelectionChanged( e );
    OnFacetModified( e );
  }

  private void FacetHost_CloseRequested( object sender, EventArgs e )
  {
    OnCloseRequested( e );
  }

  private void FacetHost_CollapseRequested( object sender, EventArgs e )
  {
    OnCollapseRequested( e );
  }

  private void FacetHost_RefreshRequested( object sender, EventArgs e )
  {
    OnRefreshRequested( EventArgs.Empty );
  }

  public override FacetPresentationInfo GetPresentationInfo()
  {
    return facetHost.GetPresentationInfo();
  }

  public override void SetPresentationInfo( FacetPresentationInfo presentationInfo )
  {
    facetHost.SetPresentationInfo( presentationInfo );
  }

  public override MetaColumn GetMetaColumn()
  {
    return base.GetMetaColumn();
  }

  public override void SetMetaColumn( MetaColumn metaColumn )
  {
    base.SetMetaColumn( metaColumn );
    facetHost.SetMetaColumn( metaColumn );
  }

  public override bool HasPendingChanges()
  {
    return facetHost.HasPendingChanges();
  }

  public override void ResetFacet()
  {
    facetHost.ResetFacet();
  }

  [System.Diagnostics.DebuggerNonUserCode]
  [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "10.0.12.0")]
  public void InitializeComponent()
  {
    if (_contentLoaded)
    {
        return;
    }
    _contentLoaded = true;
    System.Uri resourceLocater = new System.Uri(LocalizedText.GetString(-1439091067), System.UriKind.Relative);
    System.Windows.Application.LoadComponent(this, resourceLocater);
  }

  [System.Diagnostics.DebuggerNonUserCode]
  [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "10.0.12.0")]
  internal System.Delegate CreateBindingDelegate(System.Type delegateType, string handler)
  {
    return System.Delegate.CreateDelegate(delegateType, this, handler);
  }

  [System.Diagnostics.DebuggerNonUserCode]
  [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
  [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "10.0.12.0")]
  void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
  {
    switch (connectionId)
    {
    case 1:
      facetHost = (FacetHostControl)target;
      break;
    case 2:
      statusLabel = (StatusLabelControl)target;
      break;
    default:
      this._contentLoaded = true;
      break;
    }
  }

  private void RefreshFacet()
  {
    facetHost.RefreshFacetingState();
    ReDoTheFilter();
  }
}
