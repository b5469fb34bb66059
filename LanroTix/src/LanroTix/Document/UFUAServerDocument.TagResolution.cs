/*
 * Resolves tag names, optionally relative to an instance, to UFUATag objects in the XPO store, and
 * turns a found tag into an OPC UA entity reference. GetTagOPCUAEntityReference calls FindTag.
 * FindTag first checks a path index that BuildTagIndex builds once per unit of work, then falls
 * back to queries on root-level tags. It then hands any match to ResolveTagPath, which walks
 * prototype members and folders for the relative part. During execution, name and instance pairs
 * that failed go into failedLookups so that repeat misses return null at once, and both that list
 * and the index cache are accessed under lockObject.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpo;
using DocumentManager.ComponentService;
using Opc.Ua;
using UFUAModel;
using ViewModelLib;
using OPCUAViewModel;
using LanroTix.Helpers;
namespace LanroTix.Document
{
    public partial class UFUAServerDocument : ViewModelBase, IDocument
    {
        /// <summary>
        /// Looks a tag up by name, or by a path relative to instance, and returns it or null. Both
        /// ref arguments can change: tagName loses its namespace prefix, and instance can be set by
        /// a prefix match. That happens when no instance is given but the leading part of a
        /// backslash path matches an indexed tag, which tells callers the rest was resolved
        /// relative to it. When path is given, it collects the ancestors that ResolveTagPath
        /// visits.
        /// </summary>
        private UFUATag FindTag (ref string tagName, ref string instance, bool inExecution, List<UFUATag> path=null)
        {
            tagName=RemoveNamespacePrefix (tagName);
            CachedUnitOfWork currentUnitOfWork;
            if (inExecution)
            {
                lock (lockObject)
                {
                    // The failure key joins instance and name with an underscore, so instance
                    // "Pump1" and name "Speed" give "Pump1_Speed", and a null instance gives
                    // "_Speed". This check runs before any unit of work is begun, so a known miss
                    // costs only the lock.
                    string failedKey=string.Format ("{0}_{1}", instance ==null ?string.Empty : instance, tagName);
                    // The list is created lazily, and the same null check is repeated wherever
                    // failedLookups is written.
                    if (failedLookups==null)
                    {
                        failedLookups=new List<string> ();
                    }
                    if (failedLookups.Contains (failedKey))
                    {
                        return null;
                    }
                }
            }
            GetApplicationName (false);
            currentUnitOfWork=activeUnitOfWork;
            // During execution a unit of work is taken from cachedUnitOfWorks instead of using
            // activeUnitOfWork, and the finally block disposes it.
            if (inExecution)
            {
                currentUnitOfWork=cachedUnitOfWorks.BeginUnitOfWork ();
            }
            try
            {
                string lookupPath=tagName;
                string relativePath=null;
                // With an instance, the instance name is what gets looked up, and the tag name
                // becomes the path to walk below it.
                if (!string.IsNullOrEmpty (instance))
                {
                    lookupPath=instance;
                    relativePath=tagName;
                }
                UFUATag tag=null;
                UnitOfWork session;
                // The index is only used when a unit of work exists; otherwise lookup goes
                // straight to the queries against the unitOfWork field.
                if (currentUnitOfWork != null)
                {
                    UnitOfWorkStore.UnitOfWorkState state = null;
                    lock (lockObject)
                    {
                        // Each unit of work maps to one index in pendingUnitOfWorks, reused by
                        // later lookups on the same unit of work.
                        if (pendingUnitOfWorks.ContainsKey (currentUnitOfWork))
                        {
                            state=pendingUnitOfWorks [currentUnitOfWork];
                        }
                    }
                    if (state==null)
                    {
                        // The index is built outside the lock, so two threads can build one for
                        // the same unit of work; the second then uses the index already added.
                        state=BuildTagIndex (currentUnitOfWork.UnitOfWork);
                        lock (lockObject)
                        {
                            if (pendingUnitOfWorks.ContainsKey (currentUnitOfWork))
                            {
                                state=pendingUnitOfWorks [currentUnitOfWork];
                            }
                            else
                            {
                                currentUnitOfWork.KeepUnitOfWork=true;
                                pendingUnitOfWorks.Add (currentUnitOfWork, state);
                            }
                        }
                    }
                    // An exact key match covers full folder paths, bare root names and their
                    // original-name variants as indexed by BuildTagIndex.
                    if (state.TagsByPath.ContainsKey (lookupPath))
                    {
                        tag=state.TagsByPath [lookupPath];
                    }
                    else if (lookupPath.Contains ('\\'))
                    {
                        string [] segments=lookupPath.Split (new char [] {'\\'});
                        // Tries the longest proper prefix first and drops one trailing segment per
                        // pass, because the full path was already tried above. For
                        // "Area\Pump1\Motor\Speed" the candidates are "Area\Pump1\Motor", then
                        // "Area\Pump1", then "Area".
                        for (int count=segments.Length - 1; count > 0; count--)
                        {
                            string prefix=string.Empty;
                            for (int index=0; index < count; index++)
                            {
                                if (string.IsNullOrEmpty (prefix))
                                {
                                    prefix=segments [index];
                                }
                                else
                                {
                                    prefix=string.Format ("{0}\\{1}", prefix, segments [index]);
                                }
                            }
                            if (state.TagsByPath.ContainsKey (prefix))
                            {
                                tag=state.TagsByPath [prefix];
                                // On a hit, the prefix becomes the instance and the remainder
                                // becomes the relative path, so prefix "Area\Pump1" leaves
                                // "Motor\Speed".
                                instance=prefix;
                                // Only the leading "prefix\" is removed.
                                relativePath=lookupPath.Substring (prefix.Length + 1);
                                break;
                            }
                        }
                    }
                    else if (lookupPath.Contains ('_') && state.TagsByUnderscorePath.ContainsKey (lookupPath))
                    {
                        // Underscore-joined keys such as "Plant_Line1_Temp" are only consulted for
                        // paths without a backslash.
                        tag=state.TagsByUnderscorePath [lookupPath];
                    }
                }
                // Queries use the unit of work's session when one exists, and otherwise the
                // unitOfWork field.
                session=((currentUnitOfWork!=null) ? currentUnitOfWork.UnitOfWork : unitOfWork);
                if (tag==null)
                {
                    List<UFUATag> tags=null;
                    // If the index gave nothing, root-level tags (those with no folder path) are
                    // queried by original name first and then by current name, and the first
                    // result wins.
                    if (lookupPath.Contains ('\\'))
                    {
                        tags=(from x in new XPQuery<UFUATag> (session, true).AsParallel ()
                        select x into y
                        where y.OriginalName==lookupPath && y.OriginalFolderPath==null
                        select y).ToList ();
                        if (tags.Count > 0)
                        {
                            tag=tags [0];
                        }
                        else
                        {
                            tags=(from x in new XPQuery<UFUATag> (session, true).AsParallel ()
                            select x into y
                            where y.Name==lookupPath && y.FolderPath==null
                            select y).ToList ();
                            if (tags.Count > 0)
                            {
                                tag=tags [0];
                            }
                        }
                    }
                    else
                    {
                        // Paths without a backslash are matched only against prototype members,
                        // which BuildTagIndex leaves out of the index.
                        tags=(from x in new XPQuery<UFUATag> (session, true).AsParallel ().Where (f => f.OriginalName==lookupPath && f.OriginalFolderPath==null)
                        where x.IsPrototypeMember
                        select x).ToList ();
                        if (tags.Count > 0)
                        {
                            tag=tags [0];
                        }
                        else
                        {
                            tags=(from x in new XPQuery<UFUATag> (session, true).AsParallel ().Where (f => f.Name==lookupPath && f.FolderPath==null)
                            where x.IsPrototypeMember
                            select x).ToList ();
                            if (tags.Count > 0)
                            {
                                tag=tags [0];
                            }
                        }
                    }
                }
                // The last fallback treats underscores as folder separators, so "Plant_Line1_Temp"
                // is searched as "Plant\Line1\Temp" among root tags, by original name and then by
                // name. Unlike the branch above, this one does not filter on IsPrototypeMember.
                if (tag==null && lookupPath.Contains ('_'))
                {
                    List<UFUATag> sanitizedTags=null;
                    sanitizedTags=(from x in new XPQuery<UFUATag> (session, true).AsParallel ()
                    select x into y
                    where y.OriginalFolderPath==null && y.OriginalName==lookupPath.Replace ('_', '\\')
                    select y).ToList ();
                    if (sanitizedTags.Count > 0)
                    {
                        tag=sanitizedTags [0];
                    }
                    else
                    {
                        sanitizedTags=(from x in new XPQuery<UFUATag> (session, true).AsParallel ()
                        select x into y
                        where y.FolderPath==null && y.Name==lookupPath.Replace ('_', '\\')
                        select y).ToList ();
                        if (sanitizedTags.Count > 0)
                        {
                            tag=sanitizedTags [0];
                        }
                    }
                }
                if (tag != null)
                {
                    // The found tag is returned only if the relative path below it also resolves;
                    // a null from ResolveTagPath falls through to the failure recording.
                    tag=ResolveTagPath (tag, relativePath, instance, path, session, inExecution);
                    if (tag != null)
                    {
                        return tag;
                    }
                }
            }
            finally
            {
                // Disposes only a unit of work this call began, so activeUnitOfWork stays open.
                if (currentUnitOfWork != null && currentUnitOfWork != activeUnitOfWork)
                {
                    currentUnitOfWork.Dispose ();
                }
            }
            // Misses are recorded only during execution, so design-time lookups always query
            // again. The key is built from the current tagName and instance, which a prefix match
            // may have reassigned since the check at the top.
            if (inExecution)
            {
                lock (lockObject)
                {
                    string failedKey=string.Format ("{0}_{1}", instance ==null ?string.Empty : instance, tagName);
                    if (failedLookups==null)
                    {
                        failedLookups=new List<string> ();
                    }
                    if (!failedLookups.Contains (failedKey))
                    {
                        failedLookups.Add (failedKey);
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Builds both lookup dictionaries for one session by scanning every UFUATag it holds,
        /// skipping prototype members. A tag with a folder is keyed by folder path and name; when
        /// it has an original folder path, it is also keyed by original folder with its current
        /// name and with its original name. Each folder key gets an underscore twin, so
        /// "Plant\Line1\Temp" also appears as "Plant_Line1_Temp". When keys collide, the first tag
        /// enumerated keeps the entry.
        /// </summary>
        internal UnitOfWorkStore.UnitOfWorkState BuildTagIndex (UnitOfWork session=null)
        {
            UnitOfWorkStore.UnitOfWorkState state=new UnitOfWorkStore.UnitOfWorkState ();
            UnitOfWork source=((session!=null) ? session : unitOfWork);
            foreach(UFUATag tag in new XPQuery<UFUATag> (source, true))
            {
                if (tag.IsPrototypeMember)
                {
                    continue;
                }
                string key;
                if (!string.IsNullOrEmpty (tag.FolderPath))
                {
                    key=string.Format ("{0}\\{1}", tag.FolderPath, tag.Name);
                    if (!state.TagsByPath.ContainsKey (key))
                    {
                        state.TagsByPath.Add (key, tag);
                    }
                    key=key.Replace ('\\', '_');
                    if (!state.TagsByUnderscorePath.ContainsKey (key))
                    {
                        state.TagsByUnderscorePath.Add (key, tag);
                    }
                }
                else if (!state.TagsByPath.ContainsKey (tag.Name))
                {
                    // Root tags are keyed by bare name only and get no underscore entry.
                    state.TagsByPath.Add (tag.Name, tag);
                }
                // Tags without an original folder path add no further keys.
                if (string.IsNullOrEmpty (tag.OriginalFolderPath))
                {
                    continue;
                }
                string originalKey=string.Format ("{0}\\{1}", tag.OriginalFolderPath, tag.Name);
                if (!state.TagsByPath.ContainsKey (originalKey))
                {
                    state.TagsByPath.Add (originalKey, tag);
                }
                originalKey=originalKey.Replace ('\\', '_');
                if (!state.TagsByUnderscorePath.ContainsKey (originalKey))
                {
                    state.TagsByUnderscorePath.Add (originalKey, tag);
                }
                if (!string.IsNullOrEmpty (tag.OriginalName))
                {
                    originalKey=string.Format ("{0}\\{1}", tag.OriginalFolderPath, tag.OriginalName);
                    if (!state.TagsByPath.ContainsKey (originalKey))
                    {
                        state.TagsByPath.Add (originalKey, tag);
                    }
                    originalKey=originalKey.Replace ('\\', '_');
                    if (!state.TagsByUnderscorePath.ContainsKey (originalKey))
                    {
                        state.TagsByUnderscorePath.Add (originalKey, tag);
                    }
                }
            }
            return state;
        }
        /// <summary>
        /// Walks relativePath below tag one backslash segment at a time and returns the tag
        /// reached, or null. Without an instance the tag comes back unchanged, and with an empty
        /// relativePath it comes back without touching path. Instance tags descend through their
        /// prototype's members and folders, and folders descend through their tags and subfolders,
        /// all matched by OriginalName.
        /// </summary>
        internal UFUATag ResolveTagPath (UFUATag tag, string relativePath, string instance,
        List<UFUATag> path=null, UnitOfWork session=null, bool inExecution=true)
        {
            if (string.IsNullOrEmpty (instance))
            {
                return tag;
            }
            UnitOfWork source=((session!=null) ? session : unitOfWork);
            // When the caller passes no list, a local one is used, and the ancestors are then
            // discarded.
            if (path==null)
            {
                path=new List<UFUATag> ();
            }
            if (!string.IsNullOrEmpty (relativePath))
            {
                // path is kept nearest-first, because each tag reached is inserted at index 0.
                path.Insert (0, tag);
                string [] segments=relativePath.Split (new char [] {'\\'});
                UFUAFolder folder=null;
                string [] parts=segments;
                for (int index=0; index < parts.Length; index++)
                {
                    string segment=parts [index];
                    if (tag != null)
                    {
                        ModelType? modelType=tag.ModelType;
                        ModelType? instanceType=ModelType.Instance;
                        // Only a tag whose ModelType is Instance and that names a prototype can be
                        // descended into; any other tag with segments left falls through and ends
                        // the walk.
                        if (modelType.GetValueOrDefault () == instanceType.GetValueOrDefault () && modelType.HasValue && !string.IsNullOrEmpty (tag.PrototypeName))
                        {
                            // The prototype is looked up by name, and the first match is used.
                            List<UFUATagPrototype> prototypes=(from x in new XPQuery<UFUATagPrototype> (source, true).AsParallel ()
                            where x.Name==tag.PrototypeName
                            select x).ToList ();
                            if (prototypes.Count > 0)
                            {
                                UFUATagPrototype prototype=prototypes [0];
                                if (prototype != null)
                                {
                                    prototype.EnsureUniqueMembersOrderId ();
                                    // Members are matched on OriginalName and must sit at the
                                    // prototype's root, with no original folder path. A member
                                    // that is itself an instance can be descended into on the next
                                    // segment.
                                    List<UFUATag> members=(
                                    from x in prototype.Members
                                    where x.OriginalName==segment && x.OriginalFolderPath==null
                                    select x).ToList ();
                                    if (members.Count > 0)
                                    {
                                        tag=members [0];
                                        path.Insert (0, tag);
                                        continue;
                                    }
                                    List<UFUAFolder> folders=(
                                    from x in prototype.Folders
                                    where x.OriginalName==segment
                                    select x).ToList ();
                                    // Entering a prototype folder clears tag, so the next segment
                                    // is looked up in that folder rather than in a prototype.
                                    if (folders.Count > 0)
                                    {
                                        folder=folders [0];
                                        tag=null;
                                        continue;
                                    }
                                }
                            }
                        }
                    }
                    if (folder != null)
                    {
                        List<UFUATag> folderTags=(
                        from x in folder.UFUATags
                        where x.OriginalName==segment
                        select x).ToList ();
                        List<UFUAFolder> subFolders=(
                        from x in folder.UFUAFolders
                        where x.OriginalName==segment
                        select x).ToList ();
                        // Clearing folder here means a segment found in neither folder tags nor
                        // subfolders ends the walk with no tag.
                        folder=null;
                        // A tag takes precedence over a subfolder with the same name.
                        if (folderTags.Count > 0)
                        {
                            tag=folderTags [0];
                            path.Insert (0, tag);
                            continue;
                        }
                        else if (subFolders.Count > 0)
                        {
                            folder=subFolders [0];
                            continue;
                        }
                    }
                    // Reached when the segment matched nothing, so the walk ends with null, and
                    // entries already inserted into path stay there.
                    tag=null;
                    break;
                }
                // On success the leaf, which sits at index 0, is removed so that path holds only
                // its ancestors. For instance tag Pump1 whose prototype has folder Motor holding
                // tag Speed, and relativePath "Motor\Speed": Motor sets folder, Speed is found in
                // it, path becomes [Speed, Pump1] and then [Pump1].
                if (tag != null)
                {
                    path.Remove (tag);
                }
            }
            return tag;
        }
        /// <summary>
        /// Resolves a tag through FindTag and builds its OPC UA entity reference, or returns null.
        /// The ancestor list is passed on only when instance is non-empty after FindTag, which
        /// includes a prefix match that set instance even though the caller gave none. On a miss
        /// during execution, the key is recorded from the tagName and instance values that FindTag
        /// left behind.
        /// </summary>
        public OPCUAEntityReference GetTagOPCUAEntityReference (string tagName, string instance, bool inExecution)
        {
            List<UFUATag> path=new List<UFUATag> ();
            UFUATag tag=FindTag (ref tagName, ref instance, inExecution, path);
            if (tag != null)
            {
                if (!string.IsNullOrEmpty (instance))
                {
                    return BuildEntityReference (tag, path, inExecution);
                }
                return BuildEntityReference (tag, null, inExecution);
            }
            if (inExecution)
            {
                lock (lockObject)
                {
                    string failedKey=string.Format ("{0}_{1}", instance ==null ?string.Empty : instance, tagName);
                    if (failedLookups==null)
                    {
                        failedLookups=new List<string> ();
                    }
                    if (!failedLookups.Contains (failedKey))
                    {
                        failedLookups.Add (failedKey);
                    }
                }
            }
            return null;
        }
    }
}
