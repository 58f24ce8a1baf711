/*
 * Holds the parts of a document database: the engine provider, an SqlDocumentDatabase, and the
 * connection info it was created with. These types only keep their constructor arguments and add
 * no behaviour.
 */
using Shared.Storage.DocumentDb.Sql;
using Shared.Storage.Sequences;
using Shared.Storage.Sqlite;
using Shared.Storage.Sqlite.DocumentDb;

namespace Shared.Storage.DocumentDb
{
	public class DocumentDatabase
	{
		private readonly ISqliteDatabaseProvider _databaseProvider;
		private readonly SqlDocumentDatabase _sqlDocumentDatabase;

		public DocumentDatabase(ISqliteDatabaseProvider databaseProvider, SqlDocumentDatabase sqlDocumentDatabase, SqlConnectionInfo connectionInfo)
		{
			_databaseProvider = databaseProvider;
			_sqlDocumentDatabase = sqlDocumentDatabase;
			ConnectionInfo = connectionInfo;
		}

		/// <summary>
		/// Fixed at construction, so a later password change on the connection info provider does
		/// not reach this value.
		/// </summary>
		public SqlConnectionInfo ConnectionInfo { get; }
	}

	public class SqlDocumentDatabase
	{
		private readonly SqliteDocumentDatabaseProvider _documentDatabaseProvider;
		private readonly ISequence _sequence;

		public SqlDocumentDatabase(SqliteDocumentDatabaseProvider documentDatabaseProvider, ISequence sequence)
		{
			_documentDatabaseProvider = documentDatabaseProvider;
			_sequence = sequence;
		}
	}
}
