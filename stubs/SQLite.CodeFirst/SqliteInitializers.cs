// Stand-in for SQLite.CodeFirst, which no registry here serves: database initializers that create
// the tables of a context's store model in a SQLite file, and the generator of that SQL.
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Metadata.Edm;
using System.IO;
using System.Linq;

namespace SQLite.CodeFirst
{
    /// <summary>
    /// Builds CREATE TABLE statements for every entity set of a store model: columns with their
    /// store types, NOT NULL for required ones and the primary key.
    /// </summary>
    public class SqliteSqlGenerator
    {
        public string Generate(EdmModel storeModel)
        {
            var statements = new List<string>();
            foreach (EntitySet set in storeModel.Container.EntitySets)
            {
                EntityType type = set.ElementType;
                var keys = type.KeyProperties.Select(k => k.Name).ToList();
                bool rowIdKey = keys.Count == 1 && type.KeyProperties[0].TypeName.ToLowerInvariant().Contains("int")
                    && type.KeyProperties[0].IsStoreGeneratedIdentity;
                var columns = new List<string>();
                foreach (EdmProperty property in type.Properties)
                {
                    if (rowIdKey && property.Name == keys[0])
                    {
                        columns.Add($"[{property.Name}] INTEGER PRIMARY KEY");
                        continue;
                    }
                    string storeType = property.TypeName;
                    if (property.MaxLength.HasValue && !property.IsMaxLength)
                        storeType += $" ({property.MaxLength})";
                    columns.Add($"[{property.Name}] {storeType}{(property.Nullable ? "" : " NOT NULL")}");
                }
                if (!rowIdKey && keys.Count > 0)
                    columns.Add("PRIMARY KEY(" + string.Join(", ", keys.Select(k => $"[{k}]")) + ")");
                statements.Add($"CREATE TABLE [{set.Table ?? set.Name}] ({string.Join(", ", columns)});");
            }
            return string.Join("\n", statements);
        }
    }

    public abstract class SqliteInitializerBase<TContext> : IDatabaseInitializer<TContext> where TContext : DbContext
    {
        protected DbModelBuilder ModelBuilder { get; }

        protected SqliteInitializerBase(DbModelBuilder modelBuilder)
        {
            ModelBuilder = modelBuilder;
        }

        public abstract void InitializeDatabase(TContext context);

        protected virtual void Seed(TContext context)
        {
        }

        /// <summary>
        /// The database file named by the context's connection string ("data source").
        /// </summary>
        protected static string GetDatabasePath(TContext context)
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = context.Database.Connection.ConnectionString };
            return builder.TryGetValue("data source", out object path) ? path.ToString() : null;
        }

        protected void CreateDatabase(TContext context)
        {
            string directory = Path.GetDirectoryName(Path.GetFullPath(GetDatabasePath(context)));
            Directory.CreateDirectory(directory);
            var model = ModelBuilder.Build(context.Database.Connection);
            string sql = new SqliteSqlGenerator().Generate(model.StoreModel);
            using (var transaction = context.Database.BeginTransaction())
            {
                context.Database.ExecuteSqlCommand(sql);
                transaction.Commit();
            }
            Seed(context);
            context.SaveChanges();
        }
    }

    /// <summary>
    /// Creates the database only when its file does not exist yet.
    /// </summary>
    public class SqliteCreateDatabaseIfNotExists<TContext> : SqliteInitializerBase<TContext> where TContext : DbContext
    {
        public SqliteCreateDatabaseIfNotExists(DbModelBuilder modelBuilder) : base(modelBuilder)
        {
        }

        public override void InitializeDatabase(TContext context)
        {
            if (!File.Exists(GetDatabasePath(context)))
                CreateDatabase(context);
        }
    }

    /// <summary>
    /// Deletes the database file and creates it anew every time.
    /// </summary>
    public class SqliteDropCreateDatabaseAlways<TContext> : SqliteInitializerBase<TContext> where TContext : DbContext
    {
        public SqliteDropCreateDatabaseAlways(DbModelBuilder modelBuilder) : base(modelBuilder)
        {
        }

        public override void InitializeDatabase(TContext context)
        {
            context.Database.Connection.Close();
            string path = GetDatabasePath(context);
            if (File.Exists(path))
                File.Delete(path);
            CreateDatabase(context);
        }
    }
}
