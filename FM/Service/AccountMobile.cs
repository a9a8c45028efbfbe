/*
 * Pairs an account's integer ID with a double amount; both read as zero when never assigned.
 */
namespace FM.Service
{
	using System.Reflection;

	[Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public class AccountMobile
	{
		//Constructor
		public AccountMobile()
		{
		}

		#region properties

		public int AccountMasterID { get; set; }

		public double Amount { get; set; }

		#endregion
	}
}
