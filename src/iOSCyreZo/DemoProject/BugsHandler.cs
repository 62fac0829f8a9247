/*
 * Provides one shared logger that sends messages and exceptions to a debug-trace target and a
 * text-file target, and can optionally encrypt parts of the file entries. BugsHandler keeps its
 * settings in static fields. On each call it checks LogEnabled and the level, raises an event for
 * recognised module names, and then copies its current settings onto every enabled target before
 * that target writes. LogTargetCollection holds the targets by integer key, and both built-in
 * targets start disabled. A caller must set LogEnabled, a LogFilePath for file output, and enable
 * a target through Targets before anything is written. TextLogTarget opens a new stream for each
 * entry and reads the caller's name from a fixed stack-frame depth.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Reflection;
using System.Drawing;
using System.Threading;

namespace CyreZo
{
	/// <summary>
	/// Summary description for BugsHandler.
	/// </summary>
	public class BugsHandler :ILogger
	{
		#region Variable Declarations
		/// <summary>
		/// Created once in the static constructor. The private constructor prevents other
		/// instances, so every caller shares this object and its event subscribers.
		/// </summary>
		private static readonly BugsHandler instance;
		private static bool m_blnInstance;
		/// <summary>
		/// These settings are static and are copied onto each target just before every write. A
		/// change therefore applies to the next Log call without the targets being registered
		/// again.
		/// </summary>
		private static bool m_blnDebugTrace;
		private static string m_strLogFilePath;
		private static bool m_blnLog;
		private static bool m_blnEncLog;
		/// <summary>
		/// Checked on every level-based Log call. The static constructor enables INFO, DEBUG and
		/// ERROR, so by default no level is filtered out.
		/// </summary>
		private static LogInfoLevels levels;
		/// <summary>
		/// Enumerated on every write, and only entries whose Enabled flag is set receive output.
		/// </summary>
		private static LogTargetCollection targets;
		/// <summary>
		/// TextLogTarget writes this as the first line whenever it creates a new log file. It stays
		/// null until UIVersion is set.
		/// </summary>
		private static string strVersion;
		//Event Declaration
		public event LogEvent InfoLogged;	
		/// <summary>
		/// Raised, like InfoLogged and ErrorLogged, only from fireLoggingEvent, and only for the
		/// module names that Log checks for.
		/// </summary>
		public event LogEvent DebugInfoLogged;
		public event LogEvent ErrorLogged;
        /// <summary>
        /// Used here only by Close. TextLogTarget takes its own reference from
        /// EncDecHandler.Instance and opens it when encrypted logging first needs it.
        /// </summary>
        private static EncDecHandler m_encdecHandler;
		#endregion	//Variable Declarations

		#region Properties
		public static BugsHandler Instance
		{
			get {return instance ;}
		}
		
		public static LogInfoLevels Levels
		{
			get{return levels;}
		}
		public static LogTargetCollection Targets
		{
			get{return targets;}
		}
		public static bool DebugTrace
		{
			get{ return m_blnDebugTrace;}
			set{ m_blnDebugTrace = value;}
		}

		/// <summary>
		/// Master switch, false after start-up. While it is false, both Log paths return without
		/// raising events or touching any target.
		/// </summary>
		public static bool LogEnabled
		{
			get{ return m_blnLog;}
			set{ m_blnLog = value;}
		}
		
		/// <summary>
		/// Empty after start-up. TextLogTarget opens this exact path for every entry, and
		/// DeleteLogs clears old files from its folder.
		/// </summary>
		public static string LogFilePath
		{
			get{ return m_strLogFilePath;}
			set{ m_strLogFilePath = value;}
		}

		/// <summary>
		/// When set, TextLogTarget writes one-line entries with the caller name encrypted, instead
		/// of the labelled multi-line layout.
		/// </summary>
		public static bool EncryptLogs
		{
			get{ return m_blnEncLog;}
			set{ m_blnEncLog = value;}
		}
		

		public static string UIVersion
		{
			get{ return strVersion;}
			set{ strVersion = value;}
		}
		#endregion //Properties	

		#region Constructors
		
		/// <summary>
		/// Constructor
		/// </summary>
		static BugsHandler()
		{
			//Initially set no instance exists
			m_blnInstance = false;
			levels = null;
			targets = null;
			m_blnInstance = false;
			m_strLogFilePath = "";
			m_blnDebugTrace = false;
			m_blnLog = false;
			m_blnEncLog = false;
			// Built before targets and levels exist. This works because the private constructor
			// does nothing.
			instance = new BugsHandler();
			m_encdecHandler = EncDecHandler.Instance;
			// Both built-in targets start disabled, so nothing is written until EnableTargets
			// turns one on.
			targets = new LogTargetCollection();
			//create the log levels:
			levels = new LogInfoLevels();
            levels.EnableLogLevel(LogInfoLevel.INFO);
            levels.EnableLogLevel(LogInfoLevel.DEBUG);
            levels.EnableLogLevel(LogInfoLevel.ERROR);
		}
		
		/// <summary>
		/// Constructor
		/// Implementing singleton pattern
		/// </summary>
		
		private BugsHandler()
		{
		}
		#endregion		//Constructors


		/// <summary>
		/// Goes through the DEBUG path under module "CyreZo". It therefore also raises
		/// DebugInfoLogged with the "[APP]: " prefix in blue.
		/// </summary>
		public void TraceMessage(string strMsg)
        {
            Log(LogInfoLevel.DEBUG, strMsg, "CyreZo");
        }

        /// <summary>
        /// Joins caller and message with a colon. For example, ("Form1", "loaded") is logged as
        /// "Form1: loaded".
        /// </summary>
        public void TraceMessage(string strCaller, string strMsg)
        {
            Log(LogInfoLevel.DEBUG, strCaller + ": " + strMsg, "CyreZo");
        }

        /// <summary>
        /// Only the Message is carried into the new ApplicationException. The original exception
        /// type, inner exception and stack trace are not.
        /// </summary>
        public void Throw(Exception objExc)
        {
            throw new System.ApplicationException(objExc.Message);
        }
      
        /// <summary>
        /// Writes the exception to the targets before rethrowing. The log entry therefore exists
        /// even if the caller lets the thrown exception go unhandled.
        /// </summary>
        public void Log(Exception objExc, bool blnThrow)
        {
            Log(objExc, "CyreZo");
            if (blnThrow)
                Throw(objExc);
        }

        /// <summary>
        /// INFO-level entry under module "CyreZo", which also raises InfoLogged.
        /// </summary>
        public void Log(string strMsg)
        {
            Log(LogInfoLevel.INFO, strMsg, "CyreZo");
        }

        public void Log(string strCaller, string strMsg)
        {
            Log(LogInfoLevel.INFO, strCaller + ": " + strMsg, "CyreZo");
        }

        /// <summary>
        /// Closes the handler only if it exists and reports itself open, so calling this more than
        /// once is harmless.
        /// </summary>
        public void Close()
        {
            if ((m_encdecHandler != null) && (m_encdecHandler.IsOpen))
                m_encdecHandler.Close();
        }

        public void Log(LogInfoLevel level, string message)
        {
            Log(level, message, "CyreZo");
        }

        public void Log(Exception exception)
        {
            Log(exception, "CyreZo");
        }

        #region updated methods
		/// <summary>
		/// Each level case runs the same steps: check that the level is enabled, raise the event
		/// for recognised modules, then push the current static settings onto each enabled target
		/// and write. The module name only decides whether an event fires, because every module
		/// reaches the targets.
		/// </summary>
		public  void Log(LogInfoLevel level, string message, string Module)
        {
            try
            {
                if (LogEnabled)
                {
                    switch (level)
                    {
                        case LogInfoLevel.INFO:
                            if (Levels.IsEnabled(level))
                            {
                                
                                // For example, message "ready" raises InfoLogged with
                                // "[CyreZo]:ready" in black. Any other module skips the event but
                                // still reaches the targets.
                                if (Module == "CyreZo")
                                    fireLoggingEvent(level, "[" + Module + "]:" + message, Color.Black);
                               
                            // Targets are matched by exact runtime type, and an entry of any other
                            // type is skipped. Settings are applied again before every write
                            // because each target class keeps them in its own static fields.
                            foreach (LogTargetInfo targetInfo in Targets.Values)
                                {
                                    if (targetInfo.target.GetType() == typeof(TextLogTarget))
                                    {
                                      
                                        if (targetInfo.Enabled)
                                        {
                                            ((TextLogTarget)targetInfo.target).EncryptLogs = EncryptLogs;
                                            ((TextLogTarget)targetInfo.target).TextFilePath = LogFilePath;
                                            ((TextLogTarget)targetInfo.target).LogEnabled = LogEnabled;
                                            ((TextLogTarget)targetInfo.target).DebugTrace = DebugTrace;
                                            ((TextLogTarget)targetInfo.target).Log(level, message, Module);
                                        }									
                                    }
                                    else if (targetInfo.target.GetType() == typeof(DebugLogTarget))
                                    {
                                        if (targetInfo.Enabled)
                                        {
                                            ((DebugLogTarget)targetInfo.target).DebugTrace = DebugTrace;
                                            ((DebugLogTarget)targetInfo.target).LogEnabled = LogEnabled;
                                            ((DebugLogTarget)targetInfo.target).Log(level, message, Module);
                                        }									
                                    }
                                }
                            }
                            break;
                        case LogInfoLevel.DEBUG:
                            if (Levels.IsEnabled(level))
                            {
								 
                                // DEBUG events use the "[APP]: " prefix for both recognised
                                // modules. "CyreZo" is shown in blue and "MAUI" in red, and other
                                // modules raise no event.
                                if (Module == "CyreZo")
                                    fireLoggingEvent(level, "[APP]: " + message, Color.Blue);
                                else if (Module == "MAUI")
                                    fireLoggingEvent(level, "[APP]: " + message, Color.Red);
															
                            foreach (LogTargetInfo targetInfo in Targets.Values)
                                {
                                    if (targetInfo.target.GetType() == typeof(TextLogTarget))
                                    {							
                                        if (targetInfo.Enabled)
                                        {
                                            ((TextLogTarget)targetInfo.target).EncryptLogs = EncryptLogs;
                                            ((TextLogTarget)targetInfo.target).TextFilePath = LogFilePath;
                                            ((TextLogTarget)targetInfo.target).LogEnabled = LogEnabled;
                                            ((TextLogTarget)targetInfo.target).DebugTrace = DebugTrace;
                                            ((TextLogTarget)targetInfo.target).Log(level, message, Module);
                                        }
                                    }
                                    else if (targetInfo.target.GetType() == typeof(DebugLogTarget))
                                    {
                                        if (targetInfo.Enabled)
                                        {
                                            ((DebugLogTarget)targetInfo.target).DebugTrace = DebugTrace;
                                            ((DebugLogTarget)targetInfo.target).LogEnabled = LogEnabled;
                                            ((DebugLogTarget)targetInfo.target).Log(level, message, Module);
                                        }									
                                    }
                                }
                            }
                            break;
                        case LogInfoLevel.ERROR:
                            if (Levels.IsEnabled(level))
                            {                                
                                // ERROR events are raised only for "CyreZo" and are always red.
                                if (Module == "CyreZo")
                                    fireLoggingEvent(level, "[" + Module + "]:" + message, Color.Red);
                                foreach (LogTargetInfo targetInfo in Targets.Values)
                                {
                                    if (targetInfo.target.GetType() == typeof(TextLogTarget))
                                    {																
                                        if (targetInfo.Enabled)
                                        {
                                            ((TextLogTarget)targetInfo.target).EncryptLogs = EncryptLogs;
                                            ((TextLogTarget)targetInfo.target).TextFilePath = LogFilePath;
                                            ((TextLogTarget)targetInfo.target).LogEnabled = LogEnabled;
                                            ((TextLogTarget)targetInfo.target).DebugTrace = DebugTrace;
                                            ((TextLogTarget)targetInfo.target).Log(level, message, Module);
                                        }
                                    }
                                    else if (targetInfo.target.GetType() == typeof(DebugLogTarget))
                                    {
                                        if (targetInfo.Enabled)
                                        {
                                            ((DebugLogTarget)targetInfo.target).DebugTrace = DebugTrace;
                                            ((DebugLogTarget)targetInfo.target).LogEnabled = LogEnabled;
                                            ((DebugLogTarget)targetInfo.target).Log(level, message, Module);
                                        }									
                                    }
                                }
                            }
                            break;
                    }
                }
            }
            catch(Exception e)
            {
                // Any failure above, such as an entry whose target is null, is passed to the
                // exception path under the same module instead of the level path.
                this.Log(e, Module);
            }
         }

        /// <summary>
        /// Each subscriber is started separately through BeginInvoke, so a slow handler does not
        /// hold up the logging call or the other handlers. Nothing waits for or collects the
        /// results, and any exception while starting them is swallowed.
        /// </summary>
        private void fireLoggingEvent(LogInfoLevel logLevel, string logMessage, Color txtColor)
        {
            try
            {
                if (logLevel==LogInfoLevel.INFO)
                {
                    if (InfoLogged != null)
                    {
                        // Notify each delegate asynchronously.
                        foreach (LogEvent sDelegate in InfoLogged.GetInvocationList())
                        {
                            sDelegate.BeginInvoke(logLevel, logMessage, txtColor, null, null);
                        }
                    }
                }
                else if (logLevel == LogInfoLevel.DEBUG)
                {
                    if (DebugInfoLogged != null)
                    {
                        // Notify each delegate asynchronously.
                        foreach (LogEvent sDelegate in DebugInfoLogged.GetInvocationList())
                        {
                            sDelegate.BeginInvoke(logLevel, logMessage, txtColor, null, null);
                        }
                    }
                }
                else if (logLevel == LogInfoLevel.ERROR)
                {
                    if (ErrorLogged != null)
                    {
                        // Notify each delegate asynchronously.
                        foreach (LogEvent sDelegate in ErrorLogged.GetInvocationList())
                        {
                            sDelegate.BeginInvoke(logLevel, logMessage, txtColor, null, null);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns the same shared object as Instance.
        /// </summary>
        public static BugsHandler getHandler()
        {
            return Instance;
        }

        /// <summary>
        /// Unlike the level-based Log, this path has no level check and raises no event. Only
        /// LogEnabled and each target's Enabled flag decide whether anything is written.
        /// </summary>
        public void Log(Exception exception, string Module)
        {
            if (LogEnabled)
            {
                foreach (LogTargetInfo targetInfo in Targets.Values)
                {
                    if (targetInfo.target.GetType() == typeof(TextLogTarget))
                    {
						
                        if (targetInfo.Enabled)
                        {
                            ((TextLogTarget)targetInfo.target).EncryptLogs = EncryptLogs;
                            ((TextLogTarget)targetInfo.target).TextFilePath = LogFilePath;
                            ((TextLogTarget)targetInfo.target).LogEnabled = LogEnabled;
                            ((TextLogTarget)targetInfo.target).DebugTrace = DebugTrace;
                            ((TextLogTarget)targetInfo.target).Log(exception, Module);
                        }
                    }
                    else if (targetInfo.target.GetType() == typeof(DebugLogTarget))
                    {
                        if (targetInfo.Enabled)
                        {
                            ((DebugLogTarget)targetInfo.target).DebugTrace = DebugTrace;
                            ((DebugLogTarget)targetInfo.target).LogEnabled = LogEnabled;
                            ((DebugLogTarget)targetInfo.target).Log(exception, Module);
                        }									
                    }
                }
            }
        }

        /// <summary>
        /// Deletes every file in the log file's folder, not only log files, whose creation time is
        /// older than intDuration days. With intDuration = 7, a file created eight days ago is
        /// deleted and one created six days ago is kept. Zero removes anything created before the
        /// check, and a negative value moves the cutoff into the future.
        /// </summary>
        public void DeleteLogs(int intDuration)
        {
			// Computed outside the try, so any exception raised while taking the folder name
			// reaches the caller instead of the log.
			string strDir = Path.GetDirectoryName(LogFilePath);
			try
			{				
				if(Directory.Exists(strDir))
				{
					string[] arrFiles = Directory.GetFiles(strDir);
					for (int i=0;i<arrFiles.Length;i++)
					{
						DateTime currDateTime = File.GetCreationTime(arrFiles[i]);
						// The cutoff is recomputed for each file, so it moves forward with the
						// clock during a long loop.
						DateTime dtTime = DateTime.Now.Subtract(new TimeSpan(intDuration,0,0,0,0));
						if (currDateTime < dtTime)
							File.Delete(arrFiles[i]);
					}
				}
			}
			catch(Exception ex)
			{
				// A failure, such as a file in use, ends the loop, so the remaining files are not
				// checked. The error is logged through the exception path.
				this.Log(ex,"CyreZo");
			}
        }
        #endregion
    }
 
	#region Debug Target Class
	/// <summary>
	/// Summary description for DebugLogTarget.
	/// </summary>
	internal class DebugLogTarget : LogTarget, ILogger
	{
		#region Variable Declarations
		//Private variables	
		private static bool m_blnDebugTrace;
		/// <summary>
		/// Static, so every DebugLogTarget shares these flags. BugsHandler overwrites them before
		/// each write.
		/// </summary>
		private static bool m_blnLog;      

        /// <summary>
        /// Set by Log on each call and read by TraceMessage to build the bracketed prefix.
        /// </summary>
        internal string traceModuleSpecification;
        internal string traceLogLevelSpecification;
        
        /// <summary>
        /// Exception-path counterparts, read by TraceException.
        /// </summary>
        internal string traceExceptionModuleSpecification;
        internal string traceExceptionLogLevelSpecification;
		#endregion			//Variable Declarations

		#region Properties
		public bool DebugTrace
		{
			get{ return m_blnDebugTrace;}
			set{ m_blnDebugTrace = value;}
		}

		public bool LogEnabled
		{
			get{ return m_blnLog;}
			set{ m_blnLog = value;}
		}
		#endregion		//Properties		

		#region Interface methods
		/// <summary>
		/// Output looks like "[CyreZo][INFO][BugsHandler.Log]ready" when the message came in
		/// through BugsHandler.Log(string).
		/// </summary>
		public void Log(LogInfoLevel level, string message, string Module)
		{
            traceModuleSpecification = Module;
            traceLogLevelSpecification = level.ToString();

			this.TraceMessage(message);
		}

        public void Log(Exception exception, string Module)
        {
            // The level part of exception entries is always the fixed text "EXCEPTION", whatever
            // level the caller used.
            traceExceptionModuleSpecification = Module;
            traceExceptionLogLevelSpecification = "EXCEPTION";

            this.TraceException(exception);
        }
		#endregion

		#region Methods
		/// <summary>
		/// Writes "[module][EXCEPTION]" followed by the exception's ToString text, which includes
		/// type, message, inner exceptions and stack trace. Nothing is written unless DebugTrace is
		/// on.
		/// </summary>
		private void TraceException(Exception objExc)
		{
			// Synchronize the entire writing process
			// to prevent synchronization errors

			try
			{
				// Locking on this target serialises concurrent writers. The Exit in finally
				// releases the lock even after a failure.
				Monitor.Enter(this);
				if ( m_blnDebugTrace )
				{
					Trace.WriteLine("[" + traceExceptionModuleSpecification + "][" + traceExceptionLogLevelSpecification + "]" + objExc.ToString());
         		}
			}
			catch ( Exception objInnerExc )
			{
				LogTraceException(objInnerExc);
			}
			finally
			{
				Monitor.Exit(this);
			}
		}

		private void TraceMessage(string strMsg)
		{			
			// Frame 0 is this method, frame 1 is Log, frame 2 is BugsHandler.Log(level, message,
			// Module), and frame 3 is whatever called that. For a call through
			// BugsHandler.Log(string), the caller name becomes "BugsHandler.Log".
			StackTrace strcTrace  = new StackTrace();
			StackFrame strcFrame = strcTrace.GetFrame(3);
			this.TraceMessage(strcFrame.GetMethod().DeclaringType.Name + "." + strcFrame.GetMethod().Name, strMsg);
			strcFrame = null;
			strcTrace = null;
		}

		private void TraceMessage(string strCaller, string strMsg)
		{
			// Synchronize the entire writing process
			// to prevent synchronization errors

			try 
			{
				Monitor.Enter(this);
				if ( m_blnDebugTrace )
				{
					// Produces "[module][level][caller]message" on a single trace line.
					Trace.WriteLine("[" + traceModuleSpecification + "][" + traceLogLevelSpecification + "][" + strCaller + "]" + strMsg);
				}
			}
			catch ( Exception objInnerExc )
			{				
				LogTraceException(objInnerExc);
			}
			finally
			{
				Monitor.Exit(this);
			}
		}
		/// <summary>
		/// Failures while tracing go back to Trace only when DebugTrace is on, and they never reach
		/// the caller.
		/// </summary>
		private void LogTraceException(Exception objExc)
		{
			if ( m_blnDebugTrace )
			{
				Trace.WriteLine(objExc.ToString());
			}
		}

		private void LogTraceMessage(string strCaller, string strMsg)
		{
			if ( m_blnDebugTrace )
			{
			}
		}
		#endregion
	}
	#endregion

	#region Info Target
	//  This class will be the end point for info events.
	internal class TextLogTarget : LogTarget, ILogger
	{
		#region Variable Declarations
		//  The string to use between outputs
		private const string STR_SEPERATOR = "_";

		//Private variables
		private static bool m_blnLog;	
		/// <summary>
		/// Static, so every TextLogTarget shares the path and flags. BugsHandler sets them before
		/// each write.
		/// </summary>
		private static string m_strLogFilePath;
		private static bool m_blnEncLog;
		private static bool m_blnDebugTrace;

        /// <summary>
        /// Set per call by the ILogger methods and read while the entry is written.
        /// </summary>
        internal string ModuleSpecification;
        internal string LogLevelSpecification;

        internal string ModuleExceptionSpecification;
        internal string LogLevelExceptionSpecification;

        /// <summary>
        /// Opened on demand the first time an encrypted entry is written.
        /// </summary>
        private static EncDecHandler m_encdecHandler = EncDecHandler.Instance;
		#endregion

		#region Properties
		public string TextFilePath
		{
			get{ return m_strLogFilePath;}
			set{ m_strLogFilePath = value;}
		}

		public bool EncryptLogs
		{
			get{ return m_blnEncLog;}
			set{ m_blnEncLog = value;}
		}

		public bool LogEnabled
		{
			get{ return m_blnLog;}
			set{ m_blnLog = value;}
		}

		public bool DebugTrace
		{
			get{return m_blnDebugTrace;}
			set{m_blnDebugTrace = value;}
		}
		#endregion			//Properties
		#region Implement ILogger interface
		public void Log(LogInfoLevel level, string message, string ModuleName)
		{
            this.ModuleSpecification = ModuleName;
            this.LogLevelSpecification = level.ToString();
			// The module and level fields must be set before this call, because the writer reads
			// them rather than taking them as arguments.
			Log(message);
		}

		public void Log(Exception exception, string ModuleName)
        {
            this.ModuleExceptionSpecification = ModuleName;
            this.LogLevelExceptionSpecification = "EXCEPTION";
            
            // Passes false, so the exception path in this class never rethrows.
            Log(exception, false);
        }       
		#endregion
		#region Methods	
		private void Throw(Exception objExc)
		{
			//Throw an exception	
			throw new System.ApplicationException(objExc.Message);
		}

		private void LogTraceMessage(string strCaller, string strMsg)
		{
			if ( m_blnDebugTrace )
			{
				Trace.WriteLine(strCaller + ": " + strMsg);
			}
		}

		private void LogTraceException(Exception objExc)
		{
			if ( m_blnDebugTrace )
			{
				Trace.WriteLine(objExc.ToString());
			}
		}

		/// <summary>
		/// Frame 0 is this method, frame 1 is Log(level, message, ModuleName), frame 2 is
		/// BugsHandler.Log(level, message, Module), and frame 3 is the method that called that.
		/// Called from BugsHandler.TraceMessage(string), the caller name is
		/// "BugsHandler.TraceMessage".
		/// </summary>
		private void Log(string strMsg)
		{
			StackTrace strcTrace = new StackTrace();
			StackFrame strcFrame = strcTrace.GetFrame(3);
			Log(strcFrame.GetMethod().DeclaringType.Name + "." + strcFrame.GetMethod().Name, strMsg);
			strcFrame = null;
			strcTrace = null;
		}
		
		/// <summary>
		/// Traces the entry, then writes it to the file when LogEnabled is on, in either the plain
		/// or the encrypted layout.
		/// </summary>
		private void Log(string strCaller, string strMsg)
		{
			// Synchronize the entire writing process
			// to prevent synchronization errors

			try
			{
				Monitor.Enter(this);
			
				// The trace copy is written whenever DebugTrace is on, even if file logging is
				// off.
				LogTraceMessage(strCaller, strMsg);					
				if( m_blnLog )
				{
					StreamWriter sw;
					//  docuemnt opening logic
					if (File.Exists(m_strLogFilePath))
					{
						// The file is opened, appended to and closed for every entry, so no stream
						// is held between calls. A new file starts with the UIVersion line.
						sw = File.AppendText(m_strLogFilePath);
					}
					else
					{						
						sw = File.CreateText(m_strLogFilePath);
                        sw.WriteLine(BugsHandler.UIVersion);
					}

                 
					if (!m_blnEncLog)
					{
						// Plain layout: a blank line, then labelled lines for time, module,
						// caller, message and level.
						sw.WriteLine("");
						sw.WriteLine("Message Time: " + System.DateTime.Now.ToString());
                        sw.WriteLine("Base Module:" + this.ModuleSpecification);
                        sw.WriteLine("Caller: " + strCaller);
                        sw.WriteLine("Message: " + strMsg);
                        sw.WriteLine("Log Level:" + this.LogLevelSpecification);
						
					}
					else
					{
						//encrypt only the caller.
						if(m_encdecHandler.IsOpen == false)
							openCollections(Assembly.GetCallingAssembly());

						//set the key to encrypt/decrypt
						KeysHandler objKeysHandler = m_encdecHandler.Handler;
						// Every encrypted entry uses the key stored under this fixed name.
						KeyProperties objKey = objKeysHandler.Keys["KeyForLogs"];
						
						// Encrypted layout is one line, such as time[CYREZO][encrypted
						// caller][INFO]message. Only the caller is encrypted, and the message
						// stays in plain text with line breaks removed so the entry keeps to one
						// line.
						sw.Write(System.DateTime.Now.ToString());
                        sw.Write("[" + this.ModuleSpecification.ToUpper() + "]");

						sw.Write("[");
                        sw.Write(objKeysHandler.Encrypt(objKey, strCaller, Encoding.ASCII));
						sw.Write("]");

						sw.Write("[");
                        sw.Write(this.LogLevelSpecification.ToUpper());
						sw.Write("]");
						sw.WriteLine(strMsg.Replace(Environment.NewLine, ""));
					}

					sw.Flush();
					sw.Close();
				}
			}
			catch( Exception objSubException )
			{
				// Failures, such as a missing folder or key, go only to Trace when DebugTrace is
				// on. The caller never sees them.
				LogTraceException(objSubException);
			}
			finally
			{
				Monitor.Exit(this);
			}
		}

		/// <summary>
		/// Closes the shared handler only if it exists and is open.
		/// </summary>
		private void Close()
		{
			if ((m_encdecHandler!=null) && (m_encdecHandler.IsOpen))
				closeCollections();
		}

		/// <summary>
		/// Same file handling as the message writer. Exceptions get their own module and level
		/// fields, and blnThrow decides whether to rethrow after the lock is released.
		/// </summary>
		private void Log(Exception objExc, bool blnThrow)
		{
			// Synchronize the entire writing process
			// to prevent synchronization errors
			StreamWriter sw = null;
			StringBuilder strbMsg = null;
			try
			{
				
				Monitor.Enter(this);

				LogTraceException(objExc);				
				// Reached through Log(Exception, ModuleName) and BugsHandler.Log(Exception,
				// Module), so frame 3 is the method that called BugsHandler.Log(Exception,
				// Module). From DeleteLogs, the caller name reads "BugsHandler.DeleteLogs".
				StackTrace strcTrace = new StackTrace();
				StackFrame strcFrame = strcTrace.GetFrame(3);
				string strCaller = strcFrame.GetMethod().DeclaringType.Name + "." + strcFrame.GetMethod().Name;
				strcFrame = null;
				strcTrace  = null;

				if( m_blnLog )
				{
					//  docuemnt opening logic
					if (File.Exists(m_strLogFilePath))
					{
						sw = File.AppendText(m_strLogFilePath);
					}
					else
					{
						sw=File.CreateText(m_strLogFilePath);
                        sw.WriteLine(BugsHandler.UIVersion);
					}

					if (!m_blnEncLog)
					{
						sw.WriteLine("");
						sw.WriteLine("Exception Time: " + System.DateTime.Now.ToString());
                        sw.WriteLine("Base Module: " + this.ModuleExceptionSpecification);
                        sw.WriteLine("Caller: " + strCaller);
						strbMsg = new StringBuilder();
						System.Exception objTemp = objExc;
						// Collects the message of each exception down the inner chain, one per
						// line. For an outer "A" with inner "B", this gives "Message: A", then
						// "B", then an empty line.
						while (objTemp != null)
						{
							strbMsg.Append(objTemp.Message + Environment.NewLine);
							objTemp = objTemp.InnerException;
						}
						sw.WriteLine("Message: " + strbMsg.ToString());
						if (objExc != null)
							sw.WriteLine("StackTrace: " + objExc.ToString());
						sw.WriteLine("Log Level:" + this.LogLevelExceptionSpecification);
					}
					else
					{
						//encrypt the caller and the stack trace.
						if(m_encdecHandler.IsOpen == false)
							openCollections(Assembly.GetCallingAssembly());

						//set the key to encrypt/decrypt
						KeysHandler objKeysHandler = m_encdecHandler.Handler;
						KeyProperties objKey = objKeysHandler.Keys["KeyForLogs"];
						
						sw.Write(System.DateTime.Now.ToString());
                        sw.Write("[" + this.ModuleExceptionSpecification.ToUpper() + "]");

                        sw.Write("[");
                        sw.Write(objKeysHandler.Encrypt(objKey, strCaller, Encoding.ASCII));
						sw.Write("]");
						sw.Write("[");
                        sw.Write(this.LogLevelExceptionSpecification.ToUpper());
						sw.Write("]");
						// The message is written in plain text and the full exception text is
						// encrypted inside the last brackets, with a label in front.
						sw.Write(objExc.Message.Replace(Environment.NewLine, ""));
						if (objExc != null)
						{
							sw.Write("[");
							sw.Write(objKeysHandler.Encrypt(objKey, "Stack Tarce: " + objExc, Encoding.ASCII));
							sw.WriteLine("]");
						}
					}

					sw.Flush();
					sw.Close();

					if ( strbMsg != null )
					{
						strbMsg.Remove(0,strbMsg.Length - 1 );
						strbMsg = null;
					}						
				}			
			}
			catch ( Exception objSubException )
			{				
				LogTraceException(objSubException);
			}
			finally
			{
				Monitor.Exit(this);				
				// Runs after Monitor.Exit, so a rethrow never leaves the lock held.
				if ( blnThrow)
				{
					Throw(objExc);
				}
			}			
		}

		/// <summary>
		/// Opens the encryption handler from the folder that holds the given assembly's file.
		/// </summary>
		private void openCollections(Assembly callingAssembly)
		{
			string strPath = System.IO.Path.GetDirectoryName(callingAssembly.Location);
			m_encdecHandler.Open(strPath, false);
		}

		private void closeCollections()
		{
			m_encdecHandler.Close();
		}
		#endregion
	}
	#endregion

	#region Targer Collection
	/// <summary>
	/// Summary description for LogTargetCollection.
	/// </summary>
	public class LogTargetCollection : System.Collections.DictionaryBase
	{
		/// <summary>
		/// Fixed keys for the two built-in targets. AddTargets must use other keys, or the add is
		/// silently dropped.
		/// </summary>
		private const int Debug_Key = 1;
		private const int Text_Key = 2;

		/// <summary>
		/// Scratch value reused by the constructor and by Enable/Disable to build an entry before
		/// it is stored.
		/// </summary>
		private LogTargetInfo targetInfo;

		// Indexer allows the collection
		// to be accessed as an array by key

		public LogTargetInfo this[int key]
		{
			get 
			{
				return (LogTargetInfo)Dictionary[key];
			}

			set 
			{
				Dictionary[key] = value;
			}
		}

		public ICollection Keys
		{
			get
			{
				return Dictionary.Keys;
			}
		}

		/// <summary>
		/// Live view of the stored entries, which BugsHandler enumerates on every write.
		/// </summary>
		public ICollection Values
		{
			get
			{
				return Dictionary.Values;
			}
		}
		
		//	This is the constructor
		public LogTargetCollection()
		{
            //create Debug target backed by Debug target:
            targetInfo.Enabled = false;
            targetInfo.target = new DebugLogTarget();
            // Stored under key 1 and disabled. The same field is then filled again for the text
            // target under key 2.
            Dictionary.Add(Debug_Key, targetInfo);

            //  create Text target backed by Text:
            targetInfo.Enabled = false;
            targetInfo.target = new TextLogTarget();
            Dictionary.Add(Text_Key, targetInfo);
		}
		
		/// <summary>
		/// The type check sits outside the try, so only a target that is not a DebugLogTarget or
		/// TextLogTarget throws ZMException. Any failure inside, such as a duplicate key, is
		/// swallowed and the existing entry stays.
		/// </summary>
		public void AddTargets(LogTargetInfo target, int Key)
		{
			if (target.target.GetType() != typeof(TextLogTarget) && target.target.GetType() != typeof(DebugLogTarget))
				throw new ZMException();
			try
			{
				lock (Dictionary.SyncRoot)
				{
					Dictionary.Add(Key,target);
				}
			}
			catch (Exception)
			{}
		}
		/// <summary>
		/// Removes entries whose target type matches the chosen kind. Any exception is swallowed,
		/// so the caller cannot tell whether anything was removed.
		/// </summary>
		public void RemoveTargets(LogTargets target)
		{ 			
			try
			{
				lock (Dictionary.SyncRoot)
				{
					foreach (DictionaryEntry dictEntry in Dictionary)
					{
						switch(target)
						{
							case LogTargets.LogTarget_Debug:
								if (((LogTargetInfo)dictEntry.Value).target.GetType()== typeof(DebugLogTarget))
									Dictionary.Remove(dictEntry.Key);
								break;
							case LogTargets.LogTarget_Text:
								if (((LogTargetInfo)dictEntry.Value).target.GetType() == typeof(TextLogTarget))
									Dictionary.Remove(dictEntry.Key);
								break;
						}						
					}
				}
			}
			catch (Exception)
			{}
		}
		/// <summary>
		/// Only entries that are currently enabled are changed. Each is copied, its flag cleared,
		/// and the copy stored back under the same key, so later enumerations by BugsHandler see
		/// the new state.
		/// </summary>
		public void DisableTargets(LogTargets target)
		{ 
			try
			{
				lock (Dictionary.SyncRoot)
				{				
					foreach (DictionaryEntry dictEntry in Dictionary)
					{
						switch(target)
						{
							case LogTargets.LogTarget_Text:
								if (((LogTargetInfo)dictEntry.Value).target.GetType() == typeof(TextLogTarget))
								{
									if (((LogTargetInfo)dictEntry.Value).Enabled == true)
									{
										targetInfo = ((LogTargetInfo)dictEntry.Value);
										targetInfo.Enabled = false;
										Dictionary.Remove(dictEntry.Key);
										Dictionary.Add(dictEntry.Key,targetInfo);
									}
								}
								break;
							case LogTargets.LogTarget_Debug:
								if ((((LogTargetInfo)dictEntry.Value).Enabled == true) &&  (((LogTargetInfo)dictEntry.Value).target.GetType()== typeof(DebugLogTarget)))
								{
									targetInfo = ((LogTargetInfo)dictEntry.Value);
									targetInfo.Enabled = false;
									Dictionary.Remove(dictEntry.Key);
									Dictionary.Add(dictEntry.Key,targetInfo);
								}
								break;
						}						
					}
				}
			}
			catch (Exception)
			{}
		}

		/// <summary>
		/// Mirror of DisableTargets: disabled entries of the chosen kind are copied, set enabled
		/// and stored back under their key. Errors are swallowed.
		/// </summary>
		public void EnableTargets(LogTargets target)
		{			
			try
			{
				lock (Dictionary.SyncRoot)
				{				
					foreach (DictionaryEntry dictEntry in Dictionary)
					{
						switch(target)
						{
							case LogTargets.LogTarget_Text:
								if (((LogTargetInfo)dictEntry.Value).target.GetType() == typeof(TextLogTarget))
								{
									if (((LogTargetInfo)dictEntry.Value).Enabled == false)
									{
										targetInfo =((LogTargetInfo)dictEntry.Value);
										targetInfo.Enabled = true;
										Dictionary.Remove(dictEntry.Key);
										Dictionary.Add(dictEntry.Key,targetInfo);
									}
								}
								break;
							case LogTargets.LogTarget_Debug:
								if ((((LogTargetInfo)dictEntry.Value).Enabled == false)  &&  (((LogTargetInfo)dictEntry.Value).target.GetType()== typeof(DebugLogTarget)))
										{
										targetInfo =((LogTargetInfo)dictEntry.Value) ;
										targetInfo.Enabled = true;
										Dictionary.Remove(dictEntry.Key);
										Dictionary.Add(dictEntry.Key,targetInfo);
									}
								break;
						}						
					}
				}
			}
			catch (Exception)
			{}
		}
	

	}
	#endregion
}
