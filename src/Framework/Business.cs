using System;
using PELDEBEX.Client.Framework.Business;
using PELDEBEX.Client.Language;
using PELDEBEX.ServerCluster.Common;

namespace PELDEBEX.Client.Framework.Business
{
    /// <summary>
    /// An entity as the client shows it.
    /// </summary>
    public interface IEntityItem
    {
        EntityBase Entity { get; }
        Guid Id { get; }
        EntityType EntityType { get; }
        string Name { get; }
        bool IfSystem { get; }
        Guid SystemId { get; }
    }

    /// <summary>
    /// An entity of the server; equal to any entity item of the same type and id.
    /// </summary>
    public class EntityItem : IEntityItem
    {
        protected readonly EntityInfo m_info;

        public EntityItem(EntityInfo info)
        {
            m_info = info;
        }

        public EntityBase Entity { get { return new EntityBase(m_info.EntityType, m_info.Id); } }
        public Guid Id { get { return m_info.Id; } }
        public EntityType EntityType { get { return m_info.EntityType; } }
        public string Name { get { return m_info.Name; } }
        public bool IfSystem { get { return m_info.SystemId != Guid.Empty; } }
        public Guid SystemId { get { return m_info.SystemId; } }

        public override bool Equals(object obj)
        {
            IEntityItem other = obj as IEntityItem;
            return other != null && other.EntityType == EntityType && other.Id == Id;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }
    }

    public class ContactItem : EntityItem
    {
        public ContactItem(EntityInfo info) : base(info)
        {
        }
    }

    public class ProjectItem : EntityItem
    {
        public ProjectItem(EntityInfo info) : base(info)
        {
        }

        public bool ShareItems { get { return m_info.ShareItems; } }
    }
}

namespace PELDEBEX.Client.Framework.DragDrop
{
    /// <summary>
    /// Marks the parameter handed to a drop callback.
    /// </summary>
    public interface IBaseParam
    {
    }

    /// <summary>
    /// Where dropped items go: the target entity and its parent.
    /// </summary>
    public class CopyItemParam : IBaseParam
    {
        public CopyItemParam(IEntityItem destEntity, IEntityItem parentEntity)
        {
            DestEntity = destEntity;
            ParentEntity = parentEntity;
        }

        public IEntityItem DestEntity { get; private set; }
        public IEntityItem ParentEntity { get; private set; }
    }

    /// <summary>
    /// Items copied or cut from an entity, as they travel on the clipboard or in a drag.
    /// </summary>
    [Serializable]
    public class DragItem
    {
        public DragItem(string moduleKey, Array items, EntityBase fromEntity, CopyType copyType)
        {
            ModuleKey = moduleKey;
            Items = items;
            FromEntity = fromEntity;
            CopyType = copyType;
        }

        public string ModuleKey { get; private set; }
        public Array Items { get; private set; }
        public EntityBase FromEntity { get; private set; }
        public CopyType CopyType { get; private set; }
    }
}

namespace PELDEBEX.Client.Framework.DateBrowser.EventArgs
{
    public enum DateRange { All, Today, Last7Days, Last30Days }

    /// <summary>
    /// A range of days that ends today; All spans every date.
    /// </summary>
    public class DateBrowserValue
    {
        private static readonly int[] s_days = { 0, 1, 7, 30 };

        public DateRange Range { get; set; }

        public DateTime From
        {
            get { return Range == DateRange.All ? DateTime.MinValue : DateTime.Today.AddDays(1 - s_days[(int)Range]); }
        }

        public DateTime To
        {
            get { return Range == DateRange.All ? DateTime.MaxValue : DateTime.Today.AddDays(1); }
        }

        public override string ToString()
        {
            return LanguageService.GetString("DateBrowser." + Range);
        }
    }

    public class DateChangedEventArgs : System.EventArgs
    {
        public DateChangedEventArgs(DateBrowserValue value)
        {
            Value = value;
        }

        public DateBrowserValue Value { get; private set; }
    }
}
