using System;
using Autofac;

namespace Shared.Storage.Databases
{
	/// <summary>
	/// A storage plug-in; the host picks one by its DatabaseServiceProviderAttribute and lets it
	/// register its services.
	/// </summary>
	public interface IDatabaseServiceProvider
	{
		void RegisterServices(ContainerBuilder builder);
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class DatabaseServiceProviderAttribute : Attribute
	{
		public DatabaseServiceProviderAttribute(string engine, string database)
		{
			Engine = engine;
			Database = database;
		}

		public string Engine { get; }
		public string Database { get; }
	}
}
