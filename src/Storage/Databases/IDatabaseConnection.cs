/*
 * Separates making commands from ownership: a queryable only creates commands, while a connection
 * is also disposed.
 */
using System;
using System.Data.Common;

namespace Shared.Storage.Databases
{
	public interface IDatabaseQueryable
	{
		DbCommand CreateCommand();
	}

	public interface IDatabaseConnection : IDatabaseQueryable, IDisposable
	{
	}
}
