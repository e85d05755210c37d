using System;
using System.IO;
using System.Runtime.InteropServices;
using BraroLin.DraleRa.WelvaRia.DataBase.Services;
using log4net;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BraroLin.DraleRa.Tests
{
    /// <summary>
    /// A test of the program's database: skipped where SQLite's native library is not served.
    /// </summary>
    public sealed class DatabaseFactAttribute : FactAttribute
    {
        public DatabaseFactAttribute()
        {
            bool windows = Environment.OSVersion.Platform == PlatformID.Win32NT;
            if (!windows && RuntimeInformation.ProcessArchitecture != Architecture.X64)
                Skip = "SQLite.Interop.dll is served for linux-x64 and Windows only; this machine is " + RuntimeInformation.ProcessArchitecture;
        }
    }

    public static class Database
    {
        /// <summary>
        /// The file that the program's settings name (a plain file name in the working folder off Windows).
        /// </summary>
        public const string FilePath = @"C:\ProgramData\Dorromex\LorvotiaLabel\LorvotiaLabel.sqlite";

        /// <summary>
        /// Deletes the database and starts the program's update on a new one.
        /// </summary>
        public static void Fresh()
        {
            System.Data.SQLite.SQLiteConnection.ClearAllPools();
            File.Delete(FilePath);
            // Entity Framework runs the initializer once a process; a new file needs it again.
            using (var context = new WelvaRia.DataBase.CsmDatabaseContext())
                context.Database.Initialize(force: true);
            Assert.True(UpdateService.CheckUpdates(LogManager.GetLogger(typeof(Database))));
        }
    }
}
