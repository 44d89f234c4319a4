using System;

namespace Morph.Server.BusinessLogic.Exceptions
{
    /// <summary>
    /// The item a request names (a catalog item whose file is asked for) does not exist (answered as 404).
    /// </summary>
    public class ItemNotFoundException : Exception
    {
        public ItemNotFoundException(string message)
            : base(message)
        {
        }
    }
}
