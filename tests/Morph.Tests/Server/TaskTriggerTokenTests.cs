using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Extensions.Primitives;
using Morph.Server.BusinessLogic;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Spaces;
using Morph.Server.FSLogic.Models.UserSignIn;
using Xunit;

namespace Morph.Tests.Server;

// A task's GET trigger token is accepted for its space while the task's GET trigger is on and the space password is
// the one it was issued under; a changed password or a switched-off trigger refuses it.
public class TaskTriggerTokenTests
{
    public class Space : DispatchProxy
    {
        public ServerSpaceAccessConfig Access;
        protected override object Invoke(MethodInfo targetMethod, object[] args) => targetMethod.Name switch
        {
            "get_SpaceAccessConfig" => Access,
            "get_NameNormalized" => "sales",
            "get_Name" => "Sales",
            _ => null,
        };
    }

    public class Hmac : DispatchProxy
    {
        protected override object Invoke(MethodInfo targetMethod, object[] args) =>
            targetMethod.Name == "CalculateHmac" ? HMACSHA256.HashData(new byte[] { 7 }, Encoding.UTF8.GetBytes((string)args[0])) : null;
    }

    [Fact]
    public void The_token_holds_for_the_password_and_the_trigger_it_was_issued_under()
    {
        var builder = new TaskTriggerTokenSignatureBuilder(DispatchProxy.Create<ICryptor, Hmac>(),
            DispatchProxy.Create<IRequestInitiatorTypeEvaluator, Nothing>(), DispatchProxy.Create<IInitiatorContextFactory, Nothing>());
        var space = DispatchProxy.Create<IServerSpace, Space>();
        ((Space)(object)space).Access = new ServerSpaceAccessConfig(new[] { new PwdProtectedAuthentication("hash1", DateTime.UtcNow, true) });
        var job = new ServerJob { IsGetTriggerEnabled = true };
        var request = new HttpRequestDetails(IPAddress.Loopback, IPAddress.Loopback, true, new Dictionary<string, StringValues>());

        var token = builder.GenerateToken(space, job);

        Assert.True(builder.ValidateToken(space, job, token, request).IsSuccess);
        Assert.True(builder.ValidateToken(space, job, token + "x", request).IsFailed);
        job.IsGetTriggerEnabled = false;
        Assert.True(builder.ValidateToken(space, job, token, request).IsFailed);
        job.IsGetTriggerEnabled = true;
        ((Space)(object)space).Access = new ServerSpaceAccessConfig(new[] { new PwdProtectedAuthentication("hash2", DateTime.UtcNow, true) });
        Assert.True(builder.ValidateToken(space, job, token, request).IsFailed);
    }
}
