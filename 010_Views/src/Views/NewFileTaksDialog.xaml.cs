/*
 * Shows a non-modal window that uploads a list of files into a location and asks what to do when
 * an uploaded file already exists. Open builds the window, stores the paths, their display names
 * and a second location, sets the owner and shows it; RunOnLoaded then fills the location views
 * and a preview summary. The start handler calls StartFileTask, which passes the window itself to
 * FileOperationService.UploadFiles and keeps the returned task. After that, the overrides show
 * failure text, status lines, pending conflicts and progress, and OnStarted switches the panels
 * between setup, running and stopped layouts.
 */
using Morph;
using Morph.CSContracts.Util;
using Morph.DataDrivers.FileManager;
using Morph.DataDrivers.FileManager.Conflicts;
using Morph.DataDrivers.FileManager.Locations;
using Morph.DataDrivers.FileManager.Progress;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// Interaction logic for NewFileTaksDialog.xaml
    /// </summary>
    sealed partial class UploadConflictWindow : FileTaskWindowBase
    {
        /// <summary>
        /// A second location, separate from the inherited Location: targetView shows it, and
        /// StartFileTask takes its icon and display path for the progress panel.
        /// </summary>
        ILocation? itsSourceLocation = null;
        /// <summary>
        /// Paths of the files to upload; SetFileNames keeps the caller's list object rather than a
        /// copy, so later changes to that list are seen here.
        /// </summary>
        List<string> itsAllPaths = new List<string>();
        /// <summary>
        /// Display names that go with the paths; RunOnLoaded uses only their count or the first
        /// entry for the preview text.
        /// </summary>
        List<string> itsAllDisplayPaths = new List<string>();

        public UploadConflictWindow()
        {
            InitializeComponent();

            // The option to store the upload under a new unique name was left out; this version's
            // choices hold no such option, so none is left out.
            conflictOptions.SetEnumOptionsExcept<OnUploadedFileExists>(null);

            errorTile.AddCopyButton(null, false);
        }

        //--------------------------------------------------------------------------
        public ILocation? GetLocation()
        {
            return itsSourceLocation;
        }

        //--------------------------------------------------------------------------
        public void SetLocation(ILocation? aLocation)
        {
            itsSourceLocation = aLocation;
        }

        //--------------------------------------------------------------------------
        public List<string> GetFileNames()
        {
            return itsAllPaths;
        }

        //--------------------------------------------------------------------------
        public void SetFileNames(List<string> aPaths)
        {
            itsAllPaths = aPaths;
        }

        //--------------------------------------------------------------------------
        public OnUploadedFileExists GetConflictOption()
        {
            // Read from the options control on each call, so it returns whatever the user has
            // selected at that moment.
            return conflictOptions.GetSelectedEnum<OnUploadedFileExists>();
        }

        //--------------------------------------------------------------------------
        public List<string> GetConflictNames()
        {
            return itsAllDisplayPaths;
        }

        //--------------------------------------------------------------------------
        public void SetConflictNames(List<string> aDisplayPaths)
        {
            itsAllDisplayPaths = aDisplayPaths;
        }        
        
        //--------------------------------------------------------------------------
        protected override void RunOnLoaded()
        {
            locationView.ShowLocation(Location);

            previewPanel.ShowImages(
               ResourceStrings.ResolveString(548518056),
               7);

            // Two or more names give a count summary with empty detail text, and exactly one shows
            // that name. An empty list reaches the else branch, where indexing element 0 throws
            // ArgumentOutOfRangeException.
            if (GetConflictNames().Count > 1)
            {
                previewPanel.SetTexts(
                    S._Files_selected + S2.CIW + ContractsUtil.QuantityString(GetConflictNames().Count, ResourceStrings.ResolveString(548655183)), 
                    string.Empty);
            }
            else
            {
                previewPanel.SetTexts(S._Path_next_to_Binoculars_selected, GetConflictNames()[0]);
            }

            targetView.ShowLocation(GetLocation());
            // Applies the panel visibility for the current state once the views are filled.
            OnStarted();
        }

        //--------------------------------------------------------------------------
        protected override void OnStarted()
        {
            // Three states decide the layout. Not cancellable and not stopped shows the target,
            // conflicts grid and options. Cancellable and not stopped shows progress instead.
            // Stopped shows the error tile and hide button and hides the location and preview
            // panels.
            WpfUtil.SetVisibility(!CanCancel() && !IsStopped(), targetView, conflictsGrid);
            WpfUtil.SetVisibility(!CanCancel() && !IsStopped(), optionsPanel);
            
            WpfUtil.SetVisibility(CanCancel() && !IsStopped(), progressPanel);
            WpfUtil.SetVisibility(IsStopped(), errorTile, hideButton);

            WpfUtil.SetVisibility(!IsStopped(), locationView, previewPanel);

            UpdateButtonLabel(closeButton);
        }

        //--------------------------------------------------------------------------
        protected override void OnFailed(string aNewDescription)
        {
            // The text is set before OnStarted, so the error tile already holds the new
            // description when the visibility update runs.
            errorTile.Text = aNewDescription;
            OnStarted();
        }

        //--------------------------------------------------------------------------
        protected override void OnStatusMessage(string aText)
        {
            previewPanel.SetTexts(aText, string.Empty);
        }

        //--------------------------------------------------------------------------
        protected override void OnWaitingForInput(FileTask? aTask)
        {
            taskPanel.ShowConflict(aTask);
            // The conflict panel stays hidden when the shown task offers no choices.
            WpfUtil.SetVisibility(taskPanel.HasChoices(), taskPanel);
        }

        //--------------------------------------------------------------------------
        protected override void ApplyProgress(IFileTaskProgress aProgress)
        {
            ApplyProgress(progressPanel, aProgress);
        }

        //--------------------------------------------------------------------------
        void StartTask(object aSender, RoutedEventArgs aE)
        {
            StartFileTask();
        }

        //--------------------------------------------------------------------------
        void OnCloseClick(object aSender, RoutedEventArgs aE)
        {
            CloseWindow();
        }

        //--------------------------------------------------------------------------
        void OnHideClick(object aSender, RoutedEventArgs aE)
        {
            HideAndDismiss();
        }

        //--------------------------------------------------------------------------
        void OnFinishTask(object? aSender, EventArgs aE)
        {
            ReleaseTask();
        }

        //--------------------------------------------------------------------------
        void StopTask(object? aSender, EventArgs aE)
        {
            // Only hides the conflict panel; the task itself is not touched here.
            WpfUtil.SetVisibility(false, taskPanel);
        }

        //--------------------------------------------------------------------------
        void StartFileTask()
        {
            // The null-forgiving calls expect a location set through SetLocation, and both Open
            // overloads set one from a non-nullable parameter; a null here throws
            // NullReferenceException.
            progressPanel.SetThumbnail(ActionIcons.GetLocationIcon(GetLocation()!.LocationType));
            progressPanel.SetLabelText(GetLocation()!.DisplayPath);
            previewPanel.ResetPreview();
            // The window itself goes to the upload service, and OnStarted follows SetFileTask so
            // that panel visibility is recomputed with the new task in place.
            SetFileTask(FileOperationService.UploadFiles(this));
            OnStarted();
        }

        //--------------------------------------------------------------------------
        public static void Open(ILocation aLocation, List<string> aAddPaths, List<string> aAddDisplayPaths, ILocation aSourceLocation, Window aWindow)
        {
            // Location is set in the initializer, before the lists and the second location. Show
            // returns at once and leaves the window open beside its owner.
            UploadConflictWindow dlg = new UploadConflictWindow()
            {
                Location = aLocation
            };
            dlg.SetFileNames(aAddPaths);
            dlg.SetConflictNames(aAddDisplayPaths);
            dlg.SetLocation(aSourceLocation);
            dlg.Owner = aWindow;
            dlg.Show();
        }

        //--------------------------------------------------------------------------
        public static void Open(LocationItem? aLocationDataType, ILocation aSourceLocation, Window aWindow)
        {
            // A null item opens nothing; otherwise its Location, item paths and item names feed
            // the other overload.
            if (aLocationDataType != null)
            {                
                Open(aLocationDataType.Location!, aLocationDataType.GetItemPaths(), aLocationDataType.GetItemNames(), aSourceLocation, aWindow);
            }
        }
    }
}
