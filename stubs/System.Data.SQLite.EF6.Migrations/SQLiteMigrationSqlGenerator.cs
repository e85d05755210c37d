// Stand-in for System.Data.SQLite.EF6.Migrations, which no registry here serves: the SQL
// generator that EF6 migrations use for SQLite. It writes tables and raw SQL; other operations
// are not supported by this stand-in.
using System;
using System.Collections.Generic;
using System.Data.Entity.Migrations.Model;
using System.Data.Entity.Migrations.Sql;
using System.Linq;

namespace System.Data.SQLite.EF6.Migrations
{
    public class SQLiteMigrationSqlGenerator : MigrationSqlGenerator
    {
        public override IEnumerable<MigrationStatement> Generate(IEnumerable<MigrationOperation> migrationOperations, string providerManifestToken)
        {
            foreach (var operation in migrationOperations)
            {
                switch (operation)
                {
                    case CreateTableOperation create:
                        var columns = create.Columns.Select(c => $"[{c.Name}] {c.StoreType ?? c.Type.ToString()}{(c.IsNullable == false ? " NOT NULL" : "")}").ToList();
                        if (create.PrimaryKey != null)
                            columns.Add("PRIMARY KEY(" + string.Join(", ", create.PrimaryKey.Columns.Select(c => $"[{c}]")) + ")");
                        yield return new MigrationStatement { Sql = $"CREATE TABLE [{TableName(create.Name)}] ({string.Join(", ", columns)})" };
                        break;
                    case DropTableOperation drop:
                        yield return new MigrationStatement { Sql = $"DROP TABLE [{TableName(drop.Name)}]" };
                        break;
                    case SqlOperation sql:
                        yield return new MigrationStatement { Sql = sql.Sql, SuppressTransaction = sql.SuppressTransaction };
                        break;
                    default:
                        throw new NotSupportedException(operation.GetType().Name);
                }
            }
        }

        /// <summary>
        /// SQLite has no schemas: "dbo.Codes" becomes "Codes".
        /// </summary>
        private static string TableName(string name) => name.Substring(name.LastIndexOf('.') + 1);
    }
}
