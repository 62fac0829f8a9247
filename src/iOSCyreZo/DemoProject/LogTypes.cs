using System;
using System.Collections;
using System.Drawing;

namespace CyreZo
{
	#region Logger Interface
	/// <summary>
	/// What BugsHandler and its log targets write: a message or an exception, from a module.
	/// </summary>
	public interface ILogger
	{
		void Log(LogInfoLevel level, string message, string Module);
		void Log(Exception exception, string Module);
	}

	/// <summary>
	/// The handler of the InfoLogged, DebugInfoLogged and ErrorLogged events.
	/// </summary>
	public delegate void LogEvent(LogInfoLevel level, string message, Color color);
	#endregion	//Logger Interface

	#region Log Levels
	/// <summary>
	/// The levels of a log message.
	/// </summary>
	public enum LogInfoLevel
	{
		/// <summary>
		/// The order gives INFO = 0, DEBUG = 1 and ERROR = 2, so a default LogInfoLevel is INFO.
		/// </summary>
		INFO,
		DEBUG,
		ERROR
	}

	/// <summary>
	/// The log levels that are enabled.
	/// </summary>
	public class LogInfoLevels
	{
		/// <summary>
		/// Only the presence of a level's key matters; the stored value is never read.
		/// </summary>
		private Hashtable m_htLevels = new Hashtable();

		public void EnableLogLevel(LogInfoLevel level)
		{
			// Enabling a level twice is harmless, and this class has no way to turn a level off.
			m_htLevels[level] = true;
		}

		public bool IsEnabled(LogInfoLevel level)
		{
			return m_htLevels.ContainsKey(level);
		}
	}
	#endregion	//Log Levels

	#region Log Targets
	/// <summary>
	/// The base class of the log targets.
	/// </summary>
	public class LogTarget
	{
	}

	/// <summary>
	/// A log target and whether it is enabled, as LogTargetCollection holds it.
	/// </summary>
	public struct LogTargetInfo
	{
		/// <summary>
		/// A default instance is disabled and has a null target.
		/// </summary>
		public bool Enabled;
		public LogTarget target;
	}

	/// <summary>
	/// The kinds of log target.
	/// </summary>
	public enum LogTargets
	{
		/// <summary>
		/// The values are LogTarget_Debug = 0 and LogTarget_Text = 1.
		/// </summary>
		LogTarget_Debug,
		LogTarget_Text
	}

	/// <summary>
	/// Thrown for a log target of a kind that the library has not.
	/// </summary>
	public class ZMException : Exception
	{
	}
	#endregion	//Log Targets
}
