/*
 * Converts a space to and from the edit DTO used to update its configuration. AsUpdateRequestDto
 * exports the current description, run-as account token and feature configuration.
 * DtoToSaveRequest checks the submitted run-as token against the known accounts and then builds
 * the save request. Feature configuration passes through SpaceFeaturesConfigurationDtoBuilder in
 * both directions.
 */
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.Dto.V1.Spaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Exceptions;
using Morph.Server.FSLogic.Models.Spaces;
using System;
using System.Linq;

namespace Morph.Server.WebConsole.DtoBuilders.V1
{
    public static class SpaceUpdateRequestDtoBuilder
    {
        public static SpaceUpdateRequestDto AsUpdateRequestDto(IServerSpace space)
        {
            if (space is null) throw new ArgumentNullException("space");

            // A missing description is exported as an empty string, so the form always gets a
            // non-null value.
            return new SpaceUpdateRequestDto()
            {
                Description = space.Description.DefaultValue(string.Empty),
                RunAsAccountStringToken = space.SpaceSecurity.RunAsAccountRef.ToStringToken(),
                FeaturesConfiguration = SpaceFeatures.SpaceFeaturesConfigurationDtoBuilder.ToDto(space.SpaceFeatures)
            };
        }

        public static SpaceSaveConfigurationRequest DtoToSaveRequest(IServerSpace serverSpace, SpaceUpdateRequestDto dto, IRunAsAccountsManager runAsAccountsManager)
        {
            if (serverSpace is null) throw new ArgumentNullException("serverSpace");
            if (dto is null) throw new ArgumentNullException("dto");

            // The parsed reference is wrapped as an option; when it is None, the account check
            // below is skipped entirely.
            FSharpOption<RunAsAccountRef> runAsAccountRef = OptionExt.SomeIfNotNull(RunAsAccountRef.FromStringToken(dto.RunAsAccountStringToken));

            // The valid set is built fresh on every call from all accounts the manager returns.
            var vaildRunAsRefs = runAsAccountsManager.GetAll().Select(x => x.RunAsAccountRef)
                .ToList();

            // The space's current account counts as valid even when the manager no longer lists
            // it, so resubmitting an unchanged form passes.
            if (!vaildRunAsRefs.Contains(serverSpace.SpaceSecurity.RunAsAccountRef))
            {
                vaildRunAsRefs.Add(serverSpace.SpaceSecurity.RunAsAccountRef);
            }

            // Only a present reference matching none of the valid ones is rejected, and the error
            // is reported against the RunAsAccountStringToken field.
            if (runAsAccountRef.IsSome() && !vaildRunAsRefs.Contains(runAsAccountRef.Value))
            {
                throw new DataValidationError(nameof(dto.RunAsAccountStringToken), "Worker not found");
            }

            // A null or empty description is passed as an absent option rather than as an empty
            // string.
            var model = new SpaceSaveConfigurationRequest(
                spaceName: serverSpace.Name,
                runAsAccountRef: runAsAccountRef,
                description: OptionExt.SomeIfNotNullOrEmptyString(dto.Description),
                featuresConfiguration: SpaceFeatures.SpaceFeaturesConfigurationDtoBuilder.ToModel(dto.FeaturesConfiguration)
            );

            return model;
        }
    }

}
