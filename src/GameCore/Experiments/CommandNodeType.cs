/*
 * Names four command node kinds: none, text, command and group.
 */
namespace GameCore.Experiments
{
	public enum CommandNodeType
	{
		None,
		Text,
		Command,
		Group
	}
}
