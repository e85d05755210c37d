/*
 * Returns log4net loggers. The first call that finds the repository unconfigured loads settings
 * from the first module's path plus .config, for example Lib.dll gives Lib.dll.config, and logs
 * one start-up line with the library name and version.
 */
using log4net;
using log4net.Config;
using System;
using System.IO;
using System.Reflection;

namespace BraroLin.DraleRa.NetworkConnector
{
    static class Logging
    {
        internal static ILog GetLogger(Type type)
        {
            var assemb = Assembly.GetExecutingAssembly();
            if (!LogManager.GetRepository().Configured)
            {
                XmlConfigurator.Configure(new FileInfo(assemb.GetModules()[0].FullyQualifiedName + ".config"));

                LogManager.GetLogger(typeof(Logging)).Info($"Инициализирована библиотека {assemb.GetName().Name}. Версия: {VersionConsts.VersionString}");
            }


            return LogManager.GetLogger(type);
        }
    }
}
