/*
 * Adds a pre-order walk over a JToken's descendants: each child is yielded, then its whole
 * subtree, before the next sibling, and the starting token itself is never yielded.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace GameCore
{

	public static class JsonNetExtension   {

        /// <summary>Enumerates all descendant tokens, depth first</summary>
        /// <returns>Descendant tokens</returns>
        public static IEnumerable<JToken> DeepChildren(this JToken token)
        {
            foreach (JToken child in token.Children())
            {
                yield return child;
                foreach (var descendant in child.DeepChildren())
                    yield return descendant;
            }
        }

	}
}
