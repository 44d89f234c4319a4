/*
 * Base dialog for editing an analysis object's name and note, together with properties supplied by
 * a subclass through PropertiesControl and the three Override methods. The constructor restores
 * the saved window location and size, and OnClosing saves them again. On Loaded, the object's
 * values are copied into the controls. OK runs Apply, which calls Validate and writes back only
 * when validation passes.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using Morph.CSContracts.Analysis;
using Morph.CSContracts.Configuration;
using Views;
using W = Morph.Wpf.Common.Utils.WpfUtil;

namespace Morph.Analysis
{
    #region AnalysisObjectDialogBase

    /// <summary>
    /// Interaction logic for AnalysisObjectDialogBase.xaml
    /// </summary>
    internal abstract partial class AnalysisObjectDialogBase : DialogWindowBase
    {
        #region Constructors

        /// <summary>
        /// A null locationAndSize turns off both reading and saving of window placement.
        /// </summary>
        public AnalysisObjectDialogBase(LocationAndSize locationAndSize)
        {
            InitializeComponent();

            LocationAndSize = locationAndSize;

            ReadSettings();
        }

        #endregion

        #region Properties

        public MetaDataset MetaDataset { get; set; }

        public AnalysisObject AnalysisObject { get; set; }

        public AnalysisView AnalysisView { get; set; }

        public LocationAndSize LocationAndSize { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// The subclass panel is added to the grid here, after InitializeComponent has created the
        /// grid.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            SizeToContent = SizeToContent.Manual;
            ResizeMode = ResizeMode.CanResizeWithGrip;

            PropertiesControl.Margin = new Thickness(10);

            W.AddToGrid(PropertiesControl, grid, 0, 3, 1, 1);
        }

        /// <summary>
        /// Settings are saved on every close, whether the user pressed OK or cancelled.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            SaveSettings();

            base.OnClosing(e);
        }

        // event handlers
        private void window_Loaded(object sender, RoutedEventArgs e)
        {
            ShowProperties();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // The dialog stays open when Apply fails, so the user can correct the input.
            if (Apply())
            {
                DialogResult = true;
            }
        }

        #endregion

        #region Private Methods

        private void ShowProperties()
        {
            // Builds the label from the type name with its first letter in uppercase.
            tbName.Text = StringUtil.UppercaseFirst(AnalysisObject.TypeName) + ": ";
            AnalysisObjectName = AnalysisObject.Name;
            Note = AnalysisObject.Note;

            ShowPropertiesOverride();
        }

        /// <summary>
        /// Checks in order: the name is present, no other object uses it, and the subclass rules
        /// pass. Returns at the first failure.
        /// </summary>
        private bool Validate()
        {
            if (!txtName.ValidateInput("Please enter a name.", false, null, false))
            {
                return false;
            }

            // name cannot exist already
            var analysisObject = AnalysisView.AnalysisObjects.FindByKey(AnalysisObjectName);

            // Finding the same object is allowed, so keeping the current name passes the check.
            if (analysisObject != null && analysisObject != AnalysisObject)
            {
                txtName.Focus();
                MessageDialogs.ShowError(LocalizeText("Another analysis object already uses this name."), this);
                return false;
            }

            if (!ValidateOverride())
            {
                return false;
            }

            return true;
        }

		/// <summary>
		/// Validation runs before any change, so a rejected dialog leaves the object untouched.
		/// </summary>
		private bool Apply()
		{
			if (!Validate())
			{
				return false;
			}

			// The key changes only for objects already in the collection. A new object just
			// receives the name.
			if (AnalysisView.AnalysisObjects.Contains(AnalysisObject))
			{
				// change key, if necessary
				AnalysisView.AnalysisObjects.ChangeKey(AnalysisObject, AnalysisObjectName);
			}

			AnalysisObject.Name = AnalysisObjectName;
			AnalysisObject.Note = Note;

			ApplyOverride();
			return true;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Reads return trimmed text, so names differing only by surrounding spaces count as
		/// duplicates.
		/// </summary>
		private string AnalysisObjectName
        {
            get
            {
                return txtName.Text.Trim();
            }

            set
            {
                txtName.Text = value;
            }
        }

        private string Note
        {
            get
            {
                return ctlNote.Note;
            }

            set
            {
                ctlNote.Note = value;
            }
        }

        #endregion

        #region Protected Methods

        protected abstract FrameworkElement PropertiesControl { get; }

        protected abstract void ShowPropertiesOverride();

        protected abstract bool ValidateOverride();

        protected abstract void ApplyOverride();

        #endregion

        #region Private Methods

        private void ReadSettings()
        {
            if (LocationAndSize != null)
            {
                ConfigurationUtil.ReadWindowLocationAndSize(this, LocationAndSize);
            }
        }

        private void SaveSettings()
        {
            if (LocationAndSize != null)
            {
                ConfigurationUtil.SaveWindowLocationAndSize(this, LocationAndSize);
            }
        }

        #endregion
    }

    #endregion
}
