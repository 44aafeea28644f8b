/*
 * Requires implementers to expose a settable dictionary from object keys to bool flags.
 */
namespace GameCore
{
	using System.Collections.Generic;

	public interface IUIValue
	{
		Dictionary<object, bool> uiUpToDateDict { get; set; }
	}

}
