using System.Collections.Generic;

namespace Morph.DataDrivers.OAuth2.Helpers
{
	/// <summary>
	/// A reply model that can be filled from the key/value pairs of a form-encoded reply
	/// ("a=1&amp;b=2"), as older OAuth servers send instead of JSON.
	/// </summary>
	public interface ICanDeserializeFromDict
	{
		void SetProperties(Dictionary<string, string> dict);
	}
}
