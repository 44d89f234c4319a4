/*
 * Captures, once at construction, the Windows account the process runs under and the domain of the
 * machine. When the computer's domain cannot be found, the machine name is used instead.
 */
using Morph.Server.FSLogic.Interfaces;
using System;
using System.DirectoryServices.ActiveDirectory;
using System.Runtime.Versioning;
using System.Security.Principal;
using Morph.Server.FSLogic;

namespace Morph.Server.BusinessLogic.Services
{
    [SupportedOSPlatform("windows")]
    public class ServiceAccountResolver : IServiceAccountResolver
    {
        public string ServiceAccountName { get; private set; } = string.Empty;
        public string DomainName { get; private set; } = string.Empty;
        private readonly IServerLogger _logger;

        public ServiceAccountResolver(IServerLogger logger)
        {
            _logger = logger;
            Init();
        }

        /// <summary>
        /// No error escapes this method. If reading the identity fails, the failure is logged and
        /// both properties stay empty strings. If getting the computer domain fails, for example on
        /// a machine not joined to a domain, the failure is ignored and DomainName keeps the
        /// machine name.
        /// </summary>
        private void Init()
        {
            try
            {
                using (var identity = WindowsIdentity.GetCurrent())
                {
                    this.ServiceAccountName = identity.Name;
                }

                this.DomainName = System.Environment.MachineName;

                try
                {
                    using (var domain = Domain.GetComputerDomain())
                    {
                        this.DomainName = domain.Name;
                    }
                }
                catch
                {

                }
            }
            catch (Exception error)
            {
                _logger?.LogException(error, "Unable to get current user account");
            }
        }
    }
}
