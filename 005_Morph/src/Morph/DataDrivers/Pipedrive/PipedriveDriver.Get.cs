/*
 * Post-processes Pipedrive entities after they are fetched: label ids on deals and leads become
 * label names, deal pipeline and stage ids get their names, and option ids in deal custom fields
 * are swapped for option labels. The field, label, pipeline and stage lists come from further API
 * calls made inside these methods. Deal custom field values are then turned into one column per
 * field key. The last two methods fetch one API response and deserialize it into a list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.Common.Mapping;
using Morph.DataDrivers.Common.ProtoDataset;
using Morph.DataDrivers.Pipedrive.Model;
using Morph.FSContracts;
using Morph.DataDrivers.Common.Uri;

namespace Morph.DataDrivers.Pipedrive
{
    public partial class PipedriveDriver
    {
        /// <summary>
        /// Labels are matched as text: an entity's Label is compared through ToString() with each
        /// option Id of the deal field whose key is DealLabelKey. For example, Label 7 matches
        /// option Id "7" and takes that option's Label as its LabelName. An entity whose label
        /// matches no option keeps its LabelName and is still returned, because the final filter
        /// keeps every entity that has a label.
        /// </summary>
        private async Task<IList<TLabelledEntity>> GetFilteredParsedEntities<TLabelledEntity>(IList<TLabelledEntity> entities, CancellationToken token) 
            where TLabelledEntity : class, ILabelledEntity
        {
            IList<EntityField> dealFields = await GetEntityCustomFields(EntityType.deal, token);
            if (dealFields is null)
            {
                return entities.Where(e => !e.Label.HasValue)
                               .ToList();
            }
            
            foreach (EntityField field in dealFields.Where(f => f.Key == DealLabelKey))
            {
                foreach (Option option in field.Options.Where(o => !string.IsNullOrWhiteSpace(o.Id)))
                {
                    string id = option.Id;
                    string value = option.Label;

                    // Every entity carrying this label id is updated, so several entities can
                    // share one option.
                    entities.Where(e => e.Label != null && string.Equals(e.Label.ToString(), id))
                            .ToList()
                            .ForEach(e => e.LabelName = value);
                }
            }
            
            return entities.Where(e => e.Label.HasValue)
                                 .ToList();
        }

        /// <summary>
        /// Mutates the given leads in place and returns the same list. A lead with one label id
        /// gets that label's name, or an empty string when the id is unknown. With several ids, the
        /// known non-blank names are joined with spaces: ids [A, B] where only A maps to "Hot" give
        /// "Hot". Leads with no label ids are left untouched.
        /// </summary>
        private async Task<IList<Lead>> GetLeadsWithLabels(IList<Lead> leads, CancellationToken token)
        {
            // Preload named lead labels
            var labels = await GetLabels<LeadLabel>(EntityType.lead, token);

            // Build dictionary: labelId -> first named label (one label per id).
            var labelById = labels.GroupBy(l => l.Id)
                       .Where(g => g.Key.HasValue)
                       .ToDictionary(g => g.Key ?? Guid.Empty, g => g.FirstOrDefault(l => !string.IsNullOrWhiteSpace(l.Name)));

            // For every lead try and parse labels and lookup corresponding name 
            foreach (var lead in leads.Where(l => l.LabelIds != null    // may have one or more lead labels assigned
                                               && l.LabelIds.Any()))
            {
                // Can't switch on array
                if (lead.LabelIds.Count() == 1)     // A lead has a single label assigned
                {
                    // An id whose group held only unnamed labels maps to null, so LabelName
                    // becomes null here rather than empty.
                    lead.LabelName = labelById.TryGetValue(lead.LabelIds.First(), out LeadLabel leadLabel) ? leadLabel?.Name : String.Empty;
                }
                else                                // Multiple labels
                {
                    lead.LabelName = string.Join(" ", lead.LabelIds.Select(x => 
                    {
                        return labelById.TryGetValue(x, out LeadLabel leadLabel) ? leadLabel?.Name : string.Empty;
                    }).Where(n => !string.IsNullOrWhiteSpace(n)));
                }
            }
            return leads;
        }

        /// <summary>
        /// Mutates and returns the given deals. Without custom field metadata, only deals with
        /// custom fields or a non-zero pipeline or stage id are kept. Otherwise every deal is kept,
        /// its pipeline and stage ids are resolved to names, and custom field values that are
        /// option ids are replaced by option labels.
        /// </summary>
        private async Task<IList<Deal>> GetFilteredDeals(IList<Deal> deals, CancellationToken token)
        {
            IList<EntityField> fields = await GetEntityCustomFields(EntityType.deal, token);
            if (fields == null || fields.Count == 0)
            {
                return deals.Where(d => d.CustomFields.Any() || d.PipelineId != 0 || d.StageId != 0)
                            .ToList();
            }

            // Reassign deal stage / pipeline fields to resolved values
            var pipelinesById = (await GetPipelines(token).ConfigureAwait(false)).ToDictionary(p => p.Id, p => p.Name);
            // ToDictionary throws if two pipelines or two stages share an id. An id not found
            // below leaves the name null.
            var stagesById = (await GetStages(token).ConfigureAwait(false)).ToDictionary(s => s.Id, s => s.Name);
            deals.ToList().ForEach(deal =>
            {
                deal.PipelineName = pipelinesById.TryGetValue(deal.PipelineId, out var pipelineName) ? pipelineName : null;
                deal.StageName = stagesById.TryGetValue(deal.StageId, out var stageName) ? stageName : null;
            });

            List<KeyValuePair<string, IList<Option>>> fieldInfos = fields.Where(p => !string.IsNullOrWhiteSpace(p.Key))
                .Select(p => new KeyValuePair<string, IList<Option>>(p.Key, p.Options))
                .ToList();

            //Substitute option/lable enumeration values into deals
            foreach (KeyValuePair<string, IList<Option>> fieldInfo in fieldInfos)
            {
                string fieldKey = fieldInfo.Key;

                IList<Option> options = fieldInfo.Value;

                foreach (Deal deal in deals)
                {
                    if (deal.CustomFields == null || !deal.CustomFields.ContainsKey(fieldKey))
                    {
                        continue;
                    }

                    CustomFieldRecord customFieldRecord = deal.CustomFields[fieldKey];

                    // A field with no options leaves the stored value untouched.
                    if (options == null || options.Count == 0)
                    {
                        continue;
                    }

                    string customFieldValueId = customFieldRecord.Value;
                    string customFieldValueLabel;
                    // Options {Id "12", Label "Enterprise"} turn the value "12" into "Enterprise".
                    // A value matching no option Id, such as "99", becomes null, so unmatched
                    // values are cleared rather than kept.
                    Option option = options.FirstOrDefault(p => p.Id == customFieldValueId);

                    if (option != null)
                    {
                        customFieldValueLabel = option.Label;
                    }
                    else
                    {
                        customFieldValueLabel = null;
                    }

                    customFieldRecord.Value = customFieldValueLabel;

                    deal.CustomFields[fieldKey] = customFieldRecord;
                }
            }
            return deals;
        }

        /// <summary>
        /// Builds one ProtoColumn per custom field key of the first deal, named by the field's
        /// ResolvedName, or by its key when that is null; keys present only on later deals get no
        /// column. Each column gathers the values, in list order, from every deal holding that key,
        /// and deals without the key add nothing. The filter sees the column name only after the
        /// values are gathered, and only accepted columns are appended to customFields.
        /// </summary>
        private void BuildFilteredDealsFields(ICollection<Deal> entities, IList<ProtoColumn> customFields, MappingBase.CustomColumnFilter customColumnFilterFor)
        {
            if (entities.Count == 0)
            {
                return;
            }

            foreach (KeyValuePair<string, ProtoColumn> customFieldInfo in entities.First().CustomFields.ToDictionary(p => p.Key, p => new ProtoColumn(p.Value.ResolvedName ?? p.Key)))
            {
                foreach (Deal deal in entities)
                {
                    if (deal.CustomFields != null && deal.CustomFields.TryGetValue(customFieldInfo.Key, out CustomFieldRecord customFieldRecord))
                    {
                        customFieldInfo.Value.AddObject(customFieldRecord.Value);
                    }
                }
                bool include = customColumnFilterFor(customFieldInfo.Value.Name);
                if (include)
                {
                    customFields.Add(customFieldInfo.Value);
                }
            }
        }

        /// <summary>
        /// Returns an empty list when the response or its data is missing. Data that is already an
        /// IList is returned as is; anything else is copied into a new list.
        /// </summary>
        private async Task<IList<TEntity>> GetEntitiesConcrete<TEntity>(string endpointPath, CancellationToken token)
        {
            IList<TEntity> entities = new List<TEntity>();
            PipedriveResponseContainer<IEnumerable<TEntity>> containerPipedriveEntities = await GetPipedriveValues<IEnumerable<TEntity>>(endpointPath, token);
            if (containerPipedriveEntities != null && containerPipedriveEntities.data != null)
            {
                entities = containerPipedriveEntities.data as IList<TEntity> ?? containerPipedriveEntities.data.ToList();
            }
            return entities;
        }

        /// <summary>
        /// The finally block disposes the response whether deserialization succeeds or throws.
        /// </summary>
        private async Task<PipedriveResponseContainer<TEntity>> GetPipedriveValues<TEntity>(string requestUri, CancellationToken token)
        {
            HttpResponseMessage response = await RequestToResponse(requestUri, token).ConfigureAwait(false);
            try
            {
                return await response.DeserializeAsync<PipedriveResponseContainer<TEntity>>(token).ConfigureAwait(false);
            }
            finally
            {
                response.Dispose();
            }
        }
    }
}
