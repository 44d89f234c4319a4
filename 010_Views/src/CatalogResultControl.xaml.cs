using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Catalog.Results;
using Morph.CSContracts.Util;
using Views;

/// <summary>
/// Base for views that show one catalog result. The virtual members do nothing by default, and
/// Validate passes unless a subclass overrides it.
/// </summary>
internal abstract class CatalogResultControl : UserControl
{
   private CatalogResultBase _catalogResult;

	protected CatalogResultControl()
	{
	}

	/// <summary>
	/// Retrieves resource key for this control
	/// </summary>
	public virtual string GetResourceKey()
	{
		return "catalogResult";
	}

   /// <summary>
   /// The header of the control's tab in the catalog item window; none by default.
   /// </summary>
   public virtual string GetDescription()
   {
      return string.Empty;
   }

   /// <summary>
   /// Shows result
   /// </summary>
   public virtual void ShowResult(CatalogItemViewBase item)
   {
   }

	/// <summary>
	/// Updates result
	/// </summary>
   public virtual void ShowProperties()
   {
   }

   /// <summary>
   /// Clears up the contents of the control
   /// </summary>
	public virtual void ClearProperties()
   {
   }

   public virtual bool Validate(Action additionalHandler)
   {
      return true;
   }

   /// <summary>
   /// Retrieves underlying source
   /// </summary>
   public CatalogResultBase GetCatalogResult()
   {
      return _catalogResult;
   }

   /// <summary>
   /// Sets underlying source
   /// </summary>
   public void SetCatalogResult(CatalogResultBase value)
   {
      _catalogResult = value;
      // Every assignment refreshes the view, including assigning null or the same result again.
      ShowProperties();
   }

   /// <summary>
   /// Retrieves correct type of catalog result. 
   /// </summary>
   public static CatalogResultControl CreateCatalogResult(CatalogResultType resultType)
   {
      switch (resultType)
      {
         default:
            // Result types without a matching view return null, so callers must check before use.
            // No result type of this version has a view here yet.
            return null;
      }
   }
}
