// Stand-in for NHibernate.Search's index event listener and file-system index store, over Lucene.Net 4.8.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.Util;
using NHibernate.Cfg;
using NHibernate.Event;
using NHibernate.Search.Attributes;
using NHibernate.Search.Cfg;
using NHibernate.Search.Store;
using NHibernate.Transaction;
using Index = NHibernate.Search.Attributes.Index;

namespace NHibernate.Search.Store
{
	/// <summary>
	/// One Lucene index per indexed class, in indexBase/ClassName. Lucene allows one writer per folder, so
	/// the writers are shared by the whole process and stay open; each change is committed.
	/// </summary>
	public class FSDirectoryProvider
	{
		private static readonly Dictionary<string, IndexWriter> Writers = new Dictionary<string, IndexWriter>();

		private readonly string indexBase;

		public FSDirectoryProvider(string indexBase)
		{
			this.indexBase = indexBase;
		}

		/// <summary>Opens the class's index at first use, creating an empty one where there is none.</summary>
		public IndexWriter GetWriter(System.Type type)
		{
			string folder = Path.GetFullPath(Path.Combine(indexBase, type.Name));
			lock (Writers)
			{
				IndexWriter writer;
				if (!Writers.TryGetValue(folder, out writer))
				{
					writer = new IndexWriter(Lucene.Net.Store.FSDirectory.Open(folder),
						new IndexWriterConfig(LuceneVersion.LUCENE_48, new ClassicAnalyzer(LuceneVersion.LUCENE_48)));
					writer.Commit();
					Writers.Add(folder, writer);
				}
				return writer;
			}
		}
	}
}

namespace NHibernate.Search.Event
{
	/// <summary>
	/// Keeps the index in step with inserts, updates and deletes. Inside a transaction the change is indexed
	/// when the transaction commits (a rollback leaves the index as it was); outside one, at once.
	/// </summary>
	public class FullTextIndexEventListener : IPostInsertEventListener, IPostUpdateEventListener, IPostDeleteEventListener, IInitializable
	{
		private FSDirectoryProvider provider;

		/// <summary>Called when the session factory is built: opens the index of every indexed class.</summary>
		public void Initialize(Configuration cfg)
		{
			provider = (FSDirectoryProvider)Activator.CreateInstance(
				System.Type.GetType(cfg.GetProperty(SearchSettings.DirectoryProvider), true), cfg.GetProperty(SearchSettings.IndexBase));
			foreach (var mapping in cfg.ClassMappings.Where(m => m.MappedClass.IsDefined(typeof(IndexedAttribute), true)))
			{
				provider.GetWriter(mapping.MappedClass);
			}
		}

		public void OnPostInsert(PostInsertEvent @event)
		{
			Add(@event.Session, @event.Entity, false);
		}

		public void OnPostUpdate(PostUpdateEvent @event)
		{
			Add(@event.Session, @event.Entity, false);
		}

		public void OnPostDelete(PostDeleteEvent @event)
		{
			Add(@event.Session, @event.Entity, true);
		}

		public Task OnPostInsertAsync(PostInsertEvent @event, CancellationToken cancellationToken)
		{
			OnPostInsert(@event);
			return Task.CompletedTask;
		}

		public Task OnPostUpdateAsync(PostUpdateEvent @event, CancellationToken cancellationToken)
		{
			OnPostUpdate(@event);
			return Task.CompletedTask;
		}

		public Task OnPostDeleteAsync(PostDeleteEvent @event, CancellationToken cancellationToken)
		{
			OnPostDelete(@event);
			return Task.CompletedTask;
		}

		internal void Add(ISession session, object entity, bool delete)
		{
			var transaction = session.GetCurrentTransaction();
			if (transaction != null && transaction.IsActive)
			{
				IndexWork.Of(transaction).Add(provider, entity, delete);
				return;
			}
			var work = new IndexWork(null);
			work.Add(provider, entity, delete);
			work.ExecuteBeforeTransactionCompletion();
			work.ExecuteAfterTransactionCompletion(true);
		}
	}

	/// <summary>
	/// The index changes of one transaction: the documents are built before it commits (after its last
	/// flush, so loading the embedded objects is safe) and written once it has committed.
	/// </summary>
	internal class IndexWork : ITransactionCompletionSynchronization
	{
		private static readonly ConditionalWeakTable<ITransaction, IndexWork> Pending = new ConditionalWeakTable<ITransaction, IndexWork>();

		private readonly ITransaction transaction;
		private readonly List<(FSDirectoryProvider Provider, object Entity, bool Delete)> entries = new List<(FSDirectoryProvider, object, bool)>();
		private readonly List<(IndexWriter Writer, Term Id, Document Document)> changes = new List<(IndexWriter, Term, Document)>();

		internal IndexWork(ITransaction transaction)
		{
			this.transaction = transaction;
		}

		/// <summary>The work of the transaction, registered on it at first use.</summary>
		internal static IndexWork Of(ITransaction transaction)
		{
			return Pending.GetValue(transaction, t =>
			{
				var work = new IndexWork(t);
				t.RegisterSynchronization(work);
				return work;
			});
		}

		internal void Add(FSDirectoryProvider provider, object entity, bool delete)
		{
			entries.Add((provider, entity, delete));
		}

		public void ExecuteBeforeTransactionCompletion()
		{
			foreach (var entry in entries)
			{
				AddChanges(entry.Provider, entry.Entity, entry.Delete);
			}
		}

		public void ExecuteAfterTransactionCompletion(bool success)
		{
			if (transaction != null) Pending.Remove(transaction);
			if (!success) return;

			foreach (var change in changes)
			{
				if (change.Document == null)
					change.Writer.DeleteDocuments(change.Id);
				else
					change.Writer.UpdateDocument(change.Id, change.Document);
			}
			foreach (var writer in changes.Select(c => c.Writer).Distinct())
			{
				writer.Commit();
			}
		}

		public Task ExecuteBeforeTransactionCompletionAsync(CancellationToken cancellationToken)
		{
			ExecuteBeforeTransactionCompletion();
			return Task.CompletedTask;
		}

		public Task ExecuteAfterTransactionCompletionAsync(bool success, CancellationToken cancellationToken)
		{
			ExecuteAfterTransactionCompletion(success);
			return Task.CompletedTask;
		}

		/// <summary>
		/// The entity's own document when its class is indexed, then, for a saved one, those of the objects
		/// that embed it (a deleted object's collections can no longer be loaded).
		/// </summary>
		private void AddChanges(FSDirectoryProvider provider, object entity, bool delete)
		{
			System.Type type = NHibernateUtil.GetClass(entity);
			if (type.IsDefined(typeof(IndexedAttribute), true))
			{
				var id = type.GetProperties().First(p => p.IsDefined(typeof(DocumentIdAttribute), true));
				Document document = null;
				if (!delete)
				{
					document = new Document();
					AddFields(document, entity, type, string.Empty, int.MaxValue);
				}
				changes.Add((provider.GetWriter(type), new Term(id.Name, Convert.ToString(id.GetValue(entity), CultureInfo.InvariantCulture)), document));
			}
			if (delete) return;

			foreach (var property in type.GetProperties().Where(p => p.IsDefined(typeof(ContainedInAttribute), true)))
			{
				if (property.GetValue(entity) is IEnumerable owners)
				{
					foreach (object owner in owners)
					{
						AddChanges(provider, owner, false);
					}
				}
			}
		}

		private static void AddFields(Document document, object entity, System.Type type, string prefix, int depth)
		{
			foreach (var property in type.GetProperties())
			{
				var field = property.GetCustomAttribute<FieldAttribute>(true);
				var embedded = property.GetCustomAttribute<IndexedEmbeddedAttribute>(true);
				if (property.IsDefined(typeof(DocumentIdAttribute), true))
				{
					AddField(document, prefix + property.Name, property.GetValue(entity), Index.UnTokenized, Attributes.Store.Yes);
				}
				else if (field != null)
				{
					AddField(document, prefix + property.Name, property.GetValue(entity), field.Index, field.Store);
				}
				else if (embedded != null && depth > 0)
				{
					object value = property.GetValue(entity);
					if (value != null)
						AddFields(document, value, NHibernateUtil.GetClass(value), prefix + embedded.Prefix, Math.Min(depth, embedded.Depth) - 1);
				}
			}
		}

		private static void AddField(Document document, string name, object value, Index index, Attributes.Store store)
		{
			if (value == null) return;

			string text = Convert.ToString(value, CultureInfo.InvariantCulture);
			var stored = store == Attributes.Store.Yes ? Field.Store.YES : Field.Store.NO;
			document.Add(index == Index.Tokenized ? new TextField(name, text, stored) : new StringField(name, text, stored));
		}
	}
}
