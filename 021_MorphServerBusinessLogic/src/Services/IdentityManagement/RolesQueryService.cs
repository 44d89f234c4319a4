/*
 * Reads role entities from the identity-management store, either inside a database scope the
 * caller supplies or inside a short-lived scope this service opens and disposes itself.
 * TryFindRoleAsync and GetAll share one pattern: a local function runs the repository query
 * synchronously and wraps the value with Task.FromResult. The result therefore exists before any
 * scope the service created is disposed. FindManyAsync has no such fallback and requires the
 * caller's scope.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using IRolesQueryService = Morph.Server.FSLogic.Interfaces.IRolesQueryService;
using UserDbContext = Morph.Server.FSLogic.Interfaces.IIdentityManagementDbContext;
using UserDbScope = Morph.Server.FSLogic.Interfaces.IIdentityManagementDbScope;
using Morph.FSContracts;

namespace Morph.Server.BusinessLogic.Services.IdentityManagement
{
    public class RolesQueryService : IRolesQueryService
    {
        private readonly UserDbContext _dbContext;

        public RolesQueryService(UserDbContext dbContext)
        {
            _dbContext = dbContext ?? throw new ArgumentNullException(nameof(dbContext));
        }

        public Task<FSharpOption<RoleEntity>> TryFindRoleAsync(RoleScope roleScope, RoleId roleId, FSharpOption<UserDbScope> dbScope)
        {
            // The repository call here must stay synchronous, because the using scope below is
            // disposed as soon as the method returns, right after Result has produced its value.
            Task<FSharpOption<RoleEntity>> Result(UserDbScope scope)
            {
                FSharpOption<RoleEntity> entity = scope.RolesRepository.GetById(roleScope, roleId);
                return Task.FromResult(entity);
            }
            if (OptionExt.IsSome(dbScope))
            {
                return Result(dbScope.Value);
            }
            using UserDbScope scope = _dbContext.CreateScope();
            return Result(scope);
        }
        

        public Task<Dictionary<RoleId, RoleEntity>> FindManyAsync(RoleScope roleScope, IEnumerable<RoleId> roleIds, UserDbScope scope)
        {
            if (scope == null)
            {
                throw new ArgumentNullException(nameof(scope));
            }
            // Each entity is keyed by its own RoleId, so two returned entities with the same
            // RoleId would make ToDictionary throw ArgumentException.
            Dictionary<RoleId,RoleEntity> lookupDictionary = scope.RolesRepository.GetByIds(roleScope, roleIds)
                .ToDictionary(x=> x.RoleId, x => x);
            
            return Task.FromResult(lookupDictionary);
        }

        
        
        public Task<RoleEntity[]> GetAll(RoleScope roleScope, FSharpOption<UserDbScope> dbScope)
        {
            Task<RoleEntity[]> Result(UserDbScope s)
            {
                return Task.FromResult(s.RolesRepository.GetAllByRoleScope(roleScope));
            }
            // This follows the same pattern as TryFindRoleAsync: a supplied scope is used and left
            // open, otherwise one is created here and disposed on return.
            if (OptionExt.IsSome(dbScope))
            {
                return Result(dbScope.Value);
            }
            using UserDbScope scope = _dbContext.CreateScope();
            return Result(scope);
        }
    }
}
