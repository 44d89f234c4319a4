/*
 * Converts uploaded-file metadata between the model and its DTOs. A context holds slots, and each
 * slot pairs a parameter name with file entries recording full name, existence, extension and
 * length. ToDto covers the whole context. ToModel covers only a slot and a file entry, because
 * RunSessionStartRequestDtoBuilder.ToUploadModel assembles the context itself.
 */
using Morph.AgentContracts.RPCModels.RunSessions;
using Morph.CSContracts.Parameters;
using Morph.Engine;
using System.Linq;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders
{
    class UploadFilesDescriptorDtoBuilder
    {
        public static UploadFilesDescriptor ToModel(UploadFilesDescriptorDto arg)
        {
            // There is no null guard here, so arg and arg.FileInfos must both be set.
            return new UploadFilesDescriptor(arg.ParameterName, arg.FileInfos.Select(ToModel).ToArray());
        }

        public static UploadedFileInfo ToModel(UploadedFileInfoDto arg)
        {
            return new UploadedFileInfo{FullName = arg.FullName, Exists = arg.Exists, Extension = arg.Extension, Length = arg.Length};
        }

        public static UploadRunSessionContextDto ToDto(UploadRunSessionContext modelUploadedFiles)
        {
            // A null context yields a DTO with Slots left unset. On the way back, ToUploadModel
            // treats unset Slots as an empty context, so "no uploads" survives the round trip.
            if (modelUploadedFiles == null)
            {
                return new UploadRunSessionContextDto();
            }
            return new UploadRunSessionContextDto
            {
                Slots = modelUploadedFiles.Slots.Select( ToDto).ToArray()
            };
        }

        public static UploadFilesDescriptorDto ToDto(UploadFilesDescriptor modelUploadedFiles)
        {
            return new UploadFilesDescriptorDto
            {
                ParameterName = modelUploadedFiles.ParameterName,
                FileInfos = modelUploadedFiles.FileInfos.Select(ToDto).ToArray()
            };
        }

        public static UploadedFileInfoDto ToDto(UploadedFileInfo modelUploadedFiles)
        {
            return new UploadedFileInfoDto
            {
                FullName = modelUploadedFiles.FullName,
                Exists = modelUploadedFiles.Exists,
                Extension = modelUploadedFiles.Extension,
                Length = modelUploadedFiles.Length
            };
        }
    }
}
