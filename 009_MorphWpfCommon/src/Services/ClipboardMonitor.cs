/*
 * Reports clipboard changes by adding a WPF window's handle to the Win32 clipboard viewer chain
 * and raising ClipboardChanged on each WM_DRAWCLIPBOARD. Start records the window, joins the
 * chain, keeps the next viewer and hooks the window's messages. Stop undoes these steps and also
 * runs on Dispose and when the window starts closing. Instance exposes a shared monitor, and the
 * public constructor still allows separate monitors.
 */
namespace Morph.Wpf.Common.Services
{
    using Morph.FSContracts;
    using System;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Interop;

    public class ClipboardMonitor : IDisposable
    {
        [DllImport("user32.dll")]
        private static extern IntPtr SetClipboardViewer(IntPtr hWndNewViewer);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool ChangeClipboardChain(IntPtr hWnd, IntPtr hWndNext);

        [DllImport("user32.dll")]
        private static extern int SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Next window in the viewer chain, to which clipboard messages must be forwarded so later
        /// viewers keep receiving them.
        /// </summary>
        private IntPtr m_nextClipboardViewer;
        private Window? m_wnd;
        private IntPtr m_windowHandle;
        private static readonly ClipboardMonitor instance = new ClipboardMonitor();

        public event EventHandler? ClipboardChanged;

        public ClipboardMonitor() { }

        public void Dispose()
        {
            Stop();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The window must already have a handle, for example after SourceInitialized, because
        /// WindowInteropHelper reports zero before then.
        /// </summary>
        public void Start(Window wnd)
        {
            m_wnd = wnd;
            m_windowHandle = new WindowInteropHelper(m_wnd).Handle;
            m_wnd.Closing += OnWindowClosing;
            m_nextClipboardViewer = SetClipboardViewer(m_windowHandle);
            HwndSource.FromHwnd(m_windowHandle).AddHook(WndProc);
        }

        public void Stop()
        {
            // A zero handle means the monitor was never started or was already stopped, so
            // repeated Stop or Dispose calls do nothing.
            if (m_windowHandle != IntPtr.Zero)
            {
                HwndSource.FromHwnd(m_windowHandle)?.RemoveHook(WndProc);
                ChangeClipboardChain(m_windowHandle, m_nextClipboardViewer);
                m_wnd.Closing -= OnWindowClosing;
                m_wnd = null;
                m_windowHandle = IntPtr.Zero;
            }
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case Win32Native.WM_DRAWCLIPBOARD:
                    OnClipboardChanged(new EventArgs());
                    if (m_nextClipboardViewer != IntPtr.Zero)
                    {
                        SendMessage(m_nextClipboardViewer, msg, wParam, lParam);
                    }
                    break;

                // Another viewer is leaving the chain: wParam is that window and lParam its
                // successor. If it was our next viewer we link past it, otherwise the message is
                // passed on.
                case Win32Native.WM_CHANGECBCHAIN:
                    if (wParam == m_nextClipboardViewer)
                    {
                        m_nextClipboardViewer = lParam;
                    }
                    else
                    {
                        SendMessage(m_nextClipboardViewer, msg, wParam, lParam);
                    }
                    break;
            }

            // handled is never set, so the message still reaches other hooks and the window's
            // default processing.
            return IntPtr.Zero;
        }

        private void OnWindowClosing(object? sender, System.ComponentModel.CancelEventArgs e)
        {
            Dispose();
        }

        private void OnClipboardChanged(EventArgs e)
        {
            ClipboardChanged?.Invoke(this, e);
        }

        public static ClipboardMonitor Instance
        {
            get
            {
                return instance;
            }
        }
    }
}
