/*
 * Answers read-only lookups over the project's XPO data: data logger names, columns and
 * aggregation flags, engineering units for tags, folders, alarm thresholds and alarm areas. Each
 * query runs either on the document's own unitOfWork or on a short-lived unit of work from
 * cachedUnitOfWorks that the using block disposes, and several methods pick between the two with
 * an inExecution flag. Query results are materialized with ToList inside the using block, before
 * that unit of work is disposed. The engineering-unit lookups for tags catch every exception and
 * return an empty string or empty dictionary instead.
 */
using DataLoggerModel;
using DevExpress.Xpo;
using DocumentManager.ComponentService;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using LanroTix.Helpers;
using ViewModelLib;

namespace LanroTix.Document
{
    public partial class UFUAServerDocument : ViewModelBase, IDocument
    {
        #region DataLogger

        /// <summary>
        /// With inExecution true the names come from a fresh cached unit of work, otherwise from
        /// the document's unitOfWork. Null or empty names are dropped, the rest are sorted, and
        /// duplicates are kept.
        /// </summary>
        internal IList<string> GetDataLoggerNames(bool inExecution = false)
        {
            if (inExecution)
            {
                using (var cuow = cachedUnitOfWorks.BeginUnitOfWork())
                {
                    return (from d in new XPQuery<DataLoggerModel.DataLoggerSettings>(cuow.UnitOfWork, true).AsParallel()
                            where !string.IsNullOrEmpty(d.DataLoggerName)
                            orderby d.DataLoggerName
                            select d.DataLoggerName).ToList();
                }
            }

            return (from d in new XPQuery<DataLoggerModel.DataLoggerSettings>(unitOfWork, true).AsParallel()
                    where !string.IsNullOrEmpty(d.DataLoggerName)
                    orderby d.DataLoggerName
                    select d.DataLoggerName).ToList();
        }

        /// <summary>
        /// Returns the tag names of the named logger's columns, ordered by their Index.
        /// </summary>
        internal IList<string> GetDataLoggerColumnNames(string name)
        {
            using (var cuow = cachedUnitOfWorks.BeginUnitOfWork())
            {
                // FirstOrDefault takes the first logger if names repeat, and yields null when none
                // match, which then becomes the filter value of the column query below.
                var settings = (from d in new XPQuery<DataLoggerModel.DataLoggerSettings>(cuow.UnitOfWork, true).AsParallel()
                                where d.DataLoggerName == name
                                select d).FirstOrDefault();

                return (from c in new XPQuery<DataLoggerColumn>(cuow.UnitOfWork, true).AsParallel()
                        where c.DataLoggerReference == settings
                        orderby c.Index
                        select c.TagName).ToList();
            }
        }

        /// <summary>
        /// Builds one two-element list per column, TagName then EngineeringUnit. Unlike
        /// GetDataLoggerColumnNames no ordering is applied, so the column order is whatever the
        /// query returns.
        /// </summary>
        internal IList<List<string>> GetDataLoggerColumnGroups(string name)
        {
            using (var cuow = cachedUnitOfWorks.BeginUnitOfWork())
            {
                var settings = (from d in new XPQuery<DataLoggerModel.DataLoggerSettings>(cuow.UnitOfWork)
                                where d.DataLoggerName == name
                                select d).FirstOrDefault();

                var tagsNameEUName = new List<List<string>>();

                new XPQuery<DataLoggerColumn>(cuow.UnitOfWork).Where(o => o.DataLoggerReference == settings).ToList().ForEach(
                    c =>
                    {
                        var names = new List<string>();
                        names.Add(c.TagName);
                        names.Add(c.EngineeringUnit);
                        tagsNameEUName.Add(names);
                    });

                return tagsNameEUName;
            }
        }

        internal bool GetUseAggregatedTables(string name)
        {
            using (var cuow = cachedUnitOfWorks.BeginUnitOfWork())
            {
                var settings = (from d in new XPQuery<DataLoggerModel.DataLoggerSettings>(cuow.UnitOfWork, true).AsParallel()
                                where d.DataLoggerName == name
                                select d).FirstOrDefault();

                // An unknown logger name gives false rather than an exception.
                return (settings != null) && settings.UseAggregatedTables;
            }
        }

        #endregion

        #region Engineering Unit

        /// <summary>
        /// Gets EngineeringUnitName, Low and High values given TagId Guid as string
        /// </summary>
        public string GetTagEngineeringUnit(string guid)
        {
            UFUAModel.UFUATag tag;

            var euName = string.Empty;

            // A malformed guid, a missing tag (tag is then null) or a missing unit all end in the
            // catch and yield an empty string.
            try
            {
                using (var cuow = cachedUnitOfWorks.BeginUnitOfWork())
                {
                    var guidToFind = new Guid(guid);

                    tag = (from t in new XPQuery<UFUAModel.UFUATag>(cuow.UnitOfWork)
                           where t.NodeId == guidToFind
                           select t).FirstOrDefault();

                    // Passing true makes the unit lookup use the document's unitOfWork rather than
                    // another cached one.
                    var euNameTag = GetEngineeringUnit(tag.UFUAEngineeringUnit, true);

                    // For example, unit name "mbar" with range 0 to 10 produces "mbar[0,10]".
                    euName = $"{euNameTag.UnitName}[{euNameTag.EURangeLow},{euNameTag.EURangeHigh}]";
                }
            }
            catch { euName = string.Empty; }

            return euName;
        }

        /// <summary>
        /// Gets Tag Guid -&gt; Engineering Unit Name;
        /// </summary>
        public Dictionary<string, string> GetTagsEngineeringUnit()
        {
            try
            {
                using (var cuow = cachedUnitOfWorks.BeginUnitOfWork())
                {
                    // Keyed by unit Name; two units sharing a name make Add throw, and the catch
                    // then returns an empty dictionary.
                    var eRegistry = new Dictionary<string, string>();

                    (from e in new XPQuery<UFUAModel.UFUAEngineeringUnit>(cuow.UnitOfWork)
                     select e).ToList().ForEach(eu => { eRegistry.Add(eu.Name, $"{eu.UnitName}[{eu.EURangeLow},{eu.EURangeHigh}]"); });

                    var tags = (from r in new XPQuery<UFUAModel.UFUATag>(cuow.UnitOfWork)
                                where !string.IsNullOrEmpty(r.UFUAEngineeringUnit)
                                select r).ToList();

                    var result = new Dictionary<string, string>();

                    // A tag whose unit name is not in eRegistry throws KeyNotFoundException, and
                    // duplicate NodeIds make Add throw; either discards the whole result through
                    // the catch.
                    tags.ForEach(t => result.Add(t.NodeId.ToString(), eRegistry[t.UFUAEngineeringUnit]));

                    return result;
                }
            }
            catch
            {
                return new Dictionary<string, string>();
            }
        }

        /// <summary>
        /// Gets an Engineering Unit given by its name
        /// </summary>
        /// <param name="euname">The Engineering Unit Name</param>
        /// <param name="inExecution">True -> cachedUnitOfWorks is not needed and closed;</param>
        /// <returns>The Engineering</returns>
        public UFUAModel.UFUAEngineeringUnit GetEngineeringUnit(string euname, bool inExecution = false)
        {
            UFUAModel.UFUAEngineeringUnit eu;

            // With inExecution false the lookup goes through a cached unit of work; with true it
            // uses the document's unitOfWork. Both return null when no unit has that name.
            if (!inExecution)
            {
                using (var cuow = cachedUnitOfWorks.BeginUnitOfWork())
                {
                    eu = (from e in new XPQuery<UFUAModel.UFUAEngineeringUnit>(cuow.UnitOfWork)
                          where e.Name == euname
                          select e).FirstOrDefault();
                }

                return eu;
            }

            return (from e in new XPQuery<UFUAModel.UFUAEngineeringUnit>(unitOfWork)
                    where e.Name == euname
                    select e).AsParallel().FirstOrDefault();
        }

        #endregion

        internal IList<object> GetFolders(object parent = null)
        {
            // A null parent selects the top-level folders; results are sorted by Name and typed as
            // object.
            return (from d in new XPQuery<UFUAModel.UFUAFolder>(unitOfWork, true).AsParallel()
                    where d.Parent == parent
                    orderby d.Name
                    select d as object).ToList();
        }

        #region Alarm Threshold

        /// <summary>
        /// The default here is true, unlike GetDataLoggerNames. Only thresholds flagged AddToArea
        /// are returned, sorted by BrowseName.
        /// </summary>
        internal IList<UFUAModel.DorsaNexThreshold> GetAlarmThresholds(bool inExecution = true)
        {
            if (inExecution)
                using (var cuow = cachedUnitOfWorks.BeginUnitOfWork())
                {
                    return (from a in new XPQuery<UFUAModel.DorsaNexThreshold>(cuow.UnitOfWork, true).AsParallel()
                            where a.AddToArea == true
                            orderby a.BrowseName
                            select a).ToList();
                }

            return (from a in new XPQuery<UFUAModel.DorsaNexThreshold>(unitOfWork, true).AsParallel()
                    where a.AddToArea == true
                    orderby a.BrowseName
                    select a).ToList();
        }

        internal IDictionary<string, string> GetAlarmThresholdMap()
        {
            // Calls GetAlarmThresholds with its default, so the cached unit of work is used.
            // ToDictionary throws if two thresholds share a NodeId.
            return (from a in GetAlarmThresholds()
                    where a.AddToArea == true
                    select a).ToDictionary(a => a.NodeId.ToString(), a => a.BrowseName);
        }

        public UFUAModel.UFUAArea GetAlarmArea(string name, UFUAModel.UFUAArea parent = null)
        {
            List<UFUAModel.UFUAArea> areas;

            // Without a parent the name is matched against every area in unitOfWork, at any depth;
            // with a parent only its direct children in UFUAAreas are searched.
            if (parent == null)
            {
                areas = (from area in new XPQuery<UFUAModel.UFUAArea>(unitOfWork, true).AsParallel()
                         where area.Name == name
                         select area).ToList();
            }
            else
            {
                areas = parent.UFUAAreas.Where(area => area.Name == name).ToList();
            }

            // The first match wins when several areas share the name; none gives null.
            return (areas.Count > 0) ? areas[0] : null;
        }
        #endregion
    }
}
