// The state of the Gmail e-mail service factory (Morph/Engine/Email/ImapSync.GmailFactory.cs) and
// the Invoke bodies of its creation steps (GmailFactoryContinuations).
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using Microsoft.FSharp.Core;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.GoogleApi.Gmail;
using Morph.DataDrivers.GoogleApi.Gmail.Dto;
using Morph.Engine.Email;
using Ply;

#nullable disable

internal sealed partial class GmailEmailServiceFactory
{
    internal GmailDriver driver;

    /// <summary>
    /// The label the action's folder resolved to; the messages service works on it.
    /// </summary>
    internal GmLabel label;

    /// <summary>
    /// The label lookup that resolved the folder, kept as the factory's folders service.
    /// </summary>
    internal GmailLabelQuery foldersService;

    internal GmailEmailServiceFactory(GmailDriver driver, GmailLabelQuery foldersService, GmLabel label)
    {
        this.driver = driver;
        this.foldersService = foldersService;
        this.label = label;
    }
}

internal static partial class GmailFactoryContinuations
{
    internal sealed partial class CreateGmailServiceStep
    {
        public CancellationToken cancellationToken;
        public GmailDataConnector connector;
        public EmailFolderDefinition folder;

        /// <summary>
        /// Opens the driver and resolves the folder to its label. The driver is disposed when the
        /// lookup fails, since no factory takes it over then.
        /// </summary>
        public override Ply<GmailEmailServiceFactory> Invoke(Unit unit)
        {
            GmailDriver driver = new GmailDriver(this.connector);
            try
            {
                GmailLabelQuery request = new GmailLabelQuery(driver);
                TaskAwaiter<GmLabel> awaiter = ((IFoldersService<GmLabel>)request).GetFolderByDefinition(this.cancellationToken, this.folder).GetAwaiter();
                return TplPrimitives.Binder<GmailEmailServiceFactory>.Await<TaskAwaiter<GmLabel>, GmLabel>(ref awaiter, new GetLabelStep(driver, request, awaiter));
            }
            catch (Exception)
            {
                driver.Dispose();
                throw;
            }
        }
    }

    internal sealed partial class GetLabelStep
    {
        public GmailDriver driver;
        public GmailLabelQuery request;
        public TaskAwaiter<GmLabel> labelAwaiter;

        public override Ply<GmailEmailServiceFactory> Invoke(Unit unit)
        {
            GmLabel label;
            try
            {
                label = this.labelAwaiter.GetResult();
            }
            catch (Exception)
            {
                this.driver.Dispose();
                throw;
            }
            return GmailFactoryContinuations.CreateLabelPly(this.driver, this.request, label);
        }
    }
}
