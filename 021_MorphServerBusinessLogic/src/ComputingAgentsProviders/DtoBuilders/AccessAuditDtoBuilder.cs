/*
 * Converts file-system access audit results between the business-logic model and the RPC transfer
 * object, one property at a time in each direction. The same five values move both ways: the
 * target, the read, write and delete flags, and the permissive group names. As a result, ToModel
 * and ToDto mirror each other field for field.
 */
using Morph.AgentContracts.RPCModels;
using Morph.Server.BusinessLogic.Services;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders
{
     public static class AccessAuditDtoBuilder
     {
         public static AccessAuditResult ToModel(FileSystemAccessAuditResultDto dto)
         {
             var model = new AccessAuditResult()
             {
                 Target = dto.Target,
                 CanRead = dto.CanRead,
                 CanWrite = dto.CanWrite,
                 CanDelete = dto.CanDelete,
                 PermissiveGroupNames = dto.PermissiveGroupNames
             };

             return model;
         }

         public static FileSystemAccessAuditResultDto ToDto(AccessAuditResult model)
         {
             var dto = new FileSystemAccessAuditResultDto
             {
                 Target = model.Target,
                 CanRead = model.CanRead,
                 CanWrite = model.CanWrite,
                 CanDelete = model.CanDelete,
                 PermissiveGroupNames = model.PermissiveGroupNames
             };

             return dto;
         }
    }
}
