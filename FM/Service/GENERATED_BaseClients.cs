/*
 * Two RPC clients built on RalsaRo.RPC.BaseClient turn the remote app-version and config commands
 * into C# methods. Each method builds a named command with NewCommand and appends every parameter
 * under a fixed argument name. It then sends the command in one of two forms: a callback form
 * (Begin… via BeginSendCommandBoxed, with an error handler) or a Task form (…Async via
 * SendCommandXmlAsync). Task methods that return a value read the entry named Value under Response
 * through the inherited serializer and cast it. ConfigService derives from ConfigServiceClient,
 * passes it the URL picked by its ServiceUrl property, and wraps GetConfigForCustomerIdAsync in
 * its GetConfig method.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace FM.Service
{
	#region AppVersionServiceClient
	/// <summary>
	/// Every command here sends the same three arguments: appIdentifier, platform and
	/// versionNumber. Only AddAppVersion adds a fourth, changeLog.
	/// </summary>
	public class AppVersionServiceClient : RalsaRo.RPC.BaseClient
	{
		/// <summary>
		/// Version number stamped on every command that this instance builds. It is a per-instance
		/// field, so changing it affects only commands built afterwards by the same object.
		/// </summary>
		protected int _version = 1;
		public AppVersionServiceClient(string serviceurl) 
			: base(serviceurl)
		{
        }
        
		/// <summary>
		/// Starts a builder carrying the command name and the current _version. Callers chain one
		/// AddArgument call per parameter onto it. The string literal in each caller is the command
		/// name that gets sent, so renaming a C# method here does not rename the command.
		/// </summary>
		protected RalsaRo.RPC.BaseClient.CommandBuilder NewCommand(string name)
		{
			return new RalsaRo.RPC.BaseClient.CommandBuilder(name, _version);
        }
					
		/// <summary>
		/// Callback form: the method returns nothing, and the outcome arrives through callback as a
		/// bool or through errorhandler with an exception and an XML element. Enum parameters go
		/// through AddArgument&lt;T&gt; and strings through AddArgumentSimple. The quoted argument
		/// names are what gets sent, so they must stay as written.
		/// </summary>
		public void BeginAddAppVersion(AppIdentifierEnum appIdentifier, string platform, string versionNumber, string changeLog, Action<Exception, System.Xml.Linq.XElement> errorhandler, Action<bool> callback)
		{
			 BeginSendCommandBoxed<bool>(NewCommand("AddAppVersion").AddArgument<AppIdentifierEnum>("appIdentifier", appIdentifier).AddArgumentSimple("platform", platform).AddArgumentSimple("versionNumber", versionNumber).AddArgumentSimple("changeLog", changeLog), errorhandler, callback); 
		}
		/// <summary>
		/// Same shape as above, but the callback receives a SupportLevelEnum and no changeLog
		/// argument is sent.
		/// </summary>
		public void BeginGetSupportLevelForAppVersion(AppIdentifierEnum appIdentifier, string platform, string versionNumber, Action<Exception, System.Xml.Linq.XElement> errorhandler, Action<SupportLevelEnum> callback)
		{
			 BeginSendCommandBoxed<SupportLevelEnum>(NewCommand("GetSupportLevelForAppVersion").AddArgument<AppIdentifierEnum>("appIdentifier", appIdentifier).AddArgumentSimple("platform", platform).AddArgumentSimple("versionNumber", versionNumber), errorhandler, callback); 
		}
		/// <summary>
		/// SetAppVersionCurrent, SetAppVersionDeprecated and SetAppVersionSupported differ only in
		/// the command name. Each sends the identical three arguments and reports a bool.
		/// </summary>
		public void BeginSetAppVersionCurrent(AppIdentifierEnum appIdentifier, string platform, string versionNumber, Action<Exception, System.Xml.Linq.XElement> errorhandler, Action<bool> callback)
		{
			 BeginSendCommandBoxed<bool>(NewCommand("SetAppVersionCurrent").AddArgument<AppIdentifierEnum>("appIdentifier", appIdentifier).AddArgumentSimple("platform", platform).AddArgumentSimple("versionNumber", versionNumber), errorhandler, callback); 
		}
		public void BeginSetAppVersionDeprecated(AppIdentifierEnum appIdentifier, string platform, string versionNumber, Action<Exception, System.Xml.Linq.XElement> errorhandler, Action<bool> callback)
		{
			 BeginSendCommandBoxed<bool>(NewCommand("SetAppVersionDeprecated").AddArgument<AppIdentifierEnum>("appIdentifier", appIdentifier).AddArgumentSimple("platform", platform).AddArgumentSimple("versionNumber", versionNumber), errorhandler, callback); 
		}
		public void BeginSetAppVersionSupported(AppIdentifierEnum appIdentifier, string platform, string versionNumber, Action<Exception, System.Xml.Linq.XElement> errorhandler, Action<bool> callback)
		{
			 BeginSendCommandBoxed<bool>(NewCommand("SetAppVersionSupported").AddArgument<AppIdentifierEnum>("appIdentifier", appIdentifier).AddArgumentSimple("platform", platform).AddArgumentSimple("versionNumber", versionNumber), errorhandler, callback); 
		}

        /// <summary>
        /// Task form: awaits the raw XML reply, then deserializes it. This method has no try/catch,
        /// so an exception from sending or from GetValue reaches the caller's await instead of
        /// going to an error handler.
        /// </summary>
        async public Task<bool> AddAppVersionAsync(AppIdentifierEnum appIdentifier, string platform, string versionNumber, string changeLog)
		{
			var data = await SendCommandXmlAsync(NewCommand("AddAppVersion").AddArgument<AppIdentifierEnum>("appIdentifier", appIdentifier).AddArgumentSimple("platform", platform).AddArgumentSimple("versionNumber", versionNumber).AddArgumentSimple("changeLog", changeLog));
			// GetValue is asked for a bool stored as Value inside Response, with the serializer's
			// DBNull placeholder as its fallback argument. The result comes back as object, so the
			// cast unboxes it and throws if anything other than a boxed bool comes back.
			return (bool)serializer.GetValue(typeof(bool), "Value", RalsaRo.Xml.Serializer.GetDBNull(), data, "Response");
		}

        async public Task<SupportLevelEnum> GetSupportLevelForAppVersionAsync(AppIdentifierEnum appIdentifier, string platform, string versionNumber)
		{
			var data = await SendCommandXmlAsync(NewCommand("GetSupportLevelForAppVersion").AddArgument<AppIdentifierEnum>("appIdentifier", appIdentifier).AddArgumentSimple("platform", platform).AddArgumentSimple("versionNumber", versionNumber));
			// Same read as above, but the requested type is SupportLevelEnum, so the serializer
			// must produce that enum type for the cast to succeed.
			return (SupportLevelEnum)serializer.GetValue(typeof(SupportLevelEnum), "Value", RalsaRo.Xml.Serializer.GetDBNull(), data, "Response");
		}

        /// <summary>
        /// The three Set…Async methods mirror their Begin counterparts and read the same bool Value
        /// from Response.
        /// </summary>
        async public Task<bool> SetAppVersionCurrentAsync(AppIdentifierEnum appIdentifier, string platform, string versionNumber)
		{
			var data = await SendCommandXmlAsync(NewCommand("SetAppVersionCurrent").AddArgument<AppIdentifierEnum>("appIdentifier", appIdentifier).AddArgumentSimple("platform", platform).AddArgumentSimple("versionNumber", versionNumber));
			return (bool)serializer.GetValue(typeof(bool), "Value", RalsaRo.Xml.Serializer.GetDBNull(), data, "Response");
		}

        async public Task<bool> SetAppVersionDeprecatedAsync(AppIdentifierEnum appIdentifier, string platform, string versionNumber)
		{
			var data = await SendCommandXmlAsync(NewCommand("SetAppVersionDeprecated").AddArgument<AppIdentifierEnum>("appIdentifier", appIdentifier).AddArgumentSimple("platform", platform).AddArgumentSimple("versionNumber", versionNumber));
			return (bool)serializer.GetValue(typeof(bool), "Value", RalsaRo.Xml.Serializer.GetDBNull(), data, "Response");
		}

        async public Task<bool> SetAppVersionSupportedAsync(AppIdentifierEnum appIdentifier, string platform, string versionNumber)
		{
			var data = await SendCommandXmlAsync(NewCommand("SetAppVersionSupported").AddArgument<AppIdentifierEnum>("appIdentifier", appIdentifier).AddArgumentSimple("platform", platform).AddArgumentSimple("versionNumber", versionNumber));
			return (bool)serializer.GetValue(typeof(bool), "Value", RalsaRo.Xml.Serializer.GetDBNull(), data, "Response");
		}
    }
	#endregion
    
	#region ConfigServiceClient
	/// <summary>
	/// Client for the config commands: creating and removing instances, looking up a Config,
	/// customer id or module rights, and updating instance state. Eight commands send a token as
	/// their first argument. The lookups by alias, id, name or url, GetModuleRightsForCustomerId,
	/// AddConfigForCustomer and DoReleaseUpdate send none.
	/// </summary>
	public class ConfigServiceClient : RalsaRo.RPC.BaseClient
	{
		/// <summary>
		/// A separate field from AppVersionServiceClient._version. ConfigService inherits it, so
		/// every command it builds carries this value.
		/// </summary>
		protected int _version = 1;
		public ConfigServiceClient(string serviceurl) 
			: base(serviceurl)
		{
        }
        
		/// <summary>
		/// Protected, so subclasses such as ConfigService can build further commands that carry the
		/// same version.
		/// </summary>
		protected RalsaRo.RPC.BaseClient.CommandBuilder NewCommand(string name)
		{
			return new RalsaRo.RPC.BaseClient.CommandBuilder(name, _version);
        }
					
		/// <summary>
		/// Appends twelve arguments in parameter order. Only instanceType goes through
		/// AddArgument&lt;T&gt;; the other eleven are strings. The callback is a parameterless
		/// Action because this command delivers no value.
		/// </summary>
		public void BeginAddAwsInstance(string token, string customerId, string customerName, string customerAlias, InstanceTypeEnum instanceType, string connectionString, string clientUrl, string serviceUrl, string stack, string stackRegion, string domain, string language, Action<Exception, System.Xml.Linq.XElement> errorhandler, Action callback)
		{
			 BeginSendCommandBoxed(NewCommand("AddAwsInstance").AddArgumentSimple("token", token).AddArgumentSimple("customerId", customerId).AddArgumentSimple("customerName", customerName).AddArgumentSimple("customerAlias", customerAlias).AddArgument<InstanceTypeEnum>("instanceType", instanceType).AddArgumentSimple("connectionString", connectionString).AddArgumentSimple("clientUrl", clientUrl).AddArgumentSimple("serviceUrl", serviceUrl).AddArgumentSimple("stack", stack).AddArgumentSimple("stackRegion", stackRegion).AddArgumentSimple("domain", domain).AddArgumentSimple("language", language), errorhandler, callback); 
		}
		public void BeginAddConfigForCustomer(string name, InstanceTypeEnum type, string customerIdOverride, string password, Action<Exception, System.Xml.Linq.XElement> errorhandler, Action<string> callback)
		{
			 BeginSendCommandBoxed<string>(NewCommand("AddConfigForCustomer").AddArgumentSimple("name", name).AddArgument<InstanceTypeEnum>("type", type).AddArgumentSimple("customerIdOverride", customerIdOverride).AddArgumentSimple("password", password), errorhandler, callback); 
		}
		public void BeginCreateInstance(string token, string customerName, string customerAlias, string language, string adminUser, string adminPassword, Action<Exception, System.Xml.Linq.XElement> errorhandler, Action<string> callback)
		{
			 BeginSendCommandBoxed<string>(NewCommand("CreateInstance").AddArgumentSimple("token", token).AddArgumentSimple("customerName", customerName).AddArgumentSimple("customerAlias", customerAlias).AddArgumentSimple("language", language).AddArgumentSimple("adminUser", adminUser).AddArgumentSimple("adminPassword", adminPassword), errorhandler, callback); 
		}
		/// <summary>
		/// Sends only the command name. Like every command here that returns nothing, it uses the
		/// non-generic BeginSendCommandBoxed with a parameterless callback.
		/// </summary>
		public void BeginDoReleaseUpdate(Action<Exception, System.Xml.Linq.XElement> errorhandler, Action callback)
		{
			 BeginSendCommandBoxed(NewCommand("DoReleaseUpdate"), errorhandler, callback); 
		}
		/// <summary>
		/// The four GetConfigFor… commands differ only in the key they send (alias, id, name or
		/// url). Each delivers a Config, the type that ConfigService.ApplyConfig reads.
		/// </summary>
		public void BeginGetConfigForCustomerAlias(string customerAlias, Action<Exception, System.Xml.Linq.XElement> errorhandler, Action<Config> callback)
		{
			 BeginSendCommandBoxed<Config>(NewCommand("GetConfigForCustomerAlias").AddArgumentSimple("customerAlias", customerAlias), errorhandler, callback); 
		}
		public void BeginGetConfigForCustomerId(string customerId, Action<Exception, System.Xml.Linq.XElement> errorhandler, Action<Config> callback)
		{
			 BeginSendCommandBoxed<Config>(NewCommand("GetConfigForCustomerId").AddArgumentSimple("customerId", customerId), errorhandler, callback); 
		}
		public void BeginGetConfigForCustomerName(string customerName, Action<Exception, System.Xml.Linq.XElement> errorhandler, Action<Config> callback)
		{
			 BeginSendCommandBoxed<Config>(NewCommand("GetConfigForCustomerName").AddArgumentSimple("customerName", customerName), errorhandler, callback); 
		}
		public void BeginGetConfigForUrl(string url, Action<Exception, System.Xml.Linq.XElement> errorhandler, Action<Config> callback)
		{
			 BeginSendCommandBoxed<Config>(NewCommand("GetConfigForUrl").AddArgumentSimple("url", url), errorhandler, callback); 
		}
		public void BeginGetCustomerIdByAlias(string customerAlias, Action<Exception, System.Xml.Linq.XElement> errorhandler, Action<string> callback)
		{
			 BeginSendCommandBoxed<string>(NewCommand("GetCustomerIdByAlias").AddArgumentSimple("customerAlias", customerAlias), errorhandler, callback); 
		}
		public void BeginGetCustomerIdFromUrl(string url, Action<Exception, System.Xml.Linq.XElement> errorhandler, Action<string> callback)
		{
			 BeginSendCommandBoxed<string>(NewCommand("GetCustomerIdFromUrl").AddArgumentSimple("url", url), errorhandler, callback); 
		}
		public void BeginGetInstanceStatus(string token, string customerId, Action<Exception, System.Xml.Linq.XElement> errorhandler, Action<ConfigServiceCommandsInstanceStatus> callback)
		{
			 BeginSendCommandBoxed<ConfigServiceCommandsInstanceStatus>(NewCommand("GetInstanceStatus").AddArgumentSimple("token", token).AddArgumentSimple("customerId", customerId), errorhandler, callback); 
		}
		/// <summary>
		/// Complex types such as List&lt;ModuleRight&gt; go through the generic overloads: here as
		/// the result type, and in UpdateModuleConfig as an argument.
		/// </summary>
		public void BeginGetModuleRightsForCustomerId(string customerId, Action<Exception, System.Xml.Linq.XElement> errorhandler, Action<List<ModuleRight>> callback)
		{
			 BeginSendCommandBoxed<List<ModuleRight>>(NewCommand("GetModuleRightsForCustomerId").AddArgumentSimple("customerId", customerId), errorhandler, callback); 
		}
		public void BeginGetStackInstances(string token, string stack, string region, string domain, Action<Exception, System.Xml.Linq.XElement> errorhandler, Action<List<LocalConfigModel>> callback)
		{
			 BeginSendCommandBoxed<List<LocalConfigModel>>(NewCommand("GetStackInstances").AddArgumentSimple("token", token).AddArgumentSimple("stack", stack).AddArgumentSimple("region", region).AddArgumentSimple("domain", domain), errorhandler, callback); 
		}
		public void BeginRemoveAwsInstance(string token, string customerId, Action<Exception, System.Xml.Linq.XElement> errorhandler, Action callback)
		{
			 BeginSendCommandBoxed(NewCommand("RemoveAwsInstance").AddArgumentSimple("token", token).AddArgumentSimple("customerId", customerId), errorhandler, callback); 
		}
		public void BeginSetAwsInstanceAsMarkedForDelete(string token, string customerId, Action<Exception, System.Xml.Linq.XElement> errorhandler, Action callback)
		{
			 BeginSendCommandBoxed(NewCommand("SetAwsInstanceAsMarkedForDelete").AddArgumentSimple("token", token).AddArgumentSimple("customerId", customerId), errorhandler, callback); 
		}
		public void BeginUpdateModuleConfig(string token, string customerId, List<ModuleRight> rights, Action<Exception, System.Xml.Linq.XElement> errorhandler, Action callback)
		{
			 BeginSendCommandBoxed(NewCommand("UpdateModuleConfig").AddArgumentSimple("token", token).AddArgumentSimple("customerId", customerId).AddArgument<List<ModuleRight>>("rights", rights), errorhandler, callback); 
		}
		/// <summary>
		/// isOperational is sent with AddArgumentSimple&lt;bool&gt;, the only non-string simple
		/// argument in this class.
		/// </summary>
		public void BeginUpdateOperationalState(string token, string customerId, bool isOperational, Action<Exception, System.Xml.Linq.XElement> errorhandler, Action callback)
		{
			 BeginSendCommandBoxed(NewCommand("UpdateOperationalState").AddArgumentSimple("token", token).AddArgumentSimple("customerId", customerId).AddArgumentSimple<bool>("isOperational", isOperational), errorhandler, callback); 
		}

        /// <summary>
        /// Task form for a command with no result: the reply is awaited but never read. Completion
        /// of the Task is the only outcome, and any exception surfaces at the caller's await.
        /// </summary>
        async public Task AddAwsInstanceAsync(string token, string customerId, string customerName, string customerAlias, InstanceTypeEnum instanceType, string connectionString, string clientUrl, string serviceUrl, string stack, string stackRegion, string domain, string language)
		{
			await SendCommandXmlAsync(NewCommand("AddAwsInstance").AddArgumentSimple("token", token).AddArgumentSimple("customerId", customerId).AddArgumentSimple("customerName", customerName).AddArgumentSimple("customerAlias", customerAlias).AddArgument<InstanceTypeEnum>("instanceType", instanceType).AddArgumentSimple("connectionString", connectionString).AddArgumentSimple("clientUrl", clientUrl).AddArgumentSimple("serviceUrl", serviceUrl).AddArgumentSimple("stack", stack).AddArgumentSimple("stackRegion", stackRegion).AddArgumentSimple("domain", domain).AddArgumentSimple("language", language));
		}

        async public Task<string> AddConfigForCustomerAsync(string name, InstanceTypeEnum type, string customerIdOverride, string password)
		{
			var data = await SendCommandXmlAsync(NewCommand("AddConfigForCustomer").AddArgumentSimple("name", name).AddArgument<InstanceTypeEnum>("type", type).AddArgumentSimple("customerIdOverride", customerIdOverride).AddArgumentSimple("password", password));
			return (string)serializer.GetValue(typeof(string), "Value", RalsaRo.Xml.Serializer.GetDBNull(), data, "Response");
		}

        async public Task<string> CreateInstanceAsync(string token, string customerName, string customerAlias, string language, string adminUser, string adminPassword)
		{
			var data = await SendCommandXmlAsync(NewCommand("CreateInstance").AddArgumentSimple("token", token).AddArgumentSimple("customerName", customerName).AddArgumentSimple("customerAlias", customerAlias).AddArgumentSimple("language", language).AddArgumentSimple("adminUser", adminUser).AddArgumentSimple("adminPassword", adminPassword));
			return (string)serializer.GetValue(typeof(string), "Value", RalsaRo.Xml.Serializer.GetDBNull(), data, "Response");
		}

        /// <summary>
        /// Sends no arguments at all, only the command name.
        /// </summary>
        async public Task DoReleaseUpdateAsync()
		{
			await SendCommandXmlAsync(NewCommand("DoReleaseUpdate"));
		}

        async public Task<Config> GetConfigForCustomerAliasAsync(string customerAlias)
		{
			var data = await SendCommandXmlAsync(NewCommand("GetConfigForCustomerAlias").AddArgumentSimple("customerAlias", customerAlias));
			return (Config)serializer.GetValue(typeof(Config), "Value", RalsaRo.Xml.Serializer.GetDBNull(), data, "Response");
		}

        /// <summary>
        /// ConfigService.GetConfig awaits this with UserData.CustomerID and turns any exception
        /// into a null result. Code that calls this method directly receives the exception instead.
        /// </summary>
        async public Task<Config> GetConfigForCustomerIdAsync(string customerId)
		{
			var data = await SendCommandXmlAsync(NewCommand("GetConfigForCustomerId").AddArgumentSimple("customerId", customerId));
			return (Config)serializer.GetValue(typeof(Config), "Value", RalsaRo.Xml.Serializer.GetDBNull(), data, "Response");
		}

        async public Task<Config> GetConfigForCustomerNameAsync(string customerName)
		{
			var data = await SendCommandXmlAsync(NewCommand("GetConfigForCustomerName").AddArgumentSimple("customerName", customerName));
			return (Config)serializer.GetValue(typeof(Config), "Value", RalsaRo.Xml.Serializer.GetDBNull(), data, "Response");
		}

        async public Task<Config> GetConfigForUrlAsync(string url)
		{
			var data = await SendCommandXmlAsync(NewCommand("GetConfigForUrl").AddArgumentSimple("url", url));
			return (Config)serializer.GetValue(typeof(Config), "Value", RalsaRo.Xml.Serializer.GetDBNull(), data, "Response");
		}

        async public Task<string> GetCustomerIdByAliasAsync(string customerAlias)
		{
			var data = await SendCommandXmlAsync(NewCommand("GetCustomerIdByAlias").AddArgumentSimple("customerAlias", customerAlias));
			return (string)serializer.GetValue(typeof(string), "Value", RalsaRo.Xml.Serializer.GetDBNull(), data, "Response");
		}

        async public Task<string> GetCustomerIdFromUrlAsync(string url)
		{
			var data = await SendCommandXmlAsync(NewCommand("GetCustomerIdFromUrl").AddArgumentSimple("url", url));
			return (string)serializer.GetValue(typeof(string), "Value", RalsaRo.Xml.Serializer.GetDBNull(), data, "Response");
		}

        /// <summary>
        /// Sends the token and customerId in that order. The result is a status container whose
        /// CreationStatus holds the outcome of the last creation attempt.
        /// </summary>
        async public Task<ConfigServiceCommandsInstanceStatus> GetInstanceStatusAsync(string token, string customerId)
		{
			var data = await SendCommandXmlAsync(NewCommand("GetInstanceStatus").AddArgumentSimple("token", token).AddArgumentSimple("customerId", customerId));
			return (ConfigServiceCommandsInstanceStatus)serializer.GetValue(typeof(ConfigServiceCommandsInstanceStatus), "Value", RalsaRo.Xml.Serializer.GetDBNull(), data, "Response");
		}

        /// <summary>
        /// The reply is cast to List&lt;ModuleRight&gt;. As with the scalar reads, a value of
        /// another type makes the cast throw.
        /// </summary>
        async public Task<List<ModuleRight>> GetModuleRightsForCustomerIdAsync(string customerId)
		{
			var data = await SendCommandXmlAsync(NewCommand("GetModuleRightsForCustomerId").AddArgumentSimple("customerId", customerId));
			return (List<ModuleRight>)serializer.GetValue(typeof(List<ModuleRight>), "Value", RalsaRo.Xml.Serializer.GetDBNull(), data, "Response");
		}

        /// <summary>
        /// Sends four string arguments and casts the reply to List&lt;LocalConfigModel&gt;.
        /// </summary>
        async public Task<List<LocalConfigModel>> GetStackInstancesAsync(string token, string stack, string region, string domain)
		{
			var data = await SendCommandXmlAsync(NewCommand("GetStackInstances").AddArgumentSimple("token", token).AddArgumentSimple("stack", stack).AddArgumentSimple("region", region).AddArgumentSimple("domain", domain));
			return (List<LocalConfigModel>)serializer.GetValue(typeof(List<LocalConfigModel>), "Value", RalsaRo.Xml.Serializer.GetDBNull(), data, "Response");
		}

        /// <summary>
        /// RemoveAwsInstance and SetAwsInstanceAsMarkedForDelete send the same token and customerId
        /// pair and differ only in the command name. Neither reads a reply.
        /// </summary>
        async public Task RemoveAwsInstanceAsync(string token, string customerId)
		{
			await SendCommandXmlAsync(NewCommand("RemoveAwsInstance").AddArgumentSimple("token", token).AddArgumentSimple("customerId", customerId));
		}

        async public Task SetAwsInstanceAsMarkedForDeleteAsync(string token, string customerId)
		{
			await SendCommandXmlAsync(NewCommand("SetAwsInstanceAsMarkedForDelete").AddArgumentSimple("token", token).AddArgumentSimple("customerId", customerId));
		}

        /// <summary>
        /// rights goes through AddArgument&lt;List&lt;ModuleRight&gt;&gt;, so the serializer
        /// encodes the whole list. This method does not inspect the list before sending it.
        /// </summary>
        async public Task UpdateModuleConfigAsync(string token, string customerId, List<ModuleRight> rights)
		{
			await SendCommandXmlAsync(NewCommand("UpdateModuleConfig").AddArgumentSimple("token", token).AddArgumentSimple("customerId", customerId).AddArgument<List<ModuleRight>>("rights", rights));
		}

        /// <summary>
        /// Sends token, customerId and the bool flag in that order and does not read the reply.
        /// </summary>
        async public Task UpdateOperationalStateAsync(string token, string customerId, bool isOperational)
		{
			await SendCommandXmlAsync(NewCommand("UpdateOperationalState").AddArgumentSimple("token", token).AddArgumentSimple("customerId", customerId).AddArgumentSimple<bool>("isOperational", isOperational));
		}
    }
	#endregion
}
