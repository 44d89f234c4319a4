using System.Threading.Tasks;
using System.Windows.Controls;
using Morph;
using Morph.CSContracts.Catalog;
using Morph.DataDrivers.FileManager.Locations;

namespace Views
{
  internal sealed partial class MainScreenHost
    : UserControl
    , HelpHost
  {
    public MainScreenHost()
    {
      InitializeComponent();
    }

    #region Methods

    /// <summary>
    /// Opens the help associated with the application.
    /// </summary>
    public void OpenHelp() => Global.OpenHelp();

    /// <summary>
    /// Gets or sets the MainWindow that contains this control.
    /// </summary>
    public global::Morph.MainWindow MainWindow { get; set; }

    /// <summary>
    /// The file manager panel this host shows (the navigation panel adds dropped files to the catalog through it).
    /// </summary>
    public global::Morph.FileManager.MainScreenControl YamlFileManagerAppPanel => mainScreen;

    /// <summary>
    /// Initializes the hosted screen and activates its commands.
    /// </summary>
    public void Show()
    {
      // The screen's service is initialized before it is linked to this host and before commands
      // are turned on.
      mainScreen.InitializeService();
      mainScreen.AppControl = this;
      // This host is registered as the file-operation engine each time Show runs.
      FileOperationService.SetEngine( this );
      // Commands are switched on last, once the screen is set up and linked to this host; Hide
      // switches them off again.
      mainScreen.CommandManager.SetActive( true );
    }

    /// <summary>
    /// Ensure that commands are deactivated.
    /// </summary>
    public void Hide() => mainScreen.CommandManager.SetActive( false );

    /// <summary>
    /// Opens the specified folder on the server.
    /// </summary>
    public async Task OpenServerFolderAsync( string folderPath )
    {
      // The call is awaited, so any exception from the screen reaches the caller of this method.
      await mainScreen.OpenServerFolder( folderPath );
    }

    /// <summary>
    /// Downloads the specified file from the server.
    /// </summary>
    public async Task DownloadServerFileAsync( string fileName )
    {
      await mainScreen.DownloadServerFile( fileName );
    }

    /// <summary>
    /// Opens the location of the specified catalog item.
    /// </summary>
    public async Task OpenCatalogItemAsync( CatalogItem catalogItem )
    {
      await mainScreen.OpenLocationFromCatalog( catalogItem );
    }

    /// <summary>
    /// Gets or opens a local location or directory.
    ///</summary>
    public async Task GetOrOpenLocalLocationAsync( string locationName )
    {
      // The hosted screen decides whether to reuse an open location or open a new one; this host
      // only forwards the name.
      await mainScreen.GetOrOpenLocalLocation( locationName );
    }

    /// <summary>
    /// Select a location in the manifestation.
    /// </summary>
    public void SelectLocation( ILocation location )
    {
      // Unlike the other location calls, selection runs synchronously and returns nothing to
      // await.
      mainScreen.SelectLocation( location );
    }

    /// <summary>
    /// Refreshes the specified location.
    /// </summary>
    public async Task RefreshLocationAsync( ILocation location )
    {
      await mainScreen.RefreshLocation( location );
    }

    /// <summary>
    /// Reads the settings relevant for this control.
    /// </summary>
    public void ReadSettings() => mainScreen.ReadSettings();

    /// <summary>
    /// Saves the settings relevant for this control.
    /// </summary>
    public void SaveSettings() => mainScreen.SaveSettings();

    #endregion
  }
}
