/*
 * Looks up alarm areas, alarm sources, tags and tag prototypes in the document's XPO data by
 * display name, path or OPC UA node id, and builds name lists and maps from them. The alarm
 * lookups and GetTagPrototypes/GetTags query the document's own unitOfWork. The other list and map
 * builders open a unit of work from cachedUnitOfWorks and dispose it when they return.
 * FindTagByNodeId and FindTagById query whatever Session the caller passes.
 * GetAlarmsSourceOPCUAEntityReference walks a separator-split path through nested areas down to a
 * source, and FindTagByNodeId turns a Guid-based node identifier back into a tag and, optionally,
 * a sub-prototype member.
 */
using DevExpress.Xpo;
using System;
using System.Collections.Generic;
using System.Linq;
using LanroTix.Helpers;
using UFUAModel;

namespace LanroTix.Document
{
    public partial class UFUAServerDocument : ViewModelLib.ViewModelBase, DocumentManager.ComponentService.IDocument
    {
        /// <summary>
        /// Matches DisplayName exactly and case-sensitively, and gives the first match or null when
        /// no source has that name.
        /// </summary>
        internal DorsaNexSource FindAlarmSourceByName( string sourceName )
        {
            return ( from src in new XPQuery<DorsaNexSource>( this.unitOfWork, true ).AsParallel( ).Select( src => src ) where src.DisplayName.Equals( sourceName ) select src ).Select( src => src ).FirstOrDefault( );
        }
        /// <summary>
        /// Same exact, case-sensitive match as FindAlarmSourceByName, over every area in the unit
        /// of work and not only the children of one area.
        /// </summary>
        internal UFUAArea FindAreaByName(string areaName)
        {
            return (from area in new XPQuery<UFUAArea>(this.unitOfWork, true).AsParallel().Select(area => area) where area.DisplayName.Equals(areaName) select area).Select(area => area).FirstOrDefault();
        }
        public DorsaNexSource GetAlarmSource( string name, UFUAArea parent )
        {
            // Only the direct DorsaNexSources of parent are searched. A null parent or no match
            // gives null, and with duplicate names the first in collection order wins.
            return parent is not null ? parent.DorsaNexSources.Where(item => item.DisplayName == name).ToList().Count > 0 ? parent.DorsaNexSources.Where(item => item.DisplayName == name).ToList()[0] : null : null;
        }
        public OPCUAViewModel.OPCUAEntityReference GetAlarmsSourceOPCUAEntityReference( string sourcePath )
        {
            Opc.Ua.NodeId nodeId = null;
            UFUAArea parentArea = null;
            System.Text.StringBuilder fullPath = new( );
            // The index is computed as the Count of a newly constructed NamespaceTable plus one,
            // and is used for every NodeId built here.
            ushort namespaceIndex = (ushort)( new Opc.Ua.NamespaceTable( ).Count + 2 - 1 );
            string[] areas = sourcePath.Split(new char[] { UFUAArea.AreaSeparator });
            int counter = 0;
            // Each segment is first tried as an area under the area matched by the previous
            // segment; the first segment passes a null owner.
            for ( ; counter < areas.Length; counter++ )
            {
                UFUAArea ownerArea = parentArea;
                parentArea = this.GetAlarmArea( areas[ counter ], ownerArea );
                if ( parentArea is not null )
                {
                    fullPath.AppendFormat( "/{0}", areas[ counter ], namespaceIndex );
                    continue;
                }
                // A segment that is not an area is tried as a source under the previous area, and
                // a match ends the walk. If neither matches, parentArea is now null, so the next
                // segment is looked up with a null owner.
                var sourceName = areas[ counter ];
                DorsaNexSource source = this.GetAlarmSource( sourceName, ownerArea );
                if (source is not null)
                {
                    nodeId = new Opc.Ua.NodeId(source.NodeId, namespaceIndex);
                    fullPath.AppendFormat( "/{0}", areas[ counter ], namespaceIndex );
                    break;
                }
            }
            // parentArea is reassigned on every pass, so it is non-null here only when the last
            // segment resolved to an area. The reference then points at that area instead of a
            // source.
            if ( nodeId == null && parentArea is not null )
            {
                nodeId = new Opc.Ua.NodeId( parentArea.NodeId, namespaceIndex );
            }
            // Null when the path named neither a source nor, in its last segment, an area.
            if ( nodeId == null )
            {
                return null;
            }
            string hierarchyPath = fullPath.ToString();
            // Traced example: for "Plant/Line1/Pump", where Plant and Line1 are areas and Pump a
            // source, fullPath is "/Plant/Line1/Pump". Because it already starts with '/',
            // identifier becomes "//Plant/Line1/Pump/" followed by the alarm root name.
            string identifier = $"/{hierarchyPath}/{UFUAServerInfo.UFUAServerInfo.GetAlarmRootName()}";
            var displayName = this.GetApplicationName( false );
            return new OPCUAViewModel.OPCUAEntityReference( null,
                                                            displayName,
                                                            this.ResolveDefaultPath( false ),
                                                            identifier,
                                                            nodeId,
                                                            $"{sourcePath}/{displayName}",
                                                            null,
                                                            identifier,
                                                            true );
        }
        internal IList<UFUATagPrototype> GetTagPrototypes()
        {
            // Only objects flagged IsProtorype are returned, sorted by DisplayName.
            return (from tag in new XPQuery<UFUATagPrototype>(this.unitOfWork, true).AsParallel()
                    where tag.IsProtorype
                    orderby tag.DisplayName
                    select tag).ToList();
        }
        internal IList<UFUATag> GetTags()
        {
            // Keeps instance tags, those with a PrototypeReference, and drops tags that are
            // themselves sub-prototype members.
            return ( from tag in new XPQuery<UFUATag>( this.unitOfWork, true ).AsParallel( ).OrderBy( tag => tag.Id ).AsParallel( )
                     where tag.PrototypeReference is not null &&
                           !tag.IsSubPrototypeMember
                     select tag ).ToList();
        }
        internal IList<string> GetTagNames()
        {
            using ( var unitOfWork = this.cachedUnitOfWorks.BeginUnitOfWork() )
            {
                // The inner query is materialised first, keeping tags with a prototype reference
                // and a positive Id. The outer query orders those by Id and projects DisplayName,
                // so duplicate names are kept.
                return ( from tag in ( from tag in new XPQuery<UFUATag>( unitOfWork.UnitOfWork, true ).AsParallel( ).Where( tag => tag.PrototypeReference is not null ).AsParallel( )
                                       where tag.Id > 0
                                       select tag ).ToList().AsParallel( )
                         orderby tag.Id
                         select tag.DisplayName).ToList();
            }
        }
        /// <summary>
        /// Accepts two identifier forms: a plain Guid, or "&lt;tag Guid&gt;?&lt;...&gt;/&lt;member
        /// Guid&gt;". The tag is the return value, and member is set through the out parameter. Any
        /// unparseable identifier returns null with member left null.
        /// </summary>
        public UFUATag FindTagByNodeId( Opc.Ua.NodeId nodeId, Session session, out UFUATag member )
        {
            UFUATag tag = null;
            member = null;
            var nameChain = nodeId.Identifier.ToString();
            if ( nameChain.Contains( '?' ) )
            {
                // Only the parts before and after the first '?' are used, and from the second part
                // only the segment after its last '/' is parsed as the member Guid.
                var chains = nameChain.ToString().Split(new char[] { '?' });
                if ( chains.Count() < 2 )
                {
                    return tag;
                }
                if ( !Guid.TryParse( chains[ 0 ], out var oid ) )
                {
                    return tag;
                }
                if ( !Guid.TryParse( chains[ 1 ].Split( new char[] { '/' } ).LastOrDefault( ), out var memberOid ) )
                {
                    return tag;
                }
                tag = (from item in new XPQuery<UFUATag>(session, true).AsParallel() where item.Oid == oid select item).FirstOrDefault();
                if ( tag is null )
                {
                    return tag;
                }
                if ( tag.SubPrototypeMembers is not null && tag.SubPrototypeMembers.Count > 0 )
                {
                    // Candidates share the member Guid as SubPrototypeMembersId. Each candidate's
                    // owner chain is climbed through PrototypeReference.UFUATagOwner past nested
                    // members, and the candidate whose top-level owner is this tag is chosen.
                    var members = (from item in new XPQuery<UFUATag>(session, true).AsParallel().Where(item => item.SubPrototypeMembersId == memberOid).AsParallel()
                                   where item.IsSubPrototypeMember
                                   select item).ToList();
                    foreach ( var item in members )
                    {
                        var owner = item.PrototypeReference.UFUATagOwner;
                        while ( owner.IsSubPrototypeMember )
                        {
                            owner = owner.PrototypeReference.UFUATagOwner;
                        }
                        if ( owner == tag )
                        {
                            member = item;
                            break;
                        }
                    }
                }
                // Fallback when no candidate belongs to the tag, or the tag has no sub-prototype
                // members: the first member with that Guid is taken, so it may belong to a
                // different tag.
                if ( member is null )
                {
                    member = (from item in new XPQuery<UFUATag>(session, true).AsParallel().Where(item => item.SubPrototypeMembersId == memberOid).AsParallel()
                              where item.IsSubPrototypeMember
                              select item).FirstOrDefault();
                }
                return tag;
            }
            if ( !Guid.TryParse( nameChain, out var id ) )
            {
                return tag;
            }
            // A plain Guid is tried as a tag Oid first. If no tag has it, the Guid is tried as a
            // sub-prototype member id, giving a null tag with member possibly set.
            tag = this.FindTagById( id, session );
            if ( tag is not null )
            {
                return tag;
            }
            member = (from item in new XPQuery<UFUATag>(session, true).AsParallel().Where(item => item.SubPrototypeMembersId == id).AsParallel()
                      where item.IsSubPrototypeMember
                      select item).FirstOrDefault();
            return tag;
        }
       
        /// <summary>
        /// Returns the first tag whose Oid equals tagOid, or null.
        /// </summary>
        private UFUATag FindTagById(Guid tagOid, Session session, UFUATagPrototype parentPrototype = null)
            => (from tag in new XPQuery<UFUATag>(session, true).AsParallel() where tag.Oid == tagOid select tag).FirstOrDefault();
        internal IList<string> FindTagNamesMatching(string declarationName, string declarationParent, bool getDeclarationPath = false, bool getSubMembers = false)
        {
            using ( var unitOfWork = this.cachedUnitOfWorks.BeginUnitOfWork() )
            {
                // Both the tag name and its declaration parent's name match ignoring case, and
                // only tags with a prototype reference and a positive Id are considered.
                var tags = ( from tag in new XPQuery<UFUATag>( unitOfWork.UnitOfWork, true ).AsParallel( ).OrderBy( tag => tag.Id ).AsParallel( )
                             where tag.PrototypeReference is not null &&
                                   tag.Id > 0 &&
                                   tag.DisplayName.Equals( declarationName, System.StringComparison.OrdinalIgnoreCase ) && tag.DeclarationParent.DisplayName.Equals( declarationParent, System.StringComparison.OrdinalIgnoreCase )
                             select tag ).ToList();
                var nameOfProperties = new List<string>( );
                // One NameOfProperties string is produced per matching tag, in the order of the
                // list, so several tags can yield repeated entries.
                tags.ForEach( tag => nameOfProperties.Add( this.NameOfProperties( tag.PrototypeReference, getDeclarationPath, getSubMembers ) ) );
                return nameOfProperties;
            }
        }
        internal IDictionary<string, IList<string>> GetPrototypeTagNames()
        {
            using ( var unitOfWork = this.cachedUnitOfWorks.BeginUnitOfWork() )
            {
                var container = new Dictionary<string, IList<string>>( )
                {

                };
                ( from tag in new XPQuery<UFUATagPrototype>( unitOfWork.UnitOfWork, true ).AsParallel( )
                  where tag.IsProtorype == true &&
                        tag.Id > 0
                  orderby tag.Id
                  select tag ).ToList().ForEach( prototype =>
                   {
                       // A basic member counts as set when its value on the prototype is non-null,
                       // not empty or whitespace, and not equal to the string form of new Guid().
                       var properties = ( from member in PROTYPE_BASIC_MEMBERS
                                          where prototype.GetMemberValue( member ) is not null
                                          where !string.IsNullOrEmpty( prototype.GetMemberValue( member ).ToString() )
                                          where !prototype.GetMemberValue( member ).ToString().Equals( new System.Guid().ToString( ) )
                                          where !string.IsNullOrWhiteSpace( prototype.GetMemberValue( member ).ToString() )
                                          select member ).ToArray();
                       // Prototypes sharing a DisplayName overwrite each other, so the entry ends
                       // up with the member list of the last one in the list.
                       if ( container.ContainsKey( prototype.DisplayName ) )
                       {
                           container[ prototype.DisplayName ] = new List<string>( properties );
                       }
                       else
                       {
                           container.Add( prototype.DisplayName, new List<string>( properties ) );
                       }
                   } );
                return container;
            }
        }
        internal IDictionary<string, string> GetTagPathMap()
        {
            using ( var unitOfWork = this.cachedUnitOfWorks.BeginUnitOfWork() )
            {
                var tags = ( from tag in new XPQuery<UFUATag>( unitOfWork.UnitOfWork, true ).AsParallel( ) select tag ).ToList();
                var result = new Dictionary<string, string>()
                {

                };
                // Tags are processed one at a time on this thread; writes to result still go
                // through the lock below.
                tags.ForEach( tag =>
                  {
                      // Tags whose device name equals Guid.Empty get no entry in the map.
                      var (DeviceName, Value) = this.GetDeviceName_Address( tag );
                      if ( DeviceName.Equals( System.Guid.Empty ) )
                      {
                          return;
                      }
                      var hmiName = tag.HMITagName( null );
                      var dialog = this.ToDialogTag( tag, false, false );

                      var fullTagPath = dialog.Value.FullTagPath.ToString( );
                      // The tag's own name is cut from the end of its full path and trailing
                      // slashes are trimmed. For example "Plant/Line1/Temp" with name "Temp" gives
                      // "Plant/Line1", and the stored value becomes "Plant/Line1/" plus the device
                      // name. If the path does not end with the name, the whole path is kept.
                      var areaPath = ( fullTagPath.EndsWith( dialog.Value.DisplayName, System.StringComparison.Ordinal ) ? fullTagPath.Substring( 0, fullTagPath.Length - dialog.Value.DisplayName.Length ) : fullTagPath ).TrimEnd( '/' ); ;

                      lock ( result )
                      {
                          // When two tags share an HMI name, the later tag in list order keeps
                          // the entry.
                          if ( result.ContainsKey( hmiName ) )
                          {
                              result[ hmiName ] = $"{areaPath}/{DeviceName}";
                          }
                          else
                          {
                              result.Add( hmiName, $"{areaPath}/{DeviceName}" );
                          }
                      }
                  } );
                // The map is keyed by HMI name and holds one area-path-plus-device string per key.
                return result;
            }
        }
    }
}
