/*
 * Keeps two in-memory lists of contact persons, general and supplier, and mirrors them into two
 * SQLite tables through the ProgramCacheBase hooks. LoadRemoteData fetches both lists from the
 * service, wraps each contact in ExtendedMobileContactPerson and then calls FinishedUpdating.
 * SaveToCache wipes both tables and inserts the current lists, and LoadFromCache reads them back.
 * The building lookups filter the in-memory lists by ID and return an empty list while nothing has
 * been loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Caching;
using FM.Service;
using SQLite;
namespace FM.Common.Caching
{
    public class ContactPersonCache : ProgramCacheBase
    {
        public List<ExtendedMobileContactPerson> SupplierContactPersons { get; private set; } 
        public List<ExtendedMobileContactPerson> ContactPersons { get; private set; } 
        public ContactPersonCache(ExtendedSQLiteConnection database) : base(database)
        {
            Database.CreateTable<SupplierContactPersonEntry>();
            Database.CreateTable<ContactPersonEntry>();
        }

        public override void Clear()
        {
            lock (Database) {
                Database.DeleteAll<SupplierContactPersonEntry>();
                Database.DeleteAll<ContactPersonEntry>();
            }
        }

        /// <summary>
        /// Always returns true, even when both tables are empty, so an empty cache counts as a
        /// successful load here.
        /// </summary>
        protected override bool LoadFromCache()
        {
            lock (Database) {
                SupplierContactPersons =
                    (from x in Database.Table<SupplierContactPersonEntry>().ToList() select x.Data).ToList();
                ContactPersons =
                    (from x in Database.Table<ContactPersonEntry>().ToList() select x.Data).ToList();

            }
            return true;
        }

        protected override void LoadRemoteData()
        {
            // LoadRemoteFailed is passed as the error callback; on success both lists are replaced
            // before FinishedUpdating is signalled.
            WS.S.BeginGetContactPersons(LoadRemoteFailed,r =>
            {
                SupplierContactPersons =
                    (from x in r.SupplierContactPersons select new ExtendedMobileContactPerson(x)).ToList();
                ContactPersons = (from x in r.ContactPersons select new ExtendedMobileContactPerson(x)).ToList(); 
                FinishedUpdating();
            });
        }
        protected override void SaveToCache()
        {
            // Both tables are emptied first so a save replaces the previous contents instead of
            // adding to them.
            DeleteAll();
            lock(Database)
            {
                Database.InsertAll(from x in SupplierContactPersons select new SupplierContactPersonEntry(){Data = x});
                Database.InsertAll(from x in ContactPersons select new ContactPersonEntry(){Data = x });
            }
        }
        void DeleteAll()
        {
            lock(Database)
            {
                Database.DeleteAll<SupplierContactPersonEntry>();
                Database.DeleteAll<ContactPersonEntry>();
            }
        }
        public List<ExtendedMobileContactPerson> GetContactPersonsForBuilding(List<int> list)
        {
            // Matches on MasterID against the given IDs; for example [5, 9] keeps the contacts
            // whose MasterID is 5 or 9. Before any load ContactPersons is null and an empty list
            // is returned instead of null.
            return ContactPersons?.Where(x => list.Contains(x.MasterID)).ToList() ??  new List<ExtendedMobileContactPerson>();
        }

        public List<ExtendedMobileContactPerson> GetSupplierContactPersonsForBuilding(
            List<int> list)
        {
            // Same filtering as above for supplier contacts, but matched on CompanyMasterID rather
            // than MasterID.
            return SupplierContactPersons?.Where(x => list.Contains(x.CompanyMasterID)).ToList() ?? new List<ExtendedMobileContactPerson>();
        }
    }
    public class ExtendedMobileContactPerson : MobileContactPerson
    {
        public ExtendedMobileContactPerson()
        {
        }

        public ExtendedMobileContactPerson(MobileContactPerson contact)
        {
            // HasPhoneNumber is true only if the number, with plus signs, spaces and slashes
            // removed, parses as a 64-bit integer: "+47 22 33/44" becomes "47223344" and passes,
            // "22-33" fails on the dash, and a null number leaves it false.
            if (contact.PhoneNumber != null)
            {
                string s = contact.PhoneNumber.Replace("+", "").Replace(" ", "").Replace("/", "");
                Int64 temp;
                HasPhoneNumber = Int64.TryParse(s, out temp);
            }
            MasterID = contact.MasterID;
            Company = contact.Company;
            Description = contact.Description;
            Title = contact.Title;
            CompanyMasterID = contact.CompanyMasterID;
            SectionMasterID = contact.SectionMasterID;
            ContactType = contact.ContactType;
            Name = contact.Name;
            Email = contact.Email;
            PhoneNumber = contact.PhoneNumber;
            HasDescription = !string.IsNullOrEmpty(contact.Description);
        }

        public bool HasPhoneNumber { get; set; }

        public bool HasDescription { get; set; }
        /// <summary>
        /// Gives Title when it is non-empty, otherwise Description, otherwise an empty string.
        /// </summary>
        public string Details
        {
            get
            {
                if (!string.IsNullOrEmpty(Title))
                    return Title;
                if (!string.IsNullOrEmpty(Description))
                    return Description;
                return "";
            }
        }
    }

    /// <summary>
    /// The two entry types give supplier and general contacts separate tables with the same stored
    /// shape.
    /// </summary>
    class SupplierContactPersonEntry : CacheEntry<ExtendedMobileContactPerson>
    {
        public SupplierContactPersonEntry()
        {
        }
    }

    class ContactPersonEntry : CacheEntry<ExtendedMobileContactPerson>
    {
        public ContactPersonEntry()
        {
        }
    }
}
