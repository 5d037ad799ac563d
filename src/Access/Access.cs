/*
 * Holds the one server connection the client uses, in ServerProvider.Server, and static lookups
 * that read users, entities and relation ids through it and wrap the results in client item types.
 * ServerProvider.Server must be set, for example to a ClientImpl built from a data file, before
 * any lookup runs, because each one reads it without a check. UserDB and CommonDB return null for
 * a record the server does not return, and ProjectDB builds on CommonDB. ClientEvent keeps a
 * single shared connection status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.Framework.Business;
using PELDEBEX.ServerCluster;
using PELDEBEX.ServerCluster.Access;
using PELDEBEX.ServerCluster.Common;
using PELDEBEX.ServerCluster.License;
using PELDEBEX.ServerCluster.Note;

namespace PELDEBEX.Client.Access.Proxy
{
    /// <summary>
    /// The client's connection to the server.
    /// </summary>
    public interface IClientImpl
    {
        INoteDB NoteDB { get; }
        ItemRelationDB ItemRelationDB { get; }
        LicenseService License { get; }
        User ReadUser(Guid userId);
        EntityInfo ReadEntity(EntityBase entity);
        IList<EntityInfo> ListEntities();
        Guid[] ListEntityIds(EntityType leftType, Guid leftId, EntityType rightType, EntityRelationType relation);
        void DeleteItem(ItemType itemType, Guid itemId);
    }

    /// <summary>
    /// A connection to the in-process server stand-in loaded from a data file.
    /// </summary>
    public class ClientImpl : MemoryServer, IClientImpl
    {
        /// <summary>
        /// The data file path goes unchanged to MemoryServer's constructor; ClientImpl has no
        /// bodies of its own, so every IClientImpl member comes from that base class.
        /// </summary>
        public ClientImpl(string dataFile) : base(dataFile)
        {
        }
    }

    public static class ServerProvider
    {
        /// <summary>
        /// Global and writable; every static DB helper below reads it at call time, so replacing it
        /// redirects all later lookups.
        /// </summary>
        public static IClientImpl Server { get; set; }
    }
}

namespace PELDEBEX.Client.Access.Event
{
    public enum ConnectionStatus { DISCONNECTED, READY }

    public class ClientEvent
    {
        /// <summary>
        /// Created once, when the class is first used, so InstanceOf always returns the same object
        /// and IfConnected is shared by all callers.
        /// </summary>
        private static readonly ClientEvent s_instance = new ClientEvent();

        public static ClientEvent InstanceOf()
        {
            return s_instance;
        }

        public ConnectionStatus IfConnected { get; set; }
    }
}

namespace PELDEBEX.Client.Access.Cache.Shared
{
    public class UserItem
    {
        private readonly User m_user;

        public UserItem(User user)
        {
            m_user = user;
        }

        public string[] Permissions { get { return m_user.Permissions; } }

        public override string ToString()
        {
            return m_user.Name;
        }
    }

    public static class UserDB
    {
        public static UserItem UserFromUserId(Guid userId)
        {
            User user = ServerProvider.Server.ReadUser(userId);
            // A user the server does not return gives null here, which Administration.IsAllowed
            // treats as having no permissions.
            return user == null ? null : new UserItem(user);
        }
    }

    public static class CommonDB
    {
        /// <summary>
        /// The entity as the client shows it, or null when the server does not know it.
        /// </summary>
        public static IEntityItem GetEntityItem(EntityBase entity)
        {
            EntityInfo info = ServerProvider.Server.ReadEntity(entity);
            if (info == null) return null;
            // Contacts and projects get their own item classes; any other entity type becomes a
            // plain EntityItem.
            if (info.EntityType == EntityType.Contact) return new ContactItem(info);
            if (info.EntityType == EntityType.PROJECT) return new ProjectItem(info);
            return new EntityItem(info);
        }
    }

    public static class ProjectDB
    {
        public static ProjectItem ProjectFromProjectId(Guid projectId)
        {
            // An id the server does not know gives null, since GetEntityItem returns null and the
            // cast passes null through.
            return (ProjectItem)CommonDB.GetEntityItem(new EntityBase(EntityType.PROJECT, projectId));
        }
    }

    public static class EntityRelationDB
    {
        public static Guid[] ListAllIds(EntityType leftType, Guid leftId, EntityType rightType, EntityRelationType relation)
        {
            return ServerProvider.Server.ListEntityIds(leftType, leftId, rightType, relation);
        }
    }
}
