/*
 * Sets up an NLog file target named RDF that writes RDF.log in the configured folder, archived
 * daily, and routes the RDF logger to it at Trace and above. Of the incoming messages only the
 * latest state is kept; frames and target actions are ignored.
 */
using NLog;
using NLog.Config;
using NLog.Targets;
using Path = System.IO.Path;

namespace ElbeBex.Rdf
{
    public class TextFileRdfExporter : BaseRdfExporter<TextFileSettings>
    {
        public const string LoggerTargetName = "RDF";
        public const string FileName = "RDF.log";
        private FileTarget _fileLogger;
        private LoggingRule _logginRule;
        private TextFileSettings _settings;
        private readonly Logger _logger;
        private RdfState _state;

        /// <summary>
        /// Update runs the base update, which calls InternalUpdateCustomSettings and so creates the
        /// file target before the constructor returns.
        /// </summary>
        public TextFileRdfExporter(RdfExportSettings settings)
        {
            _logger = LogManager.GetLogger(LoggerTargetName);
            Update(settings);
        }

        /// <summary>
        /// Works on LogManager.Configuration directly, so an NLog configuration must already be
        /// loaded. ReconfigExistingLoggers makes already created loggers, including _logger, pick
        /// up the new rule.
        /// </summary>
        private void EnableLogging(string path)
        {
            _fileLogger = new FileTarget { FileName = Path.Combine(path, FileName), ArchiveEvery = FileArchivePeriod.Day };

            _logginRule = new LoggingRule(LoggerTargetName, LogLevel.Trace, _fileLogger);
            LogManager.Configuration.AddTarget(LoggerTargetName, _fileLogger);
            LogManager.Configuration.LoggingRules.Add(_logginRule);
            LogManager.ReconfigExistingLoggers();
        }

        private void DisableLogger()
        {
            if (_fileLogger == null)
                return;

            LogManager.Configuration.RemoveTarget(LoggerTargetName);
            LogManager.Configuration.LoggingRules.Remove(_logginRule);
            _fileLogger = null;
            _logginRule = null;
        }

        protected override void InternalHandle(RdfExportFrameEvent rdfTargetFrame)
        {
            
        }

        protected override void InternalHandle(RdfTargetFrame rdfTargetFrame)
        {
            
        }

        protected override void InternalHandle(RdfState rdfTargetFrame)
        {
            _state = rdfTargetFrame;
        }

        protected override void InternalHandle(RdfTargetAction rdfTargetFrame)
        {
            
        }

        /// <summary>
        /// The old target and rule are removed before new ones are added, so a changed FilePath
        /// replaces the file instead of adding a second target.
        /// </summary>
        protected override void InternalUpdateCustomSettings(TextFileSettings settings)
        {
            _settings = settings;
            DisableLogger();
            EnableLogging(settings.FilePath);
        }

        protected override TextFileSettings InternalGetCustomSettings()
        {
            return _settings;
        }

        public override void Dispose()
        {
            base.Dispose();
            DisableLogger();
        }
    }
}
