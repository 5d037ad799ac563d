/*
 * Moves general notes between entities by drag and drop on a tree list, supplying the
 * note-specific parts of the base move worker. Two overrides build the duplicate and confirmation
 * dialog texts from localized templates. GetRelations turns one dragged note into the item
 * relations to send, and TreeListHandler supplies a handler for the list. The move target and
 * parent come from m_associateArgs, which the base class holds.
 */
using System.Text;

using PELDEBEX.ServerCluster;
using PELDEBEX.ServerCluster.Common;

using PELDEBEX.Client.Language;

using Base.ListPanel;

using PELDEBEX.Client.Framework.Main.BusinessPanel.EventArgs;
using PELDEBEX.Client.Access.Proxy;

using PELDEBEX.Client.Framework.Note.Action.EventArgs;

using PELDEBEX.Library.BaseTreeList;
using PELDEBEX.Library.BaseWorker;

using PELDEBEX.Library.ClientLibrary;

using PELDEBEX.Library.FormLibrary;
using PELDEBEX.Library.FormLibrary.Dialog;
using PELDEBEX.Client.Framework.Note.Action.DragItems;

namespace PELDEBEX.Client.Note.ListPanel
{
    public class MoveWorker : BaseMoveWorker<NoteDragItem, NewNoteEventArgs>
    {
        public MoveWorker(ctrlBaseTreeList<NewNoteEventArgs> treeList)
            : base(treeList)
        {
        }
        
        /// <summary>
        /// Fills the Dialog.Note.1 template with the note subject, the display name of the target
        /// entity's type and the target's name, as placeholders 0 to 2.
        /// </summary>
        protected override string GetDuplicateString(NewNoteEventArgs args)
        {
            return string.Format(
                LanguageService.GetString("Dialog.Note.1"),
                args.Note.Subject,
                Entity.GetCurrentEntityName(m_associateArgs.MoveToEntity.EntityType, true, false),
                m_associateArgs.MoveToEntity.Name
                );
        }

        /// <summary>
        /// Places the same three values as the duplicate text into the Dialog.Note.4 template.
        /// </summary>
        protected override string GetConfitmMoveString(NewNoteEventArgs args)
        {
            return string.Format(
                LanguageService.GetString("Dialog.Note.4"),
                args.Note.Subject,
                Entity.GetCurrentEntityName(m_associateArgs.MoveToEntity.EntityType, true, false),
                m_associateArgs.MoveToEntity.Name
                );
        }

        /// <summary>
        /// Generate item relations for an item in the drag items.
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        protected override ItemRelation[] GetRelations(NewNoteEventArgs args)
        {
            ItemRelation[] itemRelations;

            // When the note's parent is a folder, the folder relation comes first and the target
            // relation second. For example, a note dragged out of folder F onto entity T gives
            // [F→note, T→note]. With no parent, or a parent of another type, only the target
            // relation is built.
            if (m_associateArgs.Parent != null && m_associateArgs.Parent.EntityType == EntityType.Folder)
            {
                itemRelations = new ItemRelation[2];

                itemRelations[0] = new ItemRelation(
                    m_associateArgs.Parent.EntityType, m_associateArgs.Parent.Id,
                    ItemType.GeneralNote, args.Note.Id,
                    args.ItemDirection);

                itemRelations[1] = new ItemRelation(
                    m_associateArgs.MoveToEntity.EntityType, m_associateArgs.MoveToEntity.Id,
                    ItemType.GeneralNote, args.Note.Id,
                    args.ItemDirection);
            }
            else
            {
                itemRelations = new ItemRelation[1];
                itemRelations[0] = new ItemRelation(
                    m_associateArgs.MoveToEntity.EntityType, m_associateArgs.MoveToEntity.Id,
                    ItemType.GeneralNote, args.Note.Id,
                    args.ItemDirection);
            }

            return itemRelations;
        }

        /// <summary>
        /// Generate tree list handler.
        /// </summary>
        protected override TreeListHandler<NewNoteEventArgs> TreeListHandler
        {
            get
            {
                // The handler is created on first read and cached, so every later read returns the
                // same handler bound to m_treeList.
                if(m_treeListHandler == null)
                    m_treeListHandler = new TreeListHandler<NewNoteEventArgs>(m_treeList);
                return m_treeListHandler;
            }
        }
    }
}
