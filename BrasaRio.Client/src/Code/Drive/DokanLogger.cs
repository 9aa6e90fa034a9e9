/*
 * Adapts the DokanNet logging interface onto a Serilog logger, tagging every message with a fixed
 * prefix; debug and info output is dropped unless tracing was enabled at construction, while
 * warnings, errors and fatal messages always pass through.
 */
using DokanNet.Logging;
using Serilog;

namespace BrasaRio.Client.Code.Drive;

internal class DokanLogger : DokanNet.Logging.ILogger
   {
   private const string InternalLogId = "[DokanInternal] ";

   private readonly Serilog.ILogger internalLogger;
   private readonly bool traceEnabled;

   public DokanLogger(Serilog.ILogger internalLogger, bool traceEnabled)
      {
      this.internalLogger = internalLogger;
      this.traceEnabled = traceEnabled;
      }

   public bool DebugEnabled => traceEnabled;

   public void Debug(string message, params object[] args)
      {
      if (traceEnabled)
         internalLogger.Debug(CreateMessage(message, args));
      }

   public void Info(string message, params object[] args)
      {
      if (traceEnabled)
         internalLogger.Information(CreateMessage(message, args));
      }

   public void Warn(string message, params object[] args)
      {
      internalLogger.Warning(CreateMessage(message, args));
      }

   public void Error(string message, params object[] args)
      {
      internalLogger.Error(CreateMessage(message, args));
      }

   public void Fatal(string message, params object[] args)
      {
      internalLogger.Fatal(CreateMessage(message, args));
      }

   /// <summary>
   /// Applies string.Format only when arguments are supplied, so a message with literal braces and
   /// no arguments passes through untouched; for example "Mounted {0}" with "X" becomes
   /// "[DokanInternal] Mounted X".
   /// </summary>
   private string CreateMessage(string message, params object[] args)
      {
      if (args != null && args.Length > 0)
         return InternalLogId + string.Format(message, args);
      return InternalLogId + message;
      }
   }
