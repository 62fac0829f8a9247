/*
 * xUnit tests of BugsHandler, driven through its static settings and shared singleton. Each test
 * gets a new instance, whose constructor makes a unique temp folder, points LogFilePath at a file
 * inside it and resets encryption, DebugTrace and both targets. Dispose removes that folder.
 * Because every setting is static, tests that change a setting stay independent only through this
 * reset.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using Xunit;

namespace CyreZo.Tests
{
	public class BugsHandlerTests : IDisposable
	{
		private string m_strDir;
		private string m_strLogFile;

		public BugsHandlerTests()
		{
			// The "N" format gives 32 hex digits without hyphens, so each test writes to its own
			// folder.
			m_strDir = Path.Combine(Path.GetTempPath(), "CyreZo.Tests." + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(m_strDir);
			m_strLogFile = Path.Combine(m_strDir, "app.log");
			BugsHandler.LogFilePath = m_strLogFile;
			BugsHandler.LogEnabled = true;
			BugsHandler.EncryptLogs = false;
			BugsHandler.DebugTrace = false;
			BugsHandler.Targets.EnableTargets(LogTargets.LogTarget_Text);
			// Undoes target changes from earlier tests: one enables the debug target and others
			// disable the text target.
			BugsHandler.Targets.DisableTargets(LogTargets.LogTarget_Debug);
		}

		public void Dispose()
		{
			Directory.Delete(m_strDir, true);
		}

		[Fact]
		public void TextLogWritesTheMessageOnlyWhenLogAndTargetAreEnabled()
		{
			BugsHandler.UIVersion = "Tests 1.0";
			BugsHandler.Instance.Log(LogInfoLevel.DEBUG, "first message", "MAUI");
			string strLog = File.ReadAllText(m_strLogFile);
			Assert.StartsWith("Tests 1.0", strLog);
			Assert.Contains("Base Module:MAUI", strLog);
			// The caller appears as class.method although Log is given no caller.
			Assert.Contains("Caller: BugsHandlerTests.TextLogWritesTheMessageOnlyWhenLogAndTargetAreEnabled", strLog);
			Assert.Contains("Message: first message", strLog);
			Assert.Contains("Log Level:DEBUG", strLog);

			BugsHandler.LogEnabled = false;
			BugsHandler.Instance.Log(LogInfoLevel.INFO, "not written", "CyreZo");
			BugsHandler.LogEnabled = true;
			// The second way to suppress output is a disabled target with logging still on; one
			// assertion covers both, since both messages have the same text.
			BugsHandler.Targets.DisableTargets(LogTargets.LogTarget_Text);
			BugsHandler.Instance.Log(LogInfoLevel.INFO, "not written", "CyreZo");
			Assert.DoesNotContain("not written", File.ReadAllText(m_strLogFile));
		}

		[Fact]
		public void ExceptionLogWritesTheMessagesAndTheStackTrace()
		{
			try
			{
				throw new InvalidOperationException("outer failure", new IOException("inner failure"));
			}
			catch (Exception objExc)
			{
				BugsHandler.Instance.Log(objExc, "CyreZo");
			}
			string strLog = File.ReadAllText(m_strLogFile);
			// The outer and inner exception messages are joined by Environment.NewLine.
			Assert.Contains("Message: outer failure" + Environment.NewLine + "inner failure", strLog);
			Assert.Contains("StackTrace: System.InvalidOperationException: outer failure", strLog);
			Assert.Contains("at CyreZo.Tests.BugsHandlerTests.ExceptionLogWritesTheMessagesAndTheStackTrace", strLog);
			// Exception entries use the level name EXCEPTION, which is not a LogInfoLevel member.
			Assert.Contains("Log Level:EXCEPTION", strLog);
		}

		[Fact]
		public void EncryptedLogHidesTheCallerAndTheStackTrace()
		{
			BugsHandler.EncryptLogs = true;
			BugsHandler.Instance.Log(LogInfoLevel.INFO, "plain message", "CyreZo");
			try
			{
				throw new InvalidOperationException("plain failure");
			}
			catch (Exception objExc)
			{
				BugsHandler.Instance.Log(objExc, "CyreZo");
			}
			BugsHandler.Instance.Close();

			string[] arrLines = File.ReadAllLines(m_strLogFile);
			// Only the caller is encrypted, inside the second brackets; the message stays plain.
			// [^\]]+ can capture it because Base64 never contains ']'.
			Match objMessage = Regex.Match(arrLines[1], @"\[CYREZO\]\[([^\]]+)\]\[INFO\]plain message$");
			Assert.Equal("BugsHandlerTests.EncryptedLogHidesTheCallerAndTheStackTrace", Decrypt(objMessage.Groups[1].Value));
			Match objException = Regex.Match(arrLines[2], @"\[CYREZO\]\[([^\]]+)\]\[EXCEPTION\]plain failure\[([^\]]+)\]$");
			// The same caller gives different ciphertexts but the same plaintext, which matches a
			// fresh IV for each encryption, as KeysHandler.Encrypt uses.
			Assert.NotEqual(objMessage.Groups[1].Value, objException.Groups[1].Value);
			Assert.Equal(Decrypt(objMessage.Groups[1].Value), Decrypt(objException.Groups[1].Value));
			string strStackTrace = Decrypt(objException.Groups[2].Value);
			Assert.StartsWith("Stack Tarce: System.InvalidOperationException: plain failure", strStackTrace);
			Assert.Contains("EncryptedLogHidesTheCallerAndTheStackTrace", strStackTrace);
		}

		/// <summary>
		/// Decrypts with the KeyForLogs of the Keys.xml beside the library and the IV that begins the bytes.
		/// </summary>
		private static string Decrypt(string strBase64)
		{
			XmlDocument objDoc = new XmlDocument();
			// Keys.xml is read from the folder holding the BugsHandler assembly.
			objDoc.Load(Path.Combine(Path.GetDirectoryName(typeof(BugsHandler).Assembly.Location), "Keys.xml"));
			XmlElement objKey = (XmlElement)objDoc.SelectSingleNode("/Keys/Key[@Name='KeyForLogs']");
			byte[] arrBytes = Convert.FromBase64String(strBase64);
			using (Aes objAes = Aes.Create())
			using (ICryptoTransform objDecryptor = objAes.CreateDecryptor(Convert.FromBase64String(objKey.GetAttribute("Key")), arrBytes.Take(16).ToArray()))
			{
				// The first 16 bytes are the IV that KeysHandler.Encrypt puts first, and the rest
				// is ciphertext. For example, a 24-byte text pads to 32 bytes, so the Base64
				// decodes to 48.
				return Encoding.ASCII.GetString(objDecryptor.TransformFinalBlock(arrBytes, 16, arrBytes.Length - 16));
			}
		}

		[Fact]
		public void EventsFireForTheirLevelsAndModules()
		{
			List<string> lstEvents = new List<string>();
			// Four, not five: the expected list shows that the INFO message from MAUI raises no
			// event.
			CountdownEvent objCount = new CountdownEvent(4);
			LogEvent objEvent = delegate(LogInfoLevel level, string message, Color color)
			{
				// Events can arrive on other threads, so additions to the list are locked.
				lock (lstEvents)
					lstEvents.Add(level + " " + color.Name + " " + message);
				objCount.Signal();
			};
			BugsHandler.Instance.InfoLogged += objEvent;
			BugsHandler.Instance.DebugInfoLogged += objEvent;
			BugsHandler.Instance.ErrorLogged += objEvent;
			try
			{
				BugsHandler.Instance.Log(LogInfoLevel.INFO, "app info", "MAUI");
				BugsHandler.Instance.Log(LogInfoLevel.INFO, "info", "CyreZo");
				BugsHandler.Instance.Log(LogInfoLevel.DEBUG, "debug", "CyreZo");
				BugsHandler.Instance.Log(LogInfoLevel.DEBUG, "app debug", "MAUI");
				BugsHandler.Instance.Log(LogInfoLevel.ERROR, "error", "CyreZo");
				// Returns false if four signals have not arrived within 5000 ms.
				Assert.True(objCount.Wait(5000));
			}
			finally
			{
				// Unsubscribed in finally so the shared singleton stops calling this delegate in
				// later tests.
				BugsHandler.Instance.InfoLogged -= objEvent;
				BugsHandler.Instance.DebugInfoLogged -= objEvent;
				BugsHandler.Instance.ErrorLogged -= objEvent;
			}
			// Arrival order is not fixed, so the list is sorted before it is compared.
			lstEvents.Sort(StringComparer.Ordinal);
			// Colour and prefix depend on module and level. For example, "debug" at DEBUG from
			// CyreZo becomes "DEBUG Blue [APP]: debug", while the same level from MAUI is Red.
			Assert.Equal(new string[] { "DEBUG Blue [APP]: debug", "DEBUG Red [APP]: app debug", "ERROR Red [CyreZo]:error", "INFO Black [CyreZo]:info" }, lstEvents);
		}

		[Fact]
		public void DebugTargetTracesMessagesAndExceptionsOnlyWithDebugTrace()
		{
			StringWriter objWriter = new StringWriter();
			TextWriterTraceListener objListener = new TextWriterTraceListener(objWriter);
			// The debug target's output is captured by a listener added to Trace.
			Trace.Listeners.Add(objListener);
			try
			{
				BugsHandler.Targets.DisableTargets(LogTargets.LogTarget_Text);
				BugsHandler.Targets.EnableTargets(LogTargets.LogTarget_Debug);
				// Logged before DebugTrace is set, so its absence shows that DebugTrace gates
				// tracing even while the target is enabled.
				BugsHandler.Instance.Log(LogInfoLevel.INFO, "not traced", "MAUI");
				BugsHandler.DebugTrace = true;
				BugsHandler.Instance.Log(LogInfoLevel.ERROR, "traced message", "MAUI");
				BugsHandler.Instance.Log(new InvalidOperationException("traced failure"), "MAUI");
				// Flushed so the StringWriter holds everything before it is read.
				objListener.Flush();
			}
			finally
			{
				// Removed so later tests do not write into this writer.
				Trace.Listeners.Remove(objListener);
			}
			string strTrace = objWriter.ToString();
			Assert.Contains("[MAUI][ERROR][BugsHandlerTests.DebugTargetTracesMessagesAndExceptionsOnlyWithDebugTrace]traced message", strTrace);
			Assert.Contains("[MAUI][EXCEPTION]System.InvalidOperationException: traced failure", strTrace);
			Assert.DoesNotContain("not traced", strTrace);
		}

		[Fact]
		public void ShortFormsLogToTheTextFileAndThrow()
		{
			BugsHandler.Instance.Log("short message");
			InvalidOperationException objExc = new InvalidOperationException("short failure");
			// This form logs the exception and then throws ApplicationException.
			Assert.Throws<ApplicationException>(() => BugsHandler.Instance.Log(objExc, true));
			string strLog = File.ReadAllText(m_strLogFile);
			// The short forms log under module CyreZo.
			Assert.Contains("Base Module:CyreZo", strLog);
			Assert.Contains("Message: short message", strLog);
			Assert.Contains("Message: short failure", strLog);
		}

		[Fact]
		public void TargetsRefuseOtherTypesAndTheIndexerGivesTheTextTarget()
		{
			LogTargetInfo objOther = new LogTargetInfo();
			objOther.target = new LogTarget();
			// A target of the base LogTarget type is refused with ZMException.
			Assert.Throws<ZMException>(() => BugsHandler.Targets.AddTargets(objOther, 3));

			LogTargetInfo objText = BugsHandler.Targets[2];
			Assert.True(objText.Enabled);
			Assert.Equal("TextLogTarget", objText.target.GetType().Name);
		}

		[Fact]
		public void DeleteLogsWithARelativePathRemovesOnlyOlderFiles()
		{
			string strDir = "logs-" + Guid.NewGuid().ToString("N");
			Directory.CreateDirectory(strDir);
			BugsHandler.LogFilePath = Path.Combine(strDir, "app.log");
			BugsHandler.Instance.Log(LogInfoLevel.INFO, "today", "CyreZo");

			// A file written today survives a limit of 1 day, but a limit of 0 removes it.
			BugsHandler.Instance.DeleteLogs(1);
			Assert.True(File.Exists(BugsHandler.LogFilePath));
			BugsHandler.Instance.DeleteLogs(0);
			Assert.False(File.Exists(BugsHandler.LogFilePath));
			// A non-recursive delete works here because the log file is already gone.
			Directory.Delete(strDir);
		}
	}
}
