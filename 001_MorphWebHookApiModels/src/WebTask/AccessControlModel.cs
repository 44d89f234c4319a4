/*
 * Access-rule models: each subclass reports its own kind through the abstract AuthType, and the
 * base Type property exposes that kind.
 */
using Morph.WebHook.ApiModels.Extensions;
using System;

namespace Morph.WebHook.ApiModels.WebTask
{
	public enum AccessControlType
	{
		None = 0,
		Email,
		Anyone,
		SingleUse,
	}

	public abstract class AccessControlModel
	{		
		protected abstract AccessControlType AuthType();

		/// <summary>
		/// The setter discards every assignment, so Type always reports the subclass's kind. A
		/// deserializer can still assign the property, but the assigned value has no effect.
		/// </summary>
		public AccessControlType Type { get => AuthType(); set { } }
	}

	public class EmailBasedAccessModel : AccessControlModel
	{
		protected override AccessControlType AuthType()
			=> AccessControlType.Email;

		public string[] Domains { get; set; }
		public string[] Emails { get; set; }
	}

	public class AnyoneAccessModel : AccessControlModel
	{
		protected override AccessControlType AuthType()
			=> AccessControlType.Anyone;		
	}

	public class SingleUseAccessModel : AccessControlModel
	{
		protected override AccessControlType AuthType()
			=> AccessControlType.SingleUse;

		public DateTime[] ResetAtTimes { get; set; }
	}
}
