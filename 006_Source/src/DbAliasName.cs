using System.Collections.Generic;
using System.Linq;
using SQLite;

namespace SQLiteEntity
{
	/// <summary>
	/// Table and column names in db of an entity, by its property names.
	/// </summary>
	public class DbAliasName
	{
		public string Table { get; private set; }
		public IDictionary<string, string> Columns { get; private set; }

		public DbAliasName (TableMapping tableMap)
		{
			Table = tableMap.TableName;
			// Maps property name to column name. A duplicate property name makes ToDictionary
			// throw.
			Columns = tableMap.Columns.ToDictionary (column => column.PropertyName, column => column.Name);
		}
	}
}
