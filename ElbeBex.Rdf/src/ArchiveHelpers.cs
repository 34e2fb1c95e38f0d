/*
 * Creates NLog file loggers on demand, one per folder, and caches them. NLogLoggerList keys each
 * NLogFileLogWraper by its path segments. Each wrapper adds its own file target and rule to the
 * global LogManager configuration, reconfigures the existing loggers and returns a named logger.
 * That logger writes a file named after the current date, archives it daily and keeps up to 120
 * archives. Disposing the list takes every target and rule back out of the configuration.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NLog;
using NLog.Config;
using NLog.Targets;

namespace ElbeBex.Rdf
{
    public class NLogLoggerList : IDisposable
    {
        private readonly string _basePath;
        /// <summary>
        /// Cache of wrappers keyed by the joined path segments; the key does not include the logger
        /// name.
        /// </summary>
        private readonly Dictionary<string, NLogFileLogWraper> _loggers = new Dictionary<string, NLogFileLogWraper>();


        public NLogLoggerList(string basePath)
        {
            _basePath = basePath;
        }

        /// <summary>
        /// Returns the cached logger for these path segments, creating its folder target on the
        /// first request. A later call with the same segments returns the first logger, whatever
        /// loggerName it passes.
        /// </summary>
        public Logger this[string loggerName, params string[] paths]
        {
            get
            {
                // Segments are joined with no separator, so ("RDF-1", "Состояние") gives the key
                // "RDF-1Состояние".
                var key = String.Concat(paths);
                NLogFileLogWraper wrapper;
                if (!_loggers.TryGetValue(key,out wrapper))
                {
                    // The folder is basePath combined with every segment in order, for example
                    // logs/RDF-1/Состояние.
                    wrapper = new NLogFileLogWraper(Path.Combine(_basePath, Path.Combine(paths)), loggerName);
                    _loggers.Add(key, wrapper);
                }

                return wrapper.Logger;
            }
        }

        /// <summary>
        /// Removes each wrapper's target and rule from the global configuration, then empties the
        /// cache so later lookups create new wrappers.
        /// </summary>
        public void Dispose()
        {
            foreach (var nLogFileLogWraper in _loggers.Values)
            {
                nLogFileLogWraper.Dispose();
            }
            _loggers.Clear();
        }
    }

    public class NLogFileLogWraper : IDisposable
    {
        private FileTarget _fileTarget;
        private LoggingRule _logginRule;
        private Logger _logger;

        /// <summary>
        /// The target name is the hash of a new Guid written as text; Dispose uses the same name to
        /// remove the target.
        /// </summary>
        private readonly string _uniqName = Guid.NewGuid().GetHashCode().ToString();


        public NLogFileLogWraper(string folder, string loggerName)
        {
            // Writes to <folder>/<date>.log, archives it daily as <date>-<n>.log and keeps at most
            // 120 archives; CreateDirs creates the folder on the first write.
            FileTarget fileTarget = new FileTarget()
                              {
                                  Name               = _uniqName,
                                  FileName           = Path.Combine(folder, "${shortdate}.log"),
                                  ArchiveEvery       = FileArchivePeriod.Day,
                                  ArchiveFileName    = Path.Combine(folder, "${shortdate}-{#}.log"),
                                  MaxArchiveFiles    = 120,
                                  CreateDirs         = true
                              };
            _fileTarget = fileTarget;
            // The rule sends every level from Trace up, for loggers whose name matches loggerName,
            // to this file only.
            _logginRule = new LoggingRule(loggerName, LogLevel.Trace, _fileTarget);
            // Creates a configuration when none is loaded, so AddTarget and LoggingRules below
            // have an object to work on.
            if (LogManager.Configuration == null)
            {
                LogManager.Configuration = new LoggingConfiguration();
            }
            LogManager.Configuration.AddTarget(_uniqName, _fileTarget);
            LogManager.Configuration.LoggingRules.Add(_logginRule);
            // Reconfiguring existing loggers applies the added target and rule so the logger
            // returned below writes to the new file.
            LogManager.ReconfigExistingLoggers();
            _logger = LogManager.GetLogger(loggerName);
        }

        public Logger Logger
        {
            get { return _logger; }
        }

        /// <summary>
        /// Takes the target and rule out of the current configuration when one exists and drops the
        /// references; existing loggers are not reconfigured here.
        /// </summary>
        public void Dispose()
        {
            LogManager.Configuration?.RemoveTarget(_uniqName);
            LogManager.Configuration?.LoggingRules?.Remove(_logginRule);
            _logger = null;
            _fileTarget = null;
            _logginRule = null;
        } 
    }
}
