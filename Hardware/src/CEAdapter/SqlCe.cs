/*
 * Captures a SqlCeTable's column schema: each column becomes a name, DbType and size, and the
 * record sums those sizes into a total.
 */
using System;
using System.Data;
using Primeworks.DesktopSqlCe;

namespace CEAdapter {
	public class SqlCeSchemaRecord {
		public int iSize;
		public SqlCeSchemaTypes[] sqlTypes = null;

		public SqlCeSchemaRecord(SqlCeTable table) {
			iSize = 0;

			sqlTypes = new SqlCeSchemaTypes[table.Columns.Count];

			for (int i = 0; i < table.Columns.Count; i++) {
				sqlTypes[i] = new SqlCeSchemaTypes(table.Columns[i]);
				// For example, columns of sizes 4 and 50 give iSize 54.
				iSize += sqlTypes[i].iSize;
			}
		}
	}

	public class SqlCeSchemaTypes {
		public String strName;
		public DbType type;
		public int iSize;

		public SqlCeSchemaTypes() { }

		public SqlCeSchemaTypes(SqlCeColumn col) {
			iSize = col.Size;
			type = col.Type.DbType;
			strName = col.Name;
		}
	}
}
