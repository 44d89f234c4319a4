using System;
using Morph.CSContracts.Entities;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Utility;
using Morph.CSContracts.Forms;


namespace Morph.CSContracts.Entities
{
	/// <summary>
	/// Property attribute for the visual editor.
	/// Added to prevent properties with similar name inclusion in the property grid.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class VisualPropertyAttribute : Attribute
	{
		/// <summary>
		/// Default constructor for the class.
		/// </summary>
		public VisualPropertyAttribute()
		{
		} // ctor
	} // end VisualPropertyAttribute
}
