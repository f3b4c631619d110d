// Plain stand-in for the enova365 host (Soneta.Business): only the members the add-on uses. One Login
// holds one company database in memory, shared by every session it creates.
using Soneta.Business.Db;
using Soneta.Business.Licence;
using Soneta.Business.UI;
using Soneta.Config;
using Soneta.Tools;
using Soneta.Types;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Soneta.Business
{
    internal class Database
    {
        private int lastId;
        private readonly Dictionary<Type, List<FeatureDefinition>> features = new();

        public List<Row> Rows { get; } = new();
        public CfgNode CfgRoot { get; } = new CfgNode("Root", CfgNodeType.Normal);
        public Dictionary<string, byte[]> Files { get; } = new();

        public int NextId() => ++lastId;

        public List<FeatureDefinition> FeatureDefinitions(Type rowType) =>
            features.TryGetValue(rowType, out var list) ? list : features[rowType] = new List<FeatureDefinition>();
    }

    public class Login
    {
        internal Database Database { get; } = new();

        public Login()
        {
            StorageProvider = new FileStorageProvider(Database);
        }

        public FileStorageProvider StorageProvider { get; }

        /// <summary>
        /// Both flags are ignored and every session shares the one database, so a read-only session
        /// can still add and save rows here, which enova365 refuses.
        /// </summary>
        public Session CreateSession(bool readOnly, bool config) => new Session(this);

        /// <summary>The stand-in has no licences: the key-based check always answers false.</summary>
        public bool CheckAddinLicence(string company, string name, byte[] key, Date date) => false;

        public bool CheckAddinLicence(string company, string name, Date date, bool error)
        {
            if (error)
                throw new LicenceException($"Brak licencji na dodatek '{name}' firmy '{company}'.");
            return false;
        }
    }

    public interface ITransaction : IDisposable
    {
        void Commit();
        void CommitUI();
    }

    /// <summary>
    /// Rows added through a session stay in the database once the session is saved or a transaction
    /// of it is committed; disposing it before that takes them out again.
    /// </summary>
    public class Session : IServiceProvider, IDisposable
    {
        private readonly List<Row> added = new();

        internal Session(Login login)
        {
            Login = login;
        }

        public Login Login { get; }

        internal void Add(Row row)
        {
            row.ID = Login.Database.NextId();
            row.Session = this;
            Login.Database.Rows.Add(row);
            added.Add(row);
        }

        public ITransaction Logout(bool editMode) => new Transaction(this);

        public void Save() => added.Clear();

        public void InvokeChanged()
        {
        }

        public object GetService(Type serviceType) => serviceType == typeof(IReportService) ? new ReportService() : null;

        public void Dispose()
        {
            foreach (var row in added)
                Login.Database.Rows.Remove(row);
            added.Clear();
        }

        private sealed class Transaction(Session session) : ITransaction
        {
            /// <summary>
            /// Committing the transaction saves the whole session here. In enova365 a commit only
            /// passes the transaction's changes to the session, which still needs Save to keep
            /// them.
            /// </summary>
            public void Commit() => session.Save();

            public void CommitUI() => session.Save();

            public void Dispose()
            {
            }
        }
    }

    public class Context
    {
        private readonly Dictionary<Type, object> items = new();

        private Context(Session session)
        {
            Session = session;
        }

        public static readonly Context Empty = new Context(null);

        public Session Session { get; }
        public Login Login => Session?.Login;

        public Context Clone(Session session)
        {
            var context = new Context(session);
            foreach (var item in items)
                context.items[item.Key] = item.Value;
            return context;
        }

        public object this[Type type] => this[type, true];

        /// <summary>
        /// The required flag is ignored and a missing type gives null, where enova365 throws for a
        /// required entry.
        /// </summary>
        public object this[Type type, bool required] => items.TryGetValue(type, out var value) ? value : null;

        public void Set(object value) => items[value.GetType()] = value;

        public void Remove(Type type) => items.Remove(type);

        public bool Contains(Type type) => items.ContainsKey(type);
    }

    public interface ISessionable
    {
        Session Session { get; }
    }

    public interface ICommittable
    {
        object OnCommitting(Context cx);
        object OnCommitted(Context cx);
    }

    public class ContextBase : ISessionable
    {
        public ContextBase(Context context)
        {
            Context = context;
        }

        public Context Context { get; }
        public Session Session => Context.Session;

        protected virtual void OnChanged()
        {
        }
    }

    public abstract class Row
    {
        public int ID { get; internal set; }
        public Session Session { get; internal set; }
        public FeatureCollection Features { get; } = new();
    }

    public class FeatureCollection
    {
        private readonly Dictionary<string, object> values = new();

        public object this[string name]
        {
            get => values.TryGetValue(name, out var value) ? value : null;
            set => values[name] = value;
        }

        public string GetString(string name) => Convert.ToString(this[name]);
    }

    /// <summary>The rows of one type in the session's database, in the order they were added.</summary>
    public abstract class Table<T> : IEnumerable<T> where T : Row
    {
        protected Table(Session session)
        {
            Session = session;
        }

        public Session Session { get; }

        public T this[int id] => this.FirstOrDefault(r => r.ID == id);

        public void AddRow(T row) => Session.Add(row);

        protected Key<T> Key(Func<T, string> key) => new Key<T>(this, key);

        public IEnumerator<T> GetEnumerator() => Session.Login.Database.Rows.OfType<T>().ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>The rows of a table sorted by a key; a lookup that finds nothing gives null.</summary>
    public class Key<T> : IEnumerable<T> where T : Row
    {
        private readonly IEnumerable<T> rows;
        private readonly Func<T, string> key;

        internal Key(IEnumerable<T> rows, Func<T, string> key)
        {
            this.rows = rows;
            this.key = key;
        }

        public T this[string value] => rows.FirstOrDefault(r => key(r) == value);

        public IEnumerable<T> this[FieldCondition condition] => this.Where(condition.Match);

        /// <summary>The rows that point at the given parent row, such as a document's positions.</summary>
        public Key<T> this[Row parent] => new Key<T>(rows.Where(r => r.GetType().GetProperties()
            .Any(p => p.PropertyType.IsInstanceOfType(parent) && p.GetValue(r) == parent)), key);

        public IEnumerator<T> GetEnumerator() => rows.OrderBy(key, StringComparer.Ordinal).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A condition on rows: "Features.X" reads the feature X, any other name a property.</summary>
    public abstract class FieldCondition
    {
        internal abstract bool Match(Row row);

        private static object read(Row row, string name) =>
            name.StartsWith("Features.") ? row.Features[name.Substring("Features.".Length)] : row.GetType().GetProperty(name).GetValue(row);

        public static FieldCondition operator &(FieldCondition left, FieldCondition right) => new And(left, right);

        public class Equal(string name, object value) : FieldCondition
        {
            internal override bool Match(Row row) => Equals(read(row, name), value);
        }

        public class Null(string name, bool isNull) : FieldCondition
        {
            internal override bool Match(Row row) => (read(row, name) == null) == isNull;
        }

        public class In(string name, params object[] values) : FieldCondition
        {
            internal override bool Match(Row row) => values.Select(Convert.ToString).Contains(Convert.ToString(read(row, name)));
        }

        private sealed class And(FieldCondition left, FieldCondition right) : FieldCondition
        {
            internal override bool Match(Row row) => left.Match(row) && right.Match(row);
        }
    }

    public static class TraceInfo
    {
        /// <summary>
        /// Progress text and bars go nowhere in this stub, while enova365 shows them to the user.
        /// </summary>
        public static void WriteProgress(string text)
        {
        }

        public static void SetProgressBar(Percent percent)
        {
        }
    }

    /// <summary>The host's log: it keeps every line and prints it.</summary>
    public static class Log
    {
        private static readonly List<string> lines = new();

        public static IReadOnlyList<string> Lines => lines;

        public static void WriteLine(string text)
        {
            lines.Add(text);
            Console.WriteLine(text);
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ContextAttribute : Attribute
    {
    }

    public enum ActionMode { Indifferent }

    public enum ActionIcon { Print }

    [AttributeUsage(AttributeTargets.Method)]
    public class ActionAttribute(string name) : Attribute
    {
        public string Name { get; } = name;
        public ActionMode Mode { get; set; }
        public ActionIcon Icon { get; set; }
        public int Priority { get; set; }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class WorkerAttribute(Type worker, Type data) : Attribute
    {
        public Type Worker { get; } = worker;
        public Type Data { get; } = data;
    }
}

namespace Soneta.Business.Licence
{
    public class LicenceException(string message) : Exception(message)
    {
    }
}

namespace Soneta.Business.Db
{
    public enum FeatureTypeNumber { Text, Boolean }

    public class FeatureDefinition(string name, FeatureTypeNumber typeNumber)
    {
        public string Name { get; } = name;
        public FeatureTypeNumber TypeNumber { get; } = typeNumber;
    }
}
