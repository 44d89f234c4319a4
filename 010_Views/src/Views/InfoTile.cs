using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Morph.Wpf.Common.Utils;

namespace Views;

/// <summary>
/// Interaction logic for InfoTile.xaml.
/// </summary>
internal sealed class InfoTile : DragInitiatingButton, System.Windows.Markup.IComponentConnector
{
    private bool contentLoaded;
    internal Grid root;
    internal Image iconImage;
    internal TextBlock titleText;
    internal TextBlock descriptionText;

    /// <summary>
    /// Initializes a new instance of the <see cref="InfoTile"/> class.
    /// </summary>
    public InfoTile()
    {
        InitializeComponent();
    }

    private void OnIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        iconImage.Opacity = IsEnabled ? 1.0 : 0.3;
        titleText.Foreground = IsEnabled ? EllipsisTextBlock.GetEnabledForeground() : EllipsisTextBlock.GetDisabledForeground();
        SetDescriptionBrush(titleText.Foreground);
    }

    /// <summary>
    /// Gets or sets the image.
    /// </summary>
    public ImageSource Image
    {
        get => iconImage.Source;
        set => iconImage.Source = value;
    }

    /// <summary>
    /// Gets or sets the caption.
    /// </summary>
    public string Title
    {
        get => titleText.Text;
        set => titleText.Text = value;
    }

    /// <summary>
    /// Gets or sets the description.
    /// </summary>
    public string Description
    {
        get => descriptionText.Text;
        set => descriptionText.Text = value;
    }

    /// <summary>
    /// Gets the description foreground.
    /// </summary>
    /// <returns>A <see cref="Brush"/> object.</returns>
    public Brush GetDescriptionBrush() => descriptionText.Foreground;

    /// <summary>
    /// Sets the description foreground.
    /// </summary>
    public void SetDescriptionBrush(Brush brush) => descriptionText.Foreground = brush;

    /// <summary>
    /// Determines whether the description is visible.
    /// </summary>
    /// <returns><see langword="true"/> if the description is visible, otherwise <see langword="false"/>.</returns>
    public bool IsDescriptionVisible() => descriptionText.Visibility == Visibility.Visible;

    /// <summary>
    /// Sets the visibility of the description.
    /// </summary>
    public void ShowDescription(bool visible) => WpfUtil.SetVisibility(visible, descriptionText);

    /// <summary>
    /// Sets the visibility of the description.
    /// </summary>
    public void ApplyDescriptionVisibility(bool visible) => WpfUtil.SetVisibility(visible, descriptionText);

    /// <summary>
    /// Clears any cursor override, so that the normal cursor returns after a drag of the tile ends.
    /// </summary>
    public void ResetDragCursor() => Mouse.OverrideCursor = null;

    /// <summary>
    /// InitializeComponent
    /// </summary>
    [System.Diagnostics.DebuggerNonUserCode()]
    [System.Runtime.CompilerServices.CompilerGenerated()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
    public void InitializeComponent()
    {
        if (contentLoaded)
            return;

        contentLoaded = true;
        var resourceLocater = new System.Uri(ResourceStrings.ResolveString(548577144), System.UriKind.Relative);

        System.Windows.Application.LoadComponent(this, resourceLocater);
    }

    [System.Diagnostics.DebuggerNonUserCode()]
    [System.Runtime.CompilerServices.CompilerGenerated()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
    internal System.Delegate CreateEventHandler(System.Type delegateType, string handler)
    {
        return System.Delegate.CreateDelegate(delegateType, this, handler);
    }

    /// <summary>
    /// Connect
    /// </summary>
    [System.Diagnostics.DebuggerNonUserCode()]
    [System.Runtime.CompilerServices.CompilerGenerated()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
    void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
    {
        switch (connectionId)
        {
            case 1:
                this.root = ((System.Windows.Controls.Grid)(target));
                return;

            case 2:
                this.iconImage = ((System.Windows.Controls.Image)(target));
                return;

            case 3:
                this.titleText = ((System.Windows.Controls.TextBlock)(target));
                return;

            case 4:
                this.descriptionText = ((System.Windows.Controls.TextBlock)(target));
                return;
        }
        this.contentLoaded = true;
    }
}
