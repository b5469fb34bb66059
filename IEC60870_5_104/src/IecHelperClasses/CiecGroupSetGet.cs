/*
 * Groups IEC 60870-5-104 comm jobs by a key built from monitor address and ASDU type, so an
 * incoming information object finds its jobs through dictionary lookups instead of a scan. The
 * constructor passes each job through AddCommJob, which fills the key maps and the parallel groups
 * and groupTimestamps lists. SetGroupTimestamp marks a group as received. AllGroupsReceived and
 * AllIntegratedTotalsReceived check whether the relevant groups have a timestamp, and
 * ResetGroupTimestamps clears them for the next round.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IEC60870_5_104;
using DriverCodeBase;

namespace IecHelperClasses
{
    class CiecGroupSetGet
    {
        //Class to optimize group searching. we are trying to run in O(1) here
        Dictionary<UInt32, UInt64> monitorKeyToGroup;
        Dictionary<UInt32, UInt64> controlKeyToGroup;
        /// <summary>
        /// Maps a group key to its position in both groups and groupTimestamps. AddCommJob grows
        /// the two lists together, so one index addresses a group's jobs and its timestamp.
        /// </summary>
        Dictionary<UInt64, Int32> groupIndex;
        List<List<IEC60870_5_104CommJob>> groups;  //List of commjob lists
        /// <summary>
        /// default(DateTime) marks a group as not yet received in the current round.
        /// </summary>
        List<DateTime> groupTimestamps;

        public CiecGroupSetGet(List<CommJob> commJobs)
        {
            monitorKeyToGroup = new Dictionary<uint, ulong>();
            controlKeyToGroup = new Dictionary<uint, ulong>();
            groupIndex = new Dictionary<ulong, int>();
            groups = new List<List<IEC60870_5_104CommJob>>();
            groupTimestamps = new List<DateTime>();

            // Add commjobs / create groups;
            foreach (var i in commJobs)
            {
                AddCommJob(i as IEC60870_5_104CommJob);
            }

        }

        private UInt32 BuildAddressKey(UInt32 address, IEC60870_5_104.ASDUTypes type)
        {
            // Keeps the low 24 bits of the address and puts the ASDU type byte in the top 8 bits.
            // For example, address 0x000123 with type 13 gives 0x0D000123. Address bits above 24
            // are dropped, so addresses that differ only there share a key.
            return (address & 0xFFFFFF) + ((UInt32)(Byte)type << 24);
        }

        private UInt32 BuildGroupKey(UInt32 monitorAddress, UInt32 controlAddress, IEC60870_5_104.ASDUTypes type)
        {
            return (monitorAddress & 0xFFFFFF) + ((controlAddress & 0xFFFFFF) << 24) + ((UInt32)(Byte)type << 16);
        }

        private void AddCommJob(IEC60870_5_104CommJob commJob)
        {
            UInt64 groupKey;
            UInt32 monitorKey = BuildAddressKey(commJob.StartAddMon, (IEC60870_5_104.ASDUTypes)commJob.ASDUType);

            // Jobs sharing a monitor key join the group already mapped to that key.
            if (!monitorKeyToGroup.TryGetValue(monitorKey, out groupKey))
            {
                // A new group key shifts the 32-bit monitor key up 24 bits and puts the low 24
                // control address bits below it. For example, 0x0D000123 with control address
                // 0x000456 gives 0x0D000123000456.
                groupKey = ((UInt64)monitorKey << 24) | (UInt64)((UInt32)commJob.StartAddCtrl & 0xFFFFFF);
            }

            if (!groupIndex.ContainsKey(groupKey))
            {
                groupIndex[groupKey] = groups.Count();
                // Address keys are mapped only when a group is first created; a later group with
                // the same control key replaces the earlier control mapping.
                monitorKeyToGroup[monitorKey] = groupKey;
                controlKeyToGroup[BuildAddressKey(commJob.StartAddCtrl, (IEC60870_5_104.ASDUTypes)commJob.ASDUType)] = groupKey;
                groups.Add(new List<IEC60870_5_104CommJob>());
                groupTimestamps.Add(default(DateTime));
            }

            // A new group gets its first job here, so every group holds at least one job, which
            // the checks below rely on when they read groups[i][0].
            groups[groupIndex[groupKey]].Add(commJob);
        }

        private void MergeCommJobs(ref List<IEC60870_5_104CommJob> target, List<IEC60870_5_104CommJob> source)
        {
            foreach (var i in source)
            {
                // Contains uses the job's equality, so a job already in target is not added twice.
                if (!target.Contains(i))
                {
                    target.Add(i);
                }
            }
        }

        public List<IEC60870_5_104CommJob> GetCommJobs(iecInfoObj infoObj)
        {

            List<IEC60870_5_104CommJob> result = new List<IEC60870_5_104CommJob>();
            try
            {
                // Any exception, such as KeyNotFoundException for an address and type that were
                // never mapped, leaves the caller with an empty list.
                int index = groupIndex[monitorKeyToGroup[BuildAddressKey(infoObj.informationAddress, infoObj.basicType())]];
                // The group's jobs are copied into a new list, so changes to the result do not
                // alter the stored group.
                MergeCommJobs(ref result, groups[index]);
            }
            catch
            {
                result = new List<IEC60870_5_104CommJob>();
            }

            return result;
        }

        public void SetGroupTimestamp(iecInfoObj infoObj, DateTime timestamp)
        {
            try
            {
                // An unknown address and type combination throws here, and the empty catch ignores
                // it without any effect.
                int index = groupIndex[monitorKeyToGroup[BuildAddressKey(infoObj.informationAddress, infoObj.basicType())]];
                // A default timestamp would still read as not received, so the current local time
                // is stored instead.
                if (timestamp != default(DateTime))
                {
                    groupTimestamps[index] = timestamp;
                }
                else
                {
                    groupTimestamps[index] = DateTime.Now;
                }
            }
            catch
            {
            }
        }

        public bool AllIntegratedTotalsReceived()
        {
            for (int i = 0; i < groupTimestamps.Count(); i++)
            {
                if (groupTimestamps[i] == default(DateTime))
                {
                    // The group's first job stands for the whole group. An unset integrated-totals
                    // group that is neither cyclic nor time sync means totals are still
                    // outstanding.
                    if (groups[i][0].ASDUType == IEC60870_5_104.ASDUSelectableTypes.IntegratedTotals)
                    {
                        if (groups[i][0].Type != DriverCodeBase.Enumerators.LinkType.Cyclic)
                        {
                            if (groups[i][0].Type != DriverCodeBase.Enumerators.LinkType.TimeSync)
                            {
                                return false;
                            }
                        }
                    }
                }
            }

            return true;
        }

        public bool AllGroupsReceived()
        {
            for (int i = 0; i < groupTimestamps.Count(); i++)
            {

                if (groupTimestamps[i] == default(DateTime))
                {
                    // Integrated-totals, time sync and cyclic groups are skipped, so only the
                    // other unset groups make the result false. With no groups, the result is
                    // true.
                    if (groups[i][0].ASDUType == IEC60870_5_104.ASDUSelectableTypes.IntegratedTotals)
                    {
                        continue;
                    }

                    if (groups[i][0].Type == DriverCodeBase.Enumerators.LinkType.TimeSync)
                    {
                        continue;
                    }

                    if (groups[i][0].Type == DriverCodeBase.Enumerators.LinkType.Cyclic)
                    {
                        continue;
                    }

                    return false;

                }
            }
            return true;
        }

        public void ResetGroupTimestamps()
        {
            for (int i = 0; i < groupTimestamps.Count(); i++)
            {
                // Puts every group back to not received, so both checks above start counting again
                // for a new round.
                groupTimestamps[i] = default(DateTime);
            }
        }
    }
}
