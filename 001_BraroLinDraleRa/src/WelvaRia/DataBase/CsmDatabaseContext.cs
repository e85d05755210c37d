/*
 * An EF6 code-first context over a SQLite file, with one DbSet per table that the services read
 * and write. The DbConfigurationType attribute binds it to CsmDatabaseConfiguration, so the SQLite
 * provider is registered before the model is built. While the model is being built, the context
 * installs a create-if-missing initializer and points its connection at a fixed file.
 * CsmDatabaseContextInitializer is a separate initializer that drops and recreates the database on
 * each initialization, and its Seed adds no rows.
 */
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using BraroLin.DraleRa.LorvotiaLabelPrinting.DataBase.Model.Entities;
using BraroLin.DraleRa.WelvaRia.DataBase.Model.Entities;
using SQLite.CodeFirst;

namespace BraroLin.DraleRa.WelvaRia.DataBase
{
    [DbConfigurationType(typeof(CsmDatabaseConfiguration))]
    public class CsmDatabaseContext : DbContext
    {

        public DbSet<Code> Codes { get; set; }
        public DbSet<Product> Products { get; set; }
        public DbSet<Order> Orders { get; set; }
        public DbSet<Document> Documents { get; set; }
        public DbSet<Partner> Partners { get; set; }
        public DbSet<CodeTmp> Codestmp { get; set; }
        public DbSet<Region> Regions { get; set; }

        public DbSet<Model.Entities.Register> Registers { get; set; }

        public DbSet<Mapping> Mappings { get; set; }
        public DbSet<ActivityPlace> ActivityPlaces { get; set; }


        public DbSet<ApiService> Services { get; set; }

        public DbSet<Template> Templates { get; set; }

        public DbSet<NleProduct> NleProducts { get; set; }
        
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // The initializer receives the model builder, so SQLite.CodeFirst can create every
            // mapped table when the database file does not exist yet.
            Database.SetInitializer(new SqliteCreateDatabaseIfNotExists<CsmDatabaseContext>
                (modelBuilder));
            // This overwrites whatever connection string the context was given, so every instance
            // works on this one file.
            Database.Connection.ConnectionString = "data source = C:\\ProgramData\\Dorromex\\LorvotiaLabel\\LorvotiaLabel.sqlite";
            // Builds the model against the connection and runs the SQLite SQL generator over its
            // store model.
            var model = modelBuilder.Build(Database.Connection);

            
            var generator = new SqliteSqlGenerator();
           
            generator.Generate(model.StoreModel);
        }
        

      
    }


    public class CsmDatabaseContextInitializer : SqliteDropCreateDatabaseAlways<CsmDatabaseContext>
    {
        /// <summary>
        /// The model builder is passed to the base class, which uses it to create the tables after
        /// dropping the old database.
        /// </summary>
        public CsmDatabaseContextInitializer(DbModelBuilder modelBuilder) : base(modelBuilder)
        {
            
        }

        protected override void Seed(CsmDatabaseContext context)
        {
           
        }
    }
}
