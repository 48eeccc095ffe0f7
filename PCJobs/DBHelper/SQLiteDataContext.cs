/*
 * Lets LINQ to SQL's DataContext run over SQLite, either by building a SQLiteConnection from a
 * connection string or by taking any IDbConnection it is given.
 */
using System.Data;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Data.SQLite;

namespace PCJobs.DBHelper
{
  public class SQLiteDataContext : DataContext
  {
    /// <summary>
    /// Overloads that take a MappingSource use the caller's mapping; the others leave mapping to
    /// DataContext's default.
    /// </summary>
    public SQLiteDataContext(string connection, MappingSource mappingSource)
      : base((IDbConnection) new SQLiteConnection(connection), mappingSource)
    {
    }

    public SQLiteDataContext(IDbConnection connection, MappingSource mappingSource)
      : base(connection, mappingSource)
    {
    }

    public SQLiteDataContext(string connectionString)
      : base((IDbConnection) new SQLiteConnection(connectionString))
    {
    }

    public SQLiteDataContext(IDbConnection connection)
      : base(connection)
    {
    }
  }
}
