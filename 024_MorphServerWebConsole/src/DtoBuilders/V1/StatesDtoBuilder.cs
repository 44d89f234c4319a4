/*
 * Translates state catalog entities between API DTOs and catalog requests. Create, update and
 * patch requests copy the same DTO fields plus the user name and initiator context. They differ
 * only in how the target is identified: by parent for create, by id for update and by the loaded
 * entity for patch. ToUpdateStateDto reads an existing state back into the edit DTO. The two rule
 * helpers convert rule lists in both directions, with predicates carried as enum names in the
 * DTOs.
 */
using Morph.Server.BusinessLogic.Catalog;
using Morph.Server.BusinessLogic.Services.DataCatalog;
using Morph.Server.Dto.Catalog;
using Morph.Server.FSLogic.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Morph.Server.WebConsole.DtoBuilders.V1
{
    public static class StatesDtoBuilder
    {
        public static CreateStateEntityRequest ToCreateStateRequest(
            StatesDto dto, 
            string userName,
            InitiatorContext initiatorContext)
        {
            // Rules go through FromRuleDtos, so a null rule list arrives as an empty array, never
            // as null.
            return new CreateStateEntityRequest
            {
                DisplayName = dto.DisplayName,
                ParentId = dto.ParentId,
                Description = dto.Description,
                KeyName = dto.KeyName,
                Rules = FromRuleDtos(dto.Rules),
                InitiatorContext = initiatorContext,
                UserName = userName
            };
        }

        public static UpdateStateEntityRequest ToUpdateStateRequest(
            System.Guid id, 
            UpdateStatesDto dto, 
            string userName,
            InitiatorContext initiatorContext)
        {
            return new UpdateStateEntityRequest
            {
                Id = id,
                Description = dto.Description,
                KeyName = dto.KeyName,
                DisplayName = dto.DisplayName,
                Rules = FromRuleDtos(dto.Rules),
                InitiatorContext = initiatorContext,
                UserName = userName
            };
        }

        /// <summary>
        /// Takes the already loaded entity instead of an id, so callers must fetch it first; the
        /// DTO fields are copied as they are.
        /// </summary>
        public static PatchStateEntityRequest ToPatchStateRequest(
            CatalogEntity entity,
            UpdateStatesDto dto, 
            string userName,
            InitiatorContext initiatorContext)
        {
            return new PatchStateEntityRequest
            {
                Entity = entity,
                Description = dto.Description,
                KeyName = dto.KeyName,
                DisplayName = dto.DisplayName,
                Rules = FromRuleDtos(dto.Rules),
                InitiatorContext = initiatorContext,
                UserName = userName
            };
        }

        public static UpdateStatesDto ToUpdateStateDto(CatalogEntity entity)
        {
            // Only entities whose ResultDetail is a CatalogStateResult count as states; the key
            // name is read back from its ValuePath.
            if (entity.ResultDetail is not CatalogStateResult stateResult)
            {
                throw new ArgumentException("Entity is not a state", nameof(entity));
            }

            return new UpdateStatesDto
            {
                DisplayName = entity.DisplayName,
                Description = entity.ShortDescription,
                KeyName = stateResult.ValuePath,
                Rules = ToRuleDtos(stateResult.Rules)
            };
        }

        /// <summary>
        /// Missing or unrecognised predicate names, matched case-insensitively, fall back to
        /// Equals (the default the catalog and board readers take), so a typo is stored as Equals
        /// rather than rejected. A null rule list becomes an empty array.
        /// </summary>
        public static CatalogStateRule[] FromRuleDtos(this CatalogStateRuleDto[]? rules)
        {
            // Value and MeaningKey are copied unchanged. Enum.TryParse also accepts numeric
            // strings, so a predicate of "7" parses as that underlying value rather than falling
            // back to Equals.
            return rules?.Select(r => new CatalogStateRule
            {
                Predicate = Enum.TryParse<CatalogStatePredicateType>(r.Predicate ?? string.Empty, true, out var p)
                    ? p : CatalogStatePredicateType.Equals,
                Value = r.Value,
                MeaningKey = r.MeaningKey
            }).ToArray() ?? Array.Empty<CatalogStateRule>();
        }

        /// <summary>
        /// Unlike FromRuleDtos, a null input returns null rather than an empty array. Predicates
        /// are written by enum name, so FromRuleDtos can parse them back to the same value.
        /// </summary>
        public static CatalogStateRuleDto[]? ToRuleDtos(this CatalogStateRule[]? rules)
        {
            return rules?.Select(r => new CatalogStateRuleDto
            {
                Predicate = r.Predicate.ToString(),
                Value = r.Value,
                MeaningKey = r.MeaningKey
            }).ToArray();
        }

        /// <summary>
        /// Only the dictionary's values are used and the keys are ignored; output order follows the
        /// dictionary's enumeration, and a null dictionary throws.
        /// </summary>
        public static StateMeaningsListDto ToStateMeaningsListDto(
            IReadOnlyDictionary<string, CatalogStateMeaning> meanings)
        {
            return new StateMeaningsListDto
            {
                Meanings = meanings.Values.Select(m => new StateMeaningDto
                {
                    Key = m.Key,
                    DisplayName = m.DisplayName,
                    Color = m.Color
                }).ToArray()
            };
        }
    }
}
