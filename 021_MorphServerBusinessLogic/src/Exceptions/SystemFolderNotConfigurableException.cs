using System;

namespace Morph.Server.BusinessLogic.Exceptions
{
    /// <summary>
    /// <para>
    /// Happens at API level when some changes are tried to be applied for some folder that is a system folder
    /// </para>
    /// </summary>
    public class SystemFolderNotConfigurableException : Exception
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="message"></param>
        public SystemFolderNotConfigurableException(string message)
            : base(message)
        {
        }
    }
}
