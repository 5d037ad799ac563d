/*
 * Exercises copying, cutting, pasting, dragging and moving notes in the note list module. Each
 * test runs on the shared UI thread through Ui.Run with a freshly loaded Session. The tests drive
 * the module by clicking context menu items or by invoking the protected Control drag handlers.
 * They then check the clipboard state through Facade and the note relations stored on the server.
 * Related reduces each relation to its left type and the last two characters of the left id, so
 * expected values such as "Company:c1" match the Session ids built from those suffixes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraBars;
using PELDEBEX.Client.DragDrop;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.Business;
using PELDEBEX.Client.Framework.Main.BusinessPanel.EventArgs;
using PELDEBEX.Client.Framework.Note.Action.DragItems;
using PELDEBEX.Client.Framework.Note.Action.EventArgs;
using PELDEBEX.Client.Note.ListPanel;
using PELDEBEX.ServerCluster.Common;
using Xunit;

namespace PELDEBEX.Tests
{
    /// <summary>
    /// Copy, cut, paste, drop and move.
    /// </summary>
    public class CopyMoveTests
    {
        /// <summary>
        /// The paste and drop target used by several tests: the company Other under the shared
        /// folder, as opposed to Acme, which Session.Loaded opens.
        /// </summary>
        private static MultiEntityArgs Other()
        {
            return Session.Args(EntityType.Company, Session.Other, EntityType.Folder, Session.Folder);
        }

        private static List<string> Related(Session session, Guid noteId)
        {
            // Substring(34) keeps the last two characters of the 36-character Guid text; for
            // Id("c1") the text ends in "0000000000c1", giving "Company:c1", and a one-character
            // suffix comes out zero-padded, so Id("1") yields "01".
            return session.Server.ItemRelationDB.ListAll(ItemType.Note, noteId).Select(r => r.LeftType + ":" + r.LeftId.ToString().Substring(34)).ToList();
        }

        [Fact]
        public void CopyThenPaste_AssociatesTheNotesWithTheOtherEntity()
        {
            Ui.Run(() =>
            {
                using (Session session = Session.Loaded())
                {
                    session.Select("Plan");
                    // Session clears the clipboard, so this paste has nothing to paste and must
                    // leave the paste item disabled.
                    session.Click("Paste", true);
                    Assert.False(session.Field<BarButtonItem>("m_mnuPaste").Enabled);
                    session.Click("Copy", true);
                    // A null drag argument makes Facade answer from the clipboard rather than from
                    // a drag.
                    Assert.Equal(CopyType.COPY, Facade.getCopyType((Control)session.Module, null));
                    session.Load(Other());
                    // The caption carries the count of notes on the clipboard, and Click finds
                    // items by this exact text, so a change in wording breaks the lookup.
                    session.Click("Paste 1 note", true);
                    Ui.WaitFor(() => session.Subjects().Count == 1);
                    // A copy keeps the original Acme relation and adds one to Other.
                    Assert.Equal(new[] { "Company:c1", "Company:c2" }, Related(session, Session.Plan));
                }
            });
        }

        [Fact]
        public void CutThenPaste_MovesTheNotesAfterAsking()
        {
            Ui.Run(() =>
            {
                using (Session session = Session.Loaded())
                {
                    session.Select("Plan", "Draft");
                    session.Click("Cut", true);
                    Assert.Equal(CopyType.CUT, Facade.getCopyType((Control)session.Module, null));
                    session.Load(Other());
                    // Answers are queued before the click that opens the dialogs; the first dialog
                    // answered gets No and the second, about Plan, gets Yes, so only Plan moves.
                    List<string> dialogs = Ui.Answer("No", "Yes");
                    session.Click("Paste 2 notes", true);
                    Assert.Equal("Notes|Move the note 'Plan' to the company 'Other'?", dialogs[1]);
                    // Only Plan shows in Other's list; Draft was refused and keeps its Acme
                    // relation and its relation to contact Tom.
                    Assert.Equal(new[] { "Plan" }, session.Subjects());
                    Assert.Equal(new[] { "Company:c2" }, Related(session, Session.Plan));
                    Assert.Equal(new[] { "Company:c1", "Contact:d2" }, Related(session, Session.Draft));
                    // Reloading Acme confirms that the cut removed Plan's original relation rather
                    // than only adding a second one.
                    session.Load(Session.Args(EntityType.Company, Session.Acme, EntityType.Folder, Session.Folder));
                    Assert.DoesNotContain("Plan", session.Subjects());
                }
            });
        }

        private static void Drag(Session session, string method, DragEventArgs e)
        {
            // OnDragOver, OnDragEnter and OnDragDrop are protected on Control, so they are called
            // by reflection on the list control to simulate a drag without the mouse.
            typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(session.List, new object[] { e });
        }

        [Fact]
        public void Drop_OfNotesShowsCopyAndAssociatesThem_OtherDataShowsNone()
        {
            Ui.Run(() =>
            {
                using (Session session = Session.Loaded())
                {
                    NewNoteEventArgs[] notes = { session.Note("Plan") };
                    session.Load(Other());
                    // Plain text data must be refused: the allowed effects are All, yet the list
                    // sets the effect to None.
                    DragEventArgs text = new DragEventArgs(new DataObject("text"), 0, 0, 0, DragDropEffects.All, DragDropEffects.Copy);
                    Drag(session, "OnDragOver", text);
                    Assert.Equal(DragDropEffects.None, text.Effect);
                    // The data object wraps an array of note arguments, the format the list
                    // accepts for a drop.
                    DragEventArgs drop = new DragEventArgs(new DataObject(notes), 0, 0, 0, DragDropEffects.All, DragDropEffects.None);
                    Drag(session, "OnDragEnter", drop);
                    Assert.Equal(DragDropEffects.Copy, drop.Effect);
                    // With drag arguments passed, Facade reports dropped notes as REFERENCE,
                    // independent of the clipboard.
                    Assert.Equal(CopyType.REFERENCE, Facade.getCopyType((Control)session.Module, drop));
                    Drag(session, "OnDragDrop", drop);
                    Ui.WaitFor(() => session.Subjects().Count == 1);
                    Assert.Contains("Company:c2", Related(session, Session.Plan));
                }
            });
        }

        [Fact]
        public void MoveAction_MovesTheNotesToTheTarget_AndTheListStopsShowingThem()
        {
            Ui.Run(() =>
            {
                using (Session session = Session.Loaded())
                {
                    // The drag item states that the notes come from Acme and were cut, so the move
                    // takes them off Acme.
                    NoteDragItem item = new NoteDragItem("Note.ListPanel.Modules.ctrlNoteList", new[] { session.Note("Plan"), session.Note("Draft") },
                        new EntityBase(EntityType.Company, Session.Acme), CopyType.CUT);
                    MultiEntityArgs target = Session.Args(EntityType.Contact, Session.Tom, EntityType.Folder, Session.Folder);
                    // Yes confirms the move; OK dismisses the notice that Draft is already with
                    // Tom, which dialogs[1] records.
                    List<string> dialogs = Ui.Answer("Yes", "OK");
                    session.Module.PerformAction("Note.ListPanel.SupportedKeys.Move", null, new MoveEventArgs(item, target.Entities[0], target.ParentEntity));
                    Assert.Equal("Notes|The note 'Draft' is already in the contact 'Tom'.", dialogs[1]);
                    // Only Plan leaves Acme's list; Draft, already with Tom, keeps its Acme
                    // relation and stays.
                    Assert.Equal(new[] { "Brief", "Call", "Draft" }, session.Subjects());
                    Assert.Equal(new[] { "Contact:d2" }, Related(session, Session.Plan));
                }
            });
        }

        /// <summary>
        /// Exposes MoveWorker's protected GetRelations by filling m_associateArgs with a move to
        /// Tom under the given parent, without a drag item or a running worker.
        /// </summary>
        private class Relations : MoveWorker
        {
            public Relations(IEntityItem parent) : base(null)
            {
                MultiEntityArgs target = Session.Args(EntityType.Contact, Session.Tom, EntityType.Folder, Session.Folder);
                // The key and the items are left empty; the tests below depend only on the target
                // Tom and the parent passed in.
                m_associateArgs = new MoveEventArgs<NoteDragItem, NewNoteEventArgs>("", null, null, target.Entities[0], parent);
            }

            public ItemRelation[] Of(NewNoteEventArgs args)
            {
                return GetRelations(args);
            }
        }

        [Fact]
        public void GetRelations_SendsTheFolderParentsRelationFirst()
        {
            Ui.Run(() =>
            {
                using (Session session = Session.Loaded())
                {
                    MultiEntityArgs args = Session.Args(EntityType.Company, Session.Acme, EntityType.Folder, Session.Folder);
                    ItemRelation[] relations = new Relations(args.ParentEntity).Of(session.Note("Plan"));
                    // With a folder as the parent, the folder relation comes before the contact
                    // one, and both point at the note.
                    Assert.Equal(new[] { "Folder", "Contact" }, relations.Select(r => r.LeftType.ToString()));
                    Assert.All(relations, r => Assert.Equal(Session.Plan, r.ItemId));
                    // When the parent is the company Acme itself, or null, only the relation to
                    // Tom is built.
                    Assert.Equal(new[] { Session.Tom }, new Relations(args.Entities[0]).Of(session.Note("Plan")).Select(r => r.LeftId));
                    Assert.Equal(new[] { Session.Tom }, new Relations(null).Of(session.Note("Plan")).Select(r => r.LeftId));
                }
            });
        }

        [Fact]
        public void Facade_GivesTheCopyTypeAndPasteText_OfTheClipboard()
        {
            Ui.Run(() =>
            {
                using (Session session = Session.Loaded())
                {
                    // With the cleared clipboard, Facade gives NONE and no paste text.
                    Assert.Equal(CopyType.NONE, Facade.getCopyType((Control)session.Module, null));
                    Assert.Null(Facade.getPasteText((Control)session.Module, null));
                    session.Select("Plan", "Draft");
                    session.Click("Cut", true);
                    // A cut of two notes gives the plural caption; a later copy of one note
                    // replaces it, so Facade reads the latest clipboard content.
                    Assert.Equal("Paste 2 notes", Facade.getPasteText((Control)session.Module, null));
                    session.Select("Plan");
                    session.Click("Copy", true);
                    Assert.Equal("Paste 1 note", Facade.getPasteText((Control)session.Module, null));
                }
            });
        }
    }
}
