using System;
using System.Reflection;
using System.Threading.Tasks;
using Morph.Server.FSLogic.Authorization;
using Morph.Server.FSLogic.Authorization.AuthorizationHandlers;
using Morph.Server.FSLogic.Authorization.OperationNames;
using Morph.Server.FSLogic.Authorization.Requirements;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.UserPermissions;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using Morph.Server.FSLogic.Authorization.Operations;
using Morph.Server.FSLogic.Models.Spaces;
using Xunit;

namespace Morph.Tests.Server;

// A catalog operation on a space, decided by the service with the catalog handler: the user whose
// effective permissions on the space include reading catalog assets is allowed, the other is refused,
// and so is a user whose permissions could not be evaluated.
public class SpaceOperationAuthorizationTests
{
    // The space a request names; the handlers read its name alone.
    public class Space : DispatchProxy
    {
        protected override object Invoke(MethodInfo targetMethod, object[] args) =>
            targetMethod.Name is "get_Name" or "get_NameNormalized" ? "sales" : throw new NotSupportedException(targetMethod.Name);
    }

    // The effective permissions of a signed-in user as the sign-in evaluates them, one entry per space.
    private static IEffectivePermissions Permissions(params SpaceEffectivePermissions[] spaces) =>
        new EffectivePermissions.Success(UserId.GenerateNew(), spaces);

    private static Task<AuthorizationResult> ListCatalog(IEffectivePermissions permissions)
    {
        var service = new DefaultAuthorizationService(null, new DefaultAuthorizationHandlerContextFactory(),
            new IAuthorizationHandler[] { new CatalogAuthorizationHandler() }, null);
        var initiator = new InitiatorContext(null, null, ClientDetails.None(), null, null, permissions, null);
        return service.AuthorizeAsync(initiator, new SpaceResource(DispatchProxy.Create<IServerSpace, Space>()),
            new IAuthorizationRequirement[] { new CatalogAuthorizationRequirement(CatalogOperationName.CatalogItemsList) });
    }

    [Fact]
    public async Task A_catalog_listing_is_allowed_to_a_catalog_reader_and_refused_to_a_board_viewer()
    {
        var reader = await ListCatalog(Permissions(new SpaceEffectivePermissions("sales", new[] { SpaceRolePermission.CatalogReadAssets })));
        var viewer = await ListCatalog(Permissions(new SpaceEffectivePermissions("sales", new[] { SpaceRolePermission.BoardsSee })));

        var failed = await ListCatalog(new EffectivePermissions.Failed(EffectivePermissionsFailReason.AssignedRolesInconsistency()));

        Assert.True(reader.Succeeded);
        Assert.False(viewer.Succeeded);
        Assert.False(failed.Succeeded);
    }

    // A handler without a resource (the file picker outside any space) checks every requirement of its
    // kind: the repository scope is open to a web administrator alone.
    [Fact]
    public async Task A_repository_file_picker_is_allowed_to_a_web_administrator_only()
    {
        static Task<AuthorizationResult> Pick(IEffectivePermissions permissions) =>
            new DefaultAuthorizationService(null, new DefaultAuthorizationHandlerContextFactory(),
                    new IAuthorizationHandler[] { new FilePickerNoSpaceAuthorizationHandler() }, null)
                .AuthorizeAsync(new InitiatorContext(null, null, ClientDetails.None(), null, null, permissions, null), new object(),
                    new IAuthorizationRequirement[] { new FilePickerNoSpaceAuthorizationRequirement("repository") });

        Assert.True((await Pick(new EffectivePermissions.PreEvaluated(new[] { ServerWideUserPermission.ServerAdminViaWeb }))).Succeeded);
        Assert.False((await Pick(Permissions(new SpaceEffectivePermissions.AdminForSpace("sales")))).Succeeded);
    }

    // Running the tasks of a space and running one task (the sets the controllers ask for) need the permission
    // to see and run tasks there: a task runner is allowed, a catalog reader refused.
    [Fact]
    public async Task A_task_run_is_allowed_to_a_task_runner_and_refused_to_a_catalog_reader()
    {
        static async Task<bool> Run(SpaceRolePermission permission)
        {
            var service = new DefaultAuthorizationService(null, new DefaultAuthorizationHandlerContextFactory(),
                new IAuthorizationHandler[] { new SpaceTasksAuthorizationHandler(), new SpecificTaskExecutionAuthorizationHandler() }, null);
            var initiator = new InitiatorContext(null, null, ClientDetails.None(), null, null, Permissions(new SpaceEffectivePermissions("sales", new[] { permission })), null);
            var space = DispatchProxy.Create<IServerSpace, Space>();
            var tasks = await service.AuthorizeAsync(initiator, new SpaceResource(space), Morph.Server.FSLogic.Authorization.Operations.TasksOperations.TasksRun);
            var task = await service.AuthorizeAsync(initiator, new SpaceTaskResource(space, null),
                Morph.Server.FSLogic.Authorization.Operations.SpecificTaskExecutionOperations.TaskExecution);
            return tasks.Succeeded && task.Succeeded;
        }

        Assert.True(await Run(SpaceRolePermission.TasksSeeAndRun));
        Assert.False(await Run(SpaceRolePermission.CatalogReadAssets));
    }

    // Uploading a file to a space (the set the files controllers ask for, filled by its setup at first use) is allowed
    // to a user who may upload and delete files there, and refused to one who may only download them.
    [Fact]
    public async Task A_file_upload_is_allowed_to_a_files_uploader_and_refused_to_a_downloader()
    {
        static async Task<bool> Upload(SpaceRolePermission permission) =>
            (await new DefaultAuthorizationService(null, new DefaultAuthorizationHandlerContextFactory(),
                    new IAuthorizationHandler[] { new SpaceFilesAuthorizationHandler() }, null)
                .AuthorizeAsync(new InitiatorContext(null, null, ClientDetails.None(), null, null, Permissions(new SpaceEffectivePermissions("sales", new[] { permission })), null),
                    new SpaceResource(DispatchProxy.Create<IServerSpace, Space>()), FilesOperations.FileUpload)).Succeeded;

        Assert.True(await Upload(SpaceRolePermission.FilesUploadAndDelete));
        Assert.False(await Upload(SpaceRolePermission.FilesDownload));
    }

    // The administrator access the admin pages ask for (Policy.AdminAccess), and raising a user to web administrator
    // (the user permissions ask for it), are allowed to a sign-in that carries the web administration (through the
    // rescue login, which the raising asks for), and refused to one that has only space permissions.
    [Fact]
    public async Task The_admin_access_is_allowed_to_a_web_administrator_sign_in_only()
    {
        static async Task<bool> Admin(IEffectivePermissions permissions)
        {
            var service = new DefaultAuthorizationService(null, new DefaultAuthorizationHandlerContextFactory(),
                new IAuthorizationHandler[] { new AdminPolicyServerAuthorizationHandler(), new ElevateUserToWebAdminHandler() }, null);
            var initiator = new InitiatorContext(InitiatorType.NewUser(new UserInitiatorDetail(InitiatorUserSubtype.Web, UserRole.Admin)), null, ClientDetails.None(), null, null, permissions, null);
            var access = await service.AuthorizeAsync(initiator, Morph.Server.FSLogic.Authorization.Operations.Policy.AdminAccess, default);
            var elevate = await service.AuthorizeAsync(initiator, Morph.Server.FSLogic.Authorization.Operations.UserOperations.ElevateUserToWebAdmin, default);
            return access.Succeeded && elevate.Succeeded;
        }

        Assert.True(await Admin(new EffectivePermissions.Success(UserId.GenerateNew(), Array.Empty<SpaceEffectivePermissions>(),
            new[] { EphemeralUserPermission.ServerWebAdmin, EphemeralUserPermission.AdminRescueSignedId })));
        Assert.False(await Admin(Permissions(new SpaceEffectivePermissions.AdminForSpace("sales"))));
    }

    // The status of a space (the set the spaces discovery asks for) is allowed to a user with access to the space.
    [Fact]
    public async Task A_space_status_is_allowed_to_a_user_with_access_to_the_space_only()
    {
        static Task<AuthorizationResult> Status(IEffectivePermissions permissions) =>
            new DefaultAuthorizationService(null, new DefaultAuthorizationHandlerContextFactory(),
                    new IAuthorizationHandler[] { new SpaceAuthorizationHandler() }, null)
                .AuthorizeAsync(new InitiatorContext(null, null, ClientDetails.None(), null, null, permissions, null),
                    new SpaceResource(DispatchProxy.Create<IServerSpace, Space>()), Morph.Server.FSLogic.Authorization.Operations.SpaceOperations.Status);

        Assert.True((await Status(Permissions(new SpaceEffectivePermissions("sales", new[] { SpaceRolePermission.BoardsSee })))).Succeeded);
        Assert.False((await Status(Permissions())).Succeeded);
    }

    // A running web task of the space (the computation the computations controller reads or cancels).
    public class WebTaskComputation : DispatchProxy
    {
        protected override object Invoke(MethodInfo targetMethod, object[] args) =>
            targetMethod.Name == "get_ComputationType" ? ComputationType.WebTask : throw new NotSupportedException(targetMethod.Name);
    }

    // A web task computation is read by a user who may see and run the tasks of the space, not by one who only
    // reads its catalog.
    [Fact]
    public async Task A_web_task_computation_is_read_by_a_task_runner_only()
    {
        static async Task<bool> Read(SpaceRolePermission permission) =>
            (await new DefaultAuthorizationService(null, new DefaultAuthorizationHandlerContextFactory(),
                    new IAuthorizationHandler[] { new ComputationItemAuthorizationHandler() }, null)
                .AuthorizeAsync(new InitiatorContext(null, null, ClientDetails.None(), null, null, Permissions(new SpaceEffectivePermissions("sales", new[] { permission })), null),
                    new ComputationItemResource(DispatchProxy.Create<IServerSpace, Space>(), DispatchProxy.Create<IComputation, WebTaskComputation>()),
                    ComputationItemOperations.ComputationItemGetSingle)).Succeeded;

        Assert.True(await Read(SpaceRolePermission.TasksSeeAndRun));
        Assert.False(await Read(SpaceRolePermission.CatalogReadAssets));
    }

    // A space whose tasks feature is on or off; the task rules read its name and features.
    public class TasksSpace : DispatchProxy
    {
        public ServerSpaceFeatures Features = new ServerSpaceFeatures();

        protected override object Invoke(MethodInfo targetMethod, object[] args) => targetMethod.Name switch
        {
            "get_Name" or "get_NameNormalized" => "sales",
            "get_SpaceFeatures" => Features,
            _ => throw new NotSupportedException(targetMethod.Name),
        };
    }

    // The operations on one task and on the task groups (the sets the tasks controllers ask for) need the task grants
    // the space shows for them: seeing and running tasks gives the journal and the groups list, not the deletion; editing
    // tasks without their project path gives changes and the groups management, not a new task nor another project
    // file; editing with the project path gives all; nothing is given while the tasks feature is off.
    [Fact]
    public async Task Task_operations_are_allowed_by_the_task_grants_of_the_space()
    {
        static async Task<string> Allowed(bool tasksOn, params SpaceRolePermission[] permissions)
        {
            var service = new DefaultAuthorizationService(null, new DefaultAuthorizationHandlerContextFactory(),
                new IAuthorizationHandler[] { new SpaceSpecificTaskAuthorizationHandler(), new SpaceTaskGroupsAuthorizationHandler() }, null);
            var initiator = new InitiatorContext(null, null, ClientDetails.None(), null, null, Permissions(new SpaceEffectivePermissions("sales", permissions)), null);
            var space = DispatchProxy.Create<IServerSpace, TasksSpace>();
            ((TasksSpace)(object)space).Features.SetTasks(new TasksFeatureConfiguration(SpaceFeatureToggle.FromBool(tasksOn)));
            var allowed = "";
            foreach (var (name, requirements) in new[]
                     {
                         ("create", SpecificTaskOperations.TaskCreate), ("journal", SpecificTaskOperations.TaskJournalView),
                         ("modify", SpecificTaskOperations.TaskModify), ("project", SpecificTaskOperations.TaskChangeProjectFile),
                         ("delete", SpecificTaskOperations.TaskDeletion),
                     })
            {
                if ((await service.AuthorizeAsync(initiator, new SpaceTaskResource(space, null), requirements)).Succeeded) allowed += name + " ";
            }
            if ((await service.AuthorizeAsync(initiator, new SpaceResource(space), TaskGroupsOperations.TaskGroupsList)).Succeeded) allowed += "groups ";
            if ((await service.AuthorizeAsync(initiator, new SpaceResource(space), TaskGroupsOperations.TaskGroupsManage)).Succeeded) allowed += "manage ";
            return allowed.Trim();
        }

        Assert.Equal("journal groups", await Allowed(true, SpaceRolePermission.TasksSeeAndRun));
        Assert.Equal("modify manage", await Allowed(true, SpaceRolePermission.TasksEditNotProjectPath));
        Assert.Equal("create journal modify project delete groups manage", await Allowed(true, SpaceRolePermission.TasksSeeAndRun, SpaceRolePermission.TasksEditProjectPath));
        Assert.Equal("", await Allowed(false, SpaceRolePermission.TasksSeeAndRun, SpaceRolePermission.TasksEditProjectPath));
    }
}
