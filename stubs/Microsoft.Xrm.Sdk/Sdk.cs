// Stand-in for the Dynamics CRM 2011 SDK (Microsoft.Xrm.Sdk) and the CRM server behind it.
// The real SDK can't run under Mono (see the README), so this assembly holds only the types and
// members that Crm2011_DNN_Integration.Connection calls, served by a plain in-process CRM server
// (CrmServer.cs) whose data comes from the XML file named by the appSetting "CrmStandIn.DataFile".
using System;
using System.Collections.Generic;

namespace Microsoft.Xrm.Sdk
{
    public class AttributeCollection : Dictionary<string, object> { }

    public class Entity
    {
        public Entity(string logicalName) { LogicalName = logicalName; Attributes = new AttributeCollection(); }
        public Guid Id { get; set; }
        public string LogicalName { get; set; }
        public AttributeCollection Attributes { get; private set; }
        public object this[string attributeName] { get { return Attributes[attributeName]; } set { Attributes[attributeName] = value; } }
        public bool Contains(string attributeName) { return Attributes.ContainsKey(attributeName); }
    }

    public class EntityCollection
    {
        public EntityCollection() { Entities = new List<Entity>(); }
        public List<Entity> Entities { get; private set; }
    }

    public class LocalizedLabel
    {
        public string Label { get; set; }
    }

    public class Label
    {
        public LocalizedLabel UserLocalizedLabel { get; set; }
    }

    public class BooleanManagedProperty
    {
        public BooleanManagedProperty(bool value) { Value = value; }
        public bool Value { get; set; }
    }

    public class InvalidPluginExecutionException : Exception
    {
        public InvalidPluginExecutionException(string message) : base(message) { }
    }

    public abstract class OrganizationRequest { }

    public abstract class OrganizationResponse { }
}

namespace Microsoft.Xrm.Sdk.Metadata
{
    /// <summary>
    /// Only the Entity flag exists here; the SDK's EntityFilters also has Attributes, Privileges,
    /// Relationships and All.
    /// </summary>
    [Flags]
    public enum EntityFilters { Entity = 1 }

    public enum OwnershipTypes { None = 0, UserOwned = 1, TeamOwned = 2, BusinessOwned = 4, OrganizationOwned = 8, BusinessParented = 16 }

    public class EntityMetadata
    {
        public string LogicalName { get; set; }
        public Label DisplayName { get; set; }
        public Guid? MetadataId { get; set; }
        public OwnershipTypes? OwnershipType { get; set; }
        public BooleanManagedProperty CanCreateViews { get; set; }
        public BooleanManagedProperty IsCustomizable { get; set; }
        public bool? CanTriggerWorkflow { get; set; }
    }
}

namespace Microsoft.Xrm.Sdk.Messages
{
    using Microsoft.Xrm.Sdk.Metadata;

    public class RetrieveAllEntitiesRequest : OrganizationRequest
    {
        public bool RetrieveAsIfPublished { get; set; }
        public EntityFilters EntityFilters { get; set; }
    }

    public class RetrieveAllEntitiesResponse : OrganizationResponse
    {
        public EntityMetadata[] EntityMetadata { get; set; }
    }
}

namespace Microsoft.Xrm.Sdk.Discovery
{
    public enum EndpointType { OrganizationService }

    public class EndpointCollection : Dictionary<EndpointType, string> { }

    public class OrganizationDetail
    {
        public OrganizationDetail() { Endpoints = new EndpointCollection(); }
        public string UniqueName { get; set; }
        public string FriendlyName { get; set; }
        public EndpointCollection Endpoints { get; private set; }
    }

    public class OrganizationDetailCollection : List<OrganizationDetail> { }

    public abstract class DiscoveryRequest { }

    public abstract class DiscoveryResponse { }

    public class RetrieveOrganizationsRequest : DiscoveryRequest { }

    public class RetrieveOrganizationsResponse : DiscoveryResponse
    {
        public OrganizationDetailCollection Details { get; set; }
    }

    public class RetrieveOrganizationRequest : DiscoveryRequest
    {
        public string UniqueName { get; set; }
    }

    public class RetrieveOrganizationResponse : DiscoveryResponse
    {
        public OrganizationDetail Detail { get; set; }
    }
}

namespace Microsoft.Xrm.Sdk.Query
{
    /// <summary>
    /// Only two operators exist, and Between has the number 1 here, unlike the SDK's
    /// ConditionOperator, where 1 is NotEqual.
    /// </summary>
    public enum ConditionOperator { Equal, Between }

    public enum OrderType { Ascending, Descending }

    /// <summary>
    /// There is no AllColumns flag and no constructor taking column names, as the SDK's ColumnSet
    /// has; columns can only be added to Columns.
    /// </summary>
    public class ColumnSet
    {
        public ColumnSet() { Columns = new List<string>(); }
        public List<string> Columns { get; private set; }
    }

    public class ConditionExpression
    {
        public ConditionExpression(string attributeName, ConditionOperator conditionOperator, params object[] values)
        {
            AttributeName = attributeName;
            Operator = conditionOperator;
            Values = new List<object>(values);
        }
        public string AttributeName { get; set; }
        public ConditionOperator Operator { get; set; }
        public List<object> Values { get; private set; }
    }

    /// <summary>All its conditions and nested filters must hold (the And operator).</summary>
    public class FilterExpression
    {
        public FilterExpression() { Conditions = new List<ConditionExpression>(); Filters = new List<FilterExpression>(); }
        public List<ConditionExpression> Conditions { get; private set; }
        public List<FilterExpression> Filters { get; private set; }
        public void AddCondition(ConditionExpression condition) { Conditions.Add(condition); }
        public void AddCondition(string attributeName, ConditionOperator conditionOperator, params object[] values)
        {
            Conditions.Add(new ConditionExpression(attributeName, conditionOperator, values));
        }
        public void AddFilter(FilterExpression childFilter) { Filters.Add(childFilter); }
    }

    public class OrderExpression
    {
        public string AttributeName { get; set; }
        public OrderType OrderType { get; set; }
    }

    public abstract class QueryBase { }

    public class QueryExpression : QueryBase
    {
        public QueryExpression(string entityName)
        {
            EntityName = entityName;
            ColumnSet = new ColumnSet();
            Criteria = new FilterExpression();
            Orders = new List<OrderExpression>();
        }
        public string EntityName { get; set; }
        public ColumnSet ColumnSet { get; set; }
        public FilterExpression Criteria { get; set; }
        public List<OrderExpression> Orders { get; private set; }
        public void AddOrder(string attributeName, OrderType orderType)
        {
            Orders.Add(new OrderExpression { AttributeName = attributeName, OrderType = orderType });
        }
    }
}
