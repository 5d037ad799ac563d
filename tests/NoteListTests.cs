using System.Collections.Generic;
using PELDEBEX.ServerCluster.Common;
using Xunit;

namespace PELDEBEX.Tests
{
    public class NoteListTests
    {
        [Fact]
        public void Load_ListsCompanyThenContactNotesNewestFirst()
        {
            Ui.Run(() =>
            {
                using (Session session = new Session())
                {
                    session.Load(Session.Args(EntityType.Company, Session.Acme, EntityType.Folder, Session.Folder));
                    Assert.Equal(new List<string> { "Brief", "Call", "Draft", "Plan" }, session.Subjects());
                }
            });
        }
    }
}
