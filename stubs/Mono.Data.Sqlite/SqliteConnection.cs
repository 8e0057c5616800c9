// Stand-in for Mono.Data.Sqlite's connection: a thin class that hands on to the served
// Microsoft.Data.Sqlite package, taking Mono's "URI=file:<path>" connection string.
namespace Mono.Data.Sqlite {
	public class SqliteConnection : Microsoft.Data.Sqlite.SqliteConnection {
		public SqliteConnection(string connectionString)
			: base("Data Source=" + connectionString.Substring(connectionString.IndexOf("file:") + 5)) {
		}
	}
}
