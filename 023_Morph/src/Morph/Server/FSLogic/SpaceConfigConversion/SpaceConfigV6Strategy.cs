/*
 * Moves a version-6 space configuration from per-space access settings to role-based permissions.
 * ExtractDataAndRemoveObsoleteXml reads the legacy access elements into a SpaceData and removes
 * them from the XML. ComposeDefaultRolePermissions turns that data into a permissions
 * configuration, and the Map methods translate each single legacy mode into SpaceRolePermission
 * values. ComposeAccessXmlElement rebuilds an Access element from the authentication that was
 * found. The migration methods use the given InitiatorContext and SpaceConversationContext to find
 * or create the creator role, accounts and users, then record role assignments through the
 * injected command handlers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Xml.Linq;
using App.Connectors;
using IcedTasks;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.DynamicLicensing;
using Morph.Server.FSLogic.Helpers;
using Morph.Server.FSLogic.IdentityManagement;
using Morph.Server.FSLogic.IdentityManagement.Interfaces;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.IdP;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using Morph.Server.FSLogic.Models.UserPermissions;
using Morph.Server.FSLogic.Models.Users;
using ObsoleteV6;
using Ply;
using static Morph.Server.FSLogic.Helpers.IdentityManagementTypes;

namespace Morph.Server.FSLogic.SpaceConfigConversion
{ 
    [Serializable]
    public partial class SpaceConfigV6Strategy : SpaceConversionStrategyBase
    {
        internal IUserGroupsQueryService userGroupsQueryService;
        internal IUserGroupCommandsHandler userGroupCommandsHandler;
        internal ISpaceXmlSignatureCalculator spaceXmlSignatureCalculator;
        internal IRolesCommandsHandler rolesCommandsHandler;
        internal IRoleAssignmentCommandsHandler roleAssignmentCommandsHandler;
        internal IInitiatorContextFactory initiatorContextFactory;
        internal IIdPDefinitionResolver idPDefinitionResolver;
        internal IDynamicUserLicensesService dynamicUserLicensesService;
        internal ICryptor cryptor;
        internal ICreateUserAccountWithLoginCommandHandler createUserAccountWithLoginCommandHandler;

        /// <summary>
        /// Each defined mode maps to a fixed permission set, and Disabled maps to an empty set. Any
        /// other value throws, so a new TaskAccessMode member must be added here before conversion
        /// can accept it.
        /// </summary>
        public IEnumerable<SpaceRolePermission> MapTaskAccess(TaskAccessMode accessMode)
        {
            if (accessMode == TaskAccessMode.Disabled)
            {
                return Enumerable.Empty<SpaceRolePermission>();
            }

            if (accessMode == TaskAccessMode.LockTask)
            {
                return new[] { SpaceRolePermission.TaskExecute };
            }

            if (accessMode == TaskAccessMode.LockProject)
            {
                return new[] { SpaceRolePermission.TaskDesign, SpaceRolePermission.TaskFullExecute };
            }

            if (accessMode == TaskAccessMode.FullAccess)
            {
                return new[] { SpaceRolePermission.TaskDesign };
            }

            throw new Exception($"Not supported tasks access mode {accessMode}");
        }

        /// <summary>
        /// Translates file access one to one: download and upload each give a single permission,
        /// and FullAccess gives both. Values outside the four handled members throw.
        /// </summary>
        public IEnumerable<SpaceRolePermission> MapWebFilesAccess(WebFilesAccessMode accessMode)
        {
            if (accessMode == WebFilesAccessMode.Disabled)
            {
                return Enumerable.Empty<SpaceRolePermission>();
            }

            if (accessMode == WebFilesAccessMode.OnlyDownload)
            {
                return new[] { SpaceRolePermission.FileDownload };
            }

            if (accessMode == WebFilesAccessMode.OnlyUpload)
            {
                return new[] { SpaceRolePermission.FileUpload };
            }

            if (accessMode == WebFilesAccessMode.FullAccess)
            {
                return new[] { SpaceRolePermission.FileDownload, SpaceRolePermission.FileUpload };
            }

            throw new Exception($"Not supported files access mode {accessMode}");
        }

        /// <summary>
        /// Only the RepositoryAccessForDesktop part of the shared connectors mode is examined.
        /// ReadOnly gives connection commands only, and FullAccess adds viewing properties. Any
        /// unhandled value throws, and the message includes the whole mode object.
        /// </summary>
        public static IEnumerable<SpaceRolePermission> MapRepositoryAccess(SharedConnectorsAccessMode accessMode)
        {
            if (accessMode.RepositoryAccessForDesktop == RepositoryAccessForDesktop.Disabled)
            {
                return Enumerable.Empty<SpaceRolePermission>();
            }

            if (accessMode.RepositoryAccessForDesktop == RepositoryAccessForDesktop.ReadOnly)
            {
                return new[] { SpaceRolePermission.RepositoryConnectionCommand };
            }

            if (accessMode.RepositoryAccessForDesktop == RepositoryAccessForDesktop.FullAccess)
            {
                return new[] { SpaceRolePermission.RepositoryConnectionCommand, SpaceRolePermission.RepositoryViewProperties };
            }

            throw new Exception($"Not supported repository access mode {accessMode}");
        }

        /// <summary>
        /// Only full access grants the catalog permission. Every other mode yields an empty set.
        /// </summary>
        public IEnumerable<SpaceRolePermission> MapCatalogAccess(ConsumerSpaceRegularUsersAccessMode accessMode)
        {
            if (accessMode.IsFullAccess)
            {
                return new[] { SpaceRolePermission.ComponentFullViewAccess };
            }

            return Enumerable.Empty<SpaceRolePermission>();
        }

        /// <summary>
        /// The checks are ordered: a dynamic license gives the embedder role even when access is
        /// full. Without a license, full access gives the regular-user role, and otherwise the
        /// result is empty.
        /// </summary>
        public IEnumerable<SpaceRolePermission> MapCatalogAddonRoles(
            bool userHasDynamicLicense,
            ConsumerSpaceRegularUsersAccessMode accessMode)
        {
            var hasMembedderRole = userHasDynamicLicense;
            if (hasMembedderRole)
            {
                return new[] { SpaceRolePermission.SpaceEmbedderAccess };
            }

            if (accessMode.IsFullAccess)
            {
                return new[] { SpaceRolePermission.SpaceRegularUserAccess };
            }

            return Enumerable.Empty<SpaceRolePermission>();
        }

        /// <summary>
        /// Always returns &lt;Access&gt;&lt;Configured/&gt;&lt;/Access&gt;, filled in by the kind
        /// of authentication. An F# None option is null in C#, so no authentication leaves
        /// Configured empty. Anonymous adds an Anonymous element with Enabled set to true. Basic
        /// adds a PwdProtected element.
        /// </summary>
        public XElement ComposeAccessXmlElement(FSharpOption<SpaceAuthentication> authentication)
        {
            XElement accessElement = new XElement("Access");
            XElement configuredElement = new XElement("Configured");
            accessElement.Add(configuredElement);
            if (authentication == null)
            {
                return accessElement;
            }

            FSharpOption<SpaceAuthentication> authOption = authentication;
            var auth = authOption.Value;
            if (auth is AnonymousSpaceAuthentication)
            {
                XElement anonymousEl = Helper.xaddattr("Enabled", true, new XElement("Anonymous"));
                configuredElement.Add(anonymousEl);
                return accessElement;
            }

            if (auth is BasicSpaceAuthentication)
            {
                var basic = (BasicSpaceAuthentication)auth;

                string attributeName = "Enabled";
                bool value = true;
                var lastUpdated = basic.LastUpdatedPasswordUtc;

                XElement passwordElement = new XElement(XName.Get("PwdProtected"));
                // The stored hash is encrypted again with the injected cryptor and then
                // Base64-encoded, so the XML holds text rather than raw bytes.
                string passwordHash = Convert.ToBase64String(cryptor.Encrypt(basic.PasswordHash));
                passwordElement.Add(new XElement(XName.Get("PasswordHash"), passwordHash));
                passwordElement.Add(new XElement(XName.Get("LastPasswordUpdateUtc"), lastUpdated));
                var passwordEl = Helper.xaddattr<bool>(attributeName, value, passwordElement);

                configuredElement.Add(passwordEl);

                return accessElement;
            }

            // Authentication kinds other than anonymous and basic leave Configured empty.
            return accessElement;
        }

        public SpaceRolePermissionsConfiguration ComposeDefaultRolePermissions(SpaceData spaceConfigData)
        {
            // Plugin-specific entries come first, followed by workspace-specific ones, and ToArray
            // fixes that order in the configuration.
            var configs = ComposePluginSpecificAccessConfigs(spaceConfigData).Concat(
                ComposeWorkspaceSpecificRolePermissions(spaceConfigData));

            return new SpaceRolePermissionsConfiguration(configs.ToArray());
        }

        /// <summary>
        /// Every value is read before any element is removed; removing first would lose the data
        /// being extracted. CatalogEnabled is read but kept in the XML, while the other five
        /// elements are removed.
        /// </summary>
        public SpaceData ExtractDataAndRemoveObsoleteXml(string spaceName, XElement xSpace)
        {
            var catalogEnabled = SpaceFeatureToggle.FromBool(Helper.xValueOrFalse(xSpace.Element(XName.Get("CatalogEnabled"))));
            var authenticationFactory = new SpaceAuthenticationSerializationFactory(cryptor);
            XElement webFilesAccessXml = xSpace.Element(XName.Get("WebFilesAccess"));
            XElement taskAccessXml = xSpace.Element(XName.Get("TaskAccess"));
            XElement sharedConnectorsXml = xSpace.Element(XName.Get("SharedConnectors"));
            XElement consumerSpaceRegularUsersAccessModeXml = xSpace.Element(XName.Get("ConsumerSpaceRegularUsersAccessMode"));
            XElement authenticationXml = xSpace.Element(XName.Get("Authentication"));

            // Both enum parses ignore case. Enum.Parse throws when the text is empty or matches no
            // member, so an absent or unknown value stops the conversion here.
            WebFilesAccessMode webFilesAccessMode = (WebFilesAccessMode)Enum.Parse(typeof(WebFilesAccessMode), Helper.xValueOrEmptyString(webFilesAccessXml), true);
            TaskAccessMode taskAccessMode = (TaskAccessMode)Enum.Parse(typeof(TaskAccessMode), Helper.xValueOrEmptyString(taskAccessXml), true);
            SharedConnectorsAccessMode sharedConnectorsAccessMode = new SharedConnectorsAccessMode().FillFromXml(sharedConnectorsXml);
            var consumerSpaceRegularUsersAccessMode = ConsumerSpaceRegularUsersAccessMode.NewFromXml(consumerSpaceRegularUsersAccessModeXml, ConsumerSpaceRegularUsersAccessMode.ReadOnly);

            FSharpOption<SpaceAuthentication> authentication;
            // Requires an Authentication element with a Type attribute and a Configured child. If
            // any of them is missing, the dereference throws.
            var selectedAuthenticationType = authenticationXml.Attribute(XName.Get("Type")).Value;
            IEnumerable<XElement> authenticationXmlList = authenticationXml.Element(XName.Get("Configured")).Elements();
            // Each child of Configured is mapped to an optional authentication. The identity
            // Choose keeps only the Some results, and TryHead takes the first one, so the result
            // is the first accepted element, or None if none is accepted.
            authentication = SeqModule.TryHead<SpaceAuthentication>(
                SeqModule.Choose<FSharpOption<SpaceAuthentication>, SpaceAuthentication>(
                    FuncConvert.FromFunc<FSharpOption<SpaceAuthentication>, FSharpOption<SpaceAuthentication>>(x => x),
                    SeqModule.Map<XElement, FSharpOption<SpaceAuthentication>>(
                        new ConfiguredAuthenticationMapper(spaceName, authenticationFactory, selectedAuthenticationType),
                        authenticationXmlList)));
            OptionExt.NullableObjectInvoke(FuncConvert.FromAction<XElement>(x => x.Remove()), webFilesAccessXml);
            OptionExt.NullableObjectInvoke(FuncConvert.FromAction<XElement>(x => x.Remove()), taskAccessXml);
            OptionExt.NullableObjectInvoke(FuncConvert.FromAction<XElement>(x => x.Remove()), sharedConnectorsXml);
            OptionExt.NullableObjectInvoke(FuncConvert.FromAction<XElement>(x => x.Remove()), consumerSpaceRegularUsersAccessModeXml);
            OptionExt.NullableObjectInvoke(FuncConvert.FromAction<XElement>(x => x.Remove()), authenticationXml);
            return new SpaceData(webFilesAccessMode, taskAccessMode, authentication, sharedConnectorsAccessMode, consumerSpaceRegularUsersAccessMode, catalogEnabled);
        }

        /// <summary>
        /// A space without a multi-tenant id uses a tenant-level "spaceCreator" system role, and
        /// one with an id uses the multi-tenant variant. Both calls pass an empty permission
        /// dictionary. If the handler result carries no role, the null-conditional access returns
        /// null.
        /// </summary>
        public async Task<RoleEntity> GetOrCreateCreatorRoleAsync(InitiatorContext initiatorContext, SpaceConversationContext context)
            => await asTask(async (Unit _) =>
            {
                if (context.MultiTenantId == null)
                {
                    return (await rolesCommandsHandler.GetOrCreateTenantSystemRoleAndGrantPermissionsAsync(initiatorContext, "spaceCreator", new Dictionary<SpaceRolePermission, IAssignedGrantMetadata>(), (Descriptor)context.TenantDescriptor())).Role?.Role;
                }

                return (await rolesCommandsHandler.GetOrCreateMultiTenantSystemRoleAndGrantPermissionsAsync(initiatorContext, "spaceCreator", new Dictionary<SpaceRolePermission, IAssignedGrantMetadata>(), (Descriptor)context.TenantDescriptor(), context.MultiTenantId)).Role?.Role;
            });

        public async Task<UserAccountWithLogin> GetOrCreateAccountWithLogin(InitiatorContext initiatorContext, string fullyQualifiedName, FSharpOption<string> fullName, FSharpOption<StrictIdPObjectId> userStrictIdPObjectId, FSharpOption<DeferredIdPObjectId> userDeferredObjectId, IdPIdDefinition idPIdDefinition, string notes)
            => await asTask(async (Unit _) =>
            {
                return await createUserAccountWithLoginCommandHandler.CreateUserAccountByIdPIdDefinition(initiatorContext, fullyQualifiedName, fullName, userStrictIdPObjectId, userDeferredObjectId, idPIdDefinition, FSharpOption<string>.Some(notes), FSharpOption<FSharpMap<string, string>>.None, FSharpOption<ProvisioningScheme>.None);
            });

        /// <summary>
        /// Gives the space's anonymous system user the creator role, with the source marked
        /// CreatedBy and restricted inheritance. The Value of the assignment result is returned.
        /// </summary>
        public async Task<Unit> MigrateAnonymousUserAsync(InitiatorContext initiatorContext, SpaceConversationContext context, SpaceRolePermissionsConfiguration defaultRolePermissions)
        {
            var anonymousSystemUser = await context.AnonymousUserTransaction();

            RoleEntity roleEntity = await GetOrCreateCreatorRoleAsync(initiatorContext, context);

            return (await roleAssignmentCommandsHandler.ExecuteUnmanagedSystemRelationAssignmentAsync<UserEntity, RoleEntity, SpaceEntity>(initiatorContext, anonymousSystemUser, roleEntity, UnmanagedRoleSource.CreatedBy, bindingType: null, RoleInheritanceRule.Restricted)).Value;
        }

        /// <summary>
        /// Runs one migration per authenticated user, taking the second item of each pair from the
        /// context. Each user gets the given default role with source DeclaredBy and restricted
        /// inheritance. The per-user tasks are then combined by Await into a single result.
        /// </summary>
        public async Task<Unit> MigrateBasicSpaceAuthenticationAsync(InitiatorContext initiatorContext,
            SpaceConversationContext context, RoleEntity defaultRole)
        {
            return await context.GetAuthenticatedUsers().Map(k => k.Item2)
                .Select(
                    async (containerUser) =>
                    {
                        var idDef = containerUser.GetIdDef();
                        var userAccountQueryModel = new UserAccountQueryModel(idDef.FQN(), idDef.Name());

                        // Existing users are matched by equality on the login name. The filter is
                        // built by the context, so the space's own filter rules apply.
                        var spaceSystemAuthorizationFilter = await context.BuildEqualityFilter("[LoginName]",
                            containerUser.AuthenticationAccountName);

                        var users = await userGroupsQueryService.QueryUserAsync(spaceSystemAuthorizationFilter, initiatorContext);

                        // An account with login is created or fetched for every user before the
                        // query result is checked, so each migrated user gets an account. Its
                        // notes name the space.
                        var userAccountWithLogin = await GetOrCreateAccountWithLogin(initiatorContext,
                            userAccountQueryModel.FullyQualifiedName,
                            userAccountQueryModel.FullName,
                            userAccountQueryModel.StrictIdentityObjectId,
                            userAccountQueryModel.DeferredIdPObjectId, idDef.Item3, $"Migrated space '{context.containerSpace.Name}' user");

                        // The first queried user is used when one exists. ValueOr's argument is
                        // evaluated eagerly, so the fallback UserEntity, bound to the new account,
                        // is constructed either way.
                        var userEntity = users.HeadOrNone().ValueOr(
                            new UserEntity(initiatorContext.Endpoint.InstanceName(),
                                userAccountQueryModel.FullyQualifiedName, FSharpOption<string>.Some(userAccountQueryModel.FullName), FSharpOption<UserBinding>.Some(new UserBinding(userAccountWithLogin))));

                        return (await roleAssignmentCommandsHandler.ExecuteUnmanagedSystemRelationAssignmentAsync<UserEntity, RoleEntity, SpaceEntity>(initiatorContext, userEntity
                            , defaultRole, UnmanagedRoleSource.DeclaredBy,  bindingType: null, RoleInheritanceRule.Restricted)).Value;
                    }).Await();
        }
    }
}
