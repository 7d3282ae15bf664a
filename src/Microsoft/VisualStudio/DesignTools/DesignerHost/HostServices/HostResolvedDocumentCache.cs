/*
 * A thread-safe dictionary that maps resolve requests to ResolveProjectItemResult values. Keys
 * combine project GUID, owner document id, address and resource info, and the address is compared
 * without regard to case. Clear empties the map and raises Version, so holders of an older version
 * number can tell that cached results are gone.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using Microsoft.VisualStudio.DesignTools.DesignerContract;
using Microsoft.VisualStudio.DesignTools.Utility;

namespace Microsoft.VisualStudio.DesignTools.DesignerHost.HostServices
{
    internal class HostResolvedDocumentCache : ConcurrentDictionary<HostResolvedDocumentCache.Key, ResolveProjectItemResult>
    {
        /// <summary>
        /// Starts at 1 and only rises, once per Clear through this type.
        /// </summary>
        private int version = 1;

        public int Version
        {
            get { return version; }
        }

        private static readonly ModernResourceInfo NullModernResourceInfo = new ModernResourceInfo(0, string.Empty);

        /// <summary>
        /// Hides rather than overrides the base Clear, so the version rises only when the call is
        /// made through this type.
        /// </summary>
        public void Clear()
        {
            base.Clear();
            // The increment is atomic, so concurrent clears each count once. It happens after the
            // entries are removed.
            Interlocked.Increment(ref version);
        }

        [DebuggerDisplay("{Uri,nq}, owner={OwnerDocumentId}, proj={ProjectGuid}")]
        public class Key : IEquatable<Key>
        {
            private int hash;

            public Key(Guid projectGuid, uint ownerDocumentId, Uri uri, ModernResourceInfo modernResourceInfo)
            {
                ProjectGuid = projectGuid;
                OwnerDocumentId = ownerDocumentId;
                // A null address is stored as an empty string, so comparing and hashing never meet
                // null.
                Uri = uri?.ToString() ?? string.Empty;
                ModernResourceInfo = modernResourceInfo ?? NullModernResourceInfo;
                // The hash is computed once, since every part is immutable. The address is
                // upper-cased first, so "a.xaml" and "A.XAML" hash alike, matching the
                // case-insensitive Equals.
                hash = ProjectGuid.GetHashCode() ^ OwnerDocumentId.GetHashCode() ^ Uri.ToUpperInvariant().GetHashCode() ^ ModernResourceInfo.GetHashCode();
            }

            public Guid ProjectGuid { get; }
            public uint OwnerDocumentId { get; }
            public string Uri { get; }
            public ModernResourceInfo ModernResourceInfo { get; }

            public override bool Equals(object obj)
            {
                return this.Equals(obj as Key);
            }

            public override int GetHashCode()
            {
                return hash;
            }

            public bool Equals(Key other)
            {
                // Keys match only when all four parts agree. The address is compared ordinally
                // ignoring case, and a null other never matches.
                return !(other == null || OwnerDocumentId != other.OwnerDocumentId || !ProjectGuid.Equals(other.ProjectGuid) || !string.Equals(Uri, other.Uri, StringComparison.OrdinalIgnoreCase) || !ModernResourceInfo.Equals(other.ModernResourceInfo));
            }
        }
    }
}
