/*
 * Shows a project's transformations, or one deleted transformation, through a
 * TransformationViewModel and highlights a chosen transformation in its expander. A highlight that
 * is requested before the control is loaded is queued and replayed from the Loaded handler, so
 * callers need not wait for loading.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;

namespace Views
{
  /// <summary>
  /// Interaction logic for ProgressDetailsView.xaml
  /// </summary>
  internal sealed partial class ProgressDetailsView : UserControl
  {
    /// <summary>
    /// Holds highlights requested before loading, keyed by transformation; a repeated request
    /// overwrites the earlier expand state, so the last one wins.
    /// </summary>
    readonly Dictionary<TransformationBase, ItemStateValue> _transformationsToExpand = new Dictionary<TransformationBase, ItemStateValue>();

    public ProgressDetailsView()
    {
      InitializeComponent();
      DataContext = this;
    }

    public TransformationViewModel ViewModel { get; private set; }

    public void BindProject(Project project)
    {
      ViewModel = new TransformationViewModel(project);
    }

    public void BindDelete(TransformationBase deletedTransformation)
    {
      ViewModel = new TransformationViewModel(deletedTransformation);
    }

    public void HighlightTransformation(TransformationBase transformation, ItemStateValue expandState)
    {
      if (IsLoaded)
      {
        // Finds the tree item whose model object is the transformation's parent, compared by
        // reference; SingleOrDefault throws if more than one item matches.
        var treeItem = ViewModel.Items.SingleOrDefault(item => ReferenceEquals(item.ModelObject, transformation.Parent));
        var transformationExpander = WpfUtil.FindItemControl<TransformationExpander>(_transformationsExpander,
          treeItem, "_transformationExpander", false);
        // If no expander is found for that item, the highlight is dropped without error.
        if (transformationExpander != null)
        {
          transformationExpander.HighlightTransformation(transformation, expandState);
        }
      }
      else
      {
        if (_transformationsToExpand.ContainsKey(transformation))
        {
          _transformationsToExpand[transformation] = expandState;
          return;
        }
        _transformationsToExpand.Add(transformation, expandState);
      }
    }

    private void ProgressDetailsView_Loaded(object sender, RoutedEventArgs e)
    {
      // IsLoaded is already true here, so each replayed call takes the direct branch and never
      // changes the dictionary being enumerated.
      foreach (var pendingTransformation in _transformationsToExpand)
      {
        HighlightTransformation(pendingTransformation.Key, pendingTransformation.Value);
      }
      _transformationsToExpand.Clear();
    }
  }
}
