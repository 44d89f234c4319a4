/*
 * WPF control that keeps a caller-supplied Morph.MainWindow, forwards settings loading and saving
 * to mainScreen, and gives mi its command bindings.
 */
namespace App.Views {
    
    
    /// <summary>
    /// MainScreenHost
    /// </summary>
    internal sealed partial class MainScreenHost : System.Windows.Controls.UserControl, mi {
        
        /// <summary>
        /// Stays null until SetMainWindow runs, so GetMainWindow returns null before then.
        /// </summary>
        private Morph.MainWindow mainWindow;
        
        public MainScreenHost() => InitializeComponent();
        public Morph.MainWindow GetMainWindow() => mainWindow;
        public void SetMainWindow(Morph.MainWindow window) => mainWindow = window;
        public void ShowStartScreen() { }
        public void Hide() { }
        public void ExecuteCommand(string commandName) { }
        public void LoadSettings() => mainScreen.ReadSettings();
        public void StoreSettings() => mainScreen.SaveSettings();

        /// <summary>
        /// Hands mi the control's own inherited binding collection, not a separate one.
        /// </summary>
        System.Windows.Input.CommandBindingCollection mi.CommandBindings => this.CommandBindings;
    }
}
