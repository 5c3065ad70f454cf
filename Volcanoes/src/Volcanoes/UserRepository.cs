/*
 * Keeps the user's saved volcanoes in a local SQLite file in the personal folder. Each public
 * operation first calls EnsureDatabase, which sets the file path. When the file already exists, it
 * also runs any pending SQL upgrade script and stores the app version as the database version in a
 * setting. Each operation opens its own connection and disposes of it when done.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SQLite;

namespace Volcanoes
{
	public class UserRepository
	{
		const string DatabaseName = "User.db";
		static string databaseFileName;
		const string UserDatabaseVersionSettingName = "User Database Version";

		public static void CreateTables()
		{
			EnsureDatabase();
			// The Volcano table is dropped before it is created, so any saved rows are lost.
			using var db = new SQLiteConnection(databaseFileName, true);
			db.DropTable<Volcano>();
			db.CreateTable<Volcano>(CreateFlags.None);
		}

		public static void EnsureDatabase()
		{
			// This is the only place the path is set. RunNonQuery and the queries depend on
			// EnsureDatabase having run first.
			databaseFileName = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "/" + DatabaseName;
			if (!File.Exists(databaseFileName))
			{
				// When the file is missing, the version check and the upgrade are skipped.
				com.brilavan.utils.FileAccessHelper.GetLocalFilePath(DatabaseName);
				return;
			}
			UpgradeDatabaseIfRequired();
		}

		public static Version GetDatabaseVersion()
		{
			string version = com.brilavan.utils.Setting.GetSetting(UserDatabaseVersionSettingName);
			if (!string.IsNullOrEmpty(version))
				return new Version(version);
			return null;
		}

		static void UpgradeDatabaseIfRequired()
		{
			var currentVersion = GetDatabaseVersion();
			// Only a stored version below 1.5.3 runs the script; for example, a stored 1.5.0 runs
			// 1.5.3.sql. With no stored version nothing runs. Either way the current app version
			// is then saved.
			if (currentVersion != null && currentVersion < new Version("1.5.3"))
				UpgradeTo("1.5.3");

			var context = AssetsHelper.ApplicationContext;
			string appVersion = context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;
			com.brilavan.utils.Setting.SetSetting(UserDatabaseVersionSettingName, appVersion);
		}

		static void UpgradeTo(string version)
		{
			string[] lines = null;
			try
			{
				// A script file that cannot be read ends the upgrade without an error.
				lines = File.ReadAllLines(version + ".sql");
			}
			catch
			{
				return;
			}

			string statement = string.Empty;
			foreach (var line in lines)
			{
				// Lines starting with "--" are skipped. Other lines are joined with newlines until
				// one ends with ";", and then the whole statement runs. Text after the last
				// semicolon is not run.
				if (line.StartsWith("--"))
					continue;

				statement += line;
				if (line.EndsWith(";"))
				{
					RunNonQuery(statement);
					statement = string.Empty;
				}
				else
				{
					statement += "\n";
				}
			}
		}

		static void RunNonQuery(string sql)
		{
			if (string.IsNullOrEmpty(sql))
				return;

			using var db = new SQLiteConnection(databaseFileName, true);
			var command = db.CreateCommand(sql);
			try
			{
				// A failing statement is ignored, and the next statement still runs.
				command.ExecuteNonQuery();
			}
			catch (Exception ex)
			{
			}
		}

		public static List<Volcano> GetFavorites()
		{
			EnsureDatabase();
			using var db = new SQLiteConnection(databaseFileName, true);
			// Favorites come back sorted by name.
			string sql = "SELECT * FROM Volcano ORDER BY name;";
			var items = db.Query<Volcano>(sql);

			var favorites = new List<Volcano>();
			if (items != null)
			{
				foreach (var item in items)
					favorites.Add(item);
			}
			return favorites;
		}

		public static Volcano GetVolcanoById(int id)
		{
			EnsureDatabase();
			using var db = new SQLiteConnection(databaseFileName, true);
			// Looks up the row by primary key; SQLite-net returns null when no row matches.
			return db.Find<Volcano>(id);
		}

		public static void AddLocation(Volcano location)
		{
			EnsureDatabase();
			using var db = new SQLiteConnection(databaseFileName, true);
			db.Insert(location, typeof(Volcano));
		}

		public static void DeleteLocation(Volcano location)
		{
			EnsureDatabase();
			using var db = new SQLiteConnection(databaseFileName, true);
			db.Delete(location);
		}
	}
}
