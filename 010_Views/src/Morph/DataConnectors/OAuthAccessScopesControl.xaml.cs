/*
 * A WPF control that shows a titled list of OAuth access scopes with an optional description
 * block. When the Scopes collection is replaced or its contents change, the control looks for its
 * nearest DataConnectorEditor ancestor and queues that editor's OnStateChanged on the dispatcher.
 * CurrentDescription is a plain property that raises PropertyChanged for itself and for
 * CurrentDescriptionBlockVisibility.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;

namespace Morph.DataConnectors;

/// <summary>
/// Interaction logic for OAuthAccessScopesControl.xaml
/// </summary>
public partial class OAuthAccessScopesControl : INotifyPropertyChanged
{
    /// <summary>
    /// AffectsMeasure makes assigning a new collection trigger a layout pass. OnScopesChanged moves
    /// the change subscription to the new collection.
    /// </summary>
    public static readonly DependencyProperty ScopesProperty =
        DependencyProperty.Register(
            nameof(Scopes),
            typeof(ObservableCollection<AccessScopeVm>),
            typeof(OAuthAccessScopesControl),
            new FrameworkPropertyMetadata(new ObservableCollection<AccessScopeVm>(),
                FrameworkPropertyMetadataOptions.AffectsMeasure,
                OnScopesChanged));

    public static readonly DependencyProperty TitleProperty =
        DependencyProperty.Register(nameof(Title),
            typeof(string),
            typeof(OAuthAccessScopesControl),
            new PropertyMetadata(null));

    public static readonly DependencyProperty AreScopesEditableProperty =
        DependencyProperty.Register(nameof(AreScopesEditable),
            typeof(bool),
            typeof(OAuthAccessScopesControl),
            new PropertyMetadata(false));

    private static void OnScopesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not OAuthAccessScopesControl control)
        {
            return;
        }

        if (e.OldValue is INotifyCollectionChanged oldCollection)
        {
            // CollectionChangedEventManager holds weak references, so a collection that outlives
            // the control does not keep the control alive.
            CollectionChangedEventManager.RemoveHandler(oldCollection, control.OnScopesCollectionChanged);
        }

        if (e.NewValue is INotifyCollectionChanged newCollection)
        {
            CollectionChangedEventManager.AddHandler(newCollection, control.OnScopesCollectionChanged);
        }

        // Swapping in a different collection raises a synthetic Reset, so the editor is told of
        // the change even though no item event fired.
        if (!Equals(e.OldValue, e.NewValue))
        {
            control.OnScopesCollectionChanged(control, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }

    private void OnScopesCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // Walks the logical Parent chain, not the visual tree; if no DataConnectorEditor is found,
        // the change is ignored.
        FrameworkElement? parentFrameworkElement = Parent as FrameworkElement;

        while (parentFrameworkElement != null && parentFrameworkElement is not DataConnectorEditor)
        {
            parentFrameworkElement = parentFrameworkElement.Parent as FrameworkElement;
        }

        if (parentFrameworkElement is not DataConnectorEditor editor)
        {
            return;
        }

        // BeginInvoke at Loaded priority returns at once and runs OnStateChanged later, after
        // higher-priority work such as data binding and layout.
        Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(editor.OnStateChanged));
    }

    private string? _currentDescription;

    public OAuthAccessScopesControl()
    {
        InitializeComponent();
    }

    public ObservableCollection<AccessScopeVm> Scopes
    {
        get => (ObservableCollection<AccessScopeVm>)GetValue(ScopesProperty);
        set => SetValue(ScopesProperty, value);
    }

    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public bool AreScopesEditable
    {
        get => (bool)GetValue(AreScopesEditableProperty);
        set => SetValue(AreScopesEditableProperty, value);
    }

    public string? CurrentDescription
    {
        get => _currentDescription;
        set
        {
            // An unchanged value returns early, so no PropertyChanged is raised for it.
            if (Equals(_currentDescription, value))
                return;

            _currentDescription = value;
            OnPropertyChanged();
            // Because the visibility is computed from the description, it is notified here; for
            // example, setting "  " then null keeps it Collapsed both times.
            OnPropertyChanged(nameof(CurrentDescriptionBlockVisibility));
        }
    }

    public Visibility CurrentDescriptionBlockVisibility
    {
        get => string.IsNullOrWhiteSpace(_currentDescription) ? Visibility.Collapsed : Visibility.Visible;
    }

    /// <summary>
    /// Declared with new, so it hides any inherited event of the same name; this is the event
    /// OnPropertyChanged raises for bindings.
    /// </summary>
    public new event PropertyChangedEventHandler? PropertyChanged;
    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
