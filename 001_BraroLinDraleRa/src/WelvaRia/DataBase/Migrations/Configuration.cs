/*
 * Sets up Entity Framework 6 migrations for CsmDatabaseContext: migrations are applied manually,
 * SQL is generated for SQLite, and nothing is seeded.
 */
using System.Data.Entity.Migrations;

namespace BraroLin.DraleRa.WelvaRia.DataBase.Migrations
{
    internal sealed class Configuration : DbMigrationsConfiguration<CsmDatabaseContext>
    {
        public Configuration()
        {
            this.AutomaticMigrationsEnabled = false;
            // Migrations for the System.Data.SQLite provider name produce their SQL through this
            // generator.
            SetSqlGenerator("System.Data.SQLite", new System.Data.SQLite.EF6.Migrations.SQLiteMigrationSqlGenerator());

        }

        protected override void Seed(CsmDatabaseContext context)
        {

        }
    }
}
