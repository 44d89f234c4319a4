using Morph.DataDrivers.Computations;
using System;
using System.Windows;

namespace Morph.Wpf.Common.Utils
{
    /// <summary>
    /// This Morph Infrastructure library is runtime platform invarient and, therefore,
    /// cannot invoke WindowStation.Invoke directly. Instead a platform specific implimentation
    /// of the IDispatcher interface is dependency injected into the data driver and
    /// computation scheduler. This platform specific implimentation cannot be provided
    /// directly because then this library, being agnostic, would have a circular
    /// dependancy on some platform specific library that implements the interface.
    /// Instead this platform specific implimentation is to be implimented in the
    /// platform specific presentation (application) tier. This shim is an example.
    /// </summary>
    public class WindowsDispatcherShim : IDispatcher
    {
        public WindowsDispatcherShim()
        {
        }

        private static readonly WindowsDispatcherShim instance = new();
        public static WindowsDispatcherShim Instance => instance;

        /// <summary>
        /// Queues the action without waiting on the application's UI dispatcher, so it can be
        /// called from any thread. It needs Application.Current to exist.
        /// </summary>
        public void BeginInvoke(Action action)
        {
            Application.Current.Dispatcher.BeginInvoke(action); 
        }
    }
}
