namespace Morph.Server.BusinessLogic.Model.WindowsIdentities
{
    using System;

    /// <summary>
    /// Either AD user or AD group.
    /// </summary>
    public abstract class AdIdentityBase
    {
        public string? FullyQualifiedName { get; set; }
        public string? Sid { get; set; }
        public Guid? Guid { get; set; }
    }
}
