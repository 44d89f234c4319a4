/*
 * Plain request carriers for creating, updating and patching catalog metric entities. Each pairs
 * the entity's text fields with the caller's user name and InitiatorContext, which are public
 * fields rather than properties. No logic runs here, so every value passes through exactly as the
 * caller set it.
 */
using System;

using Morph.Server.BusinessLogic.Catalog;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.DataCatalog
{
	public class CreateMetricEntityRequest
	{
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public string KeyName { get; set; }
        public Guid? ParentId { get; set; }
        public decimal? InitialValue { get; set; }
        public string UserName;
        public InitiatorContext InitiatorContext;
    }

	public class UpdateMetricEntityRequest
	{
        public Guid Id { get; set; }
        public string KeyName { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public string UserName;
        public InitiatorContext InitiatorContext;
    }

	public class PatchMetricEntityRequest
	{
		/// <summary>
		/// A patch request carries the existing CatalogEntity itself, where an update identifies it
		/// only by Id.
		/// </summary>
		public CatalogEntity Entity { get; set; }
		public string KeyName { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public string UserName;
        public InitiatorContext InitiatorContext;
    }
}
