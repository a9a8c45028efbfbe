/*
 * Memberless marker attribute allowed only on properties and fields.
 */
using System;

namespace RalsaRo.RPC
{
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public class NoAngularAttribute : Attribute
	{
	}
}
