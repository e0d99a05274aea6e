// Stand-in for DotNetNuke, the portal that loads the module (no registry serves it). It holds only the
// members that the module calls, working for real against the running program's config (web.config or
// the test assembly's config); module settings live in memory for the life of the process. The host
// example in stubs/host does the rest of the portal's part.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.UI;
using System.Xml;
using System.Xml.Linq;
using DotNetNuke.Common;
using DotNetNuke.Entities.Modules.Actions;
using DotNetNuke.Framework.Providers;
using DotNetNuke.Services.Search;

namespace DotNetNuke.Common
{
    public static class Globals
    {
        /// <summary>The address of the page that shows the module's view.</summary>
        public static string NavigateURL()
        {
            // Gives the request path as it stands, with no query string; DotNetNuke's NavigateURL
            // builds the address of the current tab from the portal's URL settings.
            return HttpContext.Current.Request.Path;
        }

        public static XmlNode GetContent(string content, string contentType)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(content);
            return document.SelectSingleNode(contentType);
        }
    }
}

namespace DotNetNuke.Common.Utilities
{
    public static class Null
    {
        public const int NullInteger = -1;

        public static object GetNull(object field, object objDBNull)
        {
            // Only null, -1 and DateTime.MinValue give objDBNull here; DotNetNuke's Null also
            // turns its null values for other types, such as decimal and double, into objDBNull.
            return field == null || field.Equals(NullInteger) || field.Equals(DateTime.MinValue) ? objDBNull : field;
        }
    }

    public static class XmlUtils
    {
        public static string XMLEncode(string value)
        {
            return System.Security.SecurityElement.Escape(value);
        }
    }

    public static class Config
    {
        /// <summary>The connection string that the default data provider names.</summary>
        public static string GetConnectionString()
        {
            ProviderConfiguration configuration = ProviderConfiguration.GetProviderConfiguration("data");
            Provider provider = (Provider)configuration.Providers[configuration.DefaultProvider];
            ConnectionStringSettings setting = ConfigurationManager.ConnectionStrings[provider.Attributes["connectionStringName"] ?? "SiteSqlServer"];
            return setting == null ? "" : setting.ConnectionString;
        }
    }

    /// <summary>Fills objects from a reader, column to property by name, and closes the reader.</summary>
    public static class CBO
    {
        public static List<T> FillCollection<T>(IDataReader dr)
        {
            List<T> objects = new List<T>();
            using (dr)
            {
                while (dr.Read())
                {
                    objects.Add((T)CreateObject(typeof(T), dr));
                }
            }
            return objects;
        }

        public static object FillObject(IDataReader dr, Type objType)
        {
            using (dr)
            {
                return dr.Read() ? CreateObject(objType, dr) : null;
            }
        }

        static object CreateObject(Type objType, IDataReader dr)
        {
            object obj = Activator.CreateInstance(objType);
            for (int i = 0; i < dr.FieldCount; i++)
            {
                PropertyInfo property = objType.GetProperty(dr.GetName(i), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (property != null && property.CanWrite && !dr.IsDBNull(i))
                {
                    // Convert.ChangeType throws InvalidCastException for an enum or nullable
                    // property, or a Guid property read from a text column, whereas DotNetNuke's
                    // CBO fills such properties.
                    property.SetValue(obj, Convert.ChangeType(dr.GetValue(i), property.PropertyType), null);
                }
            }
            return obj;
        }
    }
}

namespace DotNetNuke.Framework
{
    public static class Reflection
    {
        /// <summary>Creates ObjectNamespace + "." + the default provider of that type, from ObjectNamespace's assembly unless one is named.</summary>
        public static object CreateObject(string ObjectProviderType, string ObjectNamespace, string ObjectAssemblyName)
        {
            ProviderConfiguration configuration = ProviderConfiguration.GetProviderConfiguration(ObjectProviderType);
            string assembly = string.IsNullOrEmpty(ObjectAssemblyName) ? ObjectNamespace : ObjectAssemblyName;
            return Activator.CreateInstance(Type.GetType(ObjectNamespace + "." + configuration.DefaultProvider + ", " + assembly, true));
        }
    }
}

namespace DotNetNuke.Framework.Providers
{
    public class Provider
    {
        public Provider() { Attributes = new NameValueCollection(); }
        public NameValueCollection Attributes { get; private set; }
    }

    public class ProviderConfiguration
    {
        public ProviderConfiguration() { Providers = new Hashtable(); }
        public string DefaultProvider { get; set; }
        public Hashtable Providers { get; private set; }

        /// <summary>The config section dotnetnuke/{strProvider}.</summary>
        public static ProviderConfiguration GetProviderConfiguration(string strProvider)
        {
            return (ProviderConfiguration)ConfigurationManager.GetSection("dotnetnuke/" + strProvider);
        }
    }

    /// <summary>Reads a section &lt;data defaultProvider="..."&gt;&lt;providers&gt;&lt;add name="..." .../&gt;.</summary>
    public class ProviderConfigurationHandler : IConfigurationSectionHandler
    {
        public object Create(object parent, object configContext, XmlNode section)
        {
            ProviderConfiguration configuration = new ProviderConfiguration { DefaultProvider = section.Attributes["defaultProvider"].Value };
            foreach (XmlElement add in section.SelectNodes("providers/add"))
            {
                Provider provider = new Provider();
                foreach (XmlAttribute attribute in add.Attributes)
                {
                    provider.Attributes[attribute.Name] = attribute.Value;
                }
                configuration.Providers[provider.Attributes["name"]] = provider;
            }
            return configuration;
        }
    }
}

namespace DotNetNuke.Entities.Modules
{
    public class ModuleInfo
    {
        public int ModuleID { get; set; }
        public string ModuleTitle { get; set; }
    }

    public interface ISearchable
    {
        SearchItemInfoCollection GetSearchItems(ModuleInfo ModInfo);
    }

    public interface IPortable
    {
        string ExportModule(int ModuleID);
        void ImportModule(int ModuleID, string Content, string Version, int UserID);
    }

    public interface IActionable
    {
        ModuleActionCollection ModuleActions { get; }
    }

    /// <summary>Module and tab module settings, kept in memory for the life of the process.</summary>
    public class ModuleController
    {
        static readonly Dictionary<int, Hashtable> moduleSettings = new Dictionary<int, Hashtable>();
        static readonly Dictionary<int, Hashtable> tabModuleSettings = new Dictionary<int, Hashtable>();

        public Hashtable GetModuleSettings(int ModuleId) { return Get(moduleSettings, ModuleId); }
        public Hashtable GetTabModuleSettings(int TabModuleId) { return Get(tabModuleSettings, TabModuleId); }
        public void UpdateModuleSetting(int ModuleId, string SettingName, string SettingValue) { Set(moduleSettings, ModuleId, SettingName, SettingValue); }
        public void UpdateTabModuleSetting(int TabModuleId, string SettingName, string SettingValue) { Set(tabModuleSettings, TabModuleId, SettingName, SettingValue); }

        static Hashtable Get(Dictionary<int, Hashtable> store, int id)
        {
            lock (store)
            {
                Hashtable settings;
                return store.TryGetValue(id, out settings) ? new Hashtable(settings) : new Hashtable();
            }
        }

        static void Set(Dictionary<int, Hashtable> store, int id, string name, string value)
        {
            lock (store)
            {
                if (!store.ContainsKey(id))
                {
                    store[id] = new Hashtable();
                }
                store[id][name] = value;
            }
        }
    }

    public class PortalModuleBase : UserControl
    {
        int lastActionId;

        public int ModuleId { get; set; }
        public int TabModuleId { get; set; }

        /// <summary>The module's settings and its tab module settings together.</summary>
        public Hashtable Settings
        {
            get
            {
                ModuleController controller = new ModuleController();
                Hashtable settings = controller.GetModuleSettings(ModuleId);
                foreach (DictionaryEntry setting in controller.GetTabModuleSettings(TabModuleId))
                {
                    settings[setting.Key] = setting.Value;
                }
                return settings;
            }
        }

        public string LocalResourceFile
        {
            get { return TemplateSourceDirectory + "/App_LocalResources/" + Path.GetFileName(AppRelativeVirtualPath); }
        }

        public string EditUrl()
        {
            // Puts ctl and mid in a query string on the request path; DotNetNuke's EditUrl goes
            // through NavigateURL with the tab ID, which can give a path with no query string.
            return Globals.NavigateURL() + "?ctl=Edit&mid=" + ModuleId;
        }

        public int GetNextActionID()
        {
            return ++lastActionId;
        }
    }

    public class ModuleSettingsBase : PortalModuleBase
    {
        public Hashtable TabModuleSettings
        {
            get { return new ModuleController().GetTabModuleSettings(TabModuleId); }
        }

        public virtual void LoadSettings() { }
        public virtual void UpdateSettings() { }
    }
}

namespace DotNetNuke.Entities.Modules.Actions
{
    using DotNetNuke.Security;

    public class ModuleAction
    {
        public int ID { get; set; }
        public string Title { get; set; }
        public string CommandName { get; set; }
        public string Url { get; set; }
    }

    public class ModuleActionCollection : List<ModuleAction>
    {
        public ModuleAction Add(int ID, string Title, string CmdName, string CmdArg, string Icon, string Url, bool UseActionEvent, SecurityAccessLevel Secure, bool Visible, bool NewWindow)
        {
            // Keeps only ID, Title, CmdName and Url and drops CmdArg, Icon, UseActionEvent,
            // Secure, Visible and NewWindow, so neither access level nor visibility hides an
            // action here, unlike DotNetNuke.
            ModuleAction action = new ModuleAction { ID = ID, Title = Title, CommandName = CmdName, Url = Url };
            Add(action);
            return action;
        }
    }
}

namespace DotNetNuke.Security
{
    public enum SecurityAccessLevel { Anonymous, View, Edit, Admin, Host }
}

namespace DotNetNuke.Services.Exceptions
{
    public static class Exceptions
    {
        /// <summary>Logs the error and shows it in the module's place.</summary>
        public static void ProcessModuleLoadException(Control ctrl, Exception exc)
        {
            // Writes the exception to standard error and adds its encoded message to the control;
            // DotNetNuke records it in its event log and shows its own module error message.
            Console.Error.WriteLine(exc);
            ctrl.Controls.Add(new LiteralControl("<div class=\"NormalRed\">Error: " + HttpUtility.HtmlEncode(exc.Message) + "</div>"));
        }
    }
}

namespace DotNetNuke.Services.Localization
{
    public static class Localization
    {
        /// <summary>The value of key in the resource file resourceFile + ".resx", or null.</summary>
        public static string GetString(string key, string resourceFile)
        {
            // Reads only the neutral file resourceFile + ".resx" on every call, with no culture
            // lookup, fallback or caching; DotNetNuke tries the current culture's file first.
            string file = HttpContext.Current.Server.MapPath(resourceFile + ".resx");
            XElement data = File.Exists(file) ? XElement.Load(file).Elements("data").FirstOrDefault(d => (string)d.Attribute("name") == key) : null;
            return data == null ? null : (string)data.Element("value");
        }
    }
}

namespace DotNetNuke.Services.Search
{
    public class SearchItemInfo
    {
        public SearchItemInfo(string Title, string Description, int Author, DateTime PubDate, int ModuleID, string SearchKey, string Content, string GUID)
        {
            this.Title = Title;
            this.Description = Description;
            this.Author = Author;
            this.PubDate = PubDate;
            this.ModuleId = ModuleID;
            this.SearchKey = SearchKey;
            this.Content = Content;
            this.GUID = GUID;
        }
        public string Title { get; set; }
        public string Description { get; set; }
        public int Author { get; set; }
        public DateTime PubDate { get; set; }
        public int ModuleId { get; set; }
        public string SearchKey { get; set; }
        public string Content { get; set; }
        public string GUID { get; set; }
    }

    public class SearchItemInfoCollection : List<SearchItemInfo> { }
}

namespace DotNetNuke.UI.UserControls
{
    /// <summary>A field's label; shows its text.</summary>
    public class LabelControl : System.Web.UI.WebControls.Label { }
}

// Namespaces that the module names only in using directives.
namespace DotNetNuke.Entities.Content { internal class NamespaceAnchor { } }
namespace DotNetNuke.Entities.Portals { internal class NamespaceAnchor { } }
namespace DotNetNuke.Entities.Users { internal class NamespaceAnchor { } }
namespace DotNetNuke.Security.Roles { internal class NamespaceAnchor { } }
namespace DotNetNuke.UI.Utilities { internal class NamespaceAnchor { } }
