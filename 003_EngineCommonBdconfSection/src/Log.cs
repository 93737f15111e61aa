/*
 * Appends each message, stamped with the UTC time and the level, to a text file, and optionally
 * echoes it to the console in a level-specific colour. One lock serializes the file and console
 * writes, so lines from different threads do not interleave. It also restores each console colour
 * before the next writer changes it. Any failure is swallowed, so logging never throws to callers.
 * If the file append fails, the console write in that call is skipped as well.
 */
using System;
using System.IO;

namespace EvveVex.SmartDeployment.Engine.Common {
  #region Public Classes
  public static class Log {
    private const string LOG_NAME = "log.txt";
    #region Public Properties
    /// <summary>
    /// Relative to the current directory. Changing it redirects later writes, since each write
    /// reopens the file.
    /// </summary>
    public static string LogFileName { get; set; } = LOG_NAME;

    public static bool UseConsole { get; set; } = true;
    #endregion
    #region Private Fields
    private static readonly object _lock = new object();
    #endregion

    #region Public Methods
    public static void Write(string line) {
      Write(line, LogLevel.Info);
    }
    #endregion
    #region Private Methods
    private static void Write(string line, LogLevel logLevel) {
      lock (_lock) {
        DateTime currentTime = DateTime.UtcNow;
        // The file line carries the level. The console line leaves it out and shows the level
        // through colour instead. Both timestamps use DateTime's default current-culture format.
        string line2 = string.Format("[{0}]\t[{1}]\t{2}{3}", currentTime, logLevel, line, Environment.NewLine);
        string line3 = string.Format("[{0}]\t{1}{2}", currentTime, line, Environment.NewLine);
        try {
          File.AppendAllText(LogFileName, line2);

          if (UseConsole) {
            ConsoleColor oldColor = Console.ForegroundColor;
            Console.ForegroundColor = GetColor(logLevel);
            Console.Write(line3);
            Console.ForegroundColor = oldColor;
          }
        } catch {
        }
      }
    }

    private static ConsoleColor GetColor(LogLevel logLevel) {
      switch (logLevel) {
        case LogLevel.Warning:
          return ConsoleColor.Yellow;
        case LogLevel.Error:
          return ConsoleColor.Red;
        default:
          // Info and any other level print in gray.
          return ConsoleColor.Gray;
      }
    }
    #endregion

    #region Inner classes
    private enum LogLevel: byte {
      Info,
      Warning,
      Error
    }
    #endregion
    #region Public Methods
    public static void LogInfo(string info) {
      Write(info, LogLevel.Info);
    }

    public static void LogWarning(string info) {
      Write(info, LogLevel.Warning);
    }

    public static void LogError(string info) {
      Write(info, LogLevel.Error);
    }

    public static void LogError(Exception exception) {
      // Exception.ToString includes the type, message, stack trace and inner exceptions.
      LogError(exception.ToString());
    }
    #endregion
  }

  #endregion
}
