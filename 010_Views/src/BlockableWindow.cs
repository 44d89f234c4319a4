/*
 * Contract for windows that can stop and resume accepting user input.
 */
using System.Windows;

interface BlockableWindow
{
	void BlockInput();
	void UnblockInput();
}
