namespace Morph.CSContracts.FindActions
{
    /// <summary>
    /// Finds actions of a category, in any of its subcategories or in Subcategory alone.
    /// </summary>
    public class ActionSearchConditionCategory : ActionSearchConditionBase
    {
        public ActionSearchConditionCategory()
            : this(string.Empty)
        {
        }

        /// <summary>Any subcategory of the category.</summary>
        public ActionSearchConditionCategory(string category)
        {
            this.Category = category;
            this.Subcategory = string.Empty;
            this.AnySubcategory = true;
        }

        public ActionSearchConditionCategory(string category, string subcategory)
        {
            this.Category = category;
            this.Subcategory = subcategory;
            this.AnySubcategory = false;
        }

        public string Category { get; set; }

        public string Subcategory { get; set; }

        public bool AnySubcategory { get; set; }
    }
}
