/*
 * Tests deleting notes, editing a note's comment, and how the list reacts to new-note and
 * item-sync events. Most tests start from a Session loaded with Acme's notes. Dialogs are answered
 * by queuing steps with Ui.Answer before the action that opens them. Results are checked both in
 * the list's rows and in the server's note store, which ServerSubjects reads for Acme alone. Some
 * steps call private or protected members by reflection to reach behaviour that no toolbar item
 * offers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraBars;
using PELDEBEX.Client.Config;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.Note.Action.EventArgs;
using PELDEBEX.Client.Framework.Synchronization.EventArgs;
using PELDEBEX.Client.Note.ListPanel;
using PELDEBEX.ServerCluster.Common;
using Xunit;

namespace PELDEBEX.Tests
{
    /// <summary>
    /// Deleting notes, comments, and the new-note and sync handlers.
    /// </summary>
    public class DeleteCommentTests
    {
        private static List<string> ServerSubjects(Session session)
        {
            // Reads Acme's notes across the whole date range, so the result does not depend on the
            // list's date filter; the list shows Plan, Brief, Call and Draft while this returns
            // only Plan and Draft.
            return session.Server.NoteDB.ReadAll(new EntityBase(EntityType.Company, Session.Acme), null, DateTime.MinValue, DateTime.MaxValue)
                .Select(n => n.Subject).ToList();
        }

        [Fact]
        public void Delete_AsksThenDeletesOnTheServer_RemovesTheRow_AndRaisesRemoveNote()
        {
            Ui.Run(() =>
            {
                using (Session session = Session.Loaded())
                {
                    List<EventArgs> removed = new List<EventArgs>();
                    // The handler only records the event arguments, so the test can check which
                    // note the RemoveNote event carried.
                    ModuleInfoCollection.DefaultModule.AddSupportedEvent("Note.Action.EventKeys.RemoveNote", (key, sender, e) => { removed.Add(e); return null; });
                    session.Select("Plan");
                    List<string> dialogs = Ui.Answer("Yes");
                    session.Click("Delete");
                    // One selected note gives the singular caption and question.
                    Assert.Equal("Delete Note|Are you sure you want to delete this note?", dialogs.Single());
                    Assert.Equal(new[] { "Brief", "Call", "Draft" }, session.Subjects());
                    // Brief and Call are not among Acme's own notes on the server, so after the
                    // delete only Draft is left there.
                    Assert.Equal(new[] { "Draft" }, ServerSubjects(session));
                    Assert.Equal(Session.Plan, ((NewNoteEventArgs)removed.Single()).Note.Id);
                }
            });
        }

        [Fact]
        public void Delete_ConfirmsFromTheThreshold_AndNoKeepsTheNotes()
        {
            Ui.Run(() =>
            {
                using (Session session = Session.Loaded())
                {
                    session.Select("Plan", "Draft");
                    List<string> dialogs = Ui.Answer("No");
                    // Deleting two rows from the context menu asks with the plural text, and No
                    // leaves all four notes.
                    session.Click("Delete", true);
                    Assert.Equal("Delete Notes|Are you sure you want to delete these 2 notes?", dialogs.Single());
                    Assert.Equal(4, session.Subjects().Count);

                    // A threshold of 3 lets a delete of two notes run without a question, which is
                    // why no answer is queued; the finally block restores 1, the value the other
                    // tests expect.
                    ClientPrompt.Prompt.ListItemsConfirmDelete = 3;
                    try
                    {
                        session.Click("Delete");
                    }
                    finally
                    {
                        ClientPrompt.Prompt.ListItemsConfirmDelete = 1;
                    }
                    Assert.Equal(new[] { "Brief", "Call" }, session.Subjects());
                    Assert.Empty(ServerSubjects(session));
                }
            });
        }

        [Fact]
        public void DeleteKey_DoesNothingForAUserNotAllowedToDelete()
        {
            Ui.Run(() =>
            {
                // bob is expected to lack delete rights and alice to have them; each gets a fresh
                // session.
                foreach (string user in new[] { "bob", "alice" })
                    using (Session session = Session.Loaded(user))
                    {
                        session.Select("Plan");
                        // Only alice's delete is expected to show the confirm dialog, so only her
                        // answer is queued.
                        if (user == "alice") Ui.Answer("Yes");
                        // OnKeyDown is protected, so the Delete key is sent by reflection straight
                        // to the list.
                        typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance)
                            .Invoke(session.List, new object[] { new KeyEventArgs(Keys.Delete) });
                        Ui.Settle();
                        // Plan stays for bob and is gone for alice.
                        Assert.Equal(user == "bob", session.Subjects().Contains("Plan"));
                    }
            });
        }

        private static List<string> ShowComment(Session session, params string[] answers)
        {
            List<string> dialogs = Ui.Answer(answers);
            // ShowComment is private on ctrlNoteList and opens the comment dialog; Settle lets the
            // queued answers and any posted work finish before the caller checks.
            typeof(ctrlNoteList).GetMethod("ShowComment", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(session.Module, null);
            Ui.Settle();
            return dialogs;
        }

        [Fact]
        public void Comment_IsSavedOnTheServer_AndSwitchesTheRowsIcon_EmptyRemovesIt_CancelKeepsIt()
        {
            Ui.Run(() =>
            {
                using (Session session = Session.Loaded())
                {
                    // The comment menu item stays hidden, so the dialog is opened through
                    // ShowComment directly.
                    Assert.Equal(BarItemVisibility.Never, session.Field<BarButtonItem>("m_mnuComment").Visibility);
                    session.Select("Draft");
                    // The "=Call back" step types the text, then OK saves it.
                    ShowComment(session, "=Call back", "OK");
                    Guid commentId = session.Note("Draft").CommentId;
                    Assert.NotEqual(Guid.Empty, commentId);
                    // Updating the same note on the server returns the same comment id, so the id
                    // the row holds is the stored comment's.
                    Assert.Equal(commentId, session.Server.NoteDB.Update(session.Note("Draft").Note, new ItemNew { Comment = "Call back" }).CommentId);

                    // A typed step records the text the box held when the dialog opened, so entry
                    // 0 shows the saved comment; Cancel leaves the id unchanged.
                    Assert.Equal("Comments|Call back", ShowComment(session, "=ignored", "Cancel")[0]);
                    Assert.Equal(commentId, session.Note("Draft").CommentId);
                    // Saving an empty text removes the comment and clears the id to Guid.Empty.
                    ShowComment(session, "=", "OK");
                    Assert.Equal(Guid.Empty, session.Note("Draft").CommentId);

                    // With the note deleted on the server, saving fails; the extra OK closes the
                    // error message, which is the last dialog recorded.
                    session.Server.DeleteItem(ItemType.Note, Session.Draft);
                    Assert.StartsWith("Comment failed|", ShowComment(session, "=again", "OK", "OK").Last());
                }
            });
        }

        [Fact]
        public void NewNote_ReloadsOnlyForANoteOfTheEntityOrItsParent()
        {
            Ui.Run(() =>
            {
                // A plain Session loads nothing, so the contact Tom under Acme with a Client
                // relation is the only view loaded.
                using (Session session = new Session())
                {
                    session.Load(Session.Args(EntityType.Contact, Session.Tom, EntityType.Company, Session.Acme, EntityRelationType.Client));
                    // Call is related to Tom only on the server, so the list shows it only after a
                    // reload.
                    session.Server.ItemRelationDB.Add(new ItemRelation(EntityType.Contact, Session.Tom, ItemType.Note, Session.Call, ItemDirection.Incoming));
                    // A note of the closed project is neither Tom's nor Acme's, so no reload
                    // happens and the list keeps only Draft.
                    Session.Raise("Note.Action.EventKeys.NewNote", new NewNoteEventArgs { Note = session.Server.NoteDB.ReadAll(
                        new EntityBase(EntityType.PROJECT, Session.ClosedProject), null, DateTime.MinValue, DateTime.MaxValue).Single() });
                    Ui.Settle();
                    Assert.Equal(new[] { "Draft" }, session.Subjects());
                    // Draft belongs to the loaded entity, so its event reloads the list, which
                    // picks up Call too.
                    Session.Raise("Note.Action.EventKeys.NewNote", new NewNoteEventArgs { Note = session.Note("Draft").Note });
                    Ui.WaitFor(() => session.Subjects().Count == 2);

                    List<string> dialogs = Ui.Answer("OK");
                    // Empty arguments carry no note, so reading its relations fails and an error
                    // dialog appears.
                    Session.Raise("Note.Action.EventKeys.NewNote", new NewNoteEventArgs());
                    Assert.StartsWith("Failed to read the note's relations|", dialogs.Single());
                }
            });
        }

        [Fact]
        public void ItemSync_ReloadsOnlyForANoteRelatedToTheEntity()
        {
            Ui.Run(() =>
            {
                // A list closed before the sync no longer handles it.
                Session.Loaded().Dispose();
                // Dispose closed every open form, so the list from the line above is gone before
                // these events are raised.
                using (Session session = new Session())
                {
                    session.Load(Session.Args(EntityType.Contact, Session.Tom, EntityType.Company, Session.Acme, EntityRelationType.Client));
                    ItemRelation relation = new ItemRelation(EntityType.Contact, Session.Tom, ItemType.Note, Session.Call, ItemDirection.Incoming);
                    session.Server.ItemRelationDB.Add(relation);
                    // A record relating Call to Acme, the parent, does not reload the contact
                    // list, unlike the new-note event.
                    Session.Raise("Synchronization.EventKeys.ItemSync", new SyncEventArgs(new ItemSyncRecord(ItemType.Note,
                        new[] { new ItemRelation(EntityType.Company, Session.Acme, ItemType.Note, Session.Call, ItemDirection.Incoming) })));
                    Ui.Settle();
                    Assert.Equal(new[] { "Draft" }, session.Subjects());
                    // The record holding Tom's own relation triggers a reload, and Call appears.
                    Session.Raise("Synchronization.EventKeys.ItemSync", new SyncEventArgs(new ItemSyncRecord(ItemType.Note, new[] { relation })));
                    Ui.WaitFor(() => session.Subjects().Count == 2);
                }
            });
        }
    }
}
