/*
 * Provides a search window whose bindable view model holds search switches, weights and the
 * statistics of the latest search. SearchViewModel raises PropertyChanged through SetProperty only
 * when a value actually changes, so bound controls update only then. ReportResults pushes the hit
 * count and elapsed milliseconds into the view model, and PlaceAtMouse moves the window to the
 * mouse cursor.
 */
using System.Windows;
using Morph.Ai.ActionSearch;
using Morph.CSContracts.Actions;
using System.ComponentModel;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using Microsoft.Web.WebView2.Wpf;
using Microsoft.Web.WebView2.Core;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using System.Windows.Input;

namespace Views
{
    public sealed partial class SearchWindow : Window
    {
        public sealed class SearchViewModel : INotifyPropertyChanged
        {
            /// <summary>
            /// Text, vector and community search all start enabled.
            /// </summary>
            private bool enableTextSearch = true;
            private bool enableVectorSearch = true;
            private bool enableCommunitySearch = true;
            private long elapsed = 0;
            private int searchHitsLength = 0;
            /// <summary>
            /// The name, synonym, vector and text-match weights start at 0, while the community
            /// weight starts at 1.0.
            /// </summary>
            private float nameWeight;
            private float synonymsWeight;
            private float overallVectorSearchWeight;
            private float overallTextMatchWeight;
            private float overallCommunitySearchWeight = 1.0f;

            public bool UseTextSearch
            {
                get => enableTextSearch;
                set => SetProperty(ref enableTextSearch, value);
            }

            public bool UseCommunitySearch
            {
                get => enableCommunitySearch;
                set => SetProperty(ref enableCommunitySearch, value);
            }

            public bool UseVectorSearch
            {
                get => enableVectorSearch;
                set => SetProperty(ref enableVectorSearch, value);
            }

            public long Elapsed
            {
                get => elapsed;
                set => SetProperty(ref elapsed, value);
            }

            public int SearchHitsLength
            {
                get => searchHitsLength;
                set => SetProperty(ref searchHitsLength, value);
            }
            public float NameWeight
            {
                get => nameWeight;
                set => SetProperty(ref nameWeight, value);
            }

            public float SynonymsWeight
            {
                get => synonymsWeight;
                set => SetProperty(ref synonymsWeight, value);
            }

            public float OverallVectorSearchWeight
            {
                get => overallVectorSearchWeight;
                set => SetProperty(ref overallVectorSearchWeight, value);
            }

            public float OverallTextMatchWeight
            {
                get => overallTextMatchWeight;
                set => SetProperty(ref overallTextMatchWeight, value);
            }
            public float OverallCommunitySearchWeight
            {
                get => overallCommunitySearchWeight;
                set => SetProperty(ref overallCommunitySearchWeight, value);
            }
            public event PropertyChangedEventHandler PropertyChanged;
            protected void OnPropertyChanged(string propertyName) =>
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

            /// <summary>
            /// CallerMemberName fills propertyName with the calling property's name, so setters
            /// pass no string. Example: setting UseTextSearch to true while it is already true
            /// returns false and raises nothing; setting it to false stores the value, raises
            /// PropertyChanged for UseTextSearch and returns true.
            /// </summary>
            protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
            {
                // The static Equals compares boxed values and handles null, so one check serves
                // the bool, long, int and float fields.
                if (Equals(field, value)) return false;
                field = value;
                OnPropertyChanged(propertyName);
                return true;
            }

            public void ApplySearchOptions(ActionSearchService.SearchOptions options)
            {
            }
        }

        /// <summary>
        /// Each window gets its own instance; assigning a new one raises no change notification.
        /// </summary>
        public SearchViewModel ViewModel { get; set; } = new SearchViewModel();

        public SearchWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Mouse position is taken relative to this window and converted to screen coordinates.
        /// </summary>
        public void PlaceAtMouse()
        {
            var screenPosition = PointToScreen(Mouse.GetPosition(this));
            // The converted point becomes the window's top-left corner.
            Top = screenPosition.Y;
            Left = screenPosition.X;
        }

        public void RefreshSearchOptions(ref ActionSearchService.SearchOptions options)
        {
        }

        public void ReportResults(int searchHitsLength, long elapsedMs)
        {
            // Each setter notifies only when the value differs, so reporting the same numbers
            // again produces no update.
            ViewModel.SearchHitsLength = searchHitsLength;
            ViewModel.Elapsed = elapsedMs;
        }
    }
}
