/*
 * Base for controls that show one analysis object and switch their Content between three views:
 * the subclass's ContentControl, a "not calculated" message and a progress control. Callers pass a
 * meta dataset and an optional filtered dataset to Update. Update stores them and then runs the
 * subclass's Update. Subclasses call ShowProgressIndicator and HideProgressIndicator around their
 * work, and these two methods coordinate through a shared CancellationTokenSource.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Analysis;
using Morph.CSContracts;
using Morph.CSContracts.Localization;
using Morph.FSContracts;
using Morph.Wpf.Common.Utils;
using Views;

namespace Morph.Analysis
{
    internal abstract class AnalysisObjectControlBase : UserControl
    {
        #region Constants

        /// <summary>
        /// Delay in milliseconds before the progress control replaces the normal content.
        /// </summary>
        private const int ProgressIndicatorDelay = 50;

        #endregion

        #region Fields

        private readonly TextBlock _tbUncalculated = new TextBlock { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
        private readonly ProgressControl _ctlProgress = new ProgressControl { Text = Localizer.Localize("Updating"), VerticalAlignment = VerticalAlignment.Center, BorderThickness = new Thickness(0) };
        /// <summary>
        /// Holds the token of the latest ShowProgressIndicator call so HideProgressIndicator can
        /// cancel a pending delay.
        /// </summary>
        private CancellationTokenSource _ctsProgress;

        #endregion

        #region Constructors

        protected AnalysisObjectControlBase()
        {
        }

        #endregion

        #region Properties

        public abstract AnalysisObject AnalysisObject { get; }

        public virtual bool CanCopyImage => false;

        public virtual bool CanCopyData => false;

        public System.Action ModelChangedCallback { get; set; }

        public System.Action<NamedItemCollection> PropertiesChangedCallback { get; set; }

        public MetaDataset MetaDataset { get; private set; }

        public IDataset FilteredDataset { get; private set; }

        public bool IsUpdated { get; set; }

        /// <summary>
        /// Prefers the filtered dataset. Otherwise it uses the meta dataset's own data, but only
        /// when that data is calculated. In all other cases it returns null, so subclasses must
        /// handle a null value.
        /// </summary>
        protected IDataset Dataset
        {
            get
            {
                if (FilteredDataset != null)
                {
                    return FilteredDataset;
                }

                if (MetaDataset.IsCalculated(MetaDataset))
                {
                    return MetaDataset.Dataset;
                }

                return null;
            }
        }

        #endregion

        #region Protected Properties

        protected abstract object ContentControl { get; }

        #endregion

        #region Methods

        public abstract Task Update();

        /// <summary>
        /// The datasets are stored before the abstract Update runs, so the subclass reads the new
        /// values through Dataset.
        /// </summary>
        public async Task Update(MetaDataset mds, IDataset filteredDataset)
        {
            MetaDataset = mds;
            FilteredDataset = filteredDataset;

            await Update();
        }

        public abstract void Clear();

        public virtual void Cancel()
        {
            HideProgressIndicator();
        }

        public virtual bool UsesMetaColumn(MetaColumn metaColumn)
        {
            return false;
        }

        public virtual void CopyImage()
        {
        }

        public abstract void Close();

        public virtual void HandleCoreChanged()
        {
        }

        public abstract void CopyData();

        public void ShowUncalculatedIndicator()
        {
            _tbUncalculated.Text = "The " + AnalysisObject.TypeName + " can only be shown with calculated results.";
            Content = _tbUncalculated;
        }

        public void HideUncalculatedIndicator()
        {
            Content = ContentControl;
        }

        /// <summary>
        /// Returns at once if the progress control is already shown. When the normal content is
        /// showing, it waits 50 ms first, so an update that calls HideProgressIndicator within 50
        /// ms cancels the wait and progress never flashes. When the uncalculated message is
        /// showing, the swap happens with no delay.
        /// </summary>
        protected async void ShowProgressIndicator()
        {
            try
            {
                if (Content == _ctlProgress)
                {
                    return;
                }

                var cts = _ctsProgress = new CancellationTokenSource();

                if (Content != _tbUncalculated)
                {
                    await Task.Delay(ProgressIndicatorDelay, cts.Token);
                }

                // Catches a hide that arrived after the delay finished but before this check.
                if (!cts.Token.IsCancellationRequested)
                {
                    Content = _ctlProgress;
                }
            }
            catch (System.OperationCanceledException)
            {
                //owner has completed update, hide progress indicator
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Cancels any pending show, restores the subclass content, then runs DoEvents to process
        /// pending dispatcher work.
        /// </summary>
        protected void HideProgressIndicator()
        {
            _ctsProgress?.Cancel();

            Content = ContentControl;

            DispatcherUtils.DoEvents();
        }

        #endregion
    }
}
