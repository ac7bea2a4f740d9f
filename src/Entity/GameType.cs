/*
 * String values for a game's type attribute.
 */
namespace Selector.Entity
{
	public static class GameType
	{
		public const string ONE = "one";
		public const string GROUP = "group";
	}
}
