using System;
using System.IO;

namespace SelriVan.Core.Services.LoggingService
{
	/// <summary>
	/// Static application log. Each line goes to the trace listeners and to SelriVan.log in the
	/// temporary folder, so it works before the property service is initialized.
	/// </summary>
	public static class LoggingService
	{
		static readonly object sync = new object();
		static readonly string logFile = Path.Combine(Path.GetTempPath(), "SelriVan.log");

		public static void Info(string message)
		{
			Write("INFO", message);
		}

		public static void Warn(string message)
		{
			Write("WARN", message);
		}

		public static void Error(string message)
		{
			Write("ERROR", message);
		}

		public static void Error(string message, Exception exception)
		{
			Write("ERROR", message + Environment.NewLine + exception);
		}

		static void Write(string level, string message)
		{
			string line = string.Format("{0:yyyy-MM-dd HH:mm:ss} {1} {2}", DateTime.Now, level, message);
			System.Diagnostics.Trace.WriteLine(line);
			lock (sync)
			{
				try
				{
					File.AppendAllText(logFile, line + Environment.NewLine);
				}
				catch (IOException)
				{
					// the trace listeners still got the line
				}
			}
		}
	}
}
