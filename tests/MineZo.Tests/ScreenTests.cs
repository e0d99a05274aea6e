/*
 * Runs the module's ASP.NET pages in a separate application domain built by ApplicationHost over a
 * prepared site folder, and drives them with raw GET and POST requests. Host lives in that domain
 * and is reached through remoting. It pushes each request through HttpRuntime, waits for the
 * request to end, and keeps the session cookie. Successive requests from every test in the class
 * therefore share one session. ScreenTests scrapes the hidden fields and control names from each
 * page to post forms back as a browser would. It then reads module settings and CRM tracking state
 * through Host to check what the screens stored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using Crm2011_DNN_Integration;
using DotNetNuke.Entities.Modules;
using Obdanor.Modules.MineZo;
using Xunit;

namespace MineZo.Tests
{
    /// <summary>Runs in the host example's application domain: serves a request to Default.aspx, GET or POST, in one browser session.</summary>
    public class Host : MarshalByRefObject
    {
        /// <summary>
        /// Holds only the name=value part of the last Set-Cookie; it is sent on every later request
        /// through this Host.
        /// </summary>
        string sessionCookie;

        /// <summary>
        /// A null lease never expires, so the test domain's proxy stays valid however long the
        /// tests take.
        /// </summary>
        public override object InitializeLifetimeService() { return null; }

        /// <returns>The redirect address (or "") and the page.</returns>
        public string[] Serve(string query, string form)
        {
            StringWriter page = new StringWriter();
            Request request = new Request(query, page, form) { Cookie = sessionCookie };
            HttpRuntime.ProcessRequest(request);
            // ProcessRequest may return before the page finishes. Waiting for EndOfRequest's
            // signal ensures the output and headers are complete before they are read.
            request.Done.WaitOne();
            sessionCookie = request.Cookie;
            // A redirect yields its Location as the first element, otherwise "".
            return new[] { request.Location ?? "", page.ToString() };
        }

        public string Setting(int moduleId, string name)
        {
            // The wrong-password test expects null here for a setting never saved.
            return (string)new ModuleController().GetModuleSettings(moduleId)[name];
        }

        /// <summary>Settings as the Edit screen leaves them on a configured module.</summary>
        public void Configure(int moduleId, string entityIds)
        {
            // Flattened name/value pairs matching a finished Edit flow, with the password stored
            // through ProtectPassword as the screen stores it.
            string[] settings = { "ServerUrl", "http://crm.test", "Username", "admin", "Password", MineZoController.ProtectPassword("s3cret"), "OrganizationId", "alpha",
                "EntityIds", entityIds, "Entities", "Account", "NumberOfDays", "5", "FeedsDisplay", "2" };
            // Steps by two, so settings[i] is a name and settings[i + 1] its value.
            for (int i = 0; i < settings.Length; i += 2)
            {
                new ModuleController().UpdateModuleSetting(moduleId, settings[i], settings[i + 1]);
            }
        }

        public bool IsTracked(string entityId)
        {
            // Opens its own connection inside the site's domain to read the tracking flag the
            // screens wrote.
            Connection connection = new Connection();
            connection.ConnectToCrm("http://crm.test", "admin", "s3cret");
            connection.InitializeOrganizationService("alpha");
            return connection.ValueOfIsChecked(entityId);
        }

        class Request : SimpleWorkerRequest
        {
            readonly byte[] body;
            public readonly ManualResetEvent Done = new ManualResetEvent(false);
            public string Location, Cookie;

            public Request(string query, TextWriter output, string form) : base("Default.aspx", query, output)
            {
                // A null form means GET; an empty string still means POST with an empty body.
                body = form == null ? null : Encoding.UTF8.GetBytes(form);
            }

            public override string GetHttpVerbName() { return body == null ? "GET" : "POST"; }
            public override byte[] GetPreloadedEntityBody() { return body; }
            /// <summary>
            /// The whole body is preloaded, so the runtime never asks to read more.
            /// </summary>
            public override bool IsEntireEntityBodyIsPreloaded() { return true; }

            public override string GetKnownRequestHeader(int index)
            {
                // A posted body needs its content type and length for ASP.NET to parse the form.
                // The cookie goes out on every request, null before the first Set-Cookie.
                if (body != null && index == HeaderContentType) return "application/x-www-form-urlencoded";
                if (body != null && index == HeaderContentLength) return body.Length.ToString();
                if (index == HeaderCookie) return Cookie;
                return base.GetKnownRequestHeader(index);
            }

            public override void SendKnownResponseHeader(int index, string value)
            {
                if (index == HeaderLocation) Location = value;
                // Keeps the text before the first ';', so "ASP.NET_SessionId=abc; path=/;
                // HttpOnly" becomes "ASP.NET_SessionId=abc".
                if (index == HeaderSetCookie) Cookie = value.Split(';')[0];
                base.SendKnownResponseHeader(index, value);
            }

            /// <summary>
            /// Signals after the base has finished, so Serve resumes only on a complete response.
            /// </summary>
            public override void EndOfRequest() { base.EndOfRequest(); Done.Set(); }
        }
    }

    /// <summary>The host example as run.sh assembles it for the tests (.site-test, with crm-test.xml).</summary>
    public class SiteFixture
    {
        public readonly Host Host;

        public SiteFixture()
        {
            // Five levels up from the test output directory.
            string site = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../.site-test"));
            // CreateApplicationHost must load Host from the site's own bin, so this assembly is
            // copied there, overwriting any older copy.
            File.Copy(typeof(Host).Assembly.Location, Path.Combine(site, "bin", Path.GetFileName(typeof(Host).Assembly.Location)), true);
            // The result is a proxy to a Host inside the new domain.
            Host = (Host)ApplicationHost.CreateApplicationHost(typeof(Host), "/", site);
        }
    }

    /// <summary>The screens through ASP.NET's runtime on the host example's pages; each test has a module of its own.</summary>
    public class ScreenTests : IClassFixture<SiteFixture>
    {
        readonly Host host;

        public ScreenTests(SiteFixture site) { host = site.Host; }

        string Get(string query) { return host.Serve(query, null)[1]; }

        /// <summary>Posts the page's form back with the hidden fields and the given "name suffix=value" fields.</summary>
        string[] Post(string query, string page, params string[] fields)
        {
            Dictionary<string, string> form = new Dictionary<string, string>();
            // Carries over ASP.NET's hidden fields, such as __VIEWSTATE, HTML-decoded, so the
            // postback is accepted.
            foreach (Match hidden in Regex.Matches(page, "name=\"(__\\w+)\" id=\"__\\w+\" value=\"([^\"]*)\""))
            {
                form[hidden.Groups[1].Value] = HttpUtility.HtmlDecode(hidden.Groups[2].Value);
            }
            foreach (string field in fields)
            {
                string[] pair = field.Split(new[] { '=' }, 2);
                // Names beginning "__" are used as given. Any other suffix maps to the first name
                // attribute ending in it, so "tbUsername" finds the longer naming-container name.
                // No match gives the key "". Splitting in two lets values contain '='.
                form[pair[0].StartsWith("__") ? pair[0] : Regex.Match(page, "name=\"([^\"]*" + Regex.Escape(pair[0]) + ")\"").Groups[1].Value] = pair[1];
            }
            // Keys and values are URL-encoded and joined with '&', as a browser posts a form.
            return host.Serve(query, string.Join("&", form.Select(f => HttpUtility.UrlEncode(f.Key) + "=" + HttpUtility.UrlEncode(f.Value))));
        }

        [Fact]
        public void Edit_authenticate_list_save_display_configures_the_module()
        {
            const string edit = "ctl=Edit&mid=2";
            string page = Post(edit, Get(edit), "tbServerurl=http://crm.test", "tbUsername=admin", "tbPassword=s3cret", "btnAuthenticate=Authenticate")[1];
            Assert.Contains("Authentication Successful", page);
            Assert.Contains("<option value=\"beta\">Beta Inc</option>", page);
            // The stored password must not hold the plain text.
            Assert.DoesNotContain("s3cret", host.Setting(2, "Password"));

            // Setting __EVENTTARGET to the link's name fires its postback as a click would.
            page = Post(edit, page, "ddlOrganization=alpha", "__EVENTTARGET=module$lbList")[1];
            Assert.Equal(new[] { "Account", "Contact", "Lead" }, Regex.Matches(page, "lblEntity_\\d+\">(\\w+)<").Cast<Match>().Select(m => m.Groups[1].Value));
            // Saving with no box checked returns the prompt instead of the display step.
            Assert.Contains("Please Select CRM Entities", Post(edit, page, "btnSaveEntity=Save")[1]);

            // Meanwhile another module lists organization beta; module 2 still saves into alpha.
            string other = Post("ctl=Edit&mid=9", Get("ctl=Edit&mid=9"), "tbServerurl=http://crm.test", "tbUsername=admin", "tbPassword=s3cret", "btnAuthenticate=Authenticate")[1];
            Post("ctl=Edit&mid=9", other, "ddlOrganization=beta", "__EVENTTARGET=module$lbList");

            // The checked rows hold Account and Contact, as the stored ids and names confirm.
            string saved = Post(edit, page, "ctl02$cbEntity=on", "ctl03$cbEntity=on", "btnSaveEntity=Save")[1];
            Assert.Contains("tbDays", saved);
            Assert.Equal("alpha", host.Setting(2, "OrganizationId"));
            Assert.Equal("00000000-0000-0000-0000-0000000000a1,00000000-0000-0000-0000-0000000000a2", host.Setting(2, "EntityIds"));
            Assert.Equal("Account,Contact", host.Setting(2, "Entities"));
            // The selection is inserted once, so both new records are stored alike; saving it again tracks both.
            Assert.Equal(host.IsTracked("00000000-0000-0000-0000-0000000000a1"), host.IsTracked("00000000-0000-0000-0000-0000000000a2"));
            page = Post(edit, page, "ctl02$cbEntity=on", "ctl03$cbEntity=on", "btnSaveEntity=Save")[1];
            Assert.True(host.IsTracked("00000000-0000-0000-0000-0000000000a1") && host.IsTracked("00000000-0000-0000-0000-0000000000a2"));

            // Display redirects to the site root, so the Location header is checked rather than
            // the page.
            Assert.Equal("/Default.aspx", Post(edit, page, "tbDays=5", "tbNumberFeeds=2", "btnDisplay=Display")[0]);
            Assert.Equal("5", host.Setting(2, "NumberOfDays"));
            Assert.Equal("2", host.Setting(2, "FeedsDisplay"));
        }

        [Fact]
        public void Edit_with_a_wrong_password_shows_authentication_failed()
        {
            const string edit = "ctl=Edit&mid=3";
            string page = Post(edit, Get(edit), "tbServerurl=http://crm.test", "tbUsername=admin", "tbPassword=nope", "btnAuthenticate=Authenticate")[1];
            Assert.Contains("Authentication Failed", page);
            // Failed authentication leaves the server address unsaved.
            Assert.Null(host.Setting(3, "ServerUrl"));
        }

        [Fact]
        public void Edit_links_of_a_configured_module_show_each_step()
        {
            const string edit = "ctl=Edit&mid=5";
            host.Configure(5, "00000000-0000-0000-0000-0000000000a1");
            string page = Get(edit);
            Assert.Contains("lbDisplay", page);
            // A configured module opens on the step links instead of the login form.
            Assert.DoesNotContain("tbServerurl", page);
            Assert.Contains("tbDays", Post(edit, page, "__EVENTTARGET=module$lbDisplay")[1]);
            Assert.Contains("<option value=\"alpha\">Alpha Ltd</option>", Post(edit, page, "__EVENTTARGET=module$lbOrganization")[1]);
            Assert.Contains("tbServerurl", Post(edit, page, "__EVENTTARGET=module$lbAuthentication")[1]);
        }

        [Fact]
        public void Settings_update_saves_the_template_and_loading_shows_it()
        {
            Post("ctl=Settings&mid=4", Get("ctl=Settings&mid=4"), "txtTemplate=Feeds & more", "btnUpdate=Update");
            Assert.Contains("Feeds &amp; more</textarea>", Get("ctl=Settings&mid=4"));
        }

        [Fact]
        public void View_shows_the_selected_entities_feeds_and_hides_those_past_FeedsDisplay()
        {
            host.Configure(6, "00000000-0000-0000-0000-0000000000a1");
            string page = Get("mid=6");
            // Index 0 is the text before the first table body; bodies[1] to bodies[3] follow in
            // page order.
            string[] bodies = page.Split(new[] { "<tbody" }, StringSplitOptions.None);
            Assert.Contains("Newest", bodies[1]);
            Assert.Contains("Acme &amp; &lt;Co&gt; updated", bodies[1]);
            Assert.Contains("class = 'section'>", bodies[2]);
            Assert.Contains("Older assigned", bodies[2]);
            Assert.Contains("class='flip'", bodies[3]);
            // Jane's feed belongs to a contact, and module 6 selects only the Account entity.
            Assert.DoesNotContain("Jane", page);
            Assert.DoesNotContain("Oldest", page);

            // Module 7 was never configured.
            page = Get("mid=7");
            Assert.DoesNotContain("tblCRM", page);
            Assert.DoesNotContain("NormalRed", page);
        }

        [Fact]
        public void View_action_links_to_the_edit_screen()
        {
            // The query's '&' is HTML-escaped as "&amp;" in the link.
            Assert.Contains("<a href=\"/Default.aspx?ctl=Edit&amp;mid=8\">Add Content</a>", Get("mid=8"));
        }

        [Fact]
        public void Host_imports_exports_and_searches_the_module_items()
        {
            // Imported items stay in the database, so a random module id keeps them apart from
            // earlier runs.
            string mid = "mid=" + new Random().Next(1000000, int.MaxValue);
            const string xml = "<MineZos><MineZo><content>a &lt; b &amp; c</content></MineZo></MineZos>";
            Post("ctl=Import&" + mid, Get("ctl=Import&" + mid), "importXml=" + xml, "btnImport=Import");
            Assert.Contains(HttpUtility.HtmlEncode(xml), Get("ctl=Export&" + mid));
            // Assert.Matches treats the text as a pattern; it has no special characters, so it
            // matches literally.
            Assert.Matches(": a &lt; b &amp; c\n", Get("ctl=Search&" + mid));
        }
    }
}
