/*
 * Hosts a ChartPropertiesBase editor for one ChartView and keeps the dialog around it in step with
 * that editor. SetContent swaps in the editor, fills the header from it, registers
 * OnPropertiesChanged and OnValuesChanged through bmf and bmi, and sizes it. Every value change
 * builds a new ChangeRecorder from the editor's snapshot, and its result enables or disables both
 * button bars. ApplyChanges records changes against the item's hhn() object, commits them, pushes
 * an ApplyEditCommand to aht() and refreshes. UpdateHeight runs on every resize so the editor only
 * gets the space left over.
 */
using Morph.CSContracts;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Editors
{
    // GridCol mit Chart
    internal sealed partial class ChartItemView : DialogBase
    {
        /// <summary>
        /// Set by the constructor; GetChart, ApplyChanges, ConfirmPendingChanges and ResetContent
        /// all read it through GetItem.
        /// </summary>
        private ChartView item;

        public ChartItemView(ChartView view)
        {
            InitializeComponent();
            // Until SetContent has installed an editor, UpdateHeight does nothing, so early
            // resizes are harmless.
            SizeChanged += OnSizeChanged;
            SetItem(view);
        }

        public ChartView GetItem()
        {
            return item;
        }
        private void SetItem(ChartView view)
        {
            item = view;
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateHeight();
        }

        public ChartPropertiesBase GetContent()
        {
            return (ChartPropertiesBase)ContentHost.Content;
        }

        // setzt den Inhalt
        public void SetContent(ChartPropertiesBase content)
        {
            // die PropertyChanged-Hilfs-Methoden löschen
            if (GetContent() != null)
            {
                // Detaches OnPropertiesChanged from the outgoing editor before it is replaced, so
                // the old editor no longer drives this view; on the first call the host is still
                // empty and this is skipped.
                GetContent().bmh(OnPropertiesChanged);
            }

            // Chart anlegen
            ContentHost.Content = content;
            ItemImage.Source = content.GetIcon();
            TitleText.Text = content.GetSubtitle();
            DescriptionText.Text = content.GetDescription();
            HeaderBar.I1iIil1Il1II = content.GetHeaderContent();

            // Preview?
            Morph.CSContracts.Util.WpfUtil.SetVisibility(content.HasPreview(), ExtraPanel);

            // Transformationschart?
            Morph.CSContracts.Util.WpfUtil.SetVisibility(content is ChartDesigner, NoteBox);

            // These two calls come before the handlers below are registered, so nothing bmg()
            // raises while loading values reaches OnPropertiesChanged or OnValuesChanged.
            content.bmf(this);
            content.bmg();

            // PropertyChanges verfolgen
            content.bmf(OnPropertiesChanged);
            content.bmi(OnValuesChanged);
            // Sets the initial enabled state of both bars from the freshly loaded editor instead
            // of waiting for the first value change.
            UpdateChangeState();

            // Höhe prüfen
            UpdateHeight();
        }

        public override void SaveNote()
        {
            // Werte noch mal holen. Z.B. für RemoteCharts
            GetContent()?.bmg();

            // Note übernehmen
            NoteBox.Note = GetChart().Note;
        }

        // neu schalten
        public void RefreshImage()
        {
            ItemImage.Source = GetContent().GetIcon();
        }

        // berechnet die Höhe
        public void UpdateHeight()
        {
            // nur bei gültiger Höhe ausführen
            if (ActualHeight > 0 && GetContent() != null)
            {
                // die Anzeigekomponenten ermitteln
                int extraHeight = GetContent().HasPreview() ? 70 : 20;
                // Space taken outside the editor: both bars, the note box and a margin of 70 when
                // a preview is shown, or 20 when it is not.
                double bottom = RightBar.Height +
                    HeaderBar.Height +
                    NoteBox.ActualHeight +
                    extraHeight;
                // Example: ActualHeight 600, HeaderGrid 80, RightBar 30, HeaderBar 40, NoteBox 60
                // and a preview give a bottom of 200 and an h of 320; a desired height of 400
                // becomes 402 and is clamped to 320, while 250 stays 252.
                double h =
                    ActualHeight - (HeaderGrid.ActualHeight + bottom);

                // Darstellungshöhe für den Chart
                GetContent().UpdateLayout();
                // The UpdateLayout call above forces a layout pass, so DesiredSize reflects the
                // current content before 2 is added.
                double contentHeight = GetContent().DesiredSize.Height + 2;

                // begrenzen
                if (h < 0)
                {
                    // A window smaller than the header plus the bottom would give a negative
                    // value, and WPF rejects a negative Height.
                    h = 0;
                }
                if (contentHeight > h)
                {
                    contentHeight = h;
                }
                ContentHost.Height = contentHeight;
            }
        }

        private void OnPropertiesChanged(object sender, EventArgs e)
        {
            // Re-reads the values and the note first, then runs the same aht() refresh sequence
            // that ApplyChanges uses for a real change.
            SaveNote();

            // Transformationssicht aktualisieren
            aht().gxq();
            aht().gxm();
            aht().gxl();
        }

        private void OnRunClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // Aktion ausführen
            RunAutoActions();
        }

        private void OnRevertClick(object sender, RoutedEventArgs e)
        {
            SaveNote();
        }

        private void OnHeaderClick(object sender, RoutedEventArgs e)
        {
            GetContent().UpdateState();
        }

        // AutoRun ausführen?
        private void RunAutoActions()
        {
            // No follow-up actions run while the editor reports errors.
            if (GetContent().HasErrors())
            {
                return;
            }
            bool? result = igy()
                .jii(false);
            // Only an explicit false from jii(false) skips dup(null) and dus(); true or null both
            // go ahead.
            if (result != false)
            {
                igy().dup(null);
                igy().dus();
            }
        }

        // Änderungen verfolgen
        private void UpdateChangeState()
        {
            // gibt es Änderungen?
            ChangeRecorder recorder = new ChangeRecorder();
            // The recorder is seeded from the editor's current snapshot through bgv and then
            // passed to the editor's bmh; ipm() decides whether the bars are enabled.
            recorder.bgv(GetContent().GetSnapshot());
            ChangeRecorder changes = recorder;
            GetContent().bmh(changes);

            // auswerten und anzeigen
            SetApplyEnabled(changes.ipm());
        }

        // aktivieren, wenn es Änderungen gibt
        private void SetApplyEnabled(bool enabled)
        {
            // Both bars share one enabled state.
            RightBar.IsEnabled = enabled;
            LeftBar.IsEnabled = enabled;
        }

        public override bool ApplyChanges()
        {
            // Ziel anlegen
            ChangeRecorder recorder = new ChangeRecorder();
            // Unlike UpdateChangeState, this recorder is set up with bgw on the item's hhn()
            // object; the same instance later goes to ActivityLog.brn and into the
            // ApplyEditCommand.
            recorder.bgw(GetItem().hhn());
            ChangeRecorder changes = recorder;
            GetContent().bmh(changes);

            // Werte übernehmen
            if (!GetContent().Commit())
            {
                // A failed Commit returns before the preview refresh, the logging and the undo
                // command, so nothing is recorded for a rejected apply.
                return false;
            }

            // das Vorschaubild aktualisieren
            GetContent().RefreshPreview();

            bool unchanged = changes.ipn();
            if (!unchanged)
            {
                // Transformation muss als verändert gekennzeichnet werden
                GetItem().hhn().Transformation.IsEdited = true;
                GetItem().hhn().Invalidate();
            }

            // On every successful commit the changes are logged and pushed to aht() for undo, even
            // when ipn() reports no change.
            ActivityLog.brn(changes);

            // Änderung für Rückgängig merken
            aht().gwo(new ApplyEditCommand(aht(), changes, GetItem().hhn()));

            if (!unchanged)
            {
                aht().gxq();
                aht().gxm();
            }
            else
            {
                // When nothing changed, only kew() on the item runs instead of gxq() and gxm();
                // gxl() follows in both cases.
                GetItem().kew();
            }
            aht().gxl();

            // AutoRun
            if (!unchanged && igz().AutoRun)
            {
                // Runs only when there is a change and igz().AutoRun is set; RunAutoActions below
                // runs either way.
                ViewUpdater.aet();
            }

            // Nachlaufaktionen
            RunAutoActions();

            // alles ist gut
            return true;
        }

        // gibt die Chart-Struktur zurück
        public Chart GetChart()
        {
            // Returns null when no item is set; otherwise ModelObject must be a Chart, or the cast
            // throws.
            return (Chart)(GetItem() != null ? GetItem().ModelObject : null);
        }

        public override bool? ConfirmPendingChanges(bool showPrompt)
        {
            // Ziel anlegen
            ChangeRecorder recorder = new ChangeRecorder();
            recorder.bgw(GetItem().hhn());
            ChangeRecorder changes = recorder;
            GetContent().bmh(changes);

            // bei offenen Änderungen nachfragen
            if (changes.ipm())
            {
                // Reached only when ipm() reports open changes; without them the method returns
                // null and no prompt appears.
                return ErrorPromptDialog.Prompt(this, showPrompt);
            }
            return null;
        }

        // setzt den Inhalt zurück
        public override void ResetContent(bool reload = true)
        {
            // Does nothing until SetContent has installed an editor.
            if (GetContent() != null)
            {
                // Zustand neu bestimmen
                GetContent().UpdateState();

                // Transformation als geändert markieren
                GetItem().hhn().Transformation.IsEdited = true;

                // Werte neu holen
                if (reload)
                {
                    // With reload false the editor keeps its current values, and only its state,
                    // the edited flag, the bars and the layout are refreshed.
                    GetContent().bmg();
                }

                // Schaltflächen deaktivieren und Höhe anpassen
                SetApplyEnabled(false);
                UpdateHeight();
            }
        }

        private void OnNoteChanged(object sender, ValueChangingEventArgs e)
        {
            // Note ändern
            AppContext.iih().gwo(new NoteEditCommand(aht(), GetChart(),
                GetChart().Note, NoteBox.Note));
            // The NoteEditCommand is built from the old note before it is overwritten here, so it
            // holds both the previous and the new text.
            GetChart().Note = NoteBox.Note;
            AppContext.iih().gxl();
        }

        private void OnValuesChanged(object sender, EventArgs e)
        {
            UpdateChangeState();
        }
    }
}
