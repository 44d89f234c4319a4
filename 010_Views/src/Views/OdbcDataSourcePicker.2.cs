/*
 * A picker that lists ODBC data sources from both the user and the system lists in one sorted
 * collection and preselects the entry matching a caller-supplied value. The constructor sets its
 * icons, title, column keys, hint and default sort column, and allows the main item to be deleted.
 * LoadSources must be called to fill it.
 */
using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors.ODBC;
using Morph.CSContracts.Localization;

namespace Views
{
   sealed class OdbcDataSourcePicker : SortableCollection<OdbcDataSource>
   {
      public OdbcDataSourcePicker ()
      {
         SetTaskIconKey ("public.svg/morph/settings_48.png");
         SetTreeViewIconKey ("public.svg/morph/settings_48.png");
         SetTitleKey ("Settings");
         SetTypeColumnKey ("TypeName");
         SetNameColumnKey (ResourceStrings.Get (-1197728157));
         SetHintKey (ResourceStrings.Get (-1197718379));
         // The default sort uses the localized text of "TypeName", matching what the type column
         // shows.
         SetDefaultColumnSortName (Localize ("TypeName"));
         SetCanDeleteMainItem (true);
      }
      
      public void LoadSources (OdbcDataSourceType p_odbcDataSourceType, string p_chosenValue)
      {
         OdbcDataSourceListMissable odbcDataSourceListMissable3=new OdbcDataSourceListMissable (OdbcDataSourceType.System);
  	     OdbcDataSourceListMissable odbcDataSourceListMissable4=new OdbcDataSourceListMissable (OdbcDataSourceType.User);
         List<OdbcDataSource> list=new List<OdbcDataSource> ();
         foreach (OdbcDataSource ods in odbcDataSourceListMissable4.Values) list.Add (ods);
         foreach (OdbcDataSource ods in  odbcDataSourceListMissable3.Values) list.Add (ods);
         // Sorts by type name, then by name within each type.
         list=list.OrderBy (x => x.TypeName).ThenBy (by => by.Name).ToList();
         // The selection is resolved only against the list of the requested type; any type other
         // than User uses the system list.
         OdbcDataSource odbcDataSource=p_odbcDataSourceType == OdbcDataSourceType.User ? odbcDataSourceListMissable4.ResolveSelectedValue (p_odbcDataSourceType,p_chosenValue) : odbcDataSourceListMissable3.ResolveSelectedValue (p_odbcDataSourceType,p_chosenValue);
         SetForSelect (list, odbcDataSource, new OdbcDataSourceComparer (), false, 0);
      }

      private string Localize (string p_key)
      {
         return Localizer.Localize (this , p_key);
      }
   }
}
