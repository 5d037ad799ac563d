/*
 * Defines the data objects that modules and workers pass in events and actions: entity selections,
 * move and associate requests, notes as list items, viewer progress, item updates and sync
 * records. NewNoteEventArgs is the central one, serving as a list row, as the payload of
 * NoteDragItem and as the item type of AssociateEventArgs. Most types set their values once in the
 * constructor and expose them read-only; NewNoteEventArgs keeps public setters and writes
 * CommentId through to its Note.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PELDEBEX.Client.Framework.Business;
using PELDEBEX.Client.Framework.DragDrop;
using PELDEBEX.Client.Framework.Note.Action.EventArgs;
using PELDEBEX.Client.Icon;
using PELDEBEX.Library.BaseTreeList;
using PELDEBEX.ServerCluster.Common;

namespace PELDEBEX.Client.Framework.Main.BusinessPanel.EventArgs
{
    /// <summary>
    /// Entities to show, with the parent they were reached through and the relation to it.
    /// </summary>
    public class MultiEntityArgs : System.EventArgs
    {
        public MultiEntityArgs(IEntityItem[] entities, IEntityItem parentEntity, EntityRelationType parentRelation)
        {
            Entities = entities;
            ParentEntity = parentEntity;
            ParentRelation = parentRelation;
        }

        public IEntityItem[] Entities { get; private set; }
        public IEntityItem ParentEntity { get; private set; }
        public EntityRelationType ParentRelation { get; private set; }

        /// <summary>
        /// Two args are equal when parent, relation and the entities, in the same order, are equal
        /// by their own Equals; null Entities on either side throws.
        /// </summary>
        public override bool Equals(object obj)
        {
            MultiEntityArgs other = obj as MultiEntityArgs;
            return other != null && Equals(ParentEntity, other.ParentEntity) && ParentRelation == other.ParentRelation
                && Entities.SequenceEqual(other.Entities);
        }

        public override int GetHashCode()
        {
            // Equal args always have entity arrays of the same length, so this stays consistent
            // with Equals, although unequal args of the same length share a hash.
            return Entities.Length;
        }
    }

    /// <summary>
    /// Args of a list's Move action: the drag item to move, the target entity and its parent.
    /// </summary>
    public class MoveEventArgs : System.EventArgs
    {
        public MoveEventArgs(object data, IEntityItem entity, IEntityItem parent)
        {
            Data = data;
            Entity = entity;
            Parent = parent;
        }

        public object Data { get; private set; }
        public IEntityItem Entity { get; private set; }
        public IEntityItem Parent { get; private set; }
    }

    /// <summary>
    /// What a move worker moves: the items of a drag item, to an entity under a parent.
    /// </summary>
    public class MoveEventArgs<TDrag, T> : System.EventArgs
    {
        public MoveEventArgs(string moduleKey, TDrag data, IList<T> items, IEntityItem moveToEntity, IEntityItem parent)
        {
            ModuleKey = moduleKey;
            Data = data;
            Items = items;
            MoveToEntity = moveToEntity;
            Parent = parent;
        }

        public string ModuleKey { get; private set; }
        public TDrag Data { get; private set; }
        public IList<T> Items { get; private set; }
        public IEntityItem MoveToEntity { get; private set; }
        public IEntityItem Parent { get; private set; }
    }
}

namespace PELDEBEX.Client.Framework.Note.Action.EventArgs
{
    /// <summary>
    /// A note as an item of the lists and of the note events.
    /// </summary>
    [Serializable]
    public class NewNoteEventArgs : BaseListArgs
    {
        /// <summary>
        /// Leaves Note null, so UID, ItemId, CommentId and Comment throw until Note is set.
        /// </summary>
        public NewNoteEventArgs()
        {
        }

        /// <summary>
        /// The direction is outgoing for a note the user owns.
        /// </summary>
        public NewNoteEventArgs(PELDEBEX.ServerCluster.Note.Note note, Guid userId, bool isKnown)
        {
            Note = note;
            IsKnown = isKnown;
            // Any owner other than userId gives Incoming.
            ItemDirection = note.OwnerId == userId ? ItemDirection.Outgoing : ItemDirection.Incoming;
        }

        public PELDEBEX.ServerCluster.Note.Note Note { get; set; }
        public ItemDirection ItemDirection { get; set; }
        public bool IsKnown { get; set; }
        public bool IsRead { get; set; }
        /// <summary>
        /// The note id as text, so two args for the same note share a UID and an ItemId.
        /// </summary>
        public override string UID { get { return Note.Id.ToString(); } }
        public override Guid ItemId { get { return Note.Id; } }
        /// <summary>
        /// Notes have no parent row, so this is always empty.
        /// </summary>
        public string ParentID { get { return string.Empty; } }
        public int ImageIndex { get { return ControlIconList.Note; } }
        /// <summary>
        /// The setter changes the wrapped Note itself, so every holder of that Note sees the new
        /// id.
        /// </summary>
        public Guid CommentId { get { return Note.CommentId; } set { Note.CommentId = value; } }
        public override string Comment { get { return Note.Comment; } }
    }

    /// <summary>
    /// Notes to relate to an entity.
    /// </summary>
    public class AssociateEventArgs : System.EventArgs
    {
        /// <summary>
        /// NoteAction.OnAssociate relates each item's note to EntityType and Entity.Id.
        /// </summary>
        public AssociateEventArgs(string moduleKey, NewNoteEventArgs[] items, EntityType entityType, IEntityItem entity,
            EntityType parentType, IEntityItem parent)
        {
            ModuleKey = moduleKey;
            Items = items;
            EntityType = entityType;
            Entity = entity;
            ParentType = parentType;
            Parent = parent;
        }

        public string ModuleKey { get; private set; }
        public NewNoteEventArgs[] Items { get; private set; }
        public EntityType EntityType { get; private set; }
        public IEntityItem Entity { get; private set; }
        public EntityType ParentType { get; private set; }
        public IEntityItem Parent { get; private set; }
    }
}

namespace PELDEBEX.Client.Framework.Note.Action.DragItems
{
    [Serializable]
    public class NoteDragItem : DragItem
    {
        public NoteDragItem(string moduleKey, NewNoteEventArgs[] notes, EntityBase fromEntity, CopyType copyType)
            : base(moduleKey, notes, fromEntity, copyType)
        {
        }

        /// <summary>
        /// The cast holds when Items is the NewNoteEventArgs array passed to the constructor; any
        /// other array type there throws.
        /// </summary>
        public NewNoteEventArgs[] Notes { get { return (NewNoteEventArgs[])Items; } }
    }
}

namespace PELDEBEX.Client.Framework.Note.Editor.EventArgs
{
    public class ViewNoteArgs : System.EventArgs
    {
        public ViewNoteArgs(Guid noteId, Guid commentId, string filePath, DateTime createdOn, string subject)
            : this(noteId, commentId, filePath, createdOn, false, subject)
        {
        }

        public ViewNoteArgs(Guid noteId, Guid commentId, string filePath, DateTime createdOn, bool readOnly, string subject)
        {
            NoteId = noteId;
            CommentId = commentId;
            FilePath = filePath;
            CreatedOn = createdOn;
            ReadOnly = readOnly;
            Subject = subject;
        }

        public Guid NoteId { get; private set; }
        public Guid CommentId { get; private set; }
        public string FilePath { get; private set; }
        public DateTime CreatedOn { get; private set; }
        public bool ReadOnly { get; private set; }
        public string Subject { get; private set; }
    }
}

namespace PELDEBEX.Client.Framework.Note.Viewer.EventArgs
{
    /// <summary>
    /// Progress of a note's download for the viewer.
    /// </summary>
    public class LoadingNoteEventArgs : System.EventArgs
    {
        public LoadingNoteEventArgs(string subject, DateTime createdOn, long total, long current)
        {
            Subject = subject;
            CreatedOn = createdOn;
            Total = total;
            // ctrlNoteViewer.OnLoading shows Current and Total as the first two values of its
            // localized loading text.
            Current = current;
        }

        public string Subject { get; private set; }
        public DateTime CreatedOn { get; private set; }
        public long Total { get; private set; }
        public long Current { get; private set; }
    }
}

namespace PELDEBEX.Client.Framework.Default.Types
{
    /// <summary>
    /// Tells listeners which part of an item changed; DownloadWorker raises FILE and CommentWorker
    /// raises COMMENT.
    /// </summary>
    public enum ItemUpdatedType { COMMENT, FILE, KNOWN, READ }
}

namespace PELDEBEX.Client.Framework.Default.EventArgs
{
    /// <summary>
    /// Args is a list so one event can carry several items; the workers' RaiseItemUpdated always
    /// sends a list of one.
    /// </summary>
    public class ItemUpdatedEventArgs<T> : System.EventArgs
    {
        public ItemUpdatedEventArgs(Default.Types.ItemUpdatedType type, IList<T> args)
        {
            Type = type;
            Args = args;
        }

        public Default.Types.ItemUpdatedType Type { get; private set; }
        public IList<T> Args { get; private set; }
    }
}

namespace PELDEBEX.Client.Framework.Synchronization.EventArgs
{
    /// <summary>
    /// An item changed on the server, with its relations.
    /// </summary>
    public class ItemSyncRecord
    {
        public ItemSyncRecord(ItemType itemType, ItemRelation[] itemRelations)
        {
            ItemType = itemType;
            ItemRelations = itemRelations;
        }

        public ItemType ItemType { get; private set; }
        public ItemRelation[] ItemRelations { get; private set; }
    }

    public class SyncEventArgs : System.EventArgs
    {
        public SyncEventArgs(ItemSyncRecord itemSyncRecord)
        {
            ItemSyncRecord = itemSyncRecord;
        }

        public ItemSyncRecord ItemSyncRecord { get; private set; }
    }
}
