using System;
using System.Linq;
using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Parameters;
using Morph.Wpf.Common.Utils;

namespace Morph.Parameters;

/// <summary>
/// The options tab of a file uploads parameter: how many files may be uploaded, how large each may be, which file
/// types are allowed, and the separator that joins the uploaded paths into the parameter's value.
/// </summary>
internal partial class FileUploadsParameterOptionsControl
{
    public FileUploadsParameterOptionsControl()
    {
        this.InitializeComponent();

        this.ctlSeparator.SetSeparatorTypes(new[] { TextSeparatorType.Comma, TextSeparatorType.Pipe, TextSeparatorType.Space, TextSeparatorType.Tab, TextSeparatorType.Custom });
    }

    public FileUploadsParameter CastedParameter => this.GetParameter() as FileUploadsParameter;

    public override void ShowProperties()
    {
        this.txtMinFileCount.SetValue(CastedParameter.MinFileCount);
        this.txtMaxFileCount.SetValue(CastedParameter.MaxFileCount);
        this.txtMaxFileSizeKB.SetValue(CastedParameter.MaxFileSizeKB);
        this.chkRestrictFileTypes.IsChecked = CastedParameter.RestrictFileTypes;
        this.txtAllowedExtensions.Text = CastedParameter.AllowedExtensionsToString();
        this.ctlSeparator.TextSeparator = CastedParameter.Separator.Clone();

        SetAvailabilityOfControls();
    }

    public override bool Validate(Action beforeMessageCallback = null)
    {
        return this.txtMinFileCount.Validate("Minimum number of files", beforeMessageCallback)
            && this.txtMaxFileCount.Validate("Maximum number of files", beforeMessageCallback)
            && this.txtMaxFileSizeKB.Validate("Maximum file size (KB)", beforeMessageCallback)
            && this.ctlSeparator.Validate(beforeMessageCallback);
    }

    public override bool HasChanges(ParameterBase savedParameter)
    {
        var fup = savedParameter as FileUploadsParameter;
        return fup != null && (this.txtMinFileCount.IntValue != fup.MinFileCount
            || this.txtMaxFileCount.IntValue != fup.MaxFileCount
            || this.txtMaxFileSizeKB.IntValue != fup.MaxFileSizeKB
            || this.RestrictFileTypes != fup.RestrictFileTypes
            || !FileUploadsParameter.ParseAllowedExtensions(this.txtAllowedExtensions.Text).SequenceEqual(fup.AllowedExtensions)
            || !this.ctlSeparator.TextSeparator.Equals(fup.Separator));
    }

    public override void Apply()
    {
        CastedParameter.MinFileCount = this.txtMinFileCount.IntValue ?? 0;
        CastedParameter.MaxFileCount = this.txtMaxFileCount.IntValue ?? 0;
        CastedParameter.MaxFileSizeKB = this.txtMaxFileSizeKB.IntValue ?? 0;
        CastedParameter.RestrictFileTypes = this.RestrictFileTypes;
        CastedParameter.AllowedExtensionsFromString(this.txtAllowedExtensions.Text);
        CastedParameter.Separator = this.ctlSeparator.TextSeparator;
    }

    private bool RestrictFileTypes => this.chkRestrictFileTypes.IsChecked == true;

    private void SetAvailabilityOfControls()
    {
        // The extensions apply only while file types are restricted.
        WpfUtil.EnableControls(this.RestrictFileTypes, this.tbAllowedExtensions, this.txtAllowedExtensions);
    }

    private void chkRestrictFileTypes_Changed(object sender, RoutedEventArgs e)
    {
        SetAvailabilityOfControls();
    }
}
