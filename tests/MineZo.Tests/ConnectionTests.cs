/*
 * Drives Connection the way the screens do: ConnectToCrm with an address and credentials, then
 * InitializeOrganizationService with one organization key, before any entity, tracking or feed
 * call. Each test builds its own Connection, so only what the CRM side keeps carries from one save
 * to the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Crm2011_DNN_Integration;
using Xunit;

namespace MineZo.Tests
{
    /// <summary>Connection as the Edit and View screens call it, on crm-test.xml through the CRM stand-in.</summary>
    public class ConnectionTests
    {
        const string Url = "http://crm.test";
        static readonly Guid Account = new Guid("00000000-0000-0000-0000-0000000000a1");
        static readonly Guid Contact = new Guid("00000000-0000-0000-0000-0000000000a2");
        static readonly Guid Lead = new Guid("00000000-0000-0000-0000-0000000000a3");

        static Connection Connect(string organization)
        {
            Connection connection = new Connection();
            // Fails at once if login gives null, so later failures point past authentication.
            Assert.NotNull(connection.ConnectToCrm(Url, "admin", "s3cret"));
            connection.InitializeOrganizationService(organization);
            return connection;
        }

        [Fact]
        public void ConnectToCrm_lists_the_organisations_by_friendly_name()
        {
            SortedDictionary<string, string> organizations = new Connection().ConnectToCrm(Url, "admin", "s3cret");
            // SortedDictionary orders by key, so friendly names come out alphabetically, each
            // paired with its organization key.
            Assert.Equal(new[] { "Alpha Ltd=alpha", "Beta Inc=beta" }, organizations.Select(o => o.Key + "=" + o.Value));
        }

        [Theory]
        [InlineData(Url, "admin", "wrong")]
        [InlineData("http://other.test", "admin", "s3cret")]
        [InlineData(Url, "", "s3cret")]
        public void ConnectToCrm_gives_null_when_refused(string url, string username, string password)
        {
            // Covers a wrong password, an unknown address and an empty user name.
            Assert.Null(new Connection().ConnectToCrm(url, username, password));
        }

        [Fact]
        public void GetEntities_keeps_only_the_entities_that_pass_every_filter()
        {
            SortedDictionary<string, Guid> entities = Connect("alpha").GetEntities("alpha");
            Assert.Equal(new[] { "Account", "Contact", "Lead" }, entities.Keys);
            // The Guids must line up with the sorted names, so their order follows the name order.
            Assert.Equal(new[] { Account, Contact, Lead }, entities.Values);
        }

        [Fact]
        public void InsertIntoCRM_tracks_the_new_selection_and_untracks_what_was_left_out()
        {
            Connection connection = Connect("alpha");
            connection.InsertIntoCRM(new Dictionary<string, Guid> { { "Account", Account }, { "Contact", Contact } });
            // Records created by the first save carry no new_istracked flag.
            Assert.False(connection.ValueOfIsChecked(Account.ToString()));

            // Contact already exists, so this save tracks it; Lead is new and starts untracked;
            // Account, left out, is untracked.
            connection.InsertIntoCRM(new Dictionary<string, Guid> { { "Contact", Contact }, { "Lead", Lead } });
            Assert.False(connection.ValueOfIsChecked(Account.ToString()));
            Assert.True(connection.ValueOfIsChecked(Contact.ToString()));
            Assert.False(connection.ValueOfIsChecked(Lead.ToString()));

            // Account and Lead both exist now and become tracked, while Contact, left out, is
            // untracked.
            connection.InsertIntoCRM(new Dictionary<string, Guid> { { "Account", Account }, { "Lead", Lead } });
            Assert.True(connection.ValueOfIsChecked(Account.ToString()));
            Assert.False(connection.ValueOfIsChecked(Contact.ToString()));
            Assert.True(connection.ValueOfIsChecked(Lead.ToString()));
        }

        [Fact]
        public void GetCrmFeedsBetweenTime_gives_the_window_newest_first_in_local_time()
        {
            // The window runs from five days back to eighteen hours back (0.75 day).
            List<CRMFeed> feeds = Connect("alpha").GetCrmFeedsBetweenTime(DateTime.Now.AddDays(-5), DateTime.Now.AddDays(-0.75));
            Assert.Equal(new[] { "Acme & <Co>", "Jane", "Older" }, feeds.Select(f => f.Name));
            Assert.Equal(new Guid("10000000-0000-0000-0000-000000000003"), feeds[1].RecordId);
            Assert.Equal(Contact, feeds[1].EntityId);
            Assert.Equal("deleted", feeds[1].Feed);
            Assert.Equal("contact", feeds[1].EntityName);
            Assert.Equal(DateTimeKind.Local, feeds[0].Timestamp.Kind);
            // The newest feed should lie about a day back, within 0.01 day (about 14 minutes)
            // either side.
            Assert.InRange(feeds[0].Timestamp, DateTime.Now.AddDays(-1.01), DateTime.Now.AddDays(-0.99));
        }
    }
}
