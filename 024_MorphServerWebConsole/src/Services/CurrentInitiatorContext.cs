/*
 * Holds one InitiatorContext that can be set once and then read. A read before it is set throws,
 * and so does setting null or setting it a second time. Callers must therefore call
 * SetInitiatorContext exactly once, before the first read of InitiatorContext.
 */
using System;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.WebConsole.Services
{
    public class CurrentInitiatorContext: ICurrentInitiatorContext
    {
        private InitiatorContext _initiatorContext;

        public InitiatorContext InitiatorContext {
            get
            {
                if (_initiatorContext == null)
                {
                    throw new Exception("InitiatorContext was not set");
                }
                
                return this._initiatorContext;
            }
        }

        public void SetInitiatorContext(InitiatorContext initiatorContext)
        {
            if (initiatorContext == null)
            {
                throw new ArgumentNullException(nameof(initiatorContext));
            }

            // Write-once rule: a second call throws even when it passes the same object, so a
            // context can never be replaced.
            if (_initiatorContext != null)
            {
                throw new Exception("initiatorContext already set");
            }

            this._initiatorContext = initiatorContext;
        }
    }
}
