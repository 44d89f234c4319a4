using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Parameters;
using System.Windows.Controls.Primitives;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
namespace Views
{
    /// <summary>
    /// Interaction logic for PartitionSelector.xaml
    /// </summary>
    internal sealed partial class PartitionSelector : UserControl, INotifyPropertyChanged
    {
        public delegate Task<List<string>> PartitionListProvider(CancellationToken ct);

        /// <summary>
        /// The source is created up front, so the first fetch can call Cancel without a null check;
        /// cancelling a source nobody listens to has no effect.
        /// </summary>
        private CancellationTokenSource m_providePartitionsCancellationTokenSource = new CancellationTokenSource();

        public PartitionSelector()
        {
            InitializeComponent();
            // The editor starts as an expression. At construction FirstInput is still its default
            // (null), so columns come later through OnFirstInputChanged.
            partitionInput.SetValueWithColumns(new TypifiedText(TypifiedTextType.Expression), FirstInput);
            partitionInput.HideListOption();
            // The picker button is wired to RequestPartitionNameAsync, which loads candidates in
            // the background.
            partitionInput.ShowAsyncInputPicker(ResourceLoader.GetImage(ResourceStrings.ResolveString(548606018)), ResourceStrings.ResolveString(548637944), RequestPartitionNameAsync);
        }

        public static readonly DependencyProperty PartitionProviderProperty = DependencyProperty.Register
        (
            nameof(PartitionProvider),
            typeof(PartitionListProvider),
            typeof(PartitionSelector),
            new PropertyMetadata(new PartitionListProvider(DefaultPartitionProvider))
        );

        public static readonly DependencyProperty PartitionLabelProperty = DependencyProperty.Register
        (
            nameof(PartitionLabel),
            typeof(string),
            typeof(PartitionSelector),
            new PropertyMetadata(Localizer.Localize<PartitionSelector>("Partition"))
        );

        public static readonly DependencyProperty LabelColumnWidthProperty = DependencyProperty.Register
        (
            nameof(LabelColumnWidth),
            typeof(GridLength),
            typeof(PartitionSelector),
            new PropertyMetadata(new GridLength(75))
        );

        public static readonly DependencyProperty DataConnectorProperty = DependencyProperty.Register
        (
            nameof(DataConnector),
            typeof(DataConnectorBase),
            typeof(PartitionSelector),
            new PropertyMetadata(null, (d, e) => ((PartitionSelector)d).OnPropertyChanged(nameof(DefaultPartitionLabel)))
        );

        public static readonly DependencyProperty UseDefaultPartitionProperty = DependencyProperty.Register
        (
            nameof(UseDefaultPartition),
            typeof(bool),
            typeof(PartitionSelector),
            new PropertyMetadata(true)
        );

        public static readonly DependencyProperty FirstInputProperty = DependencyProperty.Register
        (
            nameof(FirstInput),
            typeof(MetaDataset),
            typeof(PartitionSelector),
            new PropertyMetadata(null, (d, e) => ((PartitionSelector)d).OnFirstInputChanged())
        );

        /// <summary>
        /// With this default, the list is always empty and the picker never opens until a real
        /// provider is set.
        /// </summary>
        private static Task<List<string>> DefaultPartitionProvider(CancellationToken ct) => 
            Task.FromResult(new List<string>());

        public PartitionListProvider PartitionProvider
        {
            get => (PartitionListProvider)GetValue(PartitionProviderProperty);
            set => SetValue(PartitionProviderProperty, value);
        }

        /// <summary>
        /// Text that should be displayed next to the control, (e.g "Source", "Table" or similar)
        /// </summary>
        public string PartitionLabel
        {
            get => (string)GetValue(PartitionLabelProperty);
            set => SetValue(PartitionLabelProperty, value);
        }

        /// <summary>
        /// Width of the column containing the label, used to align several controls on the same page.
        /// Alternatively the same SharedSizeGroup can be used on the parent grid column and set this property to "Auto"
        /// </summary>
        public GridLength LabelColumnWidth
        {
            get => (GridLength)GetValue(LabelColumnWidthProperty);
            set => SetValue(LabelColumnWidthProperty, value);
        }

        /// <summary>
        /// The data connector used by this control
        /// </summary>
        public DataConnectorBase DataConnector
        {
            get => (DataConnectorBase)GetValue(DataConnectorProperty);
            set => SetValue(DataConnectorProperty, value);
        }

        /// <summary>
        /// Indicates if the control should initially set the partition to the default partition,
        /// or if the user should be requested to choose one
        /// </summary>
        public bool UseDefaultPartition
        {
            get => (bool)GetValue(UseDefaultPartitionProperty);
            set => SetValue(UseDefaultPartitionProperty, value);
        }

        /// <summary>
        /// Label shown next to the selection combo box, indicating the name of the default partition 
        /// </summary>
        public string DefaultPartitionLabel
        {
            get
            {
                var partition = (DataConnector as IHasDefaultPartition)?.DefaultPartition;
                partition = string.IsNullOrWhiteSpace(partition) ? Localizer.Localize<PartitionSelector>("Default") : partition;
                // The connector's DefaultPartition "dbo" gives "Default ('dbo')". A null, empty or
                // whitespace name falls back to the localized "Default" inside the quotes.
                return Localizer.Localize<PartitionSelector>("Default") + " ('" + partition + "')";
            }
        }

        /// <summary>
        /// The editor is reloaded with the new dataset's column names whenever FirstInput changes.
        /// </summary>
        private void OnFirstInputChanged() => partitionInput.LoadColumnNames(FirstInput);

        /// <summary>
        /// The first input dataset for this task/test/job.
        /// May be used by certain types of data connectors to provide a default partition name, or
        /// candidate partition names based on the column names in the first input.
        /// </summary>
        public MetaDataset FirstInput
        {
            get => (MetaDataset)GetValue(FirstInputProperty);
            set => SetValue(FirstInputProperty, value);
        }

        /// <summary>
        /// A custom partition name, if the user has chosen to select one from a list instead of using the default partition.
        /// Usually a constant string or an expression involving column references to the first input if <see cref="FirstInput"/> is set.
        /// </summary>
        public TypifiedText CustomPartitionName
        {
            get => partitionInput.TypifiedText;
            // The value is applied together with the current FirstInput, so column references in
            // an expression can resolve.
            set => partitionInput.SetValueWithColumns(value, FirstInput);
        }

        private async Task<string?> RequestPartitionNameAsync(string? oldValue)
        {
            var candidates = await FetchPartitionsAsync();
            // Candidates is null when the fetch was cancelled or failed, and empty when the
            // provider has nothing. In both cases the picker is skipped.
            if (!candidates.IsListNullOrEmpty())
            {
                object? textValue = oldValue;
                // The old value seeds the picker through the ref argument, and the picker writes
                // the chosen item back into it. The title is the resolved prefix followed by the
                // label in lower case.
                var selectWindow = SelectFromItemsWindow.ShowPicker(candidates, ref textValue, null, ResourceStrings.ResolveString(548649318) + PartitionLabel.ToLower(), Window.GetWindow(this));
                if (selectWindow)
                    return textValue?.ToString();
            }
            // An empty string is returned when there were no candidates or the picker was
            // dismissed without a choice.
            return string.Empty;
        }

        private async Task<List<string>?> FetchPartitionsAsync()
        {
            try
            {
                //cancel any previous attempt to fetch partitions
                m_providePartitionsCancellationTokenSource.Cancel();
                // The source is replaced after cancelling, so a fetch still awaiting the old token
                // ends with OperationCanceledException and returns null, while the new fetch gets
                // a fresh, uncancelled token.
                m_providePartitionsCancellationTokenSource = new CancellationTokenSource();

                //don't show the wait cursor immediately, if we get the partitions fast enough we don't need it
                DialogLauncher.ShowBlockingDialog(nameof(PartitionSelector), m_providePartitionsCancellationTokenSource, null, 200);
                List<string> partitions;
                using (BusyCursorScope.Begin())
                {
                    partitions = await PartitionProvider(m_providePartitionsCancellationTokenSource.Token);
                }
                // The blocking dialog is closed on every exit path: success, cancellation and
                // error alike.
                DialogLauncher.OnDialogClosed();
                return partitions;
            }
            catch (OperationCanceledException)
            {
                //this is ok
                DialogLauncher.OnDialogClosed();
                return null;
            }
            catch (Exception ex)
            {
                DialogLauncher.OnDialogClosed();
                // The error text is the resolved prefix followed by the exception message. Null is
                // returned, so the caller treats it like "no candidates".
                MessageDialogs.ShowError(ResourceStrings.ResolveString(548574315) + ex.Message, this);
                return null;
            }
        }

        /// <summary>
        /// This covers changes inside the current connector (such as its default partition). Those
        /// don't replace the DataConnector value, so the property callback never fires for them.
        /// </summary>
        public void NotifyDataConnectorChanged() => 
            OnPropertyChanged(nameof(DefaultPartitionLabel));

        public event PropertyChangedEventHandler? PropertyChanged;

        protected void OnPropertyChanged(string fieldName) => 
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(fieldName));

        protected bool SetField<T>(ref T field, T value, string fieldName)
        {
            // If the value is equal, nothing changes and no notification is raised. The return
            // value tells the caller whether a change happened.
            bool equal = EqualityComparer<T>.Default.Equals(field, value);
            if (equal)
                return false;

            field = value;
            OnPropertyChanged(fieldName);
            return true;
        }

        private void UseDefaultPartition_Checked(object sender, RoutedEventArgs e)
        {
            // The radio button binds IsChecked one-way, so the handler writes the property back.
            // It then raises SelectionChanged.
            UseDefaultPartition = true;
            OnSelectionChanged(this, EventArgs.Empty);
        }

        public event EventHandler? SelectionChanged;

        private void OnSelectionChanged(object sender, EventArgs e) => 
            SelectionChanged?.Invoke(this, EventArgs.Empty);

        private void UseDefaultPartition_Unchecked(object sender, RoutedEventArgs e)
        {
            // This fires when the other radio button in the same grid is checked, since radio
            // buttons sharing a parent form one group.
            UseDefaultPartition = false;
            OnSelectionChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Returns the name of the selected partition, evaluated against <paramref name="parameters"/>
        /// </summary>
        /// <param name="parameters"></param>
        /// <remarks> Although we could check <see cref="DataConnector"/> for <see cref="IHasDefaultPartition"/>, we don't to simplify the business logic at the call site.</remarks>
        public string? GetPartitionValue(ParameterCollection parameters) => 
            UseDefaultPartition ? (DataConnector as IHasDefaultPartition)?.DefaultPartition : CustomPartitionName.GetTextValue(parameters, FirstInput, false);
    }
}
