// Stand-in for the CRM organisation service (IOrganizationService), which can't be had here:
// keeps the created records in memory and answers RetrieveMultiple of a QueryExpression or a QueryByAttribute.
// Only the members the plug-in calls work; the others throw NotSupportedException.
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;

namespace CrmStub
{
    public class InMemoryOrganizationService : IOrganizationService
    {
        private readonly List<Entity> _records = new List<Entity>();

        public Guid Create(Entity entity)
        {
            var record = new Entity(entity.LogicalName, entity.Id == Guid.Empty ? Guid.NewGuid() : entity.Id);
            foreach (var attribute in entity.Attributes)
            {
                record[attribute.Key] = attribute.Value;
            }
            _records.Add(record);
            return record.Id;
        }

        public EntityCollection RetrieveMultiple(QueryBase query)
        {
            var expression = query as QueryExpression;
            if (expression != null)
            {
                // The expression's Orders, LinkEntities and TopCount are ignored here, so rows
                // come back in creation order, whereas the real service applies them.
                return Select(expression.EntityName, expression.ColumnSet, e => Matches(e, expression.Criteria), expression.PageInfo);
            }

            var byAttribute = query as QueryByAttribute;
            if (byAttribute != null)
            {
                return Select(byAttribute.EntityName, byAttribute.ColumnSet,
                    e => byAttribute.Attributes.Select((a, i) => Compare(e, a, ConditionOperator.Equal, byAttribute.Values[i])).All(m => m),
                    byAttribute.PageInfo);
            }

            // Any other query type, such as a FetchExpression, throws in this stub, unlike the
            // real service, which runs FetchXML.
            throw new NotSupportedException(query.GetType().Name);
        }

        public IEnumerable<Entity> Records(string logicalName)
        {
            return _records.Where(e => e.LogicalName == logicalName);
        }

        private EntityCollection Select(string logicalName, ColumnSet columns, Func<Entity, bool> filter, PagingInfo page)
        {
            var matched = Records(logicalName).Where(filter).ToList();
            var result = new EntityCollection { EntityName = logicalName, TotalRecordCount = -1 };

            var rows = matched.AsEnumerable();
            if (page != null && page.ReturnTotalRecordCount)
            {
                result.TotalRecordCount = matched.Count;
            }
            if (page != null && page.Count > 0)
            {
                // Only this page's rows are returned: MoreRecords and PagingCookie stay unset
                // here, whereas the real service sets them so the caller can ask for the next
                // page.
                rows = rows.Skip((Math.Max(page.PageNumber, 1) - 1) * page.Count).Take(page.Count);
            }

            foreach (var row in rows)
            {
                var copy = new Entity(row.LogicalName, row.Id);
                foreach (var attribute in row.Attributes.Where(a => columns == null || columns.AllColumns || columns.Columns.Contains(a.Key)))
                {
                    copy[attribute.Key] = attribute.Value;
                }
                result.Entities.Add(copy);
            }
            return result;
        }

        private static bool Matches(Entity entity, FilterExpression filter)
        {
            var results = filter.Conditions.Select(c => Compare(entity, c.AttributeName, c.Operator, c.Values.FirstOrDefault()))
                .Concat(filter.Filters.Select(f => Matches(entity, f)));

            return filter.FilterOperator == LogicalOperator.Or ? results.Any(m => m) : results.All(m => m);
        }

        // As on the server: a missing value matches no condition, strings compare without case.
        private static bool Compare(Entity entity, string attributeName, ConditionOperator op, object value)
        {
            if (!entity.Contains(attributeName) || entity[attributeName] == null)
            {
                return false;
            }

            object actual = Plain(entity[attributeName]);
            value = Plain(value);

            switch (op)
            {
                case ConditionOperator.Equal:
                    return Same(actual, value);
                case ConditionOperator.NotEqual:
                    return !Same(actual, value);
                case ConditionOperator.BeginsWith:
                    return actual.ToString().StartsWith(value.ToString(), StringComparison.OrdinalIgnoreCase);
                // Operators other than these three throw in this stub, while the real service
                // supports many more, such as Like and In.
                default:
                    throw new NotSupportedException(op.ToString());
            }
        }

        private static bool Same(object actual, object value)
        {
            if (actual is string || value is string)
            {
                return string.Equals(Convert.ToString(actual), Convert.ToString(value), StringComparison.OrdinalIgnoreCase);
            }
            return actual.Equals(value);
        }

        private static object Plain(object value)
        {
            if (value is OptionSetValue) return ((OptionSetValue)value).Value;
            if (value is EntityReference) return ((EntityReference)value).Id;
            return value;
        }

        #region Not called by the plug-in

        /// <summary>
        /// Each of these throws in this stub, whereas the real service carries the call out.
        /// </summary>
        public Entity Retrieve(string entityName, Guid id, ColumnSet columnSet)
        {
            throw new NotSupportedException();
        }

        public void Update(Entity entity)
        {
            throw new NotSupportedException();
        }

        public void Delete(string entityName, Guid id)
        {
            throw new NotSupportedException();
        }

        public OrganizationResponse Execute(OrganizationRequest request)
        {
            throw new NotSupportedException();
        }

        public void Associate(string entityName, Guid entityId, Relationship relationship, EntityReferenceCollection relatedEntities)
        {
            throw new NotSupportedException();
        }

        public void Disassociate(string entityName, Guid entityId, Relationship relationship, EntityReferenceCollection relatedEntities)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
