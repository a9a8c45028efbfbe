using System;
using System.Collections.Generic;
using System.Linq;
using RalsaRo.Xml;
using System.Reflection;

namespace FM.Service
{
		#region Config
		// config class for customer
		[Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
		public class Config 
		{
			// name of the configuration/instance
			public string Name { get;set;}			
			// customer ID - a GUID identifying the customer
			public string CustomerId { get;set;}			
			// domain for the instance (not including stack)
			public string Domain { get;set;}			
			// URL for UI
			public string ClientUrl { get;set;}			
			// URL for the service
			public string ServiceUrl { get;set;}			
			// SQL Connection string
			public string ConnectionString { get;set;}			
			// Does this instance contain services, or is it statefull
			public bool ContainsService { get;set;}			
			// The ID of the customer on the realm/ownership/instance registry 
			public int IdRealm { get;set;}			
			// When true the account is out of service
			public bool MaintenanceMode { get;set;}			
			// When true the account is set to debug ElasticSearch
			public bool DebugElastic { get;set;}			
			// Customized Language identifier
			public string CustomLanguage { get;set;}			
			// A JSON Struct with some specific configuration values.
			public string DocumentSyncConfig { get;set;}			
			// If the customer has an external PMUpdateService
			public string ExternalPMUpdateService { get;set;}			
			// If the customer has an external Economy Service
			public string ExternalEconomyService { get;set;}			
			// If the customer has an external Energy Service
			public string ExternalEnergyService { get;set;}			
			// If the customer has an external User Service
			public string ExternalUserService { get;set;}			
			// API Key for an external helpdesk service.
			public string ExternalHelpdeskServiceAPIKey { get;set;}			
			// Overrides the tag used on BimServer to load the right bim model.
			public string BimAppTagOverride { get;set;}			
			// Base URL for the ID Service
			public string DaluxIDServiceBaseUrl { get;set;}			
			// ID token for this instance
			public string DaluxIDToken { get;set;}			
			// Base URL for the Bim Service
			public string BimServiceBaseUrl { get;set;}			
			// Bim Service token for this instance
			public string BimServiceToken { get;set;}			
			// Elastic Search node
			public string ElasticSearchNode { get;set;}			
			// Elastic Search index
			public string ElasticSearchIndex { get;set;}			
			// Base URL for the BinaryStore Service
			public string BinaryStoreServiceUrl { get;set;}			
			// BinaryStore token for this instance
			public string BinaryStoreToken { get;set;}			
			// Base URL for the mail system
			public string DaluxMailSystemUrl { get;set;}			
			// Url for the web client
			public string BBRClientUrl { get;set;}
            // The directory path in sftp
            public string SftpPath { get;set;}
            // The latest supported version of the AutoCAD plugin
            public string SupportedAutoCadVersion { get;set;}
            // The latest supported version of the document client
            public string SupportedDocumentClientVersion { get;set;}
            // The latest supported version of the Revit plugin
            public string SupportedRevitClientVersion { get;set;}
            // The Freeviewer environment identifier (determines the default URL to use the free viewer) used by the instance
            public int FreeViewerEnvironment { get;set;}
            // The Freeviewer environment revision identifier (used to tie together a free viewer URL and an UpdateableFreeViewer ClickInstaller version) within the FreeViewerEnvironment, zero implies using the latest revision number
            public int FreeViewerRevision { get;set;}
            // The Url to use to download the update-able free viewer, overriding the default value based on environment, if empty, default envoronment driven value will be used
            public string FreeViewerInstallerUrl { get;set;}
            // The base URL for the handover website
            public string HandoverBaseUrl { get;set;}
            // The version identifier to pass on to the handover website
            public int HandoverVersion { get;set;}
            // Is this a test account, this means a user can access the instance from other domains than the default
            public bool IsTestEnvironment { get;set;}			
			// Will this instance be able to login on the clients.
			public bool IsAccountOperational { get;set;}			
			// When set, mobile clients will not be able to upload new bim models
			public bool DisableBimUploads { get;set;}			
			// List of ModuleRights - specifying which FM modules a user in this instance is permitted to see, and meant to be stored in context.
			public List<ModuleRight> ModuleRights { get; set; }
			// Alias for CustomerId
			public string CustomerAlias { get;set;}
		}
		#endregion Config
		#region ConfigServiceCommandsInstanceStatus
		// Container for the current status of an instance.
		[Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
		public class ConfigServiceCommandsInstanceStatus 
		{
			// true if the instance can be access without issues.
			public bool IsOperational { get;set;}			
			/// <summary>
			/// Refers to the same customer as Config.CustomerId, so the status can be matched to
			/// its instance.
			/// </summary>
			public string CustomerId { get;set;}			
			// the result of the last instance creation attempt
			public PRC_CreateInstanceStatus CreationStatus { get;set;}
		}
		#endregion ConfigServiceCommandsInstanceStatus
		#region LocalConfigModel
		// Matches the AwsInstanceConfig table. If the IdRealm is null it means the instance has not been set up on the Realm/Ownership/Instance registry.
		[Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
		public class LocalConfigModel 
		{
			public int ID { get;set;}			
			public string Name { get;set;}			
			public string CustomerId { get;set;}			
			/// <summary>
			/// Same alias as Config.CustomerAlias, which stands in for CustomerId.
			/// </summary>
			public string CustomerAlias { get;set;}			
			public string Domain { get;set;}			
			/// <summary>
			/// Held apart from Domain; Config.Domain is described as not including the stack.
			/// </summary>
			public string Stack { get;set;}			
			public string StackRegion { get;set;}			
			public string Language { get;set;}			
			public InstanceTypeEnum InstanceType { get;set;}			
			public string ClientUrl { get;set;}			
			public string ServiceUrl { get;set;}			
			public string ConnectionString { get;set;}			
			public bool ContainsService { get;set;}			
			/// <summary>
			/// Nullable here but a plain int on Config. Null means the instance is not on the
			/// registry yet, so any copy into Config has to choose a value to stand for null.
			/// </summary>
			public int? IdRealm { get;set;}			
			public bool MaintenanceMode { get;set;}			
			public bool DebugElastic { get;set;}			
			public string CustomLanguage { get;set;}			
			/// <summary>
			/// Nullable, whereas Config.FreeViewerEnvironment is a plain int, so a copy into Config
			/// has to choose a value to stand for null.
			/// </summary>
			public int? CustomFreeViewerEnvironment { get;set;}			
			public string DocumentSyncConfig { get;set;}			
			public string ExternalPMUpdateService { get;set;}			
			public string ExternalEconomyService { get;set;}			
			public string ExternalEnergyService { get;set;}			
			public string ExternalUserService { get;set;}			
			/// <summary>
			/// Spelled with a capital D, unlike Config.ExternalHelpdeskServiceAPIKey. A
			/// case-sensitive name match between the two classes will skip this pair.
			/// </summary>
			public string ExternalHelpDeskServiceAPIKey { get;set;}			
			public string BimAppTagOverride { get;set;}			
			/// <summary>
			/// Same meaning as ConfigServiceCommandsInstanceStatus.IsOperational; an instance can
			/// be operational and in MaintenanceMode at the same time.
			/// </summary>
			public bool IsOperational { get;set;}			
			public bool MarkedForDelete { get;set;}
		}
		#endregion LocalConfigModel
		#region ModuleRight
		// Represent a access right for a module within FM - If not present in context, does not have access
		[Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
		public class ModuleRight 
		{
			// The FM module this right object is about
			public CalbedexFmModuleEnum Module { get;set;}			
			// If set to true there is access to the module, otherwise not
			public bool HasAccess { get;set;}			
			// The date until which the module will be accessible - may be undefined, only significant when HasAccess is true
			public DateTime? EndDate { get;set;}
		}
		#endregion ModuleRight
		#region PRC_CreateInstanceStatus
		/// <summary>
		/// Progress of one instance creation. ConfigServiceCommandsInstanceStatus.CreationStatus
		/// holds the one from the last attempt, and InstanceUrl is only meaningful once State
		/// reaches Done.
		/// </summary>
		[Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
		public class PRC_CreateInstanceStatus 
		{
			// Index into StatusText 
			public CreateInstanceStateEnum State { get;set;}			
			// List of out put messages - last item is the most recent
			public List<string> Status { get;set;}			
			// The percentage of work done
			public int PercentageDone { get;set;}			
			// The customer id 
			public string InstanceId { get;set;}			
			// The url to use to get the created instance - valid once State=CreateInstanceStateEnum.Done (Does not reference a URL to check status on, but the submittet URL to use for the account).
			public string InstanceUrl { get;set;}
		}
		#endregion PRC_CreateInstanceStatus
}
