/*
 * Receives error, warning and trace text from the UDDB library, sends each line to an NLog logger
 * and also keeps it in memory. LogMessages returns everything gathered so far, with error lines
 * marked by a prefix.
 */
using System;
using System.Text;
using Tormeno.UDDB;
using NLog;

namespace ElbeBex.UrbNet {

  /// <summary>
  ///   Класс для получения ошибок библиотек (UDDB)
  /// </summary>
  class UrbErrorStreamAdapter : ExErrorStream {

    private readonly Logger _logger;

    /// <summary>
    /// Starts with room for 8192 characters and grows as needed; nothing here ever clears it.
    /// </summary>
    private StringBuilder _sb = new StringBuilder(1024 * 8);
    /// <summary>
    /// A null logger is rejected here, so the methods below never need to check it.
    /// </summary>
    public UrbErrorStreamAdapter(Logger logger) { if (logger == null) { throw new ArgumentNullException("logger"); } _logger = logger; }

    public string LogMessages { get { return _sb.ToString(); } }

    public void error(string text) {
      _sb.Append("ERROR => ").AppendLine(text); _logger.Error(text);
    }

    public void warn(string text) {
      _sb.AppendLine(text); _logger.Warn(text);
    }

    public void trace(string text) {
      _sb.AppendLine(text); _logger.Trace(text);
    }
  }

}
