using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xrm.Sdk.Discovery;
using System.ServiceModel.Description;
using Microsoft.Xrm.Sdk.Client;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Metadata;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Query;

namespace Crm2011_DNN_Integration
{
    public class Connection
    {
        private DiscoveryServiceProxy discoveryServiceProxy;
        private OrganizationServiceProxy orgServiceProxy;

        /// <summary>
        /// Returns null when any argument is null or empty, and also when discovery fails or finds
        /// no organisations, so callers cannot tell these cases apart. Keys are friendly names and
        /// values are unique names, sorted by friendly name.
        /// </summary>
        public SortedDictionary<string, string> ConnectToCrm(string url, string username, string password)
        {
            if (string.IsNullOrEmpty(url) || string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
            {
                return null;
            }

            else
            {
                return DiscoverOrganisations(url, username, password);
            }
        }

        /// <summary>
        /// Discovers the CRM Organisations available to the given credentials.
        /// Returns null if the connection fails.
        /// </summary>
        /// <param name="url"></param>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        private SortedDictionary<string, string> DiscoverOrganisations(String url, String username, String password)
        {
            // The discovery web service URI
            string serviceUri = "/XRMServices/2011/Discovery.svc";
            try
            {
                // The discovery path is appended directly, so a url ending in a slash yields a
                // double slash in the URI.
                Uri discoveryUri = new Uri(url + serviceUri);

                //Creating ClientCredentials object on which username and passwords can be set
                ClientCredentials adCredentials = new ClientCredentials();
                adCredentials.UserName.UserName = username;
                adCredentials.UserName.Password = password;

                //Creating device credentials: loaded, or registered on first use.
                ClientCredentials deviceCredentials = GetDeviceCredentials();

                // The proxy is kept in a field because InitializeOrganizationService reuses it and
                // its credentials. ConnectToCrm must therefore succeed before GetEntities is
                // called, or that call hits a null proxy.
                discoveryServiceProxy = new DiscoveryServiceProxy(discoveryUri, null, adCredentials, deviceCredentials);
                RetrieveOrganizationsRequest request = new RetrieveOrganizationsRequest();

                RetrieveOrganizationsResponse response = (RetrieveOrganizationsResponse)discoveryServiceProxy.Execute(request);
                return GetOrganisationList(response);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Generates Organisation List based on the user credentials provided in the discovery service proxy.
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        private SortedDictionary<string, string> GetOrganisationList(RetrieveOrganizationsResponse response)
        {
            SortedDictionary<string, string> organizationList = new SortedDictionary<string, string>();
            if (response.Details.Count > 0)
            {
                foreach (OrganizationDetail organisationDetail in response.Details)
                {
                    // Add throws if two organisations share a friendly name. That exception
                    // reaches the catch in DiscoverOrganisations and the whole result becomes
                    // null.
                    organizationList.Add(organisationDetail.FriendlyName, organisationDetail.UniqueName);
                }
                return organizationList;
            }
            // Null rather than an empty dictionary when the user has no organisations.
            return null;
        }

        /// <summary>
        /// This method loads the device credentials.
        /// </summary>
        /// <returns></returns>
        private ClientCredentials GetDeviceCredentials()
        {
            return (Microsoft.Crm.Services.Utility.DeviceIdManager.LoadOrRegisterDevice());
        }

        /// <summary>
        /// Returns the entities of the given organisation.
        /// </summary>   
        public SortedDictionary<string, Guid> GetEntities(string orgUniqueName)
        {
            if (!string.IsNullOrEmpty(orgUniqueName))
            {
                // This replaces the organization proxy field, so every later call on this instance
                // works against this organisation.
                InitializeOrganizationService(orgUniqueName);
                return GetEntityList(orgUniqueName);
            }
            return null;
        }

        /// <summary>
        /// Retrieves instance of CRM organization service proxy
        /// </summary>
        /// <param name="organizationUniqueName">Organization to with which to initialize the service</param>        
        public void InitializeOrganizationService(string organizationUniqueName)
        {
            try
            {
                RetrieveOrganizationRequest orgReq = new RetrieveOrganizationRequest();
                orgReq.UniqueName = organizationUniqueName;
                RetrieveOrganizationResponse orgResponse = (RetrieveOrganizationResponse)discoveryServiceProxy.Execute(orgReq);

                // The endpoint lookup by EndpointType throws if the discovery response lacks an
                // organization service endpoint.
                Uri organizationUri = new Uri(orgResponse.Detail.Endpoints[EndpointType.OrganizationService]);

                orgServiceProxy = new OrganizationServiceProxy(organizationUri, null,
                    discoveryServiceProxy.ClientCredentials, discoveryServiceProxy.DeviceCredentials);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Retrieves all the valid entities from CRM on basis of retrieved Organisation Service Proxy.
        /// </summary>
        /// <returns></returns>
        private SortedDictionary<string, Guid> GetEntityList(String uniqueName)
        {
            RetrieveAllEntitiesRequest req = new RetrieveAllEntitiesRequest();
            // This includes unpublished customisations, so entities not yet published can be
            // listed.
            req.RetrieveAsIfPublished = true;
            req.EntityFilters = EntityFilters.Entity;

            RetrieveAllEntitiesResponse response = (RetrieveAllEntitiesResponse)orgServiceProxy.Execute(req);
            SortedDictionary<string, Guid> organisationEntityList = new SortedDictionary<string, Guid>();
            foreach (EntityMetadata metadata in response.EntityMetadata)
            {
                // The .Value reads throw if the server returns any of these flags as null.
                // Entities without a label in the user's language are skipped.
                if ((metadata.DisplayName.UserLocalizedLabel != null) && metadata.CanCreateViews.Value &&
                    metadata.IsCustomizable.Value && (metadata.CanTriggerWorkflow.Value == true))
                {
                    // Only user-owned or organisation-owned entities qualify, so business-owned
                    // and unowned entities are excluded.
                    if (metadata.OwnershipType.Value == OwnershipTypes.UserOwned || metadata.OwnershipType.Value == OwnershipTypes.OrganizationOwned)
                    {
                        // These logical names pass the filters above but are excluded by name.
                        if (!(metadata.LogicalName.ToString().Equals("annotation")
                                     || metadata.LogicalName.ToString().Equals("template") || metadata.LogicalName.ToString().Equals("sharepointsite") ||
                        metadata.LogicalName.ToString().Equals("territory") || metadata.LogicalName.ToString().Equals("sharepointdocumentlocation")
                        || metadata.LogicalName.ToString().Equals("mailmergetemplate") || metadata.LogicalName.ToString().Equals("processsession") || metadata.LogicalName.ToString().Equals("uomschedule")))
                        {

                            // The key is the display label, so two entities with the same
                            // localized label make Add throw.
                            organisationEntityList.Add(metadata.DisplayName.UserLocalizedLabel.Label, metadata.MetadataId.Value);
                        }
                    }
                }
            }
            return organisationEntityList;
        }       

        /// <summary>
        /// Stores the selected entities in the CRM custom entity.
        /// </summary>
        /// <param name="selectedEntities"></param>
        public void InsertIntoCRM(Dictionary<string, Guid> selectedEntities)
        {
            // An empty selection does nothing, so existing records keep their tracked flags.
            // Deselecting everything never clears them.
            if (selectedEntities.Count > 0)
            {
                InsertIntoCrm(selectedEntities);
            }

        }

        /// <summary>
        /// This method inserts GUID of the tracked entities in CRM custom entity.
        /// </summary>
        /// <param name="dnnSelectedEntities"></param>
        /// 
        private void InsertIntoCrm(Dictionary<string, Guid> dnnSelectedEntities)
        {
            try
            {
                // List contains the guid's of all entities present in CRM custom entity.
                List<string> presentEntityIds = GetRecords();

                // CRM custom entity :new_dnn_selected_entity
                Entity dnn_selectedEntity = new Entity("new_dnn_selected_entity");
                // When records already exist, CreateCRMEntity runs first and UpdateCRMEntity
                // second. Neither can undo the other, because the second only touches ids absent
                // from the selection.
                if (presentEntityIds.Count > 0)
                {
                    CreateCRMEntity(presentEntityIds, dnnSelectedEntities);
                    UpdateCRMEntity(presentEntityIds, dnnSelectedEntities);
                }
                else
                {
                    foreach (KeyValuePair<string, Guid> item in dnnSelectedEntities)
                    {
                        // One Entity instance is reused for every Create. It carries no Id, so
                        // each call creates a separate record with the latest values.
                        dnn_selectedEntity["new_name"] = item.Value.ToString();
                        dnn_selectedEntity["new_trackedentity"] = item.Key;
                        orgServiceProxy.Create(dnn_selectedEntity);
                    }
                }
            }
            catch (InvalidPluginExecutionException ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// This method returns the guid of all the entites present in Dnn custom entity in CRM.
        /// </summary>
        /// <returns></returns>
        private List<String> GetRecords()
        {
            QueryExpression dNN_query = new QueryExpression("new_dnn_selected_entity");
            // new_name holds the entity metadata id as a string, which is what the other methods
            // match on.
            dNN_query.ColumnSet.Columns.Add("new_name");
            EntityCollection dNN_currentData = orgServiceProxy.RetrieveMultiple(dNN_query);

            List<string> presentEntityIds = new List<string>();

            // Adding the guid's in the list and returning it.
            foreach (Entity entity in dNN_currentData.Entities)
            {
                // This throws if a record has no new_name value.
                presentEntityIds.Add(entity.Attributes["new_name"].ToString());
            }
            return presentEntityIds;
        }
        /// <summary>
        /// Create a record related to a particular entity in CRM in case the entity's attribute is changed from false to true.
        /// </summary>
        /// <param name="presentEntityIds"></param>
        /// <param name="DNN_selectedEntities"></param>
        private void CreateCRMEntity(List<string> presentEntityIds, Dictionary<string, Guid> DNN_selectedEntities)
        {
            Entity dnn_selectedEntity = new Entity("new_dnn_selected_entity");
            foreach (KeyValuePair<string, Guid> item in DNN_selectedEntities)
            {
                // Matching is on Guid.ToString(), which is lowercase "D" format, so stored names
                // written in another format are not recognised.
                if (!presentEntityIds.Contains(item.Value.ToString()))
                {
                    dnn_selectedEntity["new_name"] = item.Value.ToString();
                    dnn_selectedEntity["new_trackedentity"] = item.Key;
                    orgServiceProxy.Create(dnn_selectedEntity);
                }
                else
                {
                    // An existing record whose flag is false or unset is switched back to tracked.
                    if (!ValueOfIsChecked(item.Value.ToString()))
                        UpdateCRMEntity(item.Value.ToString(), true);
                }
            }
        }

        /// <summary>
        /// This method checks if the value of istracked attribute of the entity is true or false
        /// </summary>
        /// <param name="idOfEntity"></param>
        /// <returns></returns>
        public bool ValueOfIsChecked(string idOfEntity)
        {
            // The result is true if any matching record has the flag set. A missing flag or no
            // matching record gives false.
            bool isChecked = false;
            ConditionExpression condition = new ConditionExpression("new_name", ConditionOperator.Equal);
            condition.Values.Add(idOfEntity);

            FilterExpression filterCondition = new FilterExpression();
            filterCondition.AddCondition(condition);

            QueryExpression query = new QueryExpression("new_dnn_selected_entity")
            {
                Criteria = filterCondition,
            };

            query.ColumnSet.Columns.Add("new_name");
            query.ColumnSet.Columns.Add("new_istracked");

            EntityCollection entities = orgServiceProxy.RetrieveMultiple(query);
            foreach (Entity entity in entities.Entities)
            {
                if (entity.Contains("new_istracked"))
                {
                    // A bool attribute's ToString() gives "True" or "False", so this compares
                    // against "True" with exact casing.
                    if (entity.Attributes["new_istracked"].ToString().Equals("True"))
                    {
                        isChecked = true;
                    }
                }
            }
            return isChecked;
        }

        /// <summary>
        /// Update a record related to a particular entity in CRM in case the entity's attribute is false and it has been deleted from the
        /// dnn custom entity table.
        /// </summary>
        /// <param name="presentEntityIds"></param>
        /// <param name="DNN_selectedEntities"></param>
        private void UpdateCRMEntity(List<string> presentEntityIds, Dictionary<string, Guid> DNN_selectedEntities)
        {
            foreach (string id in presentEntityIds)
            {
                // Each stored id must parse as a Guid, or the constructor throws a
                // FormatException.
                if (!DNN_selectedEntities.Values.Contains(new Guid(id)))
                {
                    // Records are only flagged untracked, never deleted, so a later reselection
                    // reuses them.
                    UpdateCRMEntity(id, false);
                }
            }
        }

        /// <summary>
        /// Change the value of istracked attribute in CRM
        /// </summary>
        /// <param name="entityId"></param>
        /// <param name="value">Updation value of the attribute either true or false.</param>
        private void UpdateCRMEntity(string entityId, bool value)
        {

            ConditionExpression condition = new ConditionExpression("new_name", ConditionOperator.Equal);
            condition.Values.Add(entityId);

            FilterExpression filterCondition = new FilterExpression();
            filterCondition.AddCondition(condition);

            QueryExpression query = new QueryExpression("new_dnn_selected_entity")
            {
                Criteria = filterCondition,
            };

            query.ColumnSet.Columns.Add("new_name");
            query.ColumnSet.Columns.Add("new_istracked");

            // Every record with this name is updated, which covers duplicates as well.
            EntityCollection entities = orgServiceProxy.RetrieveMultiple(query);
            foreach (Entity entity in entities.Entities)
            {
                entity.Attributes["new_istracked"] = value;
                orgServiceProxy.Update(entity);
            }
        }

        /// <summary>
        /// Both bounds are converted to UTC because createdon is stored in UTC. Between includes
        /// both ends. Results are newest first, and timestamps are converted back to local time.
        /// </summary>
        public List<CRMFeed> GetCrmFeedsBetweenTime(DateTime dtFirst, DateTime dtLast)
        {
            List<CRMFeed> allfeeds = new List<CRMFeed>();
            QueryExpression query = new QueryExpression("new_crm_new_sfeed");

            FilterExpression filter = new FilterExpression();
            // A DateTime of kind Unspecified is treated as local time by ToUniversalTime.
            filter.AddCondition("createdon", ConditionOperator.Between, new object[] { dtFirst.ToUniversalTime(), dtLast.ToUniversalTime() });

            query.ColumnSet.Columns.Add("new_entitiesid");
            query.ColumnSet.Columns.Add("new_entityid");
            query.ColumnSet.Columns.Add("createdon");
            query.ColumnSet.Columns.Add("new_description");
            query.ColumnSet.Columns.Add("new_name");
            query.ColumnSet.Columns.Add("new_entityname");

            query.Criteria.AddFilter(filter);

            query.AddOrder("createdon", OrderType.Descending);

            EntityCollection entities = orgServiceProxy.RetrieveMultiple(query);
            if (entities.Entities.Count > 0)
            {
                foreach (Entity entity in entities.Entities)
                {
                    CRMFeed feed = new CRMFeed();
                    // Each listed attribute must be present on every record, or the indexer
                    // throws. The two id fields must hold Guid strings.
                    feed.RecordId = new Guid(entity.Attributes["new_entitiesid"].ToString());
                    feed.EntityId = new Guid(entity.Attributes["new_entityid"].ToString());
                    feed.Timestamp = ((DateTime)entity.Attributes["createdon"]).ToLocalTime();
                    feed.Feed = entity.Attributes["new_description"].ToString();
                    feed.Name = entity.Attributes["new_name"].ToString();
                    feed.EntityName = entity.Attributes["new_entityname"].ToString();
                    allfeeds.Add(feed);
                }
            }
            return allfeeds;
        }
    }
}
