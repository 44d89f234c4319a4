using System;
using System.Xml.Linq;
using Morph.CSContracts.Analysis;
using Morph.CSContracts.Boards.Issues;
using Morph.CSContracts.Computations;
using Morph.DataDrivers.ExtendedMorphSdk.Dto;
using Morph.DataDrivers.ExtendedMorphSdk.Exceptions;
using Morph.DataDrivers.ExtendedMorphSdk.Model;

namespace Morph.DataDrivers.ExtendedMorphSdk
{
    /// <summary>
    /// The DTO-to-model conversions the client's first piece calls as ToClient(), each passing on
    /// to the mapper that already does the work.
    /// </summary>
    internal static class ExtendedDtoClientMappers
    {
        /// <summary>
        /// Blank XML gives null; malformed XML fails as DtoMappingException, as for the
        /// analysis view of a catalog item.
        /// </summary>
        public static AnalysisView ToClient(this AnalysisViewInfoDto dto)
        {
            if (dto == null || string.IsNullOrWhiteSpace(dto.AnalysisViewXml))
            {
                return null;
            }
            try
            {
                var model = new AnalysisView();
                model.Read(XElement.Parse(dto.AnalysisViewXml), false);
                return model;
            }
            catch (Exception exc)
            {
                throw new DtoMappingException($"Failed to parse 'AnalysisViewXML' error: {exc.Message}");
            }
        }

        /// <summary>
        /// ComputationItem keeps no local time window, so the bounds of the request are not
        /// carried over.
        /// </summary>
        public static ComputationItem ToClient(this ComputationItemDto dto, DateTimeOffset requestStarted, DateTimeOffset requestFinished) =>
            ComputationMapper.MapComputationItem(dto);

        public static Issue ToClient(this IssueDto dto) => IssueMapper.ToIssue(dto);

        public static DiscoveredServerUser ToClient(this UsersDirectorySearchResultItemDto dto) =>
            DiscoveredServerUserMapper.ToDiscoveredServerUser(dto);
    }
}
