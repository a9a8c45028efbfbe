/*
 * Holds login-related settings in one shared static instance built on SettingsBase, passing its
 * own type to the base constructor.
 */
using Common.Models;
using Newtonsoft.Json;

namespace FM.Common.Models
{
    public class DaluxFmSettings : SettingsBase
    {
		public static DaluxFmSettings Instance = new DaluxFmSettings();

        public string ExternalLoginButtonText { get; set; }
        public string ExternalLoginText { get; set; }
        /// <summary>
        /// External login counts as available only for realm IDs above 1, so realms 0 and 1 both
        /// hide it.
        /// </summary>
        public bool HasExternalLogin { get { return this.RealmID > 1; } }
        public string ExternalLoginUrl { get; set; }
        public string DaluxIDUrl { get; set; }
        public string ExternalLoginHelperLink { get; set; }
        public int RealmID { get; set; }


        public DaluxFmSettings() : base(typeof(DaluxFmSettings)) { }
    }
}
