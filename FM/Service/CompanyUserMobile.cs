/*
 * Identifies a company user by master ID, name and email; the empty constructor leaves both
 * strings null.
 */
namespace FM.Service
{
	using System.Reflection;

	[Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public class CompanyUserMobile
	{
		//Constructor
		public CompanyUserMobile()
		{
		}

		#region properties

		public int MasterID { get; set; }

		public string Name { get; set; }

		public string Email { get; set; }

		#endregion
	}
}
