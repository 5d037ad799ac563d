/*
 * Loads the note list for an entity. QueryDB first checks the entity against the common cache,
 * then reads notes for the date range from the note data layer and wraps each one as
 * NewNoteEventArgs for the logged-in user. For a company outside a business context, when the
 * company view setting matches, it also reads notes of the company's client contacts and merges
 * the two sets, keeping one entry per note id. Errors while reading contact notes give fewer
 * results instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.Framework.Note.Action.DragItems;
using PELDEBEX.Client.Framework.Note.Action.EventArgs;
using PELDEBEX.Library.BaseTreeList;
using PELDEBEX.Library.BaseWorker;
using PELDEBEX.Client.Global;
using PELDEBEX.ServerCluster.Note;
using PELDEBEX.ServerCluster.Common;
using PELDEBEX.Client.Access.Cache.Shared;
using PELDEBEX.Client.Framework.Business;

namespace PELDEBEX.Client.Note.ListPanel
{
    /// <summary>
    /// 查询笔记列表工作者
    /// </summary>
    public class QueryWorker : global::PELDEBEX.Library.BaseWorker.QueryWorker<NewNoteEventArgs>
    {
        /// <summary>
        /// 数据访问层
        /// </summary>
        private readonly INoteDB m_itemDB;

        /// <summary>
        /// 构造适配器
        /// </summary>
        public QueryWorker(ctrlBaseTreeList<NewNoteEventArgs> treeList)
            : this(treeList, ServerProvider.Server.NoteDB)
        {
        }

        /// <summary>
        /// 构造适配器
        /// </summary>
        public QueryWorker(ctrlBaseTreeList<NewNoteEventArgs> treeList, INoteDB itemDB)
        {
            m_treeList = treeList;
            m_itemDB = itemDB;
            // m_treeList and m_itemType come from the base worker; the item type is set to notes.
            m_itemType = ItemType.Note;
        }

        /// <summary>
        /// 从文件服务器上查询数据
        /// </summary>
        /// <returns>查询出来的记录</returns>
        protected override IList<NewNoteEventArgs> QueryDB(QueryParam param)
        {
            //检验实体
            IEntityItem entity = CommonDB.GetEntityItem(param.Entity);
            // An entity the common cache does not return gives an empty list, and the data layer
            // is not queried.
            if (entity == null)
                return new List<NewNoteEventArgs>();

            //取得属于公司的所有笔记(联系人的笔记不算)
            if (param.Entity.EntityType == EntityType.Company &&
                (param.ParentEntity == null ||
                param.ParentEntity.EntityType != EntityType.Business) &&
                 Config.ItemList.Note.CompanyView == Config.ItemListView.PELDEBEX)
            {
                // Company notes are added first; the dictionary keyed by note id drops repeats, so
                // a note returned twice appears once, at its first position.
                IList<ServerCluster.Note.Note> notes = m_itemDB.ReadAll(param.Entity, param.ParentEntity, param.Start, param.End);
                List<NewNoteEventArgs> list = new List<NewNoteEventArgs>();
                Dictionary<Guid, ServerCluster.Note.Note> dic = new Dictionary<Guid, ServerCluster.Note.Note>();
                foreach (ServerCluster.Note.Note note in notes)
                {
                    if (!dic.ContainsKey(note.Id))
                    {
                        dic.Add(note.Id, note);
                        list.Add(GetArgs(note, param));
                    }
                }
                // Contact notes are added after the company's; a note read for the company and
                // read again for a contact is skipped the second time.
                ServerCluster.Note.Note[] arrcontacts = this.GetContactsItems(param.Entity, param.Start, param.End);
                foreach (ServerCluster.Note.Note note in arrcontacts)
                {
                    // An exception while adding one contact note is swallowed so the remaining
                    // notes still load.
                    try
                    {
                        if (!dic.ContainsKey(note.Id))
                        {
                            dic.Add(note.Id, note);
                            list.Add(GetArgs(note, param));
                        }
                    }
                    catch { }
                }

                return list;
            }
            else
            {
                // In all other cases there is no merging or duplicate check; each returned note
                // maps to exactly one list item.
                IList<ServerCluster.Note.Note> notes = m_itemDB.ReadAll(param.Entity, param.ParentEntity, param.Start, param.End);

                return notes.Select(item => GetArgs(item, param)).ToList();
            }
        }

        /// <summary>
        /// 获取指定企业下联系人的笔记列表
        /// </summary>
        /// <param name="company">企业标识</param>
        /// <param name="startDate">查询的开始日期</param>
        /// <param name="endDate">查询的结束日期</param>
        /// <returns>笔记对象列表</returns>
        ServerCluster.Note.Note[] GetContactsItems(EntityBase company, DateTime startDate, DateTime endDate)
        {
            try
            {
                // Ids of contacts linked to the company by the Client relation; a null result
                // gives an empty array.
                var arr = EntityRelationDB.ListAllIds(EntityType.Company, company.Id, EntityType.Contact, EntityRelationType.Client);

                if (arr == null) return new ServerCluster.Note.Note[0];
                var result = new List<ServerCluster.Note.Note>();
                foreach (var id in arr)
                {
                    var entity = new EntityBase(EntityType.Contact, id);
                    var cache = (ContactItem)CommonDB.GetEntityItem(entity);
                    // Contacts missing from the common cache are skipped. Each remaining contact's
                    // notes are read with a null parent entity and the same date range.
                    if (cache == null) continue;
                    var notes = m_itemDB.ReadAll(entity,null,startDate,endDate);
                    result.AddRange(notes);
                }
                return result.ToArray();
            }
            catch
            {
                // Any exception, including a failed cast to ContactItem or a read error for a
                // single contact, throws away the contact notes gathered so far and returns an
                // empty array.
                return new ServerCluster.Note.Note[0];
            }
        }

        /// <summary>
        /// 转换笔记为列表子项参数
        /// </summary>
        /// <param name="item">笔记对象</param>
        /// <param name="param">查询参数</param>
        /// <returns>列表子项</returns>
        public NewNoteEventArgs GetArgs(ServerCluster.Note.Note item, QueryParam param)
        {
            // Wraps the note with the current login user id and the flag true.
            return new NewNoteEventArgs(item, Global.Global.LoginUserId, true);
        }
    }
}
