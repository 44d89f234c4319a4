using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using Morph.Ai.ActionSearch;

namespace Views
{
    public sealed partial class ColumnSearchWindow
    {
        /// <summary>
        ///     The view model of the search window
        /// </summary>
        public sealed class SearchViewModel: INotifyPropertyChanged
        {
            /// <summary>
            /// Text, vector and community search start enabled, and the community weight starts at
            /// 1 while the other weights start at 0.
            /// </summary>
            public SearchViewModel()
            {
            }

            #region Instance fields

            /// <summary>
            ///     Whether to use the text search engine
            /// </summary>
            private bool useTextSearch = true;

            /// <summary>
            ///     Whether to use the vector search engine
            /// </summary>
            private bool useVectorSearch = true;

            #endregion

            #region Properties

            /// <summary>
            ///     Whether to use the text search engine
            /// </summary>
            public bool UseTextSearch {
                get {
                    return useTextSearch;
                }
                set {
                    SetField(ref this.useTextSearch, value, ResourceStrings.hzz(-1197545695));
                }
            }

            /// <summary>
            ///     Whether to use the community search engine
            /// </summary>
            public bool UseCommunitySearch {
                get {
                    return useCommunitySearch;
                }
                set {
                    SetField(ref this.useCommunitySearch, value, ResourceStrings.hzz(-1197545707));
                }
            }

            /// <summary>
            ///     Whether to use the vector search engine
            /// </summary>
            public bool UseVectorSearch {
                get {
                    return useVectorSearch;
                }
                set {
                    SetField(ref this.useVectorSearch, value, ResourceStrings.hzz(-1197545716));
                }
            }

            /// <summary>
            ///     The elapsed time of the last search
            /// </summary>
            public long Elapsed {
                get {
                    return elapsed;
                }
                set {
                    SetField(ref this.elapsed, value, ResourceStrings.hzz(-1197545498));
                }
            }

            /// <summary>
            ///     The number of search hits
            /// </summary>
            public int SearchHitsLength {
                get {
                    return searchHitsLength;
                }
                set {
                    SetField(ref this.searchHitsLength, value, ResourceStrings.hzz(-1197545520));
                }
            }

            /// <summary>
            ///     The weight of the name in search results
            /// </summary>
            public float NameWeight {
                get {
                    return nameWeight;
                }
                set {
                    SetField(ref this.nameWeight, value, ResourceStrings.hzz(-1197545527));
                }
            }

            /// <summary>
            ///     The weight of the synonyms in search results
            /// </summary>
            public float SynonymsWeight {
                get {
                    return this.synonymsWeight;
                }
                set {
                    SetField(ref this.synonymsWeight, value, ResourceStrings.hzz(-1197545544));
                }
            }

            /// <summary>
            ///     The weighting of the vector search hits in the overall search results
            /// </summary>
            public float OverallVectorSearchWeight {
                get {
                    return overallVectorSearchWeight;
                }
                set {
                    SetField(ref this.overallVectorSearchWeight, value, ResourceStrings.hzz(-1197545581));
                }
            }

            /// <summary>
            ///     The weighting of the text search matches in the overall search results
            /// </summary>
            public float OverallTextMatchWeight {
                get {
                    return this.overallTextMatchWeight;
                }
                set {
                    SetField(ref this.overallTextMatchWeight, value, ResourceStrings.hzz(-1197545869));
                }
            }

            /// <summary>
            ///     The weighting of the community brands / classes search results
            /// </summary>
            public float OverallCommunitySearchWeight {
                get {
                    return overallCommunitySearchWeight;
                }
                set {
                    SetField(ref this.overallCommunitySearchWeight, value, ResourceStrings.hzz(-1197545874));
                }
            }

            #region Events

            /// <summary>
            ///     Broadcast a change to this object's properties
            /// </summary>
            public event PropertyChangedEventHandler PropertyChanged;
            #endregion
            #endregion

            #region Internal and private members
            protected void RaisePropertyChanged(string propertyName)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }

            /// <summary>
            /// Returns true only when the value differed and the change was raised, using default
            /// equality for T.
            /// </summary>
            protected bool SetField<T>(ref T field, T value, string propertyName)
            {
                bool flag = EqualityComparer<T>.Default.Equals(field, value);
                bool result;
                if (flag)
                {
                    result = false;
                }
                else
                {
                    field = value;
                    this.RaisePropertyChanged(propertyName);
                    result = true;
                }
                return result;
            }

            /// <summary>
            ///     The elapsed time of the last search
            /// </summary>
            private long elapsed;

            /// <summary>
            ///     The number of search hits
            /// </summary>
            private int searchHitsLength;

            /// <summary>
            ///     The weight of the name in search results
            /// </summary>
            private float nameWeight;

            /// <summary>
            ///     The weight of the synonyms in search results
            /// </summary>
            private float synonymsWeight;

            /// <summary>
            ///     The weighting of the vector search hits in the overall search results
            /// </summary>
            private float overallVectorSearchWeight;

            /// <summary>
            ///     The weighting of the text search matches in the overall search results
            /// </summary>
            private float overallTextMatchWeight;

            /// <summary>
            ///     Whether to use the community search engine
            /// </summary>
            private bool useCommunitySearch = true;

            /// <summary>
            ///     The overall weight of the community brands / classes search results
            /// </summary>
            private float overallCommunitySearchWeight = 1.0f;

            #endregion

            #region Methods

            /// <summary>
            /// Accepts search options but currently changes no field.
            /// </summary>
            public void LoadSearchOptions(ActionSearchService.SearchOptions options)
            {
            }
            #endregion
        }

        #region Constructors

        /// <summary>
        ///     Constructor
        /// </summary>
        public ColumnSearchWindow()
        {
            this.InitializeComponent();
        }
        #endregion

        #region Instance fields

        /// <summary>
        ///     The bound view model of the window
        /// </summary>
        private SearchViewModel viewModel = new SearchViewModel();

        #endregion

        #region Properties

        /// <summary>
        ///     The bound view model of the window
        /// </summary>
        public SearchViewModel ViewModel {
            get {
                return this.viewModel;
            }
            set {
                this.viewModel = value;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        ///     Position the window at the current mouse position
        /// </summary>
        public void PositionNearMouse()
        {
            // The mouse position is taken relative to this window and converted to screen coordinates.
            var screenPosition = this.PointToScreen(Mouse.GetPosition(this));
            this.Top = screenPosition.Y;
            this.Left = screenPosition.X;
        }

        /// <summary>
        /// Leaves the passed options unchanged.
        /// </summary>
        public void ApplySearchOptions(ref ActionSearchService.SearchOptions options)
        {
        }

        /// <summary>
        ///     Display the search results
        /// </summary>
        /// <param name="hitsLength">The number of search results</param>
        /// <param name="elapsed">The elapsed time in miliseconds</param>
        public void SetSearchResults(int hitsLength, long elapsed)
        {
            ViewModel.SearchHitsLength = hitsLength;
            ViewModel.Elapsed = elapsed;
        }
        #endregion
    }
}
