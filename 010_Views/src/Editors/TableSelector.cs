/*
 * Fills a table selection list in one of two modes and maps the selection back. The first
 * LoadTables lists existing tables and selects a given one. The second enters creating-new mode,
 * where a placeholder Table stands for a name the user types. Both overloads sort by GroupName and
 * then Name, drop the excluded table and pin a chosen table to the top. GetSelectedTable and
 * GetSelectedTableName use isCreatingNew to turn the placeholder into no table and into the typed
 * name.
 */
using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts;

namespace Editors
{
    internal sealed class TableSelector : TableSelectionBase<Table>
    {
        /// <summary>
        /// Set by each LoadTables overload; it decides whether newTablePlaceholder counts as a real
        /// selection.
        /// </summary>
        private bool isCreatingNew;
        /// <summary>
        /// Holds the placeholder from the last creating-new load. It stays after a later
        /// existing-table load, but is then ignored.
        /// </summary>
        private Table newTablePlaceholder;
        private string newTableName = string.Empty;

        public TableSelector()
        {
            SetGroupingFormat(ResourceLookup.GetString(167721272));
            SetGroupingPrefix(ResourceLookup.GetString(167708711));
            SetSearchAppendix(ResourceLookup.GetString(167641144));
            SetEmptyTableComboBoxSelectionText(ResourceLookup.GetString(167641140));
            SetProposedSearchText(ResourceLookup.GetString(167641144));
            EnableUpDownSelection(true);
        }

        public bool IsCreatingNew()
            => isCreatingNew;

        private void SetCreatingNew(bool x)
            => isCreatingNew = x;

        /// <summary>
        /// Legt die Werte für die Vervollständigung der datenverarbeitungssysteminternen Datenbanktabellenobjekte fest
        /// </summary>
        /// <param name="ersteDatenverarbeitungssysteminternesTabellenobjekt">Dieser Referenzdatenverarbeitungssysteminternentabellenobjekt wird immer ganz nach oben in die Auswahl gestellt</param>
        public void LoadTables(IEnumerable<Table> datenverarbeitungssysteminternenTabellenobjekte, Table aktuellenDatenverarbeitungssysteminternenTabellenobjekt, Table jederDatenverarbeitungssysteminternenDatenbanktabellenobjektNichtEinbeziehenSiehe, Table ersteDatenverarbeitungssysteminternesTabellenobjekt)
        {
            // The list is then sorted by GroupName and then Name. Except runs only when an
            // excluded table is given, and it also removes duplicates by Table equality. Example
            // with (group, name) pairs: (b,a), (a,z), (a,c) come out as (a,c), (a,z), (b,a).
            SetCreatingNew(false);

            //in die Reihenfolge: nach Name bringen
            var reihenfolgePerDatenverarbeitungssysteminternen = (jederDatenverarbeitungssysteminternenDatenbanktabellenobjektNichtEinbeziehenSiehe != null
                ? datenverarbeitungssysteminternenTabellenobjekte.Except(new[] { jederDatenverarbeitungssysteminternenDatenbanktabellenobjektNichtEinbeziehenSiehe })
                : datenverarbeitungssysteminternenTabellenobjekte)
                .OrderBy(x => x.GroupName)
                .ThenBy(x => x.Name)
                .ToList();

            //den ganz obenan klemmen
            if (ersteDatenverarbeitungssysteminternesTabellenobjekt != null)
            {
                // Remove returns false when the pinned table is absent, but the insert still runs,
                // so the pinned table is listed even if it was excluded or missing from the
                // source.
                reihenfolgePerDatenverarbeitungssysteminternen.Remove(ersteDatenverarbeitungssysteminternesTabellenobjekt);
                reihenfolgePerDatenverarbeitungssysteminternen.Insert(0, ersteDatenverarbeitungssysteminternesTabellenobjekt);
            }

            SetItems(reihenfolgePerDatenverarbeitungssysteminternen, aktuellenDatenverarbeitungssysteminternenTabellenobjekt, null, false, 0);
        }

        /// <summary>
        /// Legt die Werte für die Vervollständigung und Auswahl der Datenverarbeitungssysteminternen Datenbanktabellenobjekte fest, für die Suche nach neuen
        /// </summary>
        /// <param name="ersteDatenverarbeitungssysteminternesTabellenobjekt">Dieser Referenzdatenverarbeitungssysteminternentabellenobjekt wird immer ganz nach oben in die Auswahl gestellt</param>
        public void LoadTables(IEnumerable<Table> datenverarbeitungssysteminternenTabellenobjekte, string aktuellenDateninterneTabelleTabellenname, Table jederDatenverarbeitungssysteminternenDatenbanktabellenobjektNichtEinbeziehenSiehe, bool zeigeSucheTabelleEinfügenAnoderAusSignalisierendenTabelleAlsAlternative, Table ersteDatenverarbeitungssysteminternesTabellenobjekt)
        {
            // A null source gives an empty list, and Except always runs here, so duplicates are
            // dropped even when no table is excluded.
            SetCreatingNew(true);

            //in die Reihenfolge: nach Name bringen
            var reihenfolgePerDatenverarbeitungssysteminternen = (datenverarbeitungssysteminternenTabellenobjekte != null
                ? datenverarbeitungssysteminternenTabellenobjekte.Except(new[] { jederDatenverarbeitungssysteminternenDatenbanktabellenobjektNichtEinbeziehenSiehe }).ToList()
                : new List<Table>())
                .OrderBy(ds => ds.GroupName)
                .ThenBy(x => x.Name)
                .ToList();

            newTableName = aktuellenDateninterneTabelleTabellenname;
            // The placeholder shows the typed name plus a suffix when the flag is set, while
            // newTableName keeps the bare name.
            newTablePlaceholder = new Table { Name = newTableName + (zeigeSucheTabelleEinfügenAnoderAusSignalisierendenTabelleAlsAlternative ? ResourceLookup.GetString(167641124) : string.Empty) };
            // Inserted before pinning, so a pinned table ends up above the placeholder.
            if (zeigeSucheTabelleEinfügenAnoderAusSignalisierendenTabelleAlsAlternative)
            { reihenfolgePerDatenverarbeitungssysteminternen.Insert(0, newTablePlaceholder); }

            //den ganz obenan klemmen
            if (ersteDatenverarbeitungssysteminternesTabellenobjekt != null)
            {
                reihenfolgePerDatenverarbeitungssysteminternen.Remove(ersteDatenverarbeitungssysteminternesTabellenobjekt);
                reihenfolgePerDatenverarbeitungssysteminternen.Insert(0, ersteDatenverarbeitungssysteminternesTabellenobjekt);
            }

            // The placeholder is passed as the current item even when the flag kept it out of the
            // list.
            SetItems(reihenfolgePerDatenverarbeitungssysteminternen, newTablePlaceholder, null, false, 0);
        }

        public Table GetSelectedTable()
        {
            if (GetSelectedItem() == null)
            { return null; }

            // In creating-new mode the placeholder is not a real table, so null is returned, the
            // same as for no selection.
            if (IsCreatingNew() && GetSelectedItem() == newTablePlaceholder)
            { return null; }

            return GetSelectedItem();
        }

        public string GetSelectedTableName()
        {
            if (GetSelectedItem() == null)
            { return null; }

            // Returns the typed name without the suffix, so callers get the name of the table to
            // create.
            if (IsCreatingNew() && GetSelectedItem() == newTablePlaceholder)
            { return newTableName; }

            return GetSelectedItem().Name;
        }
    }
}
