/*
 * Holds one recipe document and dispatches recipe commands that arrive as RecipeExecutionContext
 * objects to per-command handlers. It also builds a DataSet that mirrors the recipe entity and its
 * groups, fills it from the database named by dataProvider and connectionString, and writes row
 * changes back. A synchronous command blocks the caller on resumeSignal until the handler sets it.
 * A static map of checking states, keyed by document path, is shared by all instances and guarded
 * by locking it.
 */
namespace UFRecipeExecuter
{
	using global::System;
	using global::System.Collections.Generic;
	using global::System.Collections.Specialized;
	using global::System.Data;
	using global::System.Data.Common;
	using global::System.Threading;
	using global::System.Threading.Tasks;
	using global::UFRecipeExecutionContext;
	using global::DataWriter;
	using global::UFInterfaces;
	using global::LanroTix.ComponentService;
	using global::OpcUaRecipeBinding;
	using global::CryptoServices;
	using global::log4net;

	public partial class UFRecipeExecuter : IDisposable
	{
		#region Fields
		string dataProvider;
		string connectionString;
		internal string RecipeName;
		readonly List<MonitoredItemBinding> monitoredItems;
		readonly Dictionary<Guid, MonitoredItemBinding> contextsById;
		private bool isStarted;
		Timer statusTimer;
		Timer pollTimer;
		Task executionTask;
		readonly OrderedDictionary commandQueue;
		readonly CancellationTokenSource cancellationSource;
		int activeCommandCount;
		Task verificationTask;
		List<Guid> pendingIds;
		EventHandler<StateChangedArgs> stateChangedHandler;
		UFRecipeSettings.Documents.UFRecipeDocument recipeDocument;
		ILanroTixManager lanroTixManager;
		RecipeExecutionStateEnum executionState;
		internal static UFRecipeExecuter Instance;
		#endregion

		#region Constructors
		/// <summary>
		/// Every collection is created before the document is assigned. CheckConnectionSource runs
		/// last, after RecipeDocument and RecipeName are set.
		/// </summary>
		public UFRecipeExecuter(UFRecipeSettings.Documents.UFRecipeDocument doc)
		{
			monitoredItems = new List<MonitoredItemBinding>();
			contextsById = new Dictionary<Guid, MonitoredItemBinding>();
			commandQueue = new OrderedDictionary();
			cancellationSource = new CancellationTokenSource();
			// The signal starts unset, so a synchronous wait blocks until some handler sets it.
			resumeSignal = new ManualResetEvent(false);
			pendingIds = new List<Guid>();

			RecipeDocument = doc;
			RecipeName = doc.SessionString;

			CheckConnectionSource();
		}

		#endregion
		#region Properties
		/// <summary>
		/// Subscribing and unsubscribing combine the new delegate with a snapshot of the field and
		/// publish the result with CompareExchange. If another thread changed the field meanwhile,
		/// the loop retries, so concurrent subscriptions are not lost even though no lock is taken.
		/// </summary>
		public event EventHandler<StateChangedArgs> StateChanged
		{
			add
			{
				EventHandler<StateChangedArgs> current = stateChangedHandler;
				EventHandler<StateChangedArgs> previous;
				do
				{
					previous = current;
					var updated = (EventHandler<StateChangedArgs>)Delegate.Combine(previous, value);
					current = Interlocked.CompareExchange(ref stateChangedHandler, updated, previous);
				} while (current != previous);
			}

			remove
			{
				EventHandler<StateChangedArgs> current = stateChangedHandler;
				EventHandler<StateChangedArgs> previous;
				do
				{
					previous = current;
					var updated = (EventHandler<StateChangedArgs>)Delegate.Remove(previous, value);
					current = Interlocked.CompareExchange(ref stateChangedHandler, updated, previous);
				} while (current != previous);
			}
		}

		void RaiseStateChanged(RecipeExecutionStateEnum oldState, RecipeExecutionStateEnum newState)
		{
			// Copying the field to a local first means an unsubscribe between the null check and
			// the call cannot turn the call into a null invocation.
			EventHandler<StateChangedArgs> handler = stateChangedHandler;
			if (handler != null)
			{
				handler(this, new StateChangedArgs() { recipeName = RecipeDocument.Title, oldState = oldState, newState = newState });
			}
		}

		public static void ClearCheckedRecipes()
		{
			// The static map is shared by every executer, so it is locked on the same object that
			// FillDataSet locks when it records an error.
			lock (checkingStates)
			{
				checkingStates.Clear();
			}
		}

		public static void ClearCheckedRecipes(UFRecipeSettings.Documents.UFRecipeDocument doc)
		{
			lock (checkingStates)
			{
				// A document with no recorded state is simply ignored.
				if (checkingStates.ContainsKey(doc.FullPath))
				{
					checkingStates.Remove(doc.FullPath);
				}
			}
		}
		#endregion

		public void Initialize()
		{
			Start(RecipeDocument.SessionString);
		}

		public void Execute(DocumentManager.ComponentService.IDocument parent, DocumentManager.ComponentService.ExecutionMode mode, object context)
		{
			// A null context, or one of another type, is ignored without any signal being touched.
			RecipeExecutionContext executionContext = context as RecipeExecutionContext;
			if (executionContext == null)
			{
				return;
			}

			// A SaveValues that carries no values first collects them from the value tags:
			// ProcessRecipeContext runs the command again with them, and a synchronous caller
			// waits, with no timeout, for that run to signal.
			if (executionContext.CommandType == RecipeCommandType.SaveValues && executionContext.Values == null)
			{
				if (executionContext.IsSynchro)
				{
					resumeSignal.Reset();
				}
				ProcessRecipeContext(executionContext);
				if (executionContext.IsSynchro)
				{
					resumeSignal.WaitOne();
				}
				return;
			}

			// Resetting before dispatch stops a set left over from an earlier command from
			// releasing the wait below at once.
			if (executionContext.IsSynchro)
			{
				resumeSignal.Reset();
			}

			switch (executionContext.CommandType)
			{
				case RecipeCommandType.ReadValues:
					ReadValues(executionContext, parent);
					break;
				case RecipeCommandType.Write:
					ExecuteCommand(executionContext, parent);
					break;
				case RecipeCommandType.SaveValues:
					SaveValues(executionContext);
					break;
				case RecipeCommandType.DeleteValues:
					DeleteValues(executionContext);
					break;
				case RecipeCommandType.Load:
				case RecipeCommandType.ReadAndLoad:
				case RecipeCommandType.ShowValues:
					ShowValues(executionContext, parent);
					break;
				case RecipeCommandType.EditValues:
					EditValues(executionContext, parent);
					break;
				case RecipeCommandType.ExportValues:
					ExportValues(executionContext);
					break;
				case RecipeCommandType.ImportValues:
					ImportValues(executionContext);
					break;
				default:
					// An unknown command sets the signal itself, so a synchronous caller returns
					// immediately.
					if (executionContext.IsSynchro)
					{
						resumeSignal.Set();
					}
					break;
			}

			if (executionContext.IsSynchro)
			{
				// The result of WaitOne is ignored, so a timeout returns exactly as a completed
				// command does.
				resumeSignal.WaitOne(executionContext.Timeout);
			}
		}

		public DataSet CreateDataSet(bool fill = false)
		{
			// Uses the executer's own token, so cancelling that source aborts the build.
			return CreateDataSet(cancellationSource.Token, fill);
		}

		public DataSet CreateDataSet(CancellationToken token, bool fill = false)
		{
			// The recipe table is added first. Each group table is then linked to it by their
			// first primary-key columns, with the relation named after the group table. For
			// example, two groups give three tables and two relations.
			DataSet dataSet = new DataSet(RecipeDocument.RecipeEntity.RecipeName);
			DataTable recipeTable = BuildDataTable(RecipeDocument.RecipeEntity);
			dataSet.Tables.Add(recipeTable);

			foreach (var group in RecipeDocument.RecipeEntity.Groups)
			{
				token.ThrowIfCancellationRequested();
				DataTable groupTable = BuildDataTable(group);
				dataSet.Tables.Add(groupTable);
				groupTable.ParentRelations.Add(new DataRelation(groupTable.TableName, recipeTable.PrimaryKey[0], groupTable.PrimaryKey[0]));
			}

			if (fill)
			{
				FillDataSet(dataSet, token);
			}
			return dataSet;
		}

		public void FillDataSet(DataSet ds, CancellationToken token)
		{
			// Without a provider or a connection string, the DataSet is returned unchanged and no
			// error state is recorded.
			if (string.IsNullOrEmpty(dataProvider)) return;
			if (string.IsNullOrEmpty(connectionString)) return;

			try
			{
				using (DbConnection connection = DataReader.DataReader.CreateDbConnection(dataProvider, connectionString))
				{
					connection.Open();
					using (DbDataAdapter adapter = DataReader.DataReader.CreateDbDataAdapter(dataProvider))
					{
						using (DbCommandBuilder commandBuilder = DataReader.DataReader.CreateDbCommandBuilder(dataProvider))
						{
							adapter.SelectCommand = DataReader.DataReader.CreateDbCommand(dataProvider);
							adapter.SelectCommand.Connection = connection;
							for (int tableIndex = 0; tableIndex < ds.Tables.Count; tableIndex++)
							{
								token.ThrowIfCancellationRequested();
								// Each table is filled from the database table of the same name,
								// in DataSet order, with cancellation checked before each one.
								adapter.SelectCommand.CommandText = string.Format("SELECT * FROM {0}", ds.Tables[tableIndex].TableName);
								adapter.Fill(ds.Tables[tableIndex]);
							}
						}
					}
				}
			}
			catch
			{
				// Any failure, including cancellation, marks this document's checking state as
				// Error in the shared map before the exception is rethrown.
				lock (checkingStates)
				{
					checkingStates[RecipeDocument.FullPath] = RecipeCheckingStateEnum.Error;
				}
				throw;
			}
		}

		public void AcceptUpdateData(DataSet dataSet)
		{
			// Guid.Empty means no row filter, so changes in every row are written.
			AcceptUpdateData(dataSet, Guid.Empty);
		}

		public void AcceptUpdateData(DataSet dataSet, Guid guid)
		{
			// For each table, deleted rows are written first, then added rows, then modified rows.
			// After each pass, AcceptChanges is called on the rows that pass wrote. With a
			// non-empty guid, each pass is limited by a filter built from a resource format
			// string, the first primary-key column name and the guid.
			using (DataSetWriter writer = new DataSetWriter(dataProvider, connectionString))
			{
				for (int tableIndex = 0; tableIndex < dataSet.Tables.Count; tableIndex++)
				{
					DataView view = new DataView(dataSet.Tables[tableIndex]);
					string filter = null;
					if (guid != Guid.Empty)
					{
						filter = string.Format(CryptoHelper.GetResourceString(208), view.Table.PrimaryKey[0].ColumnName, guid);
					}

					// The filter is set again with each row-state filter, so all three passes see
					// the same row subset.
					view.RowFilter = filter ?? string.Empty;
					view.RowStateFilter = DataViewRowState.Deleted;
					writer.DeleteRows(view, true);
					foreach (DataRowView rowView in view)
					{
						// Accepting a deleted row removes it from the table, so a later call does
						// not delete it again.
						rowView.Row.AcceptChanges();
					}

					view.RowFilter = filter ?? string.Empty;
					view.RowStateFilter = DataViewRowState.Added;
					writer.InsertRows(view);
					foreach (DataRowView rowView in view)
					{
						rowView.Row.AcceptChanges();
					}

					view.RowFilter = filter ?? string.Empty;
					view.RowStateFilter = DataViewRowState.ModifiedCurrent;
					writer.UpdateRows(view);
					foreach (DataRowView rowView in view)
					{
						rowView.Row.AcceptChanges();
					}
				}
			}
		}

		public void RejectUpdateData(DataSet dataSet)
		{
			RejectUpdateData(dataSet, Guid.Empty);
		}
	}
}
