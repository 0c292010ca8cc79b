/*
 * Lists three access outcomes; None, being first, is the default value.
 */
namespace Plugin.Ixtano.App.Wpf.Enums
{
	public enum AccessStatus
	{
		None,
		Success,
		Fail
	}
}
