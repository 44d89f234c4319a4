/*
 * Base for validators that write errors straight into a controller's ModelState. It keeps the
 * controller for TryValidateModel calls and exposes that same ModelState instance, so errors added
 * by subclasses appear in the controller's own state.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using System;

namespace Morph.Server.WebConsole.Validators
{
    public abstract class ModelStateExtendedValidatorBase<T>
    {
        protected Microsoft.AspNetCore.Mvc.ControllerBase ControllerBase { get; }
        public ModelStateDictionary ModelStateDictionary { get; }

        protected ModelStateExtendedValidatorBase(Microsoft.AspNetCore.Mvc.ControllerBase controllerBase)
        {
            // A null controller throws at construction, so subclasses can use both properties
            // without null checks.
            ControllerBase = controllerBase ?? throw new ArgumentNullException(nameof(controllerBase));
            ModelStateDictionary = controllerBase.ModelState;
        }
    }
}
