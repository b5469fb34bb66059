/*
 * These nested helper classes each hold one value in a public field (a name, path, transport or
 * list of node ids) and expose an instance method that is used as a predicate or per-item action
 * over tags, prototypes, folders, addresses and logging settings. The field must be set before the
 * method runs, since every method reads it. PrototypeCache builds full tag names into a shared
 * list and recurses through the owning document for tags that carry a prototype model.
 * PrototypeMemberIndex and PrototypeNameLookup fill dictionaries and keep the first entry for a
 * duplicate key. The path and name matchers ignore case, while the prototype, transport and
 * settings filters use exact ordinal equality.
 */
namespace LanroTix.Document
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using ViewModelLib;
    using DocumentManager.ComponentService;
    using UFUAModel;
    using DataLoggerModel;

    public partial class UFUAServerDocument : ViewModelBase, IDocument
    {
        private sealed partial class PrototypeCache
        {
            /// <summary>
            /// Builds the path as "Folder\Name", or just Name when the folder is empty, then
            /// prefixes documentContext.expectedName with no separator added. For example, a prefix
            /// "Pump1\", folder "Motor" and name "Speed" give "Pump1\Motor\Speed".
            /// </summary>
            internal void CollectPrototypeTags(UFUATag ptag)
            {
                // Every exception is swallowed, including those from the recursive lookup, so a
                // failing tag contributes nothing further while names added before the failure
                // stay in cachedNames.
                try
                {
                    string tagPath = string.IsNullOrEmpty(ptag.FolderPath)
                        ? string.Format("{0}", ptag.Name)
                        : string.Format("{0}\\{1}", ptag.FolderPath, ptag.Name);

                    string fullName = string.Concat(documentContext.expectedName, tagPath);

                    // Outside a sub-prototype every tag is added, but inside one only tags with
                    // historian settings are.
                    if (!documentContext.isSubPrototypeTag || !string.IsNullOrEmpty(ptag.HistorianSettings))
                    {
                        cachedNames.Add(fullName);
                    }

                    // A tag built from a prototype model, other than an ISSConnector, has its
                    // nested names expanded by FindTagNamesMatching with this tag's full name as
                    // the new prefix, so nested members are named beneath their parent's path.
                    if (!string.IsNullOrEmpty(ptag.PrototypeModel) && ptag.ModelType != ModelType.ISSConnector)
                    {
                        cachedNames.AddRange(documentContext.owningDocument.FindTagNamesMatching(ptag.PrototypeModel, fullName, false, documentContext.isSubPrototypeTag));
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        private sealed class PrototypeMemberIndex
        {
            public Dictionary<string, IList<string>> membersByPrototype;

            internal void AddPrototypeMembers(UFUATagPrototype prototype)
            {
                // The member list is built even when the name is already indexed and the list is
                // then discarded.
                List<string> memberNames = prototype.Members.Select(CachedDelegates.Instance.GetTagName).ToList();
                // On a duplicate prototype name the first registered member list wins and later
                // ones are ignored instead of throwing.
                if (!membersByPrototype.ContainsKey(prototype.Name))
                {
                    membersByPrototype.Add(prototype.Name, memberNames);
                }
            }
        }

        private sealed class PrototypeNameLookup
        {
            public Dictionary<string, string> prototypeNameByPath;

            internal void RegisterPrototypeName(UFUATag tag)
            {
                // Prototype members and ISSConnector tags are never registered.
                if (tag.IsPrototypeMember)
                {
                    return;
                }

                if (tag.ModelType == ModelType.ISSConnector)
                {
                    return;
                }

                string tagPath = !string.IsNullOrEmpty(tag.FolderPath)
                    ? string.Format("{0}\\{1}", tag.FolderPath, tag.Name)
                    : string.Format("{0}", tag.Name);

                // The lookup and the add both run under a lock on the dictionary, so concurrent
                // callers cannot both add the same path, and the first PrototypeName recorded for
                // a path is kept.
                lock (prototypeNameByPath)
                {
                    if (!prototypeNameByPath.ContainsKey(tagPath))
                    {
                        prototypeNameByPath.Add(tagPath, tag.PrototypeName);
                    }
                }
            }
        }

        private sealed class PrefixFilter
        {
            public string transport;

            internal bool MatchesTransport(AddressBase ba)
            {
                // Exact, case-sensitive comparison of the transport string.
                return ba.Transport == transport;
            }
        }

        private sealed class PrototypeMatcher
        {
            public string prototypeName;

            internal bool MatchesPrototypeName(UFUATagPrototype prototype)
            {
                // Only top-level prototypes match, meaning those not owned by a tag, with an exact
                // case-sensitive name.
                return prototype.Name == prototypeName && prototype.UFUATagOwner == null;
            }
        }

        private sealed class OwnedPrototypeNameFilter
        {
            public string prototypeName;

            internal bool MatchesOwnedPrototype(UFUATagPrototype prototype)
            {
                return prototype.Name == prototypeName && prototype.UFUATagOwner == null;
            }
        }

        private sealed class ParentTypeContext
        {
            public string prototypeName;

            internal bool MatchesPrototypeOwner(UFUATagPrototype prototype)
            {
                return prototype.Name == prototypeName && prototype.UFUATagOwner == null;
            }
        }

        private sealed class TagPathMatcher
        {
            public string targetPath;

            internal bool MatchesFullPathNonPrototype(UFUATag tag)
            {
                // The folder is formatted in even when it is empty, giving "\Name", so a tag
                // without a folder only matches a target that starts with a backslash. Prototype
                // members never match.
                return string.Compare(string.Format("{0}\\{1}", tag.FolderPath, tag.Name), targetPath, true) == 0
                    && !tag.IsPrototypeMember;
            }

            internal bool MatchesOriginalPathNonPrototype(UFUATag tag)
            {
                // Matches if any pairing that involves an original folder or original name equals
                // the target, so a renamed or moved tag can still be found by its earlier path;
                // the pairing of the current folder with the current name is left to
                // MatchesFullPathNonPrototype.
                bool matches = string.Compare(string.Format("{0}\\{1}", tag.FolderPath, tag.OriginalName), targetPath, true) == 0
                    || string.Compare(string.Format("{0}\\{1}", tag.OriginalFolderPath, tag.Name), targetPath, true) == 0
                    || string.Compare(string.Format("{0}\\{1}", tag.OriginalFolderPath, tag.OriginalName), targetPath, true) == 0;
                return matches && !tag.IsPrototypeMember;
            }

            internal bool MatchesTagName(UFUATag tag)
            {
                // Compares only the bare name, ignoring the folder, and unlike the path matchers
                // it also accepts prototype members.
                return string.Compare(tag.Name, targetPath, true) == 0;
            }

            internal bool MatchesOriginalTagName(UFUATag tag)
            {
                return string.Compare(tag.OriginalName, targetPath, true) == 0;
            }

            internal bool MatchesSanitizedPath(UFUATag tag)
            {
                // Backslashes become underscores before comparing, so folder "Area\Line" and name
                // "Temp" give "Area_Line_Temp", compared to the target ignoring case.
                return string.Compare(string.Format("{0}\\{1}", tag.FolderPath, tag.Name).Replace('\\', '_'), targetPath, true) == 0
                    && !tag.IsPrototypeMember;
            }

            internal bool MatchesSanitizedOriginalPath(UFUATag tag)
            {
                // The same three original-path pairings as MatchesOriginalPathNonPrototype, each
                // flattened with underscores.
                bool matches = string.Compare(string.Format("{0}\\{1}", tag.FolderPath, tag.OriginalName).Replace('\\', '_'), targetPath, true) == 0
                    || string.Compare(string.Format("{0}\\{1}", tag.OriginalFolderPath, tag.Name).Replace('\\', '_'), targetPath, true) == 0
                    || string.Compare(string.Format("{0}\\{1}", tag.OriginalFolderPath, tag.OriginalName).Replace('\\', '_'), targetPath, true) == 0;
                return matches && !tag.IsPrototypeMember;
            }
        }

        private sealed class NameMatcher
        {
            public string targetName;

            /// <summary>
            /// Each NameMatcher method compares only the Name property with targetName, ignoring
            /// case.
            /// </summary>
            internal bool MatchesTagName(UFUATag tag)
            {
                return string.Compare(tag.Name, targetName, true) == 0;
            }

            internal bool MatchesFolderName(UFUAFolder folder)
            {
                return string.Compare(folder.Name, targetName, true) == 0;
            }

            internal bool MatchesTagMemberName(UFUATag member)
            {
                return string.Compare(member.Name, targetName, true) == 0;
            }

            internal bool MatchesFolderEntryName(UFUAFolder folder)
            {
                return string.Compare(folder.Name, targetName, true) == 0;
            }
        }

        private sealed class PrototypeNameFilter
        {
            public string prototypeName;

            internal bool MatchesNamedPrototypeOwner(UFUATagPrototype prototype)
            {
                return prototype.Name == prototypeName && prototype.UFUATagOwner == null;
            }
        }

        private sealed class OtherPrototypeFilter
        {
            public string prototypeName;

            internal bool MatchesOtherPrototype(UFUATag member)
            {
                // A member with no prototype name never counts as belonging to another prototype.
                if (string.IsNullOrEmpty(member.PrototypeName))
                {
                    return false;
                }

                // Any non-empty prototype name that differs from prototypeName matches, compared
                // case-sensitively.
                return member.PrototypeName != prototypeName;
            }
        }

        private sealed class HistorianSettingsFilter
        {
            public string settingsName;

            internal bool MatchesHistorianName(UFUAHistorianSettings tag)
            {
                // Exact, case-sensitive match on the settings name.
                return tag.Name == settingsName;
            }
        }

        private sealed class LoggerSettingsNameFilter
        {
            public string settingsName;

            internal bool MatchesLoggerSettingsName(DataLoggerSettings tag)
            {
                return tag.Name == settingsName;
            }
        }

        private sealed class LoggerNameFilter
        {
            public string settingsName;

            internal bool MatchesLoggerName(DataLoggerSettings tag)
            {
                return tag.Name == settingsName;
            }
        }

        private sealed class NodeIdFilter
        {
            public List<string> nodeIds;

            internal bool ContainsNodeId(UFUATag tag)
            {
                // The node id is turned into text and searched linearly in the list with exact
                // string equality.
                return nodeIds.Contains(tag.NodeId.ToString());
            }
        }
    }
}
