/*
 * Models entries read from a server's directory as small immutable objects that share one base
 * class. The base holds the ObjectId, home location and version, plus a display text that each
 * subclass builds in its constructor and that only ToString reads. Equals and GetHashCode both use
 * the two ids, and Equals also checks the runtime type, so copies of one entry read from two
 * servers can be matched in hash-based collections.
 */
using System;

namespace Calranex.UnityConnection.NetworkMigrationTool
{
    /// <summary>
    /// An entry of a server's directory. Two entries are the same entry when type, ObjectId and home LocationObjectId
    /// match; ObjectVersion is left out, as the version check compares it between the two copies.
    /// </summary>
    public abstract class DirectoryObject : IEquatable<DirectoryObject>
    {
        public string ObjectId { get; private set; }

        public string LocationObjectId { get; private set; }

        public int ObjectVersion { get; private set; }

        private readonly string _displayName;

        protected DirectoryObject(string pObjectId, string pDisplayName, string pLocationObjectId, int pObjectVersion)
        {
            ObjectId = pObjectId;
            _displayName = pDisplayName;
            LocationObjectId = pLocationObjectId;
            ObjectVersion = pObjectVersion;
        }

        public bool Equals(DirectoryObject other)
        {
            // GetType is compared exactly, so a Subscriber never equals a Contact or a subclass of
            // itself even when both ids match; string == also treats two null ids as equal.
            return other != null && other.GetType() == GetType() && other.ObjectId == ObjectId &&
                   other.LocationObjectId == LocationObjectId;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DirectoryObject);
        }

        public override int GetHashCode()
        {
            // The type is left out of the hash, so a Subscriber and a Contact with the same ids
            // share a hash and are told apart only by Equals; a null id hashes as the empty
            // string.
            return (ObjectId ?? "").GetHashCode() ^ (LocationObjectId ?? "").GetHashCode();
        }

        public override string ToString()
        {
            // For a list built with display name "Help Desk", access id "5000" and id x1 at
            // version 4 this gives "Help Desk (5000) [x1], version 4".
            return string.Format("{0} [{1}], version {2}", _displayName, ObjectId, ObjectVersion);
        }
    }

    public class Subscriber : DirectoryObject
    {
        public Subscriber(string pObjectId, string pDisplayName, string pDtmfAccessId, string pLocationObjectId, int pObjectVersion)
            : base(pObjectId, pDisplayName + " (" + pDtmfAccessId + ")", pLocationObjectId, pObjectVersion)
        {
        }
    }

    public class Contact : DirectoryObject
    {
        public Contact(string pObjectId, string pDisplayName, string pDtmfAccessId, string pLocationObjectId, int pObjectVersion)
            : base(pObjectId, pDisplayName + " (" + pDtmfAccessId + ")", pLocationObjectId, pObjectVersion)
        {
        }
    }

    public class PublicDistributionList : DirectoryObject
    {
        /// <summary>
        /// The location id comes before the DTMF access id here, the reverse of the Subscriber and
        /// Contact constructors, so callers have to pass them in this order.
        /// </summary>
        public PublicDistributionList(string pObjectId, string pDisplayName, string pLocationObjectId, string pDtmfAccessId, int pObjectVersion)
            : base(pObjectId, pDisplayName + " (" + pDtmfAccessId + ")", pLocationObjectId, pObjectVersion)
        {
        }
    }

    public class Partition : DirectoryObject
    {
        public Partition(string pObjectId, string pName, string pLocationObjectId, int pObjectVersion)
            : base(pObjectId, pName, pLocationObjectId, pObjectVersion)
        {
        }
    }

    public class SearchSpace : DirectoryObject
    {
        public SearchSpace(string pObjectId, string pName, string pLocationObjectId, int pObjectVersion)
            : base(pObjectId, pName, pLocationObjectId, pObjectVersion)
        {
        }
    }

    /// <summary>
    /// VPIM locations carry no version; theirs stays 0.
    /// </summary>
    public class VpimLocation : DirectoryObject
    {
        public VpimLocation(string pObjectId, string pDisplayName, string pLocationObjectId)
            : base(pObjectId, pDisplayName, pLocationObjectId, 0)
        {
        }
    }
}
