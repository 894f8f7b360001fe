/*
 * Logging contract with Debug through Fatal levels, exception overloads for Warn, Error and Fatal,
 * and GetLogger by name.
 */
using System;

namespace SelriVan.Core
{
	public interface ILogger
	{
		ILogger GetLogger(string name);

		void Debug(string message);

		void Info(string message);

		void Warn(string message);
		void Warn(string message, Exception exception);

		void Error(string message);
		void Error(string message, Exception exception);

		void Fatal(string message);
		void Fatal(string message, Exception exception);
	}

}
