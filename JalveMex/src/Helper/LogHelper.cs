/*
 * Thin static wrappers over log4net: SetConfig loads the settings, and each logging method fetches
 * a logger named after the given type and writes one message at its level. SetConfig should run
 * before the first message so the configured appenders are in place.
 */
using System;
using System.IO;
using log4net;
using log4net.Config;

namespace JalveMex.Helper
{
    public class LogHelper
    {
        /// <summary>
        /// 初始化启用日志类
        /// </summary>
        public static void SetConfig()
        {
            // Loads Config.xml from the application's base directory and keeps watching it, so
            // later edits to the file are applied without a restart.
            XmlConfigurator.ConfigureAndWatch(new FileInfo(System.AppDomain.CurrentDomain.BaseDirectory + "Config.xml"));
        }
        public static void Debug(Type type, string msg)
        {
            // A logger is looked up on every call rather than cached; log4net hands back the same
            // named logger for the same type.
            ILog log = LogManager.GetLogger(type);
            log.Debug(msg);
        }

        public static void Info(Type type, string msg)
        {
            ILog log = LogManager.GetLogger(type);
            log.Info(msg);
        }
        public static void Warn(Type type, string msg)
        {
            ILog log = LogManager.GetLogger(type);
            log.Warn(msg);
        }
        public static void Error(Type type, string msg, Exception ex)
        {
            ILog log = LogManager.GetLogger(type);
            log.Error(msg, ex);
        }
        public static void Fatal(Type type, string msg, Exception ex)
        {
            ILog log = LogManager.GetLogger(type);
            log.Fatal(msg, ex);
        }
    }
}
