using System;
using System.IO;
using SelriVan.Infrastructure;
using Xunit;

namespace SelriVan.Tests
{
	/// <summary>
	/// Starts the program's database once for every test in the "Database" collection: a new home
	/// folder, so settings, database and index land in a fresh place, then BootStrapper.Initialize.
	/// </summary>
	public class DatabaseFixture
	{
		public static readonly string Home = Path.Combine(Path.GetTempPath(), "selrivan-tests-" + Guid.NewGuid().ToString("N"));

		public DatabaseFixture()
		{
			Directory.CreateDirectory(Path.Combine(Home, "Documents"));
			Environment.SetEnvironmentVariable("HOME", Home);
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Home, ".config"));
			Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", Path.Combine(Home, "Documents"));
			Start();
		}

		/// <summary>
		/// Runs the start as the program does; a later call is a second start of the program on the
		/// same files (the settings service is made new, as a new process would have it).
		/// </summary>
		public static void Start()
		{
			typeof(PropertyService).GetField("properties", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, null);
			BootStrapper.Initialize();
		}
	}

	[CollectionDefinition("Database")]
	public class DatabaseCollection : ICollectionFixture<DatabaseFixture>
	{
	}
}
