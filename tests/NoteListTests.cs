/*
 * Runs the note list module on the UI thread through Ui.Run and checks what it shows: which notes
 * a load lists, the visible columns, the menus for the current selection, the date range it
 * queries and the captions after a language switch. Each test builds a Session (Session.Loaded()
 * has already loaded the list) and drives it through Load, Select or shared settings.
 * Session.Field and reflection reach private members of ctrlNoteList by name, so renaming those
 * members breaks these tests. Settings such as ItemList.Note.DateValue, the connection status and
 * the language are process-wide, which is why the language test restores English in a finally
 * block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.XtraBars;
using PELDEBEX.Client.Access.Event;
using PELDEBEX.Client.Config;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.DateBrowser.EventArgs;
using PELDEBEX.Client.Language;
using PELDEBEX.Client.Note.ListPanel;
using PELDEBEX.Library.BaseWorker;
using PELDEBEX.Library.CommonLibrary;
using PELDEBEX.ServerCluster.Common;
using Xunit;

namespace PELDEBEX.Tests
{
    /// <summary>
    /// Loading the list, its menus, date range and language.
    /// </summary>
    public class NoteListTests
    {
        [Fact]
        public void Load_ListsNotesNewestFirst_AndTheSameEntityAgainDoesNotReload()
        {
            Ui.Run(() =>
            {
                using (Session session = Session.Loaded())
                {
                    // Four notes are listed after loading; QueryDB returns the same four in
                    // reverse order.
                    Assert.Equal(new[] { "Brief", "Call", "Draft", "Plan" }, session.Subjects());
                    // Only visible columns with a non-blank caption are compared, in the order the
                    // Columns dictionary enumerates them.
                    Assert.Equal(new[] { "Subject", "Checked Out", "Creation Date", "Modified Date", "Created By" },
                        session.List.Columns.Values.Where(c => c.Visible && c.Caption.Trim() != "").Select(c => c.Caption));

                    // Plan's link to the company is removed on the server, and the same company
                    // and folder are loaded again. Plan is still listed, so loading an entity that
                    // is already shown does not query the server again.
                    session.Server.ItemRelationDB.Remove(new EntityBase(EntityType.Company, Session.Acme), ItemType.Note, Session.Plan);
                    session.Load(Session.Args(EntityType.Company, Session.Acme, EntityType.Folder, Session.Folder));
                    Assert.Contains("Plan", session.Subjects());
                }
            });
        }

        /// <summary>
        /// Subclass that lets the test call QueryWorker.QueryDB directly.
        /// </summary>
        private class CompanyQuery : QueryWorker
        {
            public CompanyQuery() : base(null)
            {
            }

            public List<string> Subjects(EntityType type, Guid id)
            {
                // The widest DateTime range keeps the date filter from excluding any note; only
                // the subjects are kept, in QueryDB's order.
                return QueryDB(new QueryParam(new EntityBase(type, id), null, DateTime.MinValue, DateTime.MaxValue))
                    .Select(a => a.Note.Subject).ToList();
            }
        }

        [Fact]
        public void QueryDB_MergesContactNotesAfterTheCompanysOwnEachOnce()
        {
            Ui.Run(() =>
            {
                using (new Session())
                {
                    CompanyQuery query = new CompanyQuery();
                    // The company's own notes, Plan and Draft, come first, followed by Call and
                    // Brief, which belong to contact Ann as the next line shows. Each subject
                    // appears once.
                    Assert.Equal(new[] { "Plan", "Draft", "Call", "Brief" }, query.Subjects(EntityType.Company, Session.Acme));
                    Assert.Equal(new[] { "Call", "Brief" }, query.Subjects(EntityType.Contact, Session.Ann));
                }
            });
        }

        [Fact]
        public void RefreshData_NarrowsSharedEntitiesByAProjectThatDoesNotShare_AndQueriesTheSystemEntity()
        {
            Ui.Run(() =>
            {
                using (Session session = new Session())
                {
                    // The same contact is loaded through a SHARING relation, first to
                    // ClosedProject and then to OpenProject. Through ClosedProject only Brief is
                    // listed, while OpenProject lists both Brief and Call.
                    session.Load(Session.Args(EntityType.Contact, Session.AnnInClosed, EntityType.PROJECT, Session.ClosedProject, EntityRelationType.SHARING));
                    Assert.Equal(new[] { "Brief" }, session.Subjects());
                    session.Load(Session.Args(EntityType.Contact, Session.AnnInOpen, EntityType.PROJECT, Session.OpenProject, EntityRelationType.SHARING));
                    Assert.Equal(new[] { "Brief", "Call" }, session.Subjects());
                }
            });
        }

        [Fact]
        public void DateRange_IsClampedToTheSqlRange()
        {
            Ui.Run(() =>
            {
                using (Session session = new Session())
                {
                    // DateFrom and DateTo are non-public properties of ctrlNoteList, so reflection
                    // reads them from the module instance.
                    Func<string, DateTime> date = name => (DateTime)typeof(ctrlNoteList).GetProperty(name,
                        System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(session.Module);
                    // With no range chosen, the dates are the SQL limits from Constants and not
                    // DateTime.MinValue or MaxValue.
                    Assert.Equal(Constants.SqlMinimumDateTime, date("DateFrom"));
                    Assert.Equal(Constants.SqlMaximumDateTime, date("DateTo"));
                    // Last7Days counts today as one of the seven days. On day D the range runs
                    // from D-6 at midnight to D+1 at midnight, so all of today falls inside it.
                    ItemList.Note.DateValue = new DateBrowserValue { Range = DateRange.Last7Days };
                    Assert.Equal(DateTime.Today.AddDays(-6), date("DateFrom"));
                    Assert.Equal(DateTime.Today.AddDays(1), date("DateTo"));
                }
            });
        }

        [Fact]
        public void Menus_FollowTheSelection_DeleteNeedsThePermission_CommentsNeedTheLicence()
        {
            Ui.Run(() =>
            {
                // alice and bob see the same Open and Comment states, but only alice sees Remove.
                // Comment stays disabled and hidden for both users.
                foreach (string user in new[] { "alice", "bob" })
                    using (Session session = Session.Loaded(user))
                    {
                        session.Select("Brief", "Call");
                        Assert.True(session.Field<BarButtonItem>("m_mnuOpen").Enabled);
                        Assert.False(session.Field<BarButtonItem>("m_mnuComment").Enabled);
                        Assert.Equal(BarItemVisibility.Never, session.Field<BarButtonItem>("m_mnuComment").Visibility);
                        Assert.Equal(user == "alice" ? BarItemVisibility.Always : BarItemVisibility.Never,
                            session.Field<BarButtonItem>("m_mnuRemove").Visibility);
                    }
            });
        }

        [Fact]
        public void PickingADateRange_SetsTheCaption_SavesIt_Reloads_AndTheDayChangeReloadsWhenReady()
        {
            Ui.Run(() =>
            {
                using (Session session = Session.Loaded())
                {
                    System.Windows.Forms.ListBox ranges = Ui.Controls(session.Field<PopupControlContainer>("m_ppuDateBrowser"))
                        .OfType<System.Windows.Forms.ListBox>().Single();
                    // The popup's only ListBox is indexed by the DateRange value. Choosing Today
                    // renames the bar button, writes the range to the config file and reloads the
                    // list, which ends up empty.
                    ranges.SelectedIndex = (int)DateRange.Today;
                    Ui.Settle();
                    Assert.Equal("Today", session.Field<BarButtonItem>("m_mnuDateBrowser").Caption);
                    Assert.Contains("<Range>Today</Range>", System.IO.File.ReadAllText(ItemList.ConfigFile));
                    Assert.Empty(session.Subjects());

                    // The range is reset to the default, and m_curTime is moved back a day so the
                    // module sees the date as changed.
                    ItemList.Note.DateValue = new DateBrowserValue();
                    typeof(ctrlNoteList).GetField("m_curTime", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                        .SetValue(session.Module, DateTime.Now.AddDays(-1));
                    // While disconnected, the day change must not reload the list. The sleep gives
                    // the module's day check time to run before the assertion.
                    ClientEvent.InstanceOf().IfConnected = ConnectionStatus.DISCONNECTED;
                    System.Threading.Thread.Sleep(1100);
                    Ui.Settle();
                    Assert.Empty(session.Subjects());
                    // Once the status is READY, the pending reload runs and lists all four notes
                    // under the "All" caption.
                    ClientEvent.InstanceOf().IfConnected = ConnectionStatus.READY;
                    Ui.WaitFor(() => session.Subjects().Count == 4);
                    Assert.Equal("All", session.Field<BarButtonItem>("m_mnuDateBrowser").Caption);
                }
            });
        }

        [Fact]
        public void LanguageSwitch_ChangesCaptionsHintsAndColumns()
        {
            Ui.Run(() =>
            {
                using (Session session = Session.Loaded())
                {
                    try
                    {
                        // LanguageService is global, so the finally block switches back to "en"
                        // even when an assertion fails.
                        LanguageService.SetLanguage("zh-CN");
                        Ui.Settle();
                        Assert.Equal("查看(&V)", session.Field<BarButtonItem>("m_mnuOpen").Caption);
                        Assert.Equal("删除所选笔记", session.Field<BarButtonItem>("m_mnuRemove").Hint);
                        Assert.Equal("主题", session.List.Columns["Subject"].Caption);
                    }
                    finally
                    {
                        LanguageService.SetLanguage("en");
                    }
                }
            });
        }
    }
}
