/*
 * Provides a WPF editor for an Amazon S3-compatible command, where the user picks a data connector
 * and a bucket. Initialize stores the command, project and container. ShowProperties then copies
 * clones of the command's values into the child controls while _isShowingProperties mutes the
 * change handlers. GetPropertyChanges reports where the controls differ from the command, and
 * Apply writes clones of the control values back to it. The bucket picker fills its list through
 * GetBuckets. ShowFileBrowserDialog resolves a bucket and opens an S3 browser on it.
 */
using Morph.Actions;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.DataConnectors;
using Morph.CSContracts.DataConnectors;
using Morph.DataServices;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.FileBrowser;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Morph.DataDrivers.AmazonServices;
using Morph.CSContracts.FileBrowser;
using Morph.DataDrivers.AmazonServices.Models;

namespace Morph.Commands;

/// <summary>
/// Interaction logic for AmazonS3CommandControl.xaml
/// </summary>
internal partial class AmazonS3CommandControl : UserControl, IDisposable
{
    #region Fields

    /// <summary>
    /// True only while ShowProperties fills the child controls, so the change handlers neither
    /// resolve the connector again nor raise PropertyChanged for values loaded from the command.
    /// </summary>
    private bool _isShowingProperties = false;
    #endregion

    #region Constructors
    public AmazonS3CommandControl()
    {
        InitializeComponent();

        // The picker calls GetBuckets whenever it needs bucket names, so the list always reflects
        // the connector selected at that moment.
        this.ctlPartitionPicker.PartitionProvider = GetBuckets;
    }

    #endregion

    #region Properties
    /// <summary>
    /// Null until Initialize runs; ShowProperties dereferences it.
    /// </summary>
    public AmazonS3CommandBase? Command { get; private set; }

    public Project? Project { get; private set; }

    public ActionContainer? Container { get; private set; }

    public AmazonS3CompatibleDataConnector? DataConnector {get;private set;}

    /// <summary>
    /// Reads the definition currently chosen in the connector control, not the command's own;
    /// GetPropertyChanges and Apply compare or copy this one.
    /// </summary>
    private DataConnectorDefinition DataConnectorDefinition
    {
        get { return this.ctlDataConnector.DataConnectorDefinition; }
    }

    public MetaDataset? FirstInput => this.Command?.Action?.FirstInput;

    public bool CanConnect
    {
        // True once a non-empty connector definition is selected in the control.
        get { return !this.DataConnectorDefinition.IsEmpty; }
    }

    /// <summary>
    /// Raised only for user edits of the connector or bucket, never while ShowProperties loads
    /// values.
    /// </summary>
    public event EventHandler? PropertyChanged;
    protected virtual void OnPropertyChanged(EventArgs e)
    {
        this.PropertyChanged?.Invoke(this, e);
    }
    #endregion

    #region Methods

    /// <summary>
    /// Must run before ShowProperties, which uses Command and passes Project to the connector
    /// control.
    /// </summary>
    public void Initialize(AmazonS3CommandBase command, Project proj, ActionContainer container)
    {
        this.Command = command;
        this.Project = proj;
        this.Container = container;
    }

    public void ShowProperties()
    {
        _isShowingProperties = true;

        // set defaults if not already done
        ConnectorSelection.AutoSelectConnector<AmazonS3CompatibleDataConnector>(this.Command!.DataConnectorDefinition, false);

        // The control receives a clone, so UI edits leave the command's definition unchanged until
        // Apply, and GetPropertyChanges can still see the difference.
        this.ctlDataConnector.Initialize(
            AmazonS3CompatibleDataConnector.ClassName,
            this.Project,
            this.Command.DataConnectorDefinition.Clone());

        // The OrNull variant hands the picker no connector instead of throwing; the
        // GetDataConnector call below is the one that reports errors in lblMessage.
        this.ctlPartitionPicker.DataConnector = this.ctlDataConnector.GetDataConnectorOrNull<AmazonS3CompatibleDataConnector>();
        this.ctlPartitionPicker.UseDefaultPartition = this.Command!.UseDefaultBucket;
        this.ctlPartitionPicker.FirstInput = this.Command.FirstInput;
        // Cloned for the same reason as the connector definition: picker edits must not reach the
        // command before Apply.
        this.ctlPartitionPicker.CustomPartitionName = this.Command!.Bucket.Clone();


        this.DataConnector = this.GetDataConnector();

        this.SetAvailabilityOfControls();

        _isShowingProperties = false;
    }

    /// <summary>
    /// Adds one entry per differing property, with the command's value as old and the control's as
    /// new. Example: if only the bucket text changed, exactly one Bucket entry is added. Nothing is
    /// added when Command is null.
    /// </summary>
    public void GetPropertyChanges(NamedItemCollection propertyChanges)
    {
    if(this.Command is null) return;

    if (this.DataConnectorDefinition.Equals(this.Command.DataConnectorDefinition) == false) 
    { 
        propertyChanges.AddItem(this.Command, nameof(AmazonS3CommandBase.DataConnectorDefinition), this.Command.DataConnectorDefinition, this.DataConnectorDefinition);
    }

    if (this.ctlPartitionPicker.CustomPartitionName.Equals(this.Command.Bucket) == false) { propertyChanges.AddItem(this.Command, nameof(AmazonS3CommandBase.Bucket), this.Command.Bucket, this.ctlPartitionPicker.CustomPartitionName); }
    if (this.ctlPartitionPicker.UseDefaultPartition.Equals(this.Command.UseDefaultBucket) == false) { propertyChanges.AddItem(this.Command, nameof(AmazonS3CommandBase.UseDefaultBucket), this.Command.UseDefaultBucket, this.ctlPartitionPicker.UseDefaultPartition); }
    }

    /// <summary>
    /// Applies the current property values to the command.
    /// </summary>
    public void Apply()
    {
        // Clones are stored so the command does not share instances with controls that stay
        // editable.
        this.Command.DataConnectorDefinition = this.DataConnectorDefinition.Clone();

        this.Command.UseDefaultBucket = this.ctlPartitionPicker.UseDefaultPartition;
        this.Command.Bucket = this.ctlPartitionPicker.CustomPartitionName.Clone();
    }  

  
    #region Events

    /// <summary>
    /// Returns the resolved connector and clears the message, or shows the exception in lblMessage
    /// and returns null. Either way the finally block recomputes visibility, so the message label
    /// appears or hides to match.
    /// </summary>
    private AmazonS3CompatibleDataConnector? GetDataConnector()
    {
        try
        {
            var res= this.ctlDataConnector.GetDataConnector<AmazonS3CompatibleDataConnector>();
            this.lblMessage.Text = string.Empty;
            return res;
        }
        catch (Exception excep)
        {
            this.lblMessage.ShowError(excep, null, string.Empty);
            return null;
        }
        finally
        {
            this.SetAvailabilityOfControls();
        }
    }

    /// <summary>
    /// On a user change of connector, it resolves the connector again and gives it to the bucket
    /// picker so bucket lookups use the new one. It then notifies listeners.
    /// </summary>
    private void ctlDataConnector_SelectionChanged(object sender, EventArgs e)
    {
        if (!_isShowingProperties)
        {
            this.DataConnector = this.GetDataConnector();
            this.ctlPartitionPicker.DataConnector = this.DataConnector;

            this.SetAvailabilityOfControls();

            this.OnPropertyChanged(EventArgs.Empty);
        }
    }

    private void ctlDataConnector_LayoutChanged(object sender, EventArgs e)
    {
        // Container must already be set by Initialize when layout events arrive.
        this.Container!.Resize();
    }

    private void ctlPartitionPicker_ControlValueChanged(object sender, EventArgs e)
    {
        if (!_isShowingProperties)
        {
            this.OnPropertyChanged(EventArgs.Empty);
        }
    }
    #endregion

    /// <summary>
    /// Sets Visibility and Availability of the used controls.
    /// </summary>
    private void SetAvailabilityOfControls()
    {
        // The message label shows only while it holds text, for example after GetDataConnector
        // caught an error.
        WpfUtil.SetVisibility(!string.IsNullOrEmpty(this.lblMessage.Text), this.lblMessage);

        if (this.DataConnector is not null && this.Command is not null)
        {
            // The requester-pays notice shows only when the connector has RequesterPays set and
            // the command does not support the requester-pays option.
            WpfUtil.SetVisibility(this.DataConnector.RequesterPays && !this.Command.SupportsRequesterPaysOption, this.lblRequesterPaysInfo);
        }
        else
        {
            WpfUtil.SetVisibility(false, this.lblRequesterPaysInfo);
        }

        // Resizes the host so it fits the changed visibility; does nothing before Initialize.
        this.Container?.Resize();
    }

    /// <summary>
    /// Returns an empty list when no connector resolves. Otherwise it returns the bucket names
    /// listed by a driver built for that connector, with the token passed through for cancellation.
    /// </summary>
    private async Task<List<string>> GetBuckets(CancellationToken token)
    {
        var dataConnector = this.ctlDataConnector.GetDataConnectorOrNull<AmazonS3CompatibleDataConnector>();
        if (dataConnector is null) return new();
        var driver = new AmazonCommandDriver(dataConnector, Global.FileSessionPool);

        return (await driver.ListBucketsAsync(token)).Select(b => b.BucketName).ToList();
    }

    /// <summary>
    /// Chooses the connector's default partition when the default option is on; otherwise it
    /// evaluates the custom bucket text against the module parameters and the first input. It
    /// returns the dialog's result, or null when no bucket resolves or an error is caught.
    /// </summary>
    public string? ShowFileBrowserDialog(string path, bool allowFiles)
    {
        var partition = this.ctlPartitionPicker.UseDefaultPartition ?
        this.DataConnector?.DefaultPartition : this.ctlPartitionPicker.CustomPartitionName.SafeGetTextValue(
                this.Command!.Action!.Module.Parameters,
                this.FirstInput,
                false);

        // With no bucket name there is nothing to browse, so no dialog opens.
        if (string.IsNullOrEmpty(partition))
        {
            return null;
        }

        try
        {
            // The wait cursor covers only construction of the browser; it is reset before the
            // modal dialog opens and again in the catch.
            Mouse.OverrideCursor = Cursors.Wait;
            var fileBrowser = new S3FileBrowser(
                this.DataConnector!,
                Global.FileSessionPool,
                partition,
                allowFiles,
                null);

            Mouse.OverrideCursor = null;

            return FileBrowserDialog.ShowDialog(
                fileBrowser,
                path,
                requireFile: allowFiles,
                allowEmptyRoot: false,
                defaultName: string.Empty,
                owner: Window.GetWindow(this));
        }
        catch (Exception excep)
        {
            Mouse.OverrideCursor = null;
            // The error is shown to the user and null is returned, which is the same result the
            // caller gets when no bucket is set.
            MessageDialogs.ShowError("Error trying to read Amazon S3: " + excep.Message, this);

            return null;
        }
    }

    #endregion

    #region Implementation of IDisposable
    public void Dispose()
    {
    }
    #endregion

}
