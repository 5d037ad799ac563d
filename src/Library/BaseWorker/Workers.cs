/*
 * Provides base classes for list workers that run as AsyncWorker jobs: each fills _Run with the
 * work on its items and _RunAfter with the change to the tree list. Subclasses supply only the
 * data access, such as querying, downloading, deleting or updating a comment. Workers that change
 * an item raise Default.EventKeys.ItemUpdated through the default module, one event per item, so
 * other views can refresh it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.Default.EventArgs;
using PELDEBEX.Client.Framework.Default.Types;
using PELDEBEX.Client.Framework.Main.BusinessPanel.EventArgs;
using PELDEBEX.Library.BaseTreeList;
using PELDEBEX.Library.FormLibrary.Dialog;
using PELDEBEX.ServerCluster.Common;

namespace PELDEBEX.Library.BaseWorker
{
    public class QueryParam
    {
        public QueryParam(EntityBase entity, EntityBase parentEntity, DateTime start, DateTime end)
        {
            Entity = entity;
            ParentEntity = parentEntity;
            Start = start;
            End = end;
        }

        public EntityBase Entity { get; private set; }
        public EntityBase ParentEntity { get; private set; }
        public DateTime Start { get; private set; }
        public DateTime End { get; private set; }
    }

    /// <summary>
    /// A worker on the items of a list.
    /// </summary>
    public abstract class ListWorker<TParam, T> : AsyncWorker<TParam, IList<T>> where T : BaseListArgs
    {
        protected ctrlBaseTreeList<T> m_treeList;
        protected ItemType m_itemType;

        /// <summary>
        /// Wraps the single item in a new list to fit ItemUpdatedEventArgs.
        /// </summary>
        protected void RaiseItemUpdated(ItemUpdatedType type, T item)
        {
            ModuleInfoCollection.DefaultModule.RaiseSupportedEvent("Default.EventKeys.ItemUpdated", this,
                new ItemUpdatedEventArgs<T>(type, new List<T> { item }));
        }
    }

    /// <summary>
    /// Queries the items, then adds them to the list.
    /// </summary>
    public abstract class QueryWorker<T> : ListWorker<QueryParam, T> where T : BaseListArgs
    {
        protected abstract IList<T> QueryDB(QueryParam param);

        protected override IList<T> _Run(QueryParam param)
        {
            return QueryDB(param);
        }

        protected override IList<T> _RunAfter(IList<T> result)
        {
            m_treeList.AddArgs(result);
            return result;
        }
    }

    /// <summary>
    /// Downloads the file of each item; Cancel stops the download.
    /// </summary>
    public abstract class DownloadWorker<T> : ListWorker<IList<T>, T> where T : BaseListArgs
    {
        protected abstract string Download(T args, bool ifRaiseProgress);
        protected abstract void CancelDownload();

        protected override void OnCancel()
        {
            CancelDownload();
        }

        protected override IList<T> _Run(IList<T> items)
        {
            foreach (T item in items)
            {
                // Cancellation is checked only between items; stopping the download in progress is
                // left to CancelDownload through OnCancel.
                if (IsCancelled) break;
                // Items after a cancel keep their old BinaryFilePath, yet the whole list is still
                // returned.
                item.BinaryFilePath = Download(item, m_ifRaiseProgress);
                RaiseItemUpdated(ItemUpdatedType.FILE, item);
            }
            return items;
        }
    }

    /// <summary>
    /// Downloads the items, then puts them on the clipboard.
    /// </summary>
    public abstract class CopyWorker<T> : DownloadWorker<T> where T : BaseListArgs
    {
        protected abstract DataObject GetDragObj(IList<T> args);

        protected override IList<T> _RunAfter(IList<T> result)
        {
            // Passing true keeps the data on the clipboard after the application exits.
            Clipboard.SetDataObject(GetDragObj(result), true);
            return result;
        }
    }

    /// <summary>
    /// Deletes the items on the server, then removes their rows.
    /// </summary>
    public abstract class DeleteWorker<T> : ListWorker<IList<T>, T> where T : BaseListArgs
    {
        protected MultiEntityArgs m_lastRequest;

        protected abstract void DeleteFormLog(T args);

        protected override IList<T> _Run(IList<T> items)
        {
            foreach (T item in items)
            {
                // The server delete comes first; if it throws, that item's log entry and all later
                // items are left as they were.
                ServerProvider.Server.DeleteItem(m_itemType, item.ItemId);
                DeleteFormLog(item);
            }
            return items;
        }

        protected override IList<T> _RunAfter(IList<T> result)
        {
            m_treeList.RemoveArgs(result);
            return result;
        }
    }

    /// <summary>
    /// Asks for a comment on the one selected item and saves it.
    /// </summary>
    public abstract class CommentWorker<T> : ListWorker<IList<T>, T> where T : BaseListArgs
    {
        protected abstract T Update(T args, ItemNew itemNew);

        protected override IList<T> _Run(IList<T> items)
        {
            // Any count other than one, including zero, returns the items untouched and opens no
            // dialog.
            if (items.Count != 1) return items;
            string comment = OnUI(() => frmComment.Ask(m_owner, items[0].Comment));
            // Null means the user cancelled; an empty string is a real comment and is saved.
            if (comment == null) return items;
            T updated = Update(items[0], new ItemNew { Comment = comment });
            RaiseItemUpdated(ItemUpdatedType.COMMENT, updated);
            // Returns only the updated item, which may be a different object from the one passed
            // in.
            return new List<T> { updated };
        }
    }
}
