/*
 * Edits an InputFileDefinition in one of two modes: Dynamic on tab 0 with FileListPanel, and
 * ManualDefined on any other tab with FolderPanel. OnLoaded fills an empty file-system folder from
 * the directory of iij().FilePath or the user's documents folder, passes path and definition to
 * both panels, and only then hooks the folder events. A folder change saves a copy of the chosen
 * file names and then clears them. OK validates and writes path, subfolder flag and mode back into
 * the definition, and ShowFileDialog restores the saved names when the dialog is not accepted.
 */
using Morph.CSContracts;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;
using System;
using System.Collections.Generic;
using System.Windows;

namespace Editors
{
    // Prompt für die Bestimmung der Dateien für eine Datenquelle
    internal sealed partial class InputFileDialog : DialogWindow
    {
        /// <summary>
        /// Must be set through SetDefinition before the window loads; OnLoaded and the handlers use
        /// it without a null check.
        /// </summary>
        private InputFileDefinition definition;
        private string initialPath;
        /// <summary>
        /// Null until the first folder change; after that it holds the file names from before that
        /// change, for ShowFileDialog to restore.
        /// </summary>
        private List<string> fileNamesBeforeFolderChange;

        // Konstruktor
        public InputFileDialog()
        {
            InitializeComponent();
            // Starts on tab 0 (Dynamic) until OnLoaded applies the definition's mode.
            ModeTabs.fux(0);
            Loaded += OnLoaded;
        }

        public InputFileDefinition GetDefinition()
        {
            return definition;
        }
        public void SetDefinition(InputFileDefinition value)
        {
            definition = value;
        }

        public string GetInitialPath()
        {
            return initialPath;
        }
        public void SetInitialPath(string value)
        {
            initialPath = value;
        }

        // Fenster geladen, Werte anzeigen
        private void OnLoaded(object sender, EventArgs e)
        {
            try
            {
                // Quelle aus dem Zielcode vorbelegen?
                TypifiedPath tp = GetDefinition().FolderPath.Clone();
                // Only an empty FileSystemPath is filled in; other path types and existing values
                // are kept as they are.
                if (tp.Type == TypifiedPathType.FileSystemPath &&
                    string.IsNullOrEmpty(tp.Value))
                {
                    // Pfad vom Transformationslauf aus dem Zielcode ableiten
                    if (!string.IsNullOrEmpty(AppContext.iij().FilePath))
                    {
                        // FilePath existiert, Datei-Pfad; Datenquelle-Pfad abzweigen
                        tp.Value = FileSystemUtil.SafeGetDirectoryPath(AppContext.iij().FilePath);
                    }
                    else
                    {
                        // FilePath existiert NICHT, daher Vorbelegung im "User"-Profil
                        tp.Value = Environment.GetFolderPath(
                            Environment.SpecialFolder.Personal);
                    }
                }
                
                // Pfad anzeigen
                FolderPathControl.TypifiedPath = tp;
                // Each panel gets the folder path first and the definition next; FolderPanel also
                // gets the initial path passed to ShowFileDialog.
                FileListPanel.edf(FolderPathControl.TypifiedPath);
                FolderPanel.ead(FolderPathControl.TypifiedPath);
                FileListPanel.edf(GetDefinition());
                FolderPanel.ead(GetDefinition());
                FolderPanel.ead(GetInitialPath());

                // Parameter setzen
                SetMode(GetDefinition().Mode);
                SetIncludeFilePaths(GetDefinition().IncludeFilePaths);
                RefreshFiles();

                // Events verknüpfen
                FolderPathControl.ValueChanged += OnFolderChanged;
                // Hooked after the initial path is assigned above, so that assignment does not run
                // OnFolderChanged and clear the definition's file names.
                FolderPathControl.TypeChanged += OnFolderChanged;
            }
            catch (System.Exception ex)
            {
                // A failure while loading is reported, and the dialog stays open with whatever was
                // set up before it.
                ReportError(ex);
            }
        }

        // überschrieben, wenn das Fenster komplett geladen wurde
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // Fenster-Icons ausblenden und Größe ändern
            WpfUtil.RemoveWindowMinimizeButton(this);
            WpfUtil.RemoveWindowMaximizeButton(this);
            SizeToContent = SizeToContent.Manual;
            ResizeMode = ResizeMode.CanResizeWithGrip;
        }

        // ändert das Layout
        private void UpdateModeLayout()
        {
            // Exactly one of the two panels is visible, matching GetMode.
            WpfUtil.SetVisibility(GetMode() == InputFileDefinitionMode.Dynamic, FileListPanel);
            WpfUtil.SetVisibility(GetMode() == InputFileDefinitionMode.ManualDefined, FolderPanel);
        }

        // Dateien abhängig vom Modus aktualisieren
        private void RefreshFiles()
        {
            if (GetMode() == InputFileDefinitionMode.Dynamic)
            {
                FileListPanel.edh();
                FileListPanel.edi();
            }
            else
            {
                FolderPanel.eai();
            }
        }

        // Modus wurde geändert
        private void OnModeChanged(object sender, EventArgs e)
        {
            UpdateModeLayout();
            RefreshFiles();
        }

        // Pfad geändert, gewählte Dateien verwerfen
        private void OnFolderChanged(object sender, EventArgs e)
        {
            // Chosen file names belong to the old folder, so they are discarded before reloading;
            // Cancel puts them back.
            fileNamesBeforeFolderChange ??= new List<string>(GetDefinition().FileNames);
            // The saved copy is taken only when none exists yet, so later folder changes clear the
            // names again without overwriting it.
            GetDefinition().FileNames.Clear();
            RefreshFiles();
        }

        // OK, Daten überprüfen
        private bool ValidateAndApply()
        {
            // Pfad prüfen
            if (!FolderPathControl.Validate(StringTable.ade(-272425538)))
            {
                // An invalid path stops here, before anything is written to the definition.
                return false;
            }
            
            // aktuelle Einstellungen übernehmen
            GetDefinition().FolderPath = FolderPathControl.TypifiedPath;
            // FolderPath and IncludeFilePaths are written before the panel check, so they stay in
            // the definition even when that check fails.
            GetDefinition().IncludeFilePaths = GetIncludeFilePaths();

            // die Elemente abhängig vom Modus prüfen
            if (GetMode() == InputFileDefinitionMode.Dynamic)
            {
                GetDefinition().Mode = InputFileDefinitionMode.Dynamic;
                // The Dynamic panel's own check, jla(), decides whether OK closes the dialog.
                return FileListPanel.jla();
            }
            else
            {
                GetDefinition().Mode = InputFileDefinitionMode.ManualDefined;
                return FolderPanel.jki();
            }
        }

        // OK
        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // prüfen und ggf. OK zurück liefern
                if (ValidateAndApply())
                {
                    // Only a passing check sets DialogResult and closes the window; a failing one
                    // leaves it open.
                    DialogResult = true;
                }
            }
            catch (Exception ex)
            {
                ReportError(ex);
            }
        }

        public InputFileDefinitionMode GetMode()
        {
            // Every tab other than 0 counts as ManualDefined.
            if (ModeTabs.jti() != 0)
            {
                return InputFileDefinitionMode.ManualDefined;
            }
            else
            {
                return InputFileDefinitionMode.Dynamic;
            }
        }
        public void SetMode(InputFileDefinitionMode mode)
        {
            ModeTabs.fux(mode == InputFileDefinitionMode.Dynamic ? 0 : 1);
        }

        public bool GetIncludeFilePaths()
        {
            return IncludeSubfoldersCheck.IsChecked.Value;
        }
        public void SetIncludeFilePaths(bool value)
        {
            IncludeSubfoldersCheck.IsChecked = value;
        }

        // Statische Methode für ein Modal-Fenster
        public static bool ShowFileDialog(InputFileDefinition fdef, string path, Window owner)
        {
            InputFileDialog dlg = new InputFileDialog();
            dlg.SetInitialPath(path);
            dlg.Owner = owner;
            if (fdef != null)
            {
                dlg.SetDefinition(fdef);
            }
            // Cancel and closing yield false, and restore the file names a folder change cleared.
            bool accepted = dlg.ShowDialog().Value;
            // Cancel and closing both make ShowDialog return false. Example: names a and b, two
            // folder changes, then Cancel leaves the list as a and b again.
            if (!accepted && dlg.fileNamesBeforeFolderChange != null)
            {
                fdef.FileNames.Clear();
                dlg.fileNamesBeforeFolderChange.ForEach(fdef.FileNames.Add);
            }
            return accepted;
        }
    }
}
