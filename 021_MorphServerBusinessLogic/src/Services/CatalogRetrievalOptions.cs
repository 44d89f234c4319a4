/*
 * Holds the flags that tell catalog retrieval which parts of an item to load, plus four shared
 * presets and two copy methods that change only IncludeRelated.
 */
namespace Morph.Server.BusinessLogic.Services
{
    public class CatalogRetrievalOptions
    {

        /// <summary>
        /// The presets are single static instances with public setters, so setting a flag on one
        /// changes it for every caller; use WithRelated or WithoutRelated to get a private copy
        /// instead.
        /// </summary>
        public static CatalogRetrievalOptions None { get; } = new CatalogRetrievalOptions
        {
            IncludeCommands = false,
            IncludeMetadata = false,
            IncludeAnalysisView = false,
            IncludePreviewData = false
        };

        /// <summary>
        /// IncludeRelated is left at its default of false here and in None.
        /// </summary>
        public static CatalogRetrievalOptions ItemWithAnalysisView { get; } = new CatalogRetrievalOptions
        {
            IncludeCommands = false,
            IncludeMetadata = false,
            IncludeAnalysisView = true,
            IncludePreviewData = false
        };

        
        /// <summary>
        /// Differs from ItemWithAllMetadata only in IncludeRelated.
        /// </summary>
        public static CatalogRetrievalOptions ItemWithMetadata { get; } = new CatalogRetrievalOptions
        {
            IncludeCommands = true,
            IncludeMetadata = true,
            IncludeAnalysisView = true,
            IncludePreviewData = true, 
            IncludeRelated = false,
        };

        public static CatalogRetrievalOptions ItemWithAllMetadata { get; } = new CatalogRetrievalOptions
        {
            IncludeCommands = true,
            IncludeMetadata = true,
            IncludeAnalysisView = true,
            IncludePreviewData = true,
            IncludeRelated = true// will include Related references
        };

        public bool IncludeMetadata { get; set; }
        
        public bool IncludeAnalysisView { get; set; }

        public bool IncludeCommands { get; set; }
        public bool IncludePreviewData { get; set; }

        public bool IncludeRelated { get; set; }

        public CatalogRetrievalOptions WithoutRelated()
        {
            // MemberwiseClone copies all five flags, and since they are plain bools the copy
            // shares nothing with the original, so the preset it came from stays unchanged.
            var mine = (CatalogRetrievalOptions) MemberwiseClone();
            mine.IncludeRelated = false;
            return mine;
        }

        public CatalogRetrievalOptions WithRelated()
        {
            var mine = (CatalogRetrievalOptions) MemberwiseClone();
            mine.IncludeRelated = true;
            return mine;
        }
    }
}
