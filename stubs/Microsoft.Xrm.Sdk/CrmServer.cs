// Stand-in for a Dynamics CRM 2011 server: a plain in-process server behind the SDK's discovery and
// organization service proxies. It reads its data once a process from the XML file that the appSetting
// "CrmStandIn.DataFile" names (relative to the program's folder); records it writes stay for the life
// of the process. The README describes the file.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Security;
using System.Xml.Linq;
using Microsoft.Xrm.Sdk.Discovery;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Metadata;
using Microsoft.Xrm.Sdk.Query;

namespace Microsoft.Xrm.Sdk
{
    internal class CrmOrganization
    {
        public OrganizationDetail Detail = new OrganizationDetail();
        public EntityMetadata[] Metadata;
        public List<Entity> Records;
    }

    internal static class CrmServer
    {
        static readonly Uri DiscoveryUri;
        static readonly Dictionary<string, string> Users;
        static readonly List<CrmOrganization> Organizations;

        static CrmServer()
        {
            string file = ConfigurationManager.AppSettings["CrmStandIn.DataFile"];
            XElement crm = XElement.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file));
            DiscoveryUri = new Uri((string)crm.Attribute("url") + "/XRMServices/2011/Discovery.svc");
            Users = crm.Elements("user").ToDictionary(u => (string)u.Attribute("name"), u => (string)u.Attribute("password"));
            Organizations = crm.Elements("organization").Select(o =>
            {
                CrmOrganization organization = new CrmOrganization();
                organization.Detail.UniqueName = (string)o.Attribute("uniqueName");
                organization.Detail.FriendlyName = (string)o.Attribute("friendlyName");
                organization.Detail.Endpoints[EndpointType.OrganizationService] = (string)o.Attribute("serviceUrl");
                organization.Metadata = o.Elements("entity").Select(e => new EntityMetadata
                {
                    LogicalName = (string)e.Attribute("logicalName"),
                    DisplayName = new Label { UserLocalizedLabel = e.Attribute("label") == null ? null : new LocalizedLabel { Label = (string)e.Attribute("label") } },
                    MetadataId = (Guid)e.Attribute("metadataId"),
                    OwnershipType = (OwnershipTypes)Enum.Parse(typeof(OwnershipTypes), (string)e.Attribute("ownership") ?? "UserOwned"),
                    CanCreateViews = new BooleanManagedProperty((bool?)e.Attribute("canCreateViews") ?? true),
                    IsCustomizable = new BooleanManagedProperty((bool?)e.Attribute("isCustomizable") ?? true),
                    CanTriggerWorkflow = (bool?)e.Attribute("canTriggerWorkflow") ?? true,
                }).ToArray();
                organization.Records = o.Elements("record").Select(r =>
                {
                    Entity record = new Entity((string)r.Attribute("entity")) { Id = (Guid?)r.Attribute("id") ?? Guid.NewGuid() };
                    foreach (XElement value in r.Elements())
                    {
                        record[(string)value.Attribute("name")] = ReadValue(value);
                    }
                    return record;
                }).ToList();
                return organization;
            }).ToList();
        }

        /// <summary>string, guid, bool, or datetime in UTC (a negative number is that many days before now).</summary>
        static object ReadValue(XElement value)
        {
            switch (value.Name.LocalName)
            {
                case "guid": return new Guid(value.Value);
                case "bool": return bool.Parse(value.Value);
                case "datetime":
                    return value.Value.StartsWith("-")
                        ? DateTime.UtcNow.AddDays(double.Parse(value.Value, CultureInfo.InvariantCulture))
                        : DateTime.Parse(value.Value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
                default: return value.Value;
            }
        }

        static void SignIn(ClientCredentials credentials)
        {
            string password;
            // Checks only the user name and password against the data file and throws on any
            // mismatch; the domain and the device credentials play no part, unlike CRM's own
            // sign-in.
            if (credentials == null || !Users.TryGetValue(credentials.UserName.UserName ?? "", out password) || password != credentials.UserName.Password)
            {
                throw new SecurityAccessDeniedException("The user name or password is incorrect.");
            }
        }

        internal static List<CrmOrganization> Discover(Uri uri, ClientCredentials credentials)
        {
            if (uri != DiscoveryUri)
            {
                throw new EndpointNotFoundException("There was no endpoint listening at " + uri + ".");
            }
            SignIn(credentials);
            return Organizations;
        }

        internal static CrmOrganization Connect(Uri uri, ClientCredentials credentials)
        {
            CrmOrganization organization = Organizations.FirstOrDefault(o => new Uri(o.Detail.Endpoints[EndpointType.OrganizationService]) == uri);
            if (organization == null)
            {
                throw new EndpointNotFoundException("There was no endpoint listening at " + uri + ".");
            }
            SignIn(credentials);
            return organization;
        }

        internal static bool Matches(Entity record, FilterExpression filter)
        {
            return filter.Conditions.All(c => Matches(record, c)) && filter.Filters.All(f => Matches(record, f));
        }

        static bool Matches(Entity record, ConditionExpression condition)
        {
            if (!record.Contains(condition.AttributeName))
            {
                return false;
            }
            object value = record[condition.AttributeName];
            switch (condition.Operator)
            {
                case ConditionOperator.Equal: return Compare(value, condition.Values[0]) == 0;
                case ConditionOperator.Between: return Compare(value, condition.Values[0]) >= 0 && Compare(value, condition.Values[1]) <= 0;
                // Only Equal and Between are served; every other operator throws
                // NotSupportedException, where CRM supports them.
                default: throw new NotSupportedException(condition.Operator.ToString());
            }
        }

        internal static readonly IComparer<object> Comparer = Comparer<object>.Create(Compare);

        static int Compare(object a, object b)
        {
            if (a == null || b == null)
            {
                return (a == null ? 0 : 1) - (b == null ? 0 : 1);
            }
            if (a.GetType() != b.GetType() || a is string)
            {
                return string.Compare(a.ToString(), b.ToString(), StringComparison.OrdinalIgnoreCase);
            }
            return ((IComparable)a).CompareTo(b);
        }
    }
}

namespace Microsoft.Xrm.Sdk.Discovery
{
    public class DiscoveryServiceProxy
    {
        readonly Uri uri;

        public DiscoveryServiceProxy(Uri uri, Uri homeRealmUri, ClientCredentials clientCredentials, ClientCredentials deviceCredentials)
        {
            this.uri = uri;
            ClientCredentials = clientCredentials;
            DeviceCredentials = deviceCredentials;
        }

        public ClientCredentials ClientCredentials { get; private set; }
        public ClientCredentials DeviceCredentials { get; private set; }

        public DiscoveryResponse Execute(DiscoveryRequest request)
        {
            List<CrmOrganization> organizations = CrmServer.Discover(uri, ClientCredentials);
            RetrieveOrganizationRequest one = request as RetrieveOrganizationRequest;
            if (one != null)
            {
                CrmOrganization organization = organizations.FirstOrDefault(o => o.Detail.UniqueName == one.UniqueName);
                if (organization == null)
                {
                    throw new FaultException("No organization named " + one.UniqueName + ".");
                }
                return new RetrieveOrganizationResponse { Detail = organization.Detail };
            }
            OrganizationDetailCollection details = new OrganizationDetailCollection();
            details.AddRange(organizations.Select(o => o.Detail));
            return new RetrieveOrganizationsResponse { Details = details };
        }
    }
}

namespace Microsoft.Xrm.Sdk.Client
{
    public class OrganizationServiceProxy
    {
        readonly CrmOrganization organization;

        public OrganizationServiceProxy(Uri uri, Uri homeRealmUri, ClientCredentials clientCredentials, ClientCredentials deviceCredentials)
        {
            organization = CrmServer.Connect(uri, clientCredentials);
        }

        public OrganizationResponse Execute(OrganizationRequest request)
        {
            // Only RetrieveAllEntitiesRequest is served, and its EntityFilters and
            // RetrieveAsIfPublished are ignored, so every entity comes back with the same fields;
            // the SDK's Execute handles any request message the server knows.
            if (!(request is RetrieveAllEntitiesRequest))
            {
                throw new NotSupportedException(request.GetType().Name);
            }
            return new RetrieveAllEntitiesResponse { EntityMetadata = organization.Metadata };
        }

        public Guid Create(Entity entity)
        {
            // A fresh Id is always made, even when entity.Id is set, and no system attributes such
            // as createdon or ownerid are added; CRM keeps a given Id and fills those itself.
            Entity record = new Entity(entity.LogicalName) { Id = Guid.NewGuid() };
            foreach (KeyValuePair<string, object> attribute in entity.Attributes)
            {
                record[attribute.Key] = attribute.Value;
            }
            lock (organization)
            {
                organization.Records.Add(record);
            }
            return record.Id;
        }

        public void Update(Entity entity)
        {
            // Changes only the attributes given and, unlike CRM, sets no modifiedon.
            lock (organization)
            {
                Entity record = organization.Records.FirstOrDefault(r => r.Id == entity.Id && r.LogicalName == entity.LogicalName);
                if (record == null)
                {
                    throw new FaultException(entity.LogicalName + " With Id = " + entity.Id + " Does Not Exist");
                }
                foreach (KeyValuePair<string, object> attribute in entity.Attributes)
                {
                    record[attribute.Key] = attribute.Value;
                }
            }
        }

        public EntityCollection RetrieveMultiple(QueryBase query)
        {
            // Only a QueryExpression is accepted, since other query types fail this cast, and all
            // matches come back in one collection with no paging, where CRM returns at most 5,000
            // records a page.
            QueryExpression expression = (QueryExpression)query;
            EntityCollection result = new EntityCollection();
            lock (organization)
            {
                IEnumerable<Entity> rows = organization.Records.Where(r => r.LogicalName == expression.EntityName && CrmServer.Matches(r, expression.Criteria)).ToList();
                IOrderedEnumerable<Entity> ordered = null;
                foreach (OrderExpression order in expression.Orders)
                {
                    Func<Entity, object> key = r => r.Contains(order.AttributeName) ? r[order.AttributeName] : null;
                    bool descending = order.OrderType == OrderType.Descending;
                    ordered = ordered == null
                        ? (descending ? rows.OrderByDescending(key, CrmServer.Comparer) : rows.OrderBy(key, CrmServer.Comparer))
                        : (descending ? ordered.ThenByDescending(key, CrmServer.Comparer) : ordered.ThenBy(key, CrmServer.Comparer));
                    rows = ordered;
                }
                foreach (Entity row in rows)
                {
                    Entity entity = new Entity(row.LogicalName) { Id = row.Id };
                    foreach (string column in expression.ColumnSet.Columns.Where(row.Contains))
                    {
                        entity[column] = row[column];
                    }
                    result.Entities.Add(entity);
                }
            }
            return result;
        }
    }
}
