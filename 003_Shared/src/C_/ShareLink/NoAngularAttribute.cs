using System;

namespace RalsaRo.RPC
{
	/// <summary>
	/// Marks a member that is left out of the generated Angular (TypeScript) client types.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public class NoAngularAttribute : Attribute
	{
	}
}
