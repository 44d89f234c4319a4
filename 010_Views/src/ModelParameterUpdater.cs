/*
 * Applies a new parameter set to a module and propagates the change. Dependent and special action
 * types are invalidated, an undo entry is recorded and listeners are notified. For the global
 * module, the work area also refreshes and may rerun. Without an explicit module, each call
 * targets whatever Morph.Global.Module is at that moment, which is how the shared instance from
 * GetInstance works.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.Engine;
using System;
using System.Collections.Generic;
using System.Linq;

internal sealed class ModelParameterUpdater : ParameterEditorBase
{
    private readonly Module _module;
    private static ModelParameterUpdater _instance;
    public ModelParameterUpdater()
    {
    }
    public ModelParameterUpdater(Module m)
    {
        _module = m;
    }
    public override ParameterCollection GetParameters()
    {
        return GetModule()?.Parameters;
    }
    public Module GetModule()
    {
        // Falls back to the global module when none was supplied; GetParameters returns null if
        // that is also null.
        return _module ?? Morph.Global.Module;
    }
    public override void SetParameters(ParameterCollection newPars)
    {
        // Evaluates the new parameters on a clone, so the module's own parameters are not replaced
        // here.
        Module m = GetModule().Clone();
        m.Parameters = newPars;
        Morph.Engine.Parameters.EvaluateInModule(m);
    }
    public override bool? ValidateParameters(ParameterCollection newPars)
    {
        // Applies the parameters: returns true after applying a change, null when nothing differs,
        // and false when an exception was handled.
        return ApplyParametersToModule(GetModule(), newPars);
    }
    public bool? ApplyParametersToModule(Module mod, ParameterCollection newParameters)
    {
        // Order matters here. Added, removed and dependent parameter names are computed against
        // the old parameters before mod.Parameters is replaced. Invalidation then uses a model
        // built from the updated module, after the actions have recollected their references.
        void triggerAndInvalidate(NamedItemCollection changes)
        {
            LogHelpers.LogModuleSelection(changes);
            List<ParameterBase> changedParameters = TableActions.GetAddedParameters(mod.Parameters, newParameters);
            List<ParameterBase> removedParameters = TableActions.GetRemovedParameters(mod.Parameters, newParameters);
            Morph.Engine.Model model = new Morph.Engine.Model(mod);
            string[] changedParameterNames = changedParameters.Concat(removedParameters).Select(a => a.Name).ToArray();
            string[] dependentParameterNames = Morph.Engine.Parameters.CollectDependentParameters(model, changedParameterNames);
            mod.Parameters = newParameters;
            Morph.Engine.Parameters.EvaluateInModule(mod);
            mod.Actions.ForEach(a =>
            {
                a.RefParameterNames = new List<string>();
                a.CollectParameterNames();
            }); // determine what parameter names each action refers to
            Morph.Engine.Model m = new Morph.Engine.Model(mod);
            foreach (string pn in dependentParameterNames)
            {
                ModelServices.InvalidateParameterDependentActions(m, pn);
            }


            // if an action is an upload files or call action then these too must be invalidated on parameter change even though
            // the parameters(s) on which the action depends, is unrelated to these actions
            if (changedParameters.Any(a => a is FileUploadsParameter))
            {
                if (mod.Actions.Any(dc => dc is UploadedFilesAction))
                {
                    ModelServices.InvalidateActionOfType<UploadedFilesAction>(mod);
                }
            }
            // Python call actions are invalidated on every parameter change, whatever changed.
            if (mod.Actions.Any(a => a is CallPythonAction))
            {
                ModelServices.InvalidateActionOfType<CallPythonAction>(mod);

            }
            mod.CallersRequireRecalculation = true;
            MorphUtil.ValidateActionProperties(mod);
        }
        try
        {
            NamedItemCollection prev = new NamedItemCollection(mod);
            // SequenceEqual compares in order, so reordering the same parameters also counts as a
            // change.
            if (!newParameters.SequenceEqual(mod.Parameters, new ParameterComparer(false)))
            {
                prev.AddItem(ResourceStrings.ResolveString(548636914), mod.Parameters, newParameters);
            }
            if (prev.HasItems())
            {
                triggerAndInvalidate(prev);
                // The undo entry holds the old and new parameter collections recorded above.
                UndoRedoManager.Push(new NavigationCommand(prev, null));
                RaiseChanged(this, EventArgs.Empty);
                // Work-area refresh and auto-run apply only when the edited module is the global
                // one.
                if (mod == Morph.Global.Module)
                {
                    Morph.Global.WorkArea.UpdateActionOverlays();
                    Morph.Global.WorkArea.RefreshTableControls();
                    if (mod.AutoRun)
                    {
                        RunController.RunOnMainWindowThread();
                    }
                }
                return true;
            }
            else
            {
                return null;
            }
        }
        catch (Exception e)
        {
            // Any exception, including one raised while propagating the change, is passed to the
            // global handler and yields false.
            Morph.Global.HandleException(e, null, null);
            return false;
        }
    }
    /// <summary>
    /// Created on the first call and reused afterwards; it has no module of its own, so it always
    /// follows the global module.
    /// </summary>
    public static ModelParameterUpdater GetInstance()
    {
        if (_instance == null)
        {
            _instance = new ModelParameterUpdater();
        }
        return _instance;
    }
}
