/*
 * Static file logger for the back-office plugin. The static constructor builds one log path and
 * installs an NLog configuration before the first use of Log, and it replaces
 * LogManager.Configuration for the whole process.
 */
using NLog;
using NLog.Config;
using NLog.Layouts;
using NLog.Targets;
using System;
using System.IO;
using System.Text;
using Biometric.Back.Helpers;

namespace Biometric.Back
{
    public static class NLogger
    {
        private static NLog.Logger _log;
        private static readonly string _path;

        public static NLog.Logger Log
        {
            get
            {
                return _log;
            }
        }

        static NLogger()
        {
            _path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            var invalids = Path.GetInvalidFileNameChars();
            // Splitting on invalid file-name characters and joining with "_" sanitizes the server
            // name, so "srv:1" becomes "srv_1".
            var serverName = string.Join("_", Helper.GetServerName().Split(invalids));
            // The date is read once when the class first loads, so a long-running process keeps
            // writing to that first day's file.
            _path = Path.Combine(_path, "iiko/CashServer/Logs/Biometric.Back_" + DateTime.Now.ToString("yyyy.MM.dd") + "_" + serverName + ".log");
            ConfigurateLogger();
            Log.Info("BiometricNLogger started.");
        }

        private static void ConfigurateLogger()
        {
            LoggingConfiguration config = new LoggingConfiguration();
            FileTarget fileTarget = new FileTarget()
            {
                FileName = _path,
                Name = "BiometricLogger",
                Encoding = Encoding.UTF8,
                Layout = "[${longdate}] ${level:uppercase=true:padding=6} - ${message}  ${exception}"
            };
            config.AddTarget(fileTarget);
            // Sends messages at Debug level and above from every logger to the file target.
            config.LoggingRules.Add(new LoggingRule("*", LogLevel.Debug, fileTarget));
            LogManager.Configuration = config;
            _log = LogManager.GetLogger("BiometricLogger");
        }
    }
}
