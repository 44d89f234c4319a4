/*
 * Help host: show, hide, open help, and a settable main window.
 */
using System.Windows;

interface HelpHost
{
	void Show();
	void Hide();
	void OpenHelp();
	Morph.MainWindow MainWindow { get; set; }
}
