/*
 * Specializes a communication station for the GESRTP2 driver. It builds GESRTP2 jobs, tags and job
 * settings, and throws ArgumentException when given a job, tag or settings object of another type.
 * Tags are sorted by a text key built from their dynamic settings. After a job runs, its buffered
 * received bytes are drained and parsed by GESRTP2Protocol.ParseData, and the tags it returns are
 * reported as changed before the base station's processing runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpo;
using DriverBaseInterfaces;
using DriverCodeBase;
using DriverCodeBase.Enumerators;
using GESRTP2;
using Opc.Ua;

namespace Gesrtp2Driver
{
	internal class GESRTP2Station : Station
	{
		public GESRTP2Station(CommunicationDriver driver, GESRTP2StationSettings settings)
			: base(driver, settings)
		{
		}

		public override CommJob CreateJob(CommJobSettings jobSettings)
		{
			GESRTP2CommJobSettings commJobSettings = jobSettings as GESRTP2CommJobSettings;
			if (commJobSettings == null)
			{
				throw new ArgumentException("defBase.DriverName`-`DataCoverterName");
			}
			return new GESRTP2CommJob(this, commJobSettings);
		}

		public override CommJob CreateJob(Tag tag)
		{
			GESRTP2Tag gesrtp2Tag = tag as GESRTP2Tag;
			if (gesrtp2Tag == null)
			{
				throw new ArgumentException("defBase.DriverName`-`DataCoverterName");
			}
			return new GESRTP2CommJob(this, gesrtp2Tag);
		}

		public override Tag CreateTag(TagDefinition tagDefinition)
		{
			return new GESRTP2Tag(tagDefinition);
		}

		public override CommJobSettings CreateJobSettings(Session session, CommJob job)
		{
			GESRTP2CommJob commJob = job as GESRTP2CommJob;
			if (commJob == null)
			{
				throw new ArgumentException("defBase.DriverName`-`DataCoverterName");
			}
			return new GESRTP2CommJobSettings(session, commJob);
		}

		/// <summary>
		/// Null tags sort first. Otherwise each tag's dynamic settings are parsed into one reused
		/// settings object and turned into a key, and the two keys are compared as strings.
		/// </summary>
		private static int CompareTags(Tag first, Tag second)
		{
			if (first == null)
			{
				return second == null ? 0 : -1;
			}
			if (second == null)
			{
				return 1;
			}
			GESRTP2DynTagSettings dynTagSettings = new GESRTP2DynTagSettings();
			dynTagSettings.TryParse(first.TagNode.DynamicSettings);
			// Start address and string length are padded to at least four hex digits, so within
			// the same size, link, method and area prefix an address of 255 ("00FF") sorts before
			// 256 ("0100").
			string strA = string.Format("{0}`-`{1}`-`{2}`-`{3}`-`{4}`-`{5}", dynTagSettings.DeviceSize.ToString(), dynTagSettings.TagLinkType.ToString(), dynTagSettings.MethodID.ToString(), dynTagSettings.AreaType, dynTagSettings.StartAddress.ToString("X4"), dynTagSettings.StringLength.ToString("X4"));
			dynTagSettings.TryParse(second.TagNode.DynamicSettings);
			string strB = string.Format("{0}`-`{1}`-`{2}`-`{3}`-`{4}`-`{5}", dynTagSettings.DeviceSize.ToString(), dynTagSettings.TagLinkType.ToString(), dynTagSettings.MethodID.ToString(), dynTagSettings.AreaType, dynTagSettings.StartAddress.ToString("X4"), dynTagSettings.StringLength.ToString("X4"));
			return strA.CompareTo(strB);
		}

		public override List<Tag> SortTags(IList<Tag> tags)
		{
			List<Tag> list = new List<Tag>();
			// Sorting a copy leaves the caller's list in its original order.
			list.AddRange(tags);
			list.Sort(CompareTags);
			return list;
		}

		public override void ProcessJobValues(ExecutedJobArgs args)
		{
			GESRTP2CommJob commJob = args.Job as GESRTP2CommJob;
			if (commJob == null)
			{
				return;
			}
			if (args.ErrorCode == DriverErrorCodes.NoError && commJob.readData.Count() > 0)
			{
				List<object> list = new List<object>();
				byte[] data = commJob.readData.ToArray();
				// The buffer is emptied before parsing, so these bytes are not parsed again on a
				// later call, even if parsing fails.
				commJob.readData.Clear();
				if (GESRTP2Protocol.ParseData(data, ref commJob, ref list))
				{
					foreach (object item in list)
					{
						// Only items that are tags are reported as changed; other parsed items are
						// ignored.
						Tag tag = item as Tag;
						if (tag != null)
						{
							args.ChangedTags.Add(tag);
						}
					}
				}
				else
				{
					// A parse failure turns a successful run into a communication error.
					args.ErrorCode = DriverErrorCodes.CommunicationError;
				}
			}
			// Set on every call, including when no parsing took place.
			args.GeneralError = (args.ErrorCode == DriverErrorCodes.GeneneralError);
			base.ProcessJobValues(args);
		}

		public override bool ParseReceivedToArguments(byte[] data, CommJob job, ref List<object> arguments)
		{
			GESRTP2CommJob commJob = job as GESRTP2CommJob;
			return GESRTP2Protocol.ParseData(data, ref commJob, ref arguments);
		}
	}
}
