using System;
using System.Collections.Generic;
using System.Linq;
using UFUAModel;
using ViewModelLib;

namespace LanroTix.Document
{
    public partial class UFUAServerDocument : ViewModelBase, DocumentManager.ComponentService.IDocument
    {
        /// <summary>The members of a prototype listed with it when they hold a value.</summary>
        private static readonly string[] PROTYPE_BASIC_MEMBERS = { "Name", "Description", "NodeId" };

        /// <summary>A tag as the tag dialogs show it: its path from the root and its name.</summary>
        internal struct DialogTag
        {
            public string FullTagPath;
            public string DisplayName;
        }

        internal DialogTag? ToDialogTag(UFUATag tag, bool useOriginalName, bool backslashSeparated)
        {
            if (tag == null)
                return null;
            string name = useOriginalName && !string.IsNullOrEmpty(tag.OriginalName) ? tag.OriginalName : tag.Name;
            string folders = tag.GetFullName();
            folders = folders.Substring(0, folders.Length - tag.Name.Length);
            string path = folders + name;
            return new DialogTag { FullTagPath = backslashSeparated ? path : path.Replace('\\', '/'), DisplayName = name };
        }

        /// <summary>
        /// The device a tag is read from and its address there: its first driver setting, when that
        /// starts with the device's Guid ("&lt;device&gt;;&lt;address&gt;"); Guid.Empty for a tag with none.
        /// </summary>
        internal (Guid DeviceName, string Value) GetDeviceName_Address(UFUATag tag)
        {
            string setting = tag.GetDynamicSettings().FirstOrDefault() ?? string.Empty;
            string[] parts = setting.Split(new[] { ';' }, 2);
            return Guid.TryParse(parts[0], out Guid device) ? (device, parts.Length > 1 ? parts[1] : string.Empty) : (Guid.Empty, setting);
        }

        /// <summary>
        /// The names of a prototype's member tags, ';'-joined: with getSubMembers those in its folders
        /// too, with getDeclarationPath each under the prototype's name.
        /// </summary>
        internal string NameOfProperties(UFUATagPrototype prototype, bool getDeclarationPath, bool getSubMembers)
        {
            if (prototype == null)
                return string.Empty;
            return string.Join(";", prototype.GetTagMembers(getSubMembers).Select(member => getDeclarationPath ? prototype.Name + "\\" + member.GetRelativeName(false) : member.GetRelativeName(false)));
        }

        private sealed class CachedDelegates
        {
            public static readonly CachedDelegates Instance = new CachedDelegates();

            public string GetTagName(UFUATag tag)
            {
                return tag.Name;
            }
        }

        private sealed class PrototypeContext
        {
            public UFUAServerDocument owningDocument;
            public string expectedName;
            public bool isPrototypeTag;
            public bool isSubPrototypeTag;
        }

        private sealed partial class PrototypeCache
        {
            public PrototypeContext documentContext;
            public List<string> cachedNames = new List<string>();
        }
    }
}
