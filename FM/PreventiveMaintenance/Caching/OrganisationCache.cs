/*
 * Cache for the organisation structure: one response from the web service, stored as a single
 * SQLite row and exposed through list properties and lookups. LoadFromCache and LoadRemoteData
 * fill the same field, and SaveToCache replaces the stored row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Caching;
using Common.Models;
using FM.Service;

namespace FM.PreventiveMaintenance.Caching
{
	public class OrganisationCache : ProgramCacheBase
	{
		private ResponseOrganisationStructure organisation;

		public List<Section> Sections => organisation?.Sections;
		public List<SectionUser> SectionUsers => organisation?.Users;
		public List<RPC_Account> Accounts => organisation?.Accounts;
		public List<RPC_Project> Projects => organisation?.Projects;
		public List<RPC_Company> ExternalExecutors => organisation?.Companies;
		public List<RPC_ServiceAgreement> ServiceContracts => organisation?.ServiceContracts;
		/// <summary>
		/// These two lists are never null; the others stay null until data has been loaded.
		/// </summary>
		public List<CompanyUserMobile> OwnCompanyEmployees => organisation?.OwnCompanyEmployees ?? new List<CompanyUserMobile>();
		public List<WorkOrderPriority> WorkOrderPriorities => organisation?.WorkOrderPriorities ?? new List<WorkOrderPriority>();

		public OrganisationCache(ExtendedSQLiteConnection database)
			: base(database)
		{
			database.CreateTable<OrganisationEntry>();
		}

		/// <summary>
		/// The method is async void, so the exception is caught here and passed to
		/// LoadRemoteFailed.
		/// </summary>
		protected override async void LoadRemoteData()
		{
			try
			{
				organisation = await WS.S.GetOrganisationStructureAsync();
				FinishedUpdating();
			}
			catch (Exception e)
			{
				LoadRemoteFailed(e);
			}
		}

		protected override void SaveToCache()
		{
			// Deleting before inserting keeps the table at one entry at most.
			Database.DeleteAll<OrganisationEntry>();
			Database.Insert(new OrganisationEntry { Data = organisation });
		}

		protected override bool LoadFromCache()
		{
			var entry = Database.Table<OrganisationEntry>().FirstOrDefault();
			if (entry == null)
			{
				return false;
			}
			organisation = entry.Data;
			return true;
		}

		public override void Clear()
		{
			lock (Database)
			{
				Database.DeleteAll<OrganisationEntry>();
			}
		}

		public SectionUser FindCurrentUser()
		{
			// Finds the user whose Email matches the signed-in user's email, ignoring case;
			// returns null when nothing is loaded or no user matches.
			return SectionUsers?.FirstOrDefault(u => string.Equals(u.Email, UserData.Email, StringComparison.OrdinalIgnoreCase));
		}

		public RPC_Account GetAccount(int masterID)
		{
			return Accounts?.FirstOrDefault(a => a.MasterID == masterID);
		}

		public RPC_ServiceAgreement GetServiceAgreement(int masterID)
		{
			return ServiceContracts?.FirstOrDefault(a => a.MasterID == masterID);
		}

		public List<RPC_Account> GetAccounts(List<int> masterIDs)
		{
			// A null ID list matches nothing and returns an empty list; unloaded data returns
			// null.
			return Accounts?.Where(a => masterIDs?.Contains(a.MasterID) == true).ToList();
		}

		private class OrganisationEntry : CacheEntry<ResponseOrganisationStructure>
		{
		}
	}
}
