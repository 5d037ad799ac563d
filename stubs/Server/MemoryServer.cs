// Stand-in for the PELDEBEX.ServerCluster server (not part of this module): an in-process server
// whose store is loaded from an XML data file (data.xml) and kept in memory. Its sign-in is a
// stand-in too: it takes a user name and no password.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using PELDEBEX.ServerCluster.Access;
using PELDEBEX.ServerCluster.Common;
using PELDEBEX.ServerCluster.License;
using PELDEBEX.ServerCluster.Note;

namespace PELDEBEX.ServerCluster
{
    public class MemoryServer
    {
        internal readonly object Lock = new object();
        internal readonly List<User> Users = new List<User>();
        internal readonly List<EntityInfo> Entities = new List<EntityInfo>();
        internal readonly List<Note.Note> Notes = new List<Note.Note>();
        internal readonly List<ItemRelation> Relations = new List<ItemRelation>();
        internal Guid UserId;

        public MemoryServer(string dataFile)
        {
            XElement root = XDocument.Load(dataFile).Root;
            foreach (XElement e in root.Elements("user"))
            {
                Users.Add(new User
                {
                    Id = (Guid)e.Attribute("id"),
                    Name = (string)e.Attribute("name"),
                    Permissions = ((string)e.Attribute("permissions") ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                });
            }
            foreach (XElement e in root.Elements("entity"))
            {
                Entities.Add(new EntityInfo
                {
                    EntityType = (EntityType)Enum.Parse(typeof(EntityType), (string)e.Attribute("type")),
                    Id = (Guid)e.Attribute("id"),
                    Name = (string)e.Attribute("name"),
                    Relation = (EntityRelationType)Enum.Parse(typeof(EntityRelationType), (string)e.Attribute("relation") ?? "None"),
                    SystemId = (Guid?)e.Attribute("systemId") ?? Guid.Empty,
                    ShareItems = (bool?)e.Attribute("shareItems") ?? false
                });
            }
            foreach (XElement e in root.Elements("entity").Where(x => x.Attribute("parent") != null))
            {
                EntityInfo parent = FindEntity((Guid)e.Attribute("parent"));
                FindEntity((Guid)e.Attribute("id")).Parent = new EntityBase(parent.EntityType, parent.Id);
            }
            foreach (XElement e in root.Elements("note"))
            {
                string comment = (string)e.Attribute("comment");
                Notes.Add(new Note.Note
                {
                    Id = (Guid)e.Attribute("id"),
                    Subject = (string)e.Attribute("subject"),
                    OwnerId = (Guid)e.Attribute("owner"),
                    CreatedOn = ((DateTime)e.Attribute("created")).ToUniversalTime(),
                    ModifiedOn = ((DateTime)e.Attribute("modified")).ToUniversalTime(),
                    CheckoutUserId = (Guid?)e.Attribute("checkout") ?? Guid.Empty,
                    Comment = comment,
                    CommentId = comment == null ? Guid.Empty : Guid.NewGuid(),
                    Text = e.Value.Trim()
                });
            }
            foreach (XElement e in root.Elements("relation"))
            {
                EntityInfo entity = FindEntity((Guid)e.Attribute("entity"));
                Relations.Add(new ItemRelation(entity.EntityType, entity.Id, ItemType.Note, (Guid)e.Attribute("note"), ItemDirection.Incoming));
            }
            NoteDB = new NoteDB(this);
            ItemRelationDB = new ItemRelationDB(this);
            License = new LicenseService();
        }

        public INoteDB NoteDB { get; private set; }
        public ItemRelationDB ItemRelationDB { get; private set; }
        public LicenseService License { get; private set; }

        /// <summary>
        /// Signs in as the named user, or the first user when no name is given; returns the user's id.
        /// </summary>
        public Guid Login(string userName)
        {
            User user = userName == null ? Users.FirstOrDefault()
                : Users.Find(u => string.Equals(u.Name, userName, StringComparison.OrdinalIgnoreCase));
            if (user == null) throw new ArgumentException("Unknown user: " + userName);
            UserId = user.Id;
            return UserId;
        }

        public User ReadUser(Guid userId)
        {
            lock (Lock)
                return Users.Find(u => u.Id == userId);
        }

        public EntityInfo ReadEntity(EntityBase entity)
        {
            lock (Lock)
                return Entities.Find(e => e.EntityType == entity.EntityType && e.Id == entity.Id);
        }

        public IList<EntityInfo> ListEntities()
        {
            lock (Lock)
                return Entities.ToList();
        }

        /// <summary>
        /// The ids of the entities of the right type that stand under the left entity in the given
        /// relation.
        /// </summary>
        public Guid[] ListEntityIds(EntityType leftType, Guid leftId, EntityType rightType, EntityRelationType relation)
        {
            lock (Lock)
            {
                return Entities.Where(e => e.Parent != null && e.Parent.EntityType == leftType && e.Parent.Id == leftId
                    && e.EntityType == rightType && e.Relation == relation).Select(e => e.Id).ToArray();
            }
        }

        /// <summary>
        /// Deletes the item and all its relations.
        /// </summary>
        public void DeleteItem(ItemType itemType, Guid itemId)
        {
            lock (Lock)
            {
                if (Notes.RemoveAll(n => n.Id == itemId) == 0)
                    throw new InvalidOperationException("The note does not exist: " + itemId);
                Relations.RemoveAll(r => r.ItemType == itemType && r.ItemId == itemId);
            }
        }

        private EntityInfo FindEntity(Guid id)
        {
            return Entities.Single(e => e.Id == id);
        }
    }
}
