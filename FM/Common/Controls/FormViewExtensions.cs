/*
 * Declares a static class, FormViewExtensions, which has no members.
 */
namespace FM.Common.Controls
{
	public static class FormViewExtensions
	{
	}
}
