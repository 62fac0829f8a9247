/*
 * Takes an optional --encrypt flag and a log file path, sets the BugsHandler singleton's static
 * settings and subscribes PrintEvent to its three events. It then logs each remaining argument at
 * INFO, DEBUG and ERROR, logs one nested exception, and closes the handler.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using CyreZo;

namespace LogExample
{
	/// <summary>
	/// Logs each message through BugsHandler and prints the events that it raises.
	/// </summary>
	class Program
	{
		static int Main(string[] args)
		{
			// Index of the log file argument: 1 after "--encrypt", else 0. For "--encrypt app.log
			// hi", the file is args[1] and messages start at args[2].
			int intFirst = (args.Length > 0 && args[0] == "--encrypt") ? 1 : 0;
			// Equal means no log file was given: either no arguments or only "--encrypt".
			if (args.Length == intFirst)
			{
				Console.WriteLine("usage: LogExample.exe [--encrypt] LOGFILE [MESSAGE...]");
				return 1;
			}

			BugsHandler objHandler = BugsHandler.Instance;
			BugsHandler.UIVersion = "LogExample 1.0";
			BugsHandler.LogFilePath = args[intFirst];
			BugsHandler.LogEnabled = true;
			BugsHandler.EncryptLogs = intFirst == 1;
			BugsHandler.Targets.EnableTargets(LogTargets.LogTarget_Text);
			// GetFullPath keeps GetDirectoryName from returning an empty string for a bare file
			// name such as "app.log", which CreateDirectory would reject.
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(args[intFirst])));

			objHandler.InfoLogged += PrintEvent;
			objHandler.DebugInfoLogged += PrintEvent;
			objHandler.ErrorLogged += PrintEvent;

			objHandler.DeleteLogs(30);
			for (int i = intFirst + 1; i < args.Length; i++)
			{
				objHandler.Log(LogInfoLevel.INFO, args[i], "CyreZo");
				objHandler.Log(LogInfoLevel.DEBUG, args[i], "MAUI");
				objHandler.Log(LogInfoLevel.ERROR, args[i], "CyreZo");
			}
			try
			{
				// Thrown and caught so the logged exception carries a stack trace and an inner
				// exception.
				throw new InvalidOperationException("Could not save the settings", new IOException("The disk is full"));
			}
			catch (Exception objExc)
			{
				objHandler.Log(objExc, "CyreZo");
			}

			//the events are raised asynchronously
			Thread.Sleep(500);
			objHandler.Close();
			return 0;
		}

		private static void PrintEvent(LogInfoLevel level, string message, Color color)
		{
			Console.WriteLine(level + " (" + color.Name + "): " + message);
		}
	}
}
