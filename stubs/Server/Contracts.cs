// Stand-in for the PELDEBEX.ServerCluster server (not part of this module): the contract types the
// client exchanges with it, the licence service, which always refuses, and the signed-in user.
using System;
using System.Collections.Generic;
using System.Linq;

namespace PELDEBEX.ServerCluster.Common
{
    public enum ItemType { Note, GeneralNote = Note, NOTE = Note }
    public enum EntityType { Business, Folder, Company, Contact, PROJECT }
    public enum EntityRelationType { None, Client, SHARING }
    public enum ItemDirection { Incoming, Outgoing }

    public delegate void ProgressEventDlg(object sender, FileTransferEventArgs args);

    [Serializable]
    public class EntityBase
    {
        public EntityBase(EntityType entityType, Guid id)
        {
            EntityType = entityType;
            Id = id;
        }

        public EntityType EntityType { get; private set; }
        public Guid Id { get; private set; }
    }

    /// <summary>
    /// An entity of the store: its place under its parent, and for a copy shared into a project the
    /// id of the entity it stands for.
    /// </summary>
    public class EntityInfo
    {
        public EntityType EntityType { get; internal set; }
        public Guid Id { get; internal set; }
        public string Name { get; internal set; }
        public EntityBase Parent { get; internal set; }
        public EntityRelationType Relation { get; internal set; }
        public Guid SystemId { get; internal set; }
        public bool ShareItems { get; internal set; }
    }

    /// <summary>
    /// Relates an item (the right side) to an entity (the left side).
    /// </summary>
    [Serializable]
    public class ItemRelation
    {
        public ItemRelation(EntityType leftType, Guid leftId, ItemType itemType, Guid itemId, ItemDirection direction)
        {
            LeftType = leftType;
            LeftId = leftId;
            ItemType = itemType;
            ItemId = itemId;
            Direction = direction;
        }

        public EntityType LeftType { get; private set; }
        public Guid LeftId { get; private set; }
        public ItemType ItemType { get; private set; }
        public Guid ItemId { get; private set; }
        public ItemDirection Direction { get; private set; }

        internal bool Matches(EntityType leftType, Guid leftId, ItemType itemType, Guid itemId)
        {
            return LeftType == leftType && LeftId == leftId && ItemType == itemType && ItemId == itemId;
        }
    }

    /// <summary>
    /// The new values of an item's editable fields.
    /// </summary>
    public class ItemNew
    {
        public string Comment { get; set; }
    }

    public class FileTransferEventArgs : EventArgs
    {
        public FileTransferEventArgs(long bytesTransferred, long bytesTotal, string message)
        {
            BytesTransferred = bytesTransferred;
            BytesTotal = bytesTotal;
            Message = message;
        }

        public long BytesTransferred { get; private set; }
        public long BytesTotal { get; private set; }
        public string Message { get; private set; }
    }

    /// <summary>
    /// The item relations of the store.
    /// </summary>
    public class ItemRelationDB
    {
        private readonly MemoryServer m_server;

        internal ItemRelationDB(MemoryServer server)
        {
            m_server = server;
        }

        public List<ItemRelation> ListAll(ItemType itemType, Guid itemId)
        {
            lock (m_server.Lock)
                return m_server.Relations.Where(r => r.ItemType == itemType && r.ItemId == itemId).ToList();
        }

        /// <summary>
        /// Adds the relation unless the item is already related to that entity.
        /// </summary>
        public void Add(ItemRelation relation)
        {
            lock (m_server.Lock)
            {
                if (!m_server.Relations.Any(r => r.Matches(relation.LeftType, relation.LeftId, relation.ItemType, relation.ItemId)))
                    m_server.Relations.Add(relation);
            }
        }

        public void Remove(EntityBase left, ItemType itemType, Guid itemId)
        {
            lock (m_server.Lock)
                m_server.Relations.RemoveAll(r => r.Matches(left.EntityType, left.Id, itemType, itemId));
        }

        /// <summary>
        /// Removes every relation but the last and adds the last.
        /// </summary>
        public void Move(ItemRelation[] relations)
        {
            lock (m_server.Lock)
            {
                for (int i = 0; i < relations.Length - 1; i++)
                    Remove(new EntityBase(relations[i].LeftType, relations[i].LeftId), relations[i].ItemType, relations[i].ItemId);
                Add(relations[relations.Length - 1]);
            }
        }
    }
}

namespace PELDEBEX.ServerCluster.Access
{
    public class User
    {
        public Guid Id { get; internal set; }
        public string Name { get; internal set; }
        public string[] Permissions { get; internal set; }
    }
}

namespace PELDEBEX.ServerCluster.License
{
    public enum ClientFeatureType { COMMENT }

    /// <summary>
    /// Stand-in for the licence server: no feature is licensed, ever.
    /// </summary>
    public class LicenseService
    {
        public bool IsLicensed(ClientFeatureType feature)
        {
            return false;
        }
    }
}
