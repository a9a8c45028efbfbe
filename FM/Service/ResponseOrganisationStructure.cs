/*
 * Returns an organisation structure in one response: sections and their users, accounts, projects,
 * companies, priorities and work order types as strings, service contracts, a language, own
 * company employees, work order priorities and all topics.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;

namespace FM.Service
{
    [Obfuscation( ApplyToMembers = true, Feature = "renaming", Exclude = true )]
    public class ResponseOrganisationStructure
    {
        public List<Section> Sections { get; set; }
        public List<SectionUser> Users { get; set; }
        public List<RPC_Account> Accounts { get; set; }
        public List<RPC_Project> Projects { get; set; }
        public List<RPC_Company> Companies { get; set; }
        public List<String> Priorities { get; set; }
        public List<String> WorkOrderTypes { get; set; }
        public List<RPC_ServiceAgreement> ServiceContracts { get; set; }
        public String Language { get; set; }
        /// <summary>
        /// OwnCompanyEmployees and AllTopics are optional; no list here is initialized, so any of
        /// them may be null.
        /// </summary>
        [DataMember( IsRequired = false )]
        public List<CompanyUserMobile> OwnCompanyEmployees { get; set; }
        public List<WorkOrderPriority> WorkOrderPriorities { get; set; }
        [DataMember( IsRequired = false )]
        public List<TopicMobile> AllTopics { get; set; }
    }
}
