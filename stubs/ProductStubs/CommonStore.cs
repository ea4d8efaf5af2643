// Stand-in for the product's CommonStore library: typed values kept in a SQLite database, the
// registry or embedded resources, and the set-up that creates a database from SQL scripts.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using CommonConfig;
using CommonDotNET;
using Microsoft.Data.Sqlite;
using Microsoft.Win32;

namespace CommonStore
{
    /// <summary>
    /// Typed reads of named values; a missing value, or one that can't be read as the type, gives
    /// the caller's default.
    /// </summary>
    public abstract class Store
    {
        protected static readonly DateTime? NullDate = null;
        protected static readonly int? NullInt = null;

        /// <summary>
        /// The raw value of key in scope (a table, registry key or assembly), or null.
        /// </summary>
        protected abstract object ReadValue(string scope, string key);

        protected string Get(string scope, string key, string defaultValue)
        {
            return ReadValue(scope, key)?.ToString() ?? defaultValue;
        }

        protected T? Get<T>(string scope, string key, T? defaultValue) where T : struct
        {
            object value = ReadValue(scope, key);
            if (value == null)
                return defaultValue;
            if (value is T)
                return (T)value;
            try
            {
                string text = value.ToString().Trim();
                if (typeof(T) == typeof(DateTime))
                    return (T)(object)DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                return (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                return defaultValue;
            }
        }

        protected virtual void ResetCache(object sender, EventArgs e) { }

        protected virtual bool DoesCache => false;
    }

    /// <summary>
    /// Values in the key/value tables of a database in RootProperties.DataDirectory.
    /// </summary>
    public abstract class Datastore : Store
    {
        private readonly string databaseName;

        protected Datastore(string databaseName)
        {
            this.databaseName = databaseName;
        }

        protected override object ReadValue(string table, string key)
        {
            using (var connection = SQLiteDatabaseFactory.Open(databaseName, new DirectoryInfo(RootProperties.DataDirectory)))
            using (var command = connection.CreateCommand())
            {
                command.CommandText = $"SELECT value FROM \"{table}\" WHERE key = $key";
                command.Parameters.AddWithValue("$key", key);
                object value = command.ExecuteScalar();
                return value is DBNull ? null : value;
            }
        }

        /// <summary>
        /// Adds or replaces the key's value; null stores an empty value.
        /// </summary>
        protected void Set(string table, string key, object value)
        {
            using (var connection = SQLiteDatabaseFactory.Open(databaseName, new DirectoryInfo(RootProperties.DataDirectory)))
            using (var command = connection.CreateCommand())
            {
                command.CommandText = $"INSERT OR REPLACE INTO \"{table}\" (key, value) VALUES ($key, $value)";
                command.Parameters.AddWithValue("$key", key);
                command.Parameters.AddWithValue("$value", value ?? DBNull.Value);
                command.ExecuteNonQuery();
            }
        }
    }

    /// <summary>
    /// Values under full registry key paths ("HKEY_LOCAL_MACHINE\..."), or under a root path.
    /// </summary>
    public abstract class Registrystore : Store
    {
        private readonly string rootPath;

        protected Registrystore(string rootPath)
        {
            this.rootPath = rootPath;
        }

        private string KeyPath(string key)
        {
            return rootPath == null ? key : rootPath + "\\" + key;
        }

        protected override object ReadValue(string key, string name)
        {
            return Registry.GetValue(KeyPath(key), name, null);
        }

        protected void SetRegDWord(string key, string name, int? value)
        {
            Registry.SetValue(KeyPath(key), name, value, RegistryValueKind.DWord);
        }
    }

    /// <summary>
    /// Text resources embedded in registered assemblies, named relative to the namespace of the
    /// type that each assembly is registered with.
    /// </summary>
    public abstract class Embeddedstore : Store
    {
        private readonly Dictionary<string, Type> assemblies = new Dictionary<string, Type>();

        protected void AddAssembly(string name, Type anchor)
        {
            assemblies[name] = anchor;
        }

        protected override object ReadValue(string assembly, string resource)
        {
            Type anchor;
            if (!assemblies.TryGetValue(assembly, out anchor))
                return null;
            using (Stream stream = anchor.Assembly.GetManifestResourceStream(anchor, resource))
            {
                if (stream == null)
                    return null;
                using (var reader = new StreamReader(stream))
                    return reader.ReadToEnd();
            }
        }
    }

    public interface ISQLScripts
    {
        /// <summary>
        /// Scripts by name; they are applied in the order of their names.
        /// </summary>
        Dictionary<string, string> SortedScripts { get; }
    }

    public static class SQLiteDatabaseFactory
    {
        internal static SqliteConnection Open(string name, DirectoryInfo folder)
        {
            var connection = new SqliteConnection(new SqliteConnectionStringBuilder
            {
                DataSource = Path.Combine(folder.FullName, name + ".db")
            }.ToString());
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Creates the database "name.db" in the folder and applies, once each, the common scripts
        /// (if any) and then the component's. Returns the database file, or null on failure.
        /// </summary>
        public static FileInfo InitializeDatabase(string name, DirectoryInfo folder, ISQLScripts commonScripts, ISQLScripts scripts)
        {
            try
            {
                folder.Create();
                using (var connection = Open(name, folder))
                {
                    Execute(connection, "CREATE TABLE IF NOT EXISTS applied_scripts (name TEXT PRIMARY KEY NOT NULL)", null);
                    var sorted = new[] { commonScripts, scripts }.Where(s => s != null)
                        .SelectMany(s => s.SortedScripts.OrderBy(script => script.Key, StringComparer.Ordinal));
                    foreach (var script in sorted)
                    {
                        using (var transaction = connection.BeginTransaction())
                        {
                            if (Convert.ToInt64(Execute(connection, "SELECT COUNT(*) FROM applied_scripts WHERE name = $name", script.Key)) > 0)
                                continue;
                            if (script.Value.Length > 0)
                                Execute(connection, script.Value, null);
                            Execute(connection, "INSERT INTO applied_scripts (name) VALUES ($name)", script.Key);
                            transaction.Commit();
                        }
                    }
                }
                return new FileInfo(Path.Combine(folder.FullName, name + ".db"));
            }
            catch (Exception e)
            {
                Logger.Warning("Could not initialize database {0}: {1}", name, e);
                return null;
            }
        }

        private static object Execute(SqliteConnection connection, string sql, string name)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = sql;
                if (name != null)
                    command.Parameters.AddWithValue("$name", name);
                return command.ExecuteScalar();
            }
        }
    }
}
