/*
 * Registers the SQLite ADO.NET factory and its EF6 provider services with Entity Framework under
 * both invariant names, "System.Data.SQLite" and "System.Data.SQLite.EF6", so that any context
 * bound to this configuration can run against a SQLite file. The resolver class lets EF map a live
 * connection back to its factory. CreateConnection builds a plain SQLiteConnection from a
 * connection string.
 */
using System.Data.Common;
using System.Data.Entity.Core.EntityClient;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Core.Common;
using System.Data.SQLite;
using System.Data.SQLite.EF6;
using BraroLin.DraleRa.WelvaRia.DataBase.Model;
using BraroLin.DraleRa.WelvaRia.DataBase.Model.Entities;

namespace BraroLin.DraleRa.WelvaRia.DataBase
{
    public class CsmDatabaseConfiguration : System.Data.Entity.DbConfiguration
    {
        public CsmDatabaseConfiguration()
        {
            SetProviderFactory("System.Data.SQLite", SQLiteFactory.Instance);
            SetProviderFactory("System.Data.SQLite.EF6", SQLiteProviderFactory.Instance);
            
            // The EF6 factory supplies the provider services, and the same instance is registered
            // under both names. A model or connection that uses either name therefore gets
            // identical services.
            DbProviderServices services =
                (DbProviderServices) SQLiteProviderFactory.Instance.GetService(typeof(DbProviderServices));
            SetProviderServices("System.Data.SQLite", services);
            SetProviderServices("System.Data.SQLite.EF6", services);
            // Replaces EF's default factory lookup with the resolver below.
            SetProviderFactoryResolver(new SQLiteProviderFactoryResolver());
            
        }

        /// <summary>
        /// The connection is only constructed here, not opened. The caller owns it and must dispose
        /// it.
        /// </summary>
        public DbConnection CreateConnection(string connectionString)
        {
            var sqLiteDbConnection = new SQLiteConnection(connectionString);
            return sqLiteDbConnection;
        }
    }

    /// <summary>
    /// The netstandard SQLiteConnection does not name its factory, so EF is told it here; every
    /// other connection (EF's own EntityConnection included) gets the usual answer.
    /// </summary>
    public class SQLiteProviderFactoryResolver : IDbProviderFactoryResolver
    {
        public DbProviderFactory ResolveProviderFactory(DbConnection connection)
        {
            if (connection is SQLiteConnection)
                return SQLiteFactory.Instance;
            if (connection is EntityConnection)
                return EntityProviderFactory.Instance;
            // Any other connection type falls back to the standard DbProviderFactories lookup.
            return DbProviderFactories.GetFactory(connection);
        }
    }
}
