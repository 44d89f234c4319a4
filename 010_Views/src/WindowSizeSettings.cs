#pragma warning disable

using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Logging;
using Morph.CSContracts.PdfReporting;
using Morph.CSContracts.Util;
using Morph.DataConnectors;
using Morph.FileBrowser;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;
using Views;
using FileSystemActionHelper = Morph.Workflow.FileSystemActionHelper;
using Size = Morph.CSContracts.Configuration.Size;

internal sealed class WindowSizeSettings
{
    private Size windowSize = new Size("RemoteServer");

    public WindowSizeSettings()
    {

    }

    public Size GetWindowSize()
    {
        return windowSize;
    }

    public void SetWindowSize(Size value)
    {
        windowSize = value;
    }

    public void LoadWindowSize(XElement element)
    {
        GetWindowSize().Read(element);
    }

    public void SaveWindowSize(XElement element)
    {
        // The virtual screen dimensions are stored here, not the window's own size.
        // MatchesScreenSize compares against them on the next run.
        GetWindowSize().Width = (int)SystemParameters.VirtualScreenWidth;
        GetWindowSize().Height = (int)SystemParameters.VirtualScreenHeight;
        GetWindowSize().Save(element);
    }

    /// <summary>
    /// This is true when nothing was stored yet, or when the stored values equal the current
    /// virtual screen. A change in monitor layout makes it false.
    /// </summary>
    public bool MatchesScreenSize()
    {
        return GetWindowSize().IsEmpty
               || (GetWindowSize().Width == (int)SystemParameters.VirtualScreenWidth
                   && GetWindowSize().Height == (int)SystemParameters.VirtualScreenHeight);
    }
}
