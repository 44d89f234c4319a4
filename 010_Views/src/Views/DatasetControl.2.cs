/*
 * A WPF control for choosing a dataset, built around the DatasetBox editor. The constructor
 * registers LoadDatasetAsync as the editor's load callback and CancelLoad as its cancel callback;
 * a load runs through the shared DatasetLoader with the connector and the name from the label
 * provider. The editor is enabled only when the PowerBi connector is authorized, the external
 * enabled check returns true and typified text exists. Text edits by the user re-evaluate that
 * state and raise DataChanged; edits made through SetTypifiedText are muted by _updating so that
 * no DataChanged event is raised for them.
 */
using System;
using System.Collections;
using System.Threading.Tasks;
using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;

namespace Views
{
    internal sealed partial class DatasetControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// External condition for enabling the editor; when it is unset, RefreshState treats the
        /// control as disabled.
        /// </summary>
        private Func<bool> _enabledCheck;
        /// <summary>
        /// Supplies the dataset name passed to the loader; a null result cancels the load before it
        /// starts.
        /// </summary>
        private Func<string> _labelProvider;
        private MetaDataset _dataset;
        /// <summary>
        /// True only while SetTypifiedText writes into the editor, so OnDatasetTextChanged ignores
        /// that write.
        /// </summary>
        private bool _updating;
        private PowerBiDataConnector _dataConnector;
        private readonly DatasetLoader _loader = new DatasetLoader();

        public DatasetControl()
        {
            InitializeComponent();
            DatasetBox.xxs();
            DatasetBox.xxe(SelectionMode.Pick);
            // The callback yields a pair of loaded items or an exception, or null when loading
            // cannot start.
            DatasetBox.xvb(new Func<Task<Tuple<IEnumerable, Exception>>>(LoadDatasetAsync));
            DatasetBox.xvd(new Action(CancelLoad));
        }

        /// <summary>
        /// AffectsMeasure makes a new label re-run layout, because the label text can change the
        /// control's size; the change callback pushes the value into LabelText and DatasetBox.
        /// </summary>
        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register(LocalizedText.htr(-1438971210), typeof(string), typeof(DatasetControl), new FrameworkPropertyMetadata(LocalizedText.htr(-1438971252), FrameworkPropertyMetadataOptions.AffectsMeasure, (sender, e) => ((DatasetControl)sender).UpdateLabel()));

        public Func<bool> GetEnabledCheck()
        {
            return _enabledCheck;
        }

        public void SetEnabledCheck(Func<bool> value)
        {
            _enabledCheck = value;
        }

        public Func<string> GetLabelProvider()
        {
            return _labelProvider;
        }

        public void SetLabelProvider(Func<string> value)
        {
            _labelProvider = value;
        }

        public MetaDataset GetDataset()
        {
            return _dataset;
        }

        public void SetDataset(MetaDataset value)
        {
            _dataset = value;
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Both captions are built once, from the label value at initialization; UpdateLabel
            // does not rebuild them.
            DatasetBox.xux(LocalizedText.htr(-1438971234) + DatasetControlLabel);
            DatasetBox.xuz(LocalizedText.htr(-1438971166) + GetLoadCaption().ToLower() + LocalizedText.htr(-1438971152));
        }

        public void RefreshState()
        {
            // All three must hold: for example, an authorized connector with a check that returns
            // true still leaves the editor disabled while the typified text is null.
            bool enabled = GetEnabledCheck()?.Invoke() ?? false;
            DatasetBox.xwp(IsAuthorized() && enabled && GetTypifiedText() != null);
        }

        private void UpdateLabel()
        {
            LabelText.Text = DatasetControlLabel;
            // Copies the label to the editor with every occurrence of a localized substring
            // removed.
            DatasetBox.dje_zFL5YS8Z9_ejd = DatasetControlLabel.Replace(LocalizedText.htr(-1438926107), string.Empty);
        }

        /// <summary>
        /// Returns null both for empty text and for a failed conversion, after reporting the error,
        /// so callers only need a null check.
        /// </summary>
        public string ReadDatasetText()
        {
            try
            {
                string text = DatasetBox.TypifiedText.GetTextValue(Morph.Global.Module.Parameters, GetDataset(), false);
                if (string.IsNullOrEmpty(text))
                {
                    ErrorReporter.een(DatasetControlLabel + LocalizedText.htr(-1438971194), this);
                    return null;
                }
                return text;
            }
            catch (Exception e)
            {
                ErrorReporter.een(LocalizedText.htr(-1438971176) + DatasetControlLabel + LocalizedText.htr(-1438971087) + e.Message, this);
                return null;
            }
        }

        private void OnDatasetTextChanged(object sender, EventArgs e)
        {
            if (!_updating)
            {
                RefreshState();
                OnDataChanged(EventArgs.Empty);
            }
        }

        public TypifiedText GetTypifiedText()
        {
            return DatasetBox.TypifiedText;
        }

        public void SetTypifiedText(TypifiedText value)
        {
            // The flag brackets the editor write so the text-changed handler raises no DataChanged
            // event; RefreshState then runs once, afterwards.
            _updating = true;
            DatasetBox.xxn(value, GetDataset());
            _updating = false;
            RefreshState();
        }

        public GridLength LabelColumnWidth
        {
            get { return LabelColumn.Width; }
            set { LabelColumn.Width = value; }
        }

        public async Task<Tuple<IEnumerable, Exception>> LoadDatasetAsync()
        {
            // Null rather than a tuple tells the caller that no load took place.
            if (!IsAuthorized())
                return null;
            string datasetName = GetLabelProvider()?.Invoke();
            if (datasetName == null)
                return null;
            return await _loader.dss(_dataConnector, datasetName, GetLoadCaption());
        }

        public void CancelLoad()
        {
            _loader?.dst();
        }

        public PowerBiDataConnector DataConnector
        {
            get { return _dataConnector; }
            set
            {
                // Authorization depends on the connector, so the enabled state is re-evaluated on
                // every assignment.
                _dataConnector = value;
                RefreshState();
            }
        }

        private bool IsAuthorized()
        {
            return _dataConnector != null && _dataConnector.WasAuthorized;
        }

        public string DatasetControlLabel
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        private string GetLoadCaption()
        {
            // The caption is the label plus a localized suffix; it is passed to the loader and,
            // lowercased, used in the initial prompt.
            return DatasetControlLabel + LocalizedText.htr(-1438971134);
        }

        public event EventHandler DataChanged;

        protected void OnDataChanged(EventArgs e)
        {
            DataChanged?.Invoke(this, e);
        }
    }
}
