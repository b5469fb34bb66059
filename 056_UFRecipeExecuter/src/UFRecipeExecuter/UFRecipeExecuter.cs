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
		string connectionString2;
		string connectionString;
		internal string RecipeName;
		readonly List<MonitoredItemBinding> monitoredItems;
		readonly Dictionary<Guid, MonitoredItemBinding> contextsById;
		private bool isDisposed;
		Timer statusTimer;
		Timer pollTimer;
		Task executionTask;
		readonly OrderedDictionary commandQueue;
		readonly CancellationTokenSource cancellationSource;
		int activeCommandCount;
		Task loadTask;
		List<Guid> pendingIds;
		EventHandler<StateChangedArgs> stateChangedHandler;
		UFRecipeSettings.Documents.UFRecipeDocument recipeDocument;
		ILanroTixManager editorManager;
		RecipeExecutionStateEnum executionState;
		internal static UFRecipeExecuter Instance;
		#endregion

		#region Constructors
		/// <summary>
		/// Collections are created before the document is assigned, and CheckConnectionSource runs
		/// last, once RecipeDocument and RecipeName are set.
		/// </summary>
		public UFRecipeExecuter(UFRecipeSettings.Documents.UFRecipeDocument doc)
		{
			monitoredItems = new List<MonitoredItemBinding>();
			contextsById = new Dictionary<Guid, MonitoredItemBinding>();
			commandQueue = new OrderedDictionary();
			cancellationSource = new CancellationTokenSource();
			resumeSignal = new ManualResetEvent(false);
			pendingIds = new List<Guid>();

			RecipeDocument = doc;
			RecipeName = doc.SessionString;

			CheckConnectionSource();
		}

		#endregion
		#region Properties
		public event EventHandler<StateChangedArgs> StateChanged
		{
			add
			{
				EventHandler<StateChangedArgs> data = stateChangedHandler;
				EventHandler<StateChangedArgs> previous;
				// Lock-free subscribe: the delegate is rebuilt from the value just read, and the
				// loop retries if another thread changed the handler in between, so no concurrent
				// subscription is lost.
				do
				{
					previous = data;
					var data2 = (EventHandler<StateChangedArgs>)Delegate.Combine(previous, value);
					data = Interlocked.CompareExchange(ref stateChangedHandler, data2, previous);
				} while (data != previous);
			}

			remove
			{
				EventHandler<StateChangedArgs> data = stateChangedHandler;
				EventHandler<StateChangedArgs> previous;
				// Same compare-and-swap retry as in add, so a concurrent add or remove is not
				// overwritten.
				do
				{
					previous = data;
					var data2 = (EventHandler<StateChangedArgs>)Delegate.Remove(previous, value);
					data = Interlocked.CompareExchange(ref stateChangedHandler, data2, previous);
				} while (data != previous);
			}
		}

		void RaiseStateChanged(RecipeExecutionStateEnum oldState, RecipeExecutionStateEnum newState)
		{
			// The handler is copied to a local first, so an unsubscribe between the null check and
			// the call cannot cause a null invocation.
			EventHandler<StateChangedArgs> data = stateChangedHandler;
			if (data != null)
			{
				data(this, new StateChangedArgs() { recipeName = RecipeDocument.Title, oldState = oldState, newState = newState });
			}
		}

		public static void ClearCheckedRecipes()
		{
			// checkingStates is static and shared by every executer, so every access goes through
			// this lock.
			lock (checkingStates)
			{
				checkingStates.Clear();
			}
		}

		public static void ClearCheckedRecipes(UFRecipeSettings.Documents.UFRecipeDocument doc)
		{
			lock (checkingStates)
			{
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
			RecipeExecutionContext data = context as RecipeExecutionContext;
			if (data == null)
			{
				return;
			}

			// A SaveValues that carries no values first collects them from the value tags:
			// ProcessRecipeContext runs the command again with them, and a synchronous caller
			// waits, with no timeout, for that run to signal.
			if (data.CommandType == RecipeCommandType.SaveValues && data.Values == null)
			{
				if (data.IsSynchro)
				{
					resumeSignal.Reset();
				}
				ProcessRecipeContext(data);
				if (data.IsSynchro)
				{
					resumeSignal.WaitOne();
				}
				return;
			}

			if (data.IsSynchro)
			{
				resumeSignal.Reset();
			}

			switch (data.CommandType)
			{
				case RecipeCommandType.ReadValues:
					ReadValues(data, parent);
					break;
				case RecipeCommandType.Write:
					ExecuteCommand(data, parent);
					break;
				case RecipeCommandType.SaveValues:
					SaveValues(data);
					break;
				case RecipeCommandType.DeleteValues:
					DeleteValues(data);
					break;
				case RecipeCommandType.Load:
				case RecipeCommandType.ReadAndLoad:
				case RecipeCommandType.ShowValues:
					ShowValues(data, parent);
					break;
				case RecipeCommandType.EditValues:
					EditValues(data, parent);
					break;
				case RecipeCommandType.ExportValues:
					ExportValues(data);
					break;
				case RecipeCommandType.ImportValues:
					ImportValues(data);
					break;
				// Unknown commands set the signal, so a synchronous caller's wait below returns at
				// once.
				default:
					if (data.IsSynchro)
					{
						resumeSignal.Set();
					}
					break;
			}

			if (data.IsSynchro)
			{
				// The result is ignored: once the timeout elapses, Execute returns even if the
				// command never signalled.
				resumeSignal.WaitOne(data.Timeout);
			}
		}

		public DataSet CreateDataSet(bool fill = false)
		{
			return CreateDataSet(cancellationSource.Token, fill);
		}

		public DataSet CreateDataSet(CancellationToken token, bool fill = false)
		{
			// Table 0 is always the recipe table. Each group table follows in Groups order.
			// FillDataSet and AcceptUpdateData walk tables in that same order.
			DataSet data = new DataSet(RecipeDocument.RecipeEntity.RecipeName);
			DataTable data2 = BuildDataTable(RecipeDocument.RecipeEntity);
			data.Tables.Add(data2);

			foreach (var data4 in RecipeDocument.RecipeEntity.Groups)
			{
				token.ThrowIfCancellationRequested();
				DataTable data5 = BuildDataTable(data4);
				data.Tables.Add(data5);
				// This links each group table to the recipe by the first primary-key column on
				// both sides. Both tables must therefore define a primary key. The relation takes
				// the group table's name.
				data5.ParentRelations.Add(new DataRelation(data5.TableName, data2.PrimaryKey[0], data5.PrimaryKey[0]));
			}

			if (fill)
			{
				FillDataSet(data, token);
			}
			return data;
		}

		public void FillDataSet(DataSet ds, CancellationToken token)
		{
			// With either connection string empty, the data set is returned with its schema but no
			// rows, and no error is raised.
			if (string.IsNullOrEmpty(connectionString2)) return;
			if (string.IsNullOrEmpty(connectionString)) return;

			try
			{
				using (DbConnection data = DataReader.DataReader.CreateDbConnection(connectionString2, connectionString))
				{
					data.Open();
					using (DbDataAdapter data3 = DataReader.DataReader.CreateDbDataAdapter(connectionString2))
					{
						using (DbCommandBuilder data4 = DataReader.DataReader.CreateDbCommandBuilder(connectionString2))
						{
							data3.SelectCommand = DataReader.DataReader.CreateDbCommand(connectionString2);
							data3.SelectCommand.Connection = data;
							for (int data2 = 0; data2 < ds.Tables.Count; data2++)
							{
								token.ThrowIfCancellationRequested();
								// The SELECT targets each table by its TableName, so table names
								// must match the database tables.
								data3.SelectCommand.CommandText = string.Format("SELECT * FROM {0}", ds.Tables[data2].TableName);
								data3.Fill(ds.Tables[data2]);
							}
						}
					}
				}
			}
			catch
			{
				// Any failure, including cancellation, marks this document's check state as Error
				// before rethrowing.
				lock (checkingStates)
				{
					checkingStates[RecipeDocument.FullPath] = RecipeCheckingStateEnum.Error;
				}
				throw;
			}
		}

		public void AcceptUpdateData(DataSet dataSet)
		{
			AcceptUpdateData(dataSet, Guid.Empty);
		}

		public void AcceptUpdateData(DataSet dataSet, Guid guid)
		{
			using (DataSetWriter data = new DataSetWriter(connectionString2, connectionString))
			{
				for (int data2 = 0; data2 < dataSet.Tables.Count; data2++)
				{
					DataView data3 = new DataView(dataSet.Tables[data2]);
					string filter = null;
					// Guid.Empty means no row filter, so every pending change in every table is
					// written.
					if (guid != Guid.Empty)
					{
						filter = string.Format(CryptoHelper.GetResourceString(208), data3.Table.PrimaryKey[0].ColumnName, guid);
					}

					data3.RowFilter = filter ?? string.Empty;
					// Deletes are written first, then inserts, then updates. AcceptChanges after
					// each pass removes deleted rows from the table and turns added or modified
					// rows into Unchanged rows. Each row is therefore written once, and a later
					// pass does not pick it up again.
					data3.RowStateFilter = DataViewRowState.Deleted;
					data.DeleteRows(data3, true);
					foreach (DataRowView data5 in data3)
					{
						data5.Row.AcceptChanges();
					}

					data3.RowFilter = filter ?? string.Empty;
					data3.RowStateFilter = DataViewRowState.Added;
					data.InsertRows(data3);
					foreach (DataRowView data5 in data3)
					{
						data5.Row.AcceptChanges();
					}

					data3.RowFilter = filter ?? string.Empty;
					data3.RowStateFilter = DataViewRowState.ModifiedCurrent;
					data.UpdateRows(data3);
					foreach (DataRowView data5 in data3)
					{
						data5.Row.AcceptChanges();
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
