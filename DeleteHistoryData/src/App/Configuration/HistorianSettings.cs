/*
 * Holds the history purge's settings, parsed from command-line arguments of the form -KEY:value.
 * LoadSettings fills the connection string, node id, maximum age, batch size and calling process
 * id from the keys it recognises and ignores all others. IsValid then requires a connection that
 * names a data source, a non-zero age and a positive batch size. SchemaType is derived only from
 * whether a node id was given.
 */
using System;
using System.Collections.Generic;
using Utilities;

namespace App.Configuration
{
	internal class HistorianSettings
	{
		private string connection;

		private string nodeId;

		private TimeSpan maxAge;

		private int maxTake;

		private int callingProcessId;

		private bool isLocked;

		public HistorianSettings()
		{
			// The batch size defaults to 10000 when no -TAKE argument is given.
			maxTake = 10000;
		}

		public HistorianSettings(string[] args)
		{
			maxTake = 10000;
			LoadSettings(args);
		}

		public void LoadSettings(string[] args)
		{
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			// With no arguments, every setting keeps its default.
			if (args.Length < 1)
			{
				return;
			}
			// Each argument is a key and its value split at the first ':', the key upper-cased, so
			// "-age:1.00:00:00" gives key "-AGE" and value "1.00:00:00". Later duplicates overwrite
			// earlier ones.
			for (int i = 0; i < args.Length; i++)
			{
				string text = args[i];
				int separator = text.IndexOf(':');
				if (separator > 0)
				{
					dictionary[text.Substring(0, separator).ToUpper()] = text.Substring(separator + 1);
				}
				else
				{
					dictionary[text.ToUpper()] = string.Empty;
				}
			}
			if (dictionary.ContainsKey("-CSTR"))
			{
				Connection = dictionary["-CSTR"];
			}
			if (dictionary.ContainsKey("-TID"))
			{
				NodeId = dictionary["-TID"];
			}
			if (dictionary.ContainsKey("-AGE"))
			{
				// If parsing fails, TryParse sets maxAge to zero, which IsValid then rejects.
				TimeSpan.TryParse(dictionary["-AGE"], out maxAge);
			}
			if (dictionary.ContainsKey("-TAKE"))
			{
				// A non-numeric -TAKE value sets maxTake to 0 rather than keeping 10000, so
				// IsValid fails.
				int.TryParse(dictionary["-TAKE"], out maxTake);
			}
			if (dictionary.ContainsKey("-PID"))
			{
				int w;
				// Unlike -AGE and -TAKE, an unparsable -PID value leaves the earlier process id
				// unchanged.
				if (int.TryParse(dictionary["-PID"], out w))
				{
					CallingProcessId = w;
				}
			}
		}

		public string Connection
		{
			get
			{
				return connection;
			}
			set
			{
				connection = value;
			}
		}

		public string NodeId
		{
			get
			{
				return nodeId;
			}
			set
			{
				nodeId = value;
			}
		}

		public TimeSpan MaxAge
		{
			get
			{
				return maxAge;
			}
			set
			{
				maxAge = value;
			}
		}

		public int MaxTake
		{
			get
			{
				return maxTake;
			}
			set
			{
				maxTake = value;
			}
		}

		public int CallingProcessId
		{
			get
			{
				return callingProcessId;
			}
			set
			{
				callingProcessId = value;
			}
		}

		public DeleteHistoryData.SchemaType SchemaType
		{
			get
			{
				// Any non-empty node id selects the EventLogger schema; a null or empty one
				// selects Historian.
				if (!string.IsNullOrEmpty(NodeId))
				{
					return DeleteHistoryData.SchemaType.EventLogger;
				}
				return DeleteHistoryData.SchemaType.Historian;
			}
		}

		public bool IsLocked
		{
			get
			{
				return isLocked;
			}
			set
			{
				isLocked = value;
			}
		}

		public bool IsValid
		{
			get
			{
				// Only an age of exactly zero is rejected here, so a negative MaxAge still passes
				// this check.
				if (!string.IsNullOrEmpty(Connection) && !(MaxAge == TimeSpan.Zero) && maxTake > 0)
				{
					return XpoHelpers.XpoHelper.IsDataSource(Connection);
				}
				return false;
			}
		}
	}
}
