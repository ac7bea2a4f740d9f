/*
 * String values for Role.RoleType; MainWindow lays out the section roles in their own way.
 */
namespace Selector.Entity
{
	public static class RoleType
	{
		public const string SECTION = "section";
		public const string STATION = "station";
	}
}
