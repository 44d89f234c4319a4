/*
 * Walks a model's graph of actions, tables and modules, and evaluates action search conditions
 * against single actions. The static methods recurse upstream from an action or table, or through
 * module calls, and return F# lists in dependency or call order. Walks that must not revisit nodes
 * share a mutable HashSet, either directly or through an FSharpRef that both the recursion and its
 * closures read and update. The nested sealed classes are F# function values that these methods
 * and other F# collection calls take as predicates, selectors, folders and key functions.
 * ConditionEvaluator holds the per-condition matching rules that ConditionMatcher and
 * ConditionGroupsTest combine.
 */
using System;
using System.Collections.Generic;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Errors;
using Morph.CSContracts.FindActions;
using Table = Morph.CSContracts.Table;
using Module = Morph.CSContracts.Module;
using Lineage = Morph.FSContracts.Lineage;
using MetaColumn = Morph.FSContracts.MetaColumn;
using Model = Morph.Engine.Model;
using ModelServices = Morph.Engine.ModelServices;

internal static class ModelWalker {
  /// <summary>
  /// Returns the chain of actions whose output is not valid, starting at action and moving upstream
  /// through its inputs, with each action placed ahead of the actions it depends on. A valid-output
  /// action ends that branch and contributes nothing.
  /// </summary>
  internal static FSharpList<ActionBase> CollectActions(FSharpRef<HashSet<ActionBase>> visited, ActionBase action) {
    // The action is added to the shared visited set before any recursion, so a diamond or loop
    // upstream returns each action at most once across all branches.
    if (!action.IsOutputValid && !visited.contents.Contains(action)) {
      visited.contents.Add(action);
      int inputCount = action.Input.Count;
      bool isFirstInTable = action.IsFirstInTable;
      switch (inputCount) {
        case 0:
          if (isFirstInTable) {
            // A first-in-table action with no inputs starts the chain, so the walk stops here.
            return FSharpList<ActionBase>.Cons(action, FSharpList<ActionBase>.Empty);
          }
          // With no inputs and not first in table, the walk continues into the action that
          // ActionNavigator.fqx returns for it.
          return FSharpList<ActionBase>.Cons(action, CollectActions(visited, ActionNavigator.fqx(action)));
        case 1:
          // For one input, a non-derived action at the head of its table stops the walk, while a
          // derived one follows its input into that input's action, possibly in another table.
          if (isFirstInTable && !action.IsDerived) {
            return FSharpList<ActionBase>.Cons(action, FSharpList<ActionBase>.Empty);
          }
          return FSharpList<ActionBase>.Cons(action, CollectActions(visited, action.FirstInput.Action));
        case 2:
          if (isFirstInTable) {
            // At the head of a table, a two-input action follows only its second input.
            return FSharpList<ActionBase>.Cons(action, CollectActions(visited, action.SecondInput.Action));
          }
          // The result is this action, then the first-input chain, then the second-input chain.
          // Because visited is shared, actions already reached through the first branch are left
          // out of the second.
          return Operators.op_Append<ActionBase>(FSharpList<ActionBase>.Cons(action, CollectActions(visited, action.FirstInput.Action)), CollectActions(visited, action.SecondInput.Action));
        default:
          // Inputs beyond two are not followed, yet the action stays in visited and is not
          // returned.
          return FSharpList<ActionBase>.Empty;
      }
    }
    return FSharpList<ActionBase>.Empty;
  }

  /// <summary>
  /// Returns table together with every upstream table it derives from or joins, with upstream
  /// tables first. For example, if T3 derives from T2 and T2 joins T1 as its second input, the call
  /// on T3 yields [T1, T2, T3].
  /// </summary>
  internal static FSharpList<Table> CollectTables(FSharpRef<HashSet<Table>> visited, Table table) {
    // TableCollector holds the same FSharpRef, so tables marked during nested calls are seen by
    // this walk and by its siblings.
    FSharpFunc<ActionBase,FSharpList<Table>> collector = new TableCollector(visited);
    if (visited.contents.Contains(table)) {
      return FSharpList<Table>.Empty;
    }
    FSharpList<Table> upstream;
    // Upstream tables are gathered before this table is marked as visited, which is what places
    // them ahead of it in the result.
    upstream = ListModule.Collect<ActionBase,Table>(collector, SeqModule.ToList<ActionBase>(table.Actions));
    visited.contents.Add(table);
    return Operators.op_Append<Table>(upstream, FSharpList<Table>.Cons(table, FSharpList<Table>.Empty));
  }

  /// <summary>
  /// Returns the modules reachable from module through module calls in pre-order, as module
  /// followed by each callee's subtree in the order its actions call them, together with the map
  /// minus every module taken. Each module is taken at most once.
  /// </summary>
  internal static Tuple<FSharpMap<string,Module>,FSharpList<Module>> ExtractModule(FSharpMap<string,Module> modules, Module module) {
    List<ActionBase> actions = module.Actions;
    FSharpFunc<Tuple<FSharpMap<string,Module>,FSharpList<Module>>,FSharpFunc<ActionBase,Tuple<FSharpMap<string,Module>,FSharpList<Module>>>> folder = new ModuleFoldStep(module);
    // The module's own name is removed first, so an action calling its own module does not gather
    // it again.
    FSharpMap<string,Module> remaining = modules.Remove(module.Name);
    FSharpList<Module> called = FSharpList<Module>.Empty;
    Tuple<FSharpMap<string,Module>,FSharpList<Module>> state;
    // ModuleFoldStep moves each called module out of the map and conses it onto the list, so the
    // list comes back newest first.
    state = SeqModule.Fold<ActionBase,Tuple<FSharpMap<string,Module>,FSharpList<Module>>>(folder, new Tuple<FSharpMap<string,Module>,FSharpList<Module>>(remaining, called), actions);
    remaining = state.Item1;
    called = state.Item2;
    // An F# list with a null TailOrNull is empty, meaning no action here called a module still in
    // the map.
    if (called.TailOrNull == null) {
      return new Tuple<FSharpMap<string,Module>,FSharpList<Module>>(remaining, FSharpList<Module>.Cons(module, FSharpList<Module>.Empty));
    }
    Tuple<FSharpMap<string,Module>,FSharpList<Module>> folded;
    // Each callee is expanded against the map threaded through the fold, and its subtree is
    // prepended to the accumulator. With called = [C2, C1], folding C2 gives [C2…], then C1 gives
    // [C1…, C2…], which restores call order.
    folded = ListModule.Fold<Module,Tuple<FSharpMap<string,Module>,FSharpList<Module>>>(ModuleStateSplitter.Instance, new Tuple<FSharpMap<string,Module>,FSharpList<Module>>(remaining, FSharpList<Module>.Empty), called);
    return new Tuple<FSharpMap<string,Module>,FSharpList<Module>>(folded.Item1, FSharpList<Module>.Cons(module, folded.Item2));
  }

  /// <summary>
  /// Returns every module in modules, plus the start module, once each. The start module's call
  /// tree comes first, followed by the call tree of each module still unreached.
  /// </summary>
  internal static FSharpList<Module> CollectModules(Module module, FSharpMap<string,Module> modules, FSharpList<Module> acc) {
    FSharpList<Module> result;
    while (true) {
      Tuple<FSharpMap<string,Module>,FSharpList<Module>> extracted = ExtractModule(modules, module);
      FSharpMap<string,Module> remaining = extracted.Item1;
      // acc keeps earlier trees ahead of the newly extracted one.
      result = Operators.op_Append<Module>(acc, extracted.Item2);
      // ModuleLookup ignores the key and picks the first entry. F# maps iterate in key order, so
      // the next start is the remaining module whose name sorts lowest.
      FSharpOption<Module> next = MapModule.TryPick<string,Module,Module>(ModuleLookup.Instance, remaining);
      if (next == null) {
        break;
      }
      acc = result;
      modules = remaining;
      module = next.Value;
    }
    return result;
  }

  /// <summary>
  /// True only for a module call whose module name, resolved against the source module's parameters
  /// and the action's first input, equals the target module's name by ordinal comparison.
  /// </summary>
  internal static bool IsCallTo(Module sourceModule, Module targetModule, ActionBase action, CallableUnitDefinition definition) {
    if (definition.Type == CallableUnitType.Module) {
      return string.Equals(definition.ModuleName.SafeGetTextValue(sourceModule.Parameters, action.FirstInput, false), targetModule.Name);
    }
    return false;
  }

  /// <summary>
  /// False for a null dataset or for one without an action.
  /// </summary>
  internal static bool HasAction(ModelMetaDataset dataset) {
    if (dataset != null) {
      ActionBase action = dataset.Action;
      return action != null;
    }
    return false;
  }

  /// <summary>
  /// Returns the upstream actions of action: first input, then second. The array holds zero to two
  /// entries, and any input without an action is left out.
  /// </summary>
  internal static ActionBase[] GetInputActions(ActionBase action) {
    FSharpOption<ActionBase> first;
    if (HasAction(action.FirstInput)) {
      first = FSharpOption<ActionBase>.Some(action.FirstInput.Action);
    }
    else {
      first = null;
    }
    FSharpOption<ActionBase> second;
    // The second input is read only for two-input actions.
    if (action.InputCount == 2 && HasAction(action.SecondInput)) {
      second = FSharpOption<ActionBase>.Some(action.SecondInput.Action);
    }
    else {
      second = null;
    }
    // Choose with OptionIdentity keeps the Some values and drops the None ones, which are
    // represented as null.
    return ArrayModule.Choose<FSharpOption<ActionBase>,ActionBase>(OptionIdentity.Instance, new FSharpOption<ActionBase>[]{first, second});
  }

  /// <summary>
  /// Depth-first search upstream for the action that created column, recording the actions that
  /// modified it along the way. The outcome goes into result as one LineageNode per table. Once
  /// result is set, every pending and later call returns at once.
  /// </summary>
  internal static void BuildLineage(MetaColumn column, HashSet<ActionBase> visited, FSharpRef<FSharpOption<List<LineageNode>>> result, ActionBase action, FSharpList<Tuple<ActionBase,Lineage>> path) {
    // Actions whose output is not valid, and actions already visited, end the search on that
    // branch.
    if (result.contents == null && action.IsOutputValid && !visited.Contains(action)) {
      visited.Add(action);
      ActionBase[] inputs = GetInputActions(action);
      // Inputs are computed before the lineage is examined, and only the Modified and default
      // branches use them.
      Lineage lineage = action.GetLineage(column);
      Tuple<ActionBase,Lineage> step = new Tuple<ActionBase,Lineage>(action, lineage);
      switch (lineage) {
        case Lineage.Created: {
          // path holds the steps below this point, with the nearest upstream step at its head.
          // Prepending the creating step gives the order creator first, then modifiers downstream.
          // For example, with A creating the column, B modifying it and C passing it through, a
          // search from C yields [A, B].
          Tuple<ActionBase,Lineage>[] steps = ArrayModule.OfList<Tuple<ActionBase,Lineage>>(FSharpList<Tuple<ActionBase,Lineage>>.Cons(step, path));
          // GroupBy keeps groups in first-appearance order, so each LineageNode lists one table's
          // steps in the same creator-first order.
          Tuple<Table,Tuple<ActionBase,Lineage>[]>[] groups = ArrayModule.GroupBy<Tuple<ActionBase,Lineage>,Table>(TableSelector.Instance, steps);
          LineageNode[] nodes = new LineageNode[groups.Length];
          for (int i = 0; i < nodes.Length; i++) {
            nodes[i] = new LineageNode(groups[i].Item1, groups[i].Item2);
          }
          result.contents = FSharpOption<List<LineageNode>>.Some(new List<LineageNode>(nodes));
          return;
        }
        case Lineage.Modified:
          for (int i = 0; i < inputs.Length; i++) {
            // A modifying action is recorded on the path before each input is searched.
            BuildLineage(column, visited, result, inputs[i], FSharpList<Tuple<ActionBase,Lineage>>.Cons(step, path));
          }
          return;
        default:
          for (int i = 0; i < inputs.Length; i++) {
            // Actions that neither create nor modify the column pass the search upstream without
            // being recorded.
            BuildLineage(column, visited, result, inputs[i], path);
          }
          return;
      }
    }
  }

  /// <summary>
  /// Reads the ActionCategoryAttribute declared directly on the value's runtime type, without
  /// inherited attributes, and returns the first one or None.
  /// </summary>
  internal static FSharpOption<ActionCategoryAttribute> GetCategoryAttribute<T>(T value) {
    object[] attributes;
    attributes = value.GetType().GetCustomAttributes(typeof(ActionCategoryAttribute), false);
    if (attributes.Length == 0) {
      return null;
    }
    return FSharpOption<ActionCategoryAttribute>.Some((ActionCategoryAttribute)attributes[0]);
  }

  /// <summary>
  /// Only module and project calls can match. CallsIteratesType.ModuleOrProject accepts both.
  /// </summary>
  internal static bool CallsIterates(ActionSearchConditionCallsIterates condition, IProgramUnitCaller caller) {
    CallableUnitType unitType = caller.CallableUnitDefinition.Type;
    CallsIteratesType targetType = condition.Type;
    switch (unitType) {
      case CallableUnitType.Module:
        return targetType == CallsIteratesType.ModuleOrProject || targetType == CallsIteratesType.Module;
      case CallableUnitType.Project:
        return targetType == CallsIteratesType.ModuleOrProject || targetType == CallsIteratesType.Project;
      default:
        return false;
    }
  }

  /// <summary>
  /// The returned function is true for a group of conditions only when ConditionEvaluator returns
  /// true for every condition. An empty group therefore yields true, because ForAll of an empty
  /// sequence is true.
  /// </summary>
  internal static FSharpFunc<IEnumerable<ActionSearchConditionBase>,bool> CreateConditionMatcher(ActionBase action) {
    return new ConditionMatcher(action);
  }

  /// <summary>
  /// Function value that yields the warnings recorded by the action's last run.
  /// </summary>
  internal sealed class WarningsSelector : FSharpFunc<ActionBase,Warning[]> {
    internal WarningsSelector() {
    }
    internal static readonly WarningsSelector Instance = new WarningsSelector();
    public override Warning[] Invoke(ActionBase action) {
      return action.RunWarnings;
    }
  }

  /// <summary>
  /// Evaluates one group of conditions against the captured action, with all conditions required.
  /// </summary>
  internal sealed class ConditionMatcher : FSharpFunc<IEnumerable<ActionSearchConditionBase>,bool> {
    public ActionBase Action;
    internal ConditionMatcher(ActionBase action) {
      Action = action;
    }
    public override bool Invoke(IEnumerable<ActionSearchConditionBase> conditions) {
      return SeqModule.ForAll<ActionSearchConditionBase>(new ConditionEvaluator(Action), conditions);
    }
  }

  /// <summary>
  /// Curried folder for ListModule.Fold in ExtractModule: given the fold state, it returns a
  /// ModuleFoldState that expands the next callee module.
  /// </summary>
  internal sealed class ModuleStateSplitter : FSharpFunc<Tuple<FSharpMap<string,Module>,FSharpList<Module>>,FSharpFunc<Module,Tuple<FSharpMap<string,Module>,FSharpList<Module>>>> {
    internal ModuleStateSplitter() {
    }
    internal static readonly ModuleStateSplitter Instance = new ModuleStateSplitter();
    public override FSharpFunc<Module,Tuple<FSharpMap<string,Module>,FSharpList<Module>>> Invoke(Tuple<FSharpMap<string,Module>,FSharpList<Module>> state) {
      FSharpMap<string,Module> modules = state.Item1;
      FSharpList<Module> accumulated = state.Item2;
      return new ModuleFoldState(modules, accumulated);
    }
  }

  /// <summary>
  /// For each action, finds its path through Steps with DependencyAnalysis.FindActionPath and
  /// passes that path to ActionNavigator.fqx. It returns null, which is the runtime value of F#
  /// unit.
  /// </summary>
  internal sealed class ActionRunner : FSharpFunc<ActionBase,Unit> {
    public ActionNode[] Steps;
    internal ActionRunner(ActionNode[] steps) {
      Steps = steps;
    }
    public override Unit Invoke(ActionBase action) {
      FSharpList<ActionBase> path = DependencyAnalysis.FindActionPath(action, Steps);
      ActionNavigator.fqx(path);
      return null;
    }
  }

  /// <summary>
  /// Returns the action's run errors as an option, where None means no error array is present.
  /// </summary>
  internal sealed class ActionErrorsSelector : FSharpFunc<ActionBase,FSharpOption<Error[]>> {
    internal ActionErrorsSelector() {
    }
    internal static readonly ActionErrorsSelector Instance = new ActionErrorsSelector();
    public override FSharpOption<Error[]> Invoke(ActionBase action) {
      return action.RunErrors;
    }
  }

  /// <summary>
  /// Identity over options, used with ArrayModule.Choose to drop None entries.
  /// </summary>
  internal sealed class OptionIdentity : FSharpFunc<FSharpOption<ActionBase>,FSharpOption<ActionBase>> {
    internal OptionIdentity() {
    }
    internal static readonly OptionIdentity Instance = new OptionIdentity();
    public override FSharpOption<ActionBase> Invoke(FSharpOption<ActionBase> option) {
      return option;
    }
  }

  /// <summary>
  /// Per-action step of CollectTables: it follows a derived single-input action into its first
  /// input's table, or a two-input action into its second input's table. The same visited set is
  /// shared throughout.
  /// </summary>
  internal sealed class TableCollector : FSharpFunc<ActionBase,FSharpList<Table>> {
    public FSharpRef<HashSet<Table>> VisitedTables;
    internal TableCollector(FSharpRef<HashSet<Table>> visitedTables) {
      VisitedTables = visitedTables;
    }
    public override FSharpList<Table> Invoke(ActionBase action) {
      // Other input counts, and non-derived single-input actions, add no upstream tables.
      switch (action.Input.Count) {
        case 1:
          if (action.IsDerived && !VisitedTables.contents.Contains(action.FirstInput.Table)) {
            return ModelWalker.CollectTables(VisitedTables, action.FirstInput.Table);
          }
          break;
        case 2:
          if (!VisitedTables.contents.Contains(action.SecondInput.Table)) {
            return ModelWalker.CollectTables(VisitedTables, action.SecondInput.Table);
          }
          break;
      }
      return FSharpList<Table>.Empty;
    }
  }

  /// <summary>
  /// Pairs a module with its name, in the (key, value) form that F# map construction takes.
  /// </summary>
  internal sealed class ModuleNameKeyer : FSharpFunc<Module,Tuple<string,Module>> {
    internal ModuleNameKeyer() {
    }
    internal static readonly ModuleNameKeyer Instance = new ModuleNameKeyer();
    public override Tuple<string,Module> Invoke(Module module) {
      return new Tuple<string,Module>(module.Name, module);
    }
  }

  /// <summary>
  /// True when no condition group matches the action, that is, when ConditionMatcher is false for
  /// every group. A condition group here is matched when all of its conditions evaluate to true.
  /// </summary>
  internal sealed class ConditionGroupsTest : FSharpFunc<ActionBase,bool> {
    public IEnumerable<IEnumerable<ActionSearchConditionBase>> ConditionGroups;
    internal ConditionGroupsTest(IEnumerable<IEnumerable<ActionSearchConditionBase>> conditionGroups) {
      ConditionGroups = conditionGroups;
    }
    public override bool Invoke(ActionBase action) {
      return !SeqModule.Exists<IEnumerable<ActionSearchConditionBase>>(ModelWalker.CreateConditionMatcher(action), ConditionGroups);
    }
  }

  /// <summary>
  /// Predicate selecting actions whose output is not valid, the same test that CollectActions uses
  /// to keep an action.
  /// </summary>
  internal sealed class NotOutputValid : FSharpFunc<ActionBase,bool> {
    internal NotOutputValid() {
    }
    internal static readonly NotOutputValid Instance = new NotOutputValid();
    public override bool Invoke(ActionBase action) {
      return !action.IsOutputValid;
    }
  }

  /// <summary>
  /// Takes the conditions out of a (condition type, conditions) pair, such as the groups formed by
  /// keying conditions with ActionTypeSelector.
  /// </summary>
  internal sealed class ConditionsSelector : FSharpFunc<Tuple<Type,IEnumerable<ActionSearchConditionBase>>,IEnumerable<ActionSearchConditionBase>> {
    internal ConditionsSelector() {
    }
    internal static readonly ConditionsSelector Instance = new ConditionsSelector();
    public override IEnumerable<ActionSearchConditionBase> Invoke(Tuple<Type,IEnumerable<ActionSearchConditionBase>> group) {
      return group.Item2;
    }
  }

  /// <summary>
  /// Group key for BuildLineage, placing each lineage step in the table of its action.
  /// </summary>
  internal sealed class TableSelector : FSharpFunc<Tuple<ActionBase,Lineage>,Table> {
    internal TableSelector() {
    }
    internal static readonly TableSelector Instance = new TableSelector();
    public override Table Invoke(Tuple<ActionBase,Lineage> step) {
      return step.Item1.Table;
    }
  }

  /// <summary>
  /// Runs a module's sequence through ModelServices.RunSequence and pairs the module with the
  /// tables that come back.
  /// </summary>
  internal sealed class ModuleSequenceRunner : FSharpFunc<Module,Tuple<Module,Table[]>> {
    internal ModuleSequenceRunner() {
    }
    internal static readonly ModuleSequenceRunner Instance = new ModuleSequenceRunner();
    public override Tuple<Module,Table[]> Invoke(Module module) {
      return new Tuple<Module,Table[]>(module, ModelServices.RunSequence(module));
    }
  }

  /// <summary>
  /// Picks out column conditions from a condition list by their runtime type.
  /// </summary>
  internal sealed class CreatesUsesColumnTest : FSharpFunc<ActionSearchConditionBase,bool> {
    internal CreatesUsesColumnTest() {
    }
    internal static readonly CreatesUsesColumnTest Instance = new CreatesUsesColumnTest();
    public override bool Invoke(ActionSearchConditionBase condition) {
      return condition is ActionSearchConditionCreatesUsesColumn;
    }
  }

  internal sealed class ErrorsIdentity : FSharpFunc<Error[],Error[]> {
    internal ErrorsIdentity() {
    }
    internal static readonly ErrorsIdentity Instance = new ErrorsIdentity();
    public override Error[] Invoke(Error[] errors) {
      return errors;
    }
  }

  /// <summary>
  /// Each invocation builds a new Model over Module and computes its action nodes again, so no
  /// result is cached between calls.
  /// </summary>
  internal sealed class ModelActionsFactory : FSharpFunc<Unit,ActionNode[]> {
    public Module Module;
    internal ModelActionsFactory(Module module) {
      Module = module;
    }
    public override ActionNode[] Invoke(Unit unit) {
      return DependencyAnalysis.BuildModelNodes(new Model(Module));
    }
  }

  /// <summary>
  /// True only for actions that call a program unit, and only when that call targets TargetModule
  /// as IsCallTo resolves it against SourceModule.
  /// </summary>
  internal sealed class ProgramUnitCallMatcher : FSharpFunc<ActionBase,bool> {
    public Module SourceModule;
    public Module TargetModule;
    internal ProgramUnitCallMatcher(Module sourceModule, Module targetModule) {
      SourceModule = sourceModule;
      TargetModule = targetModule;
    }
    public override bool Invoke(ActionBase action) {
      IProgramUnitCaller caller = action as IProgramUnitCaller;
      if (caller != null && ModelWalker.IsCallTo(SourceModule, TargetModule, action, caller.CallableUnitDefinition)) {
        return true;
      }
      return false;
    }
  }

  /// <summary>
  /// Runs CollectTables for one table while sharing VisitedTables, so tables collected for an
  /// earlier table are not returned again for a later one.
  /// </summary>
  internal sealed class TableVisitor : FSharpFunc<Table,FSharpList<Table>> {
    public FSharpRef<HashSet<Table>> VisitedTables;
    internal TableVisitor(FSharpRef<HashSet<Table>> visitedTables) {
      VisitedTables = visitedTables;
    }
    public override FSharpList<Table> Invoke(Table table) {
      return ModelWalker.CollectTables(VisitedTables, table);
    }
  }

  /// <summary>
  /// Type test for one action subclass, with one shared Instance per closed type T.
  /// </summary>
  internal sealed class TypeTester<T> : FSharpFunc<ActionBase,bool> where T : ActionBase {
    internal TypeTester() {
    }
    internal static readonly TypeTester<T> Instance = new TypeTester<T>();
    public override bool Invoke(ActionBase action) {
      return action is T;
    }
  }

  internal sealed class WarningsReader : FSharpFunc<ActionBase,Warning[]> {
    internal WarningsReader() {
    }
    internal static readonly WarningsReader Instance = new WarningsReader();
    public override Warning[] Invoke(ActionBase action) {
      return action.RunWarnings;
    }
  }

  /// <summary>
  /// Selects actions with exactly two inputs, such as joins that have a second input.
  /// </summary>
  internal sealed class TwoInputsTest : FSharpFunc<ActionBase,bool> {
    internal TwoInputsTest() {
    }
    internal static readonly TwoInputsTest Instance = new TwoInputsTest();
    public override bool Invoke(ActionBase action) {
      return action.InputCount == 2;
    }
  }

  /// <summary>
  /// Fold step of ExtractModule over one module's actions. A module call whose resolved name is
  /// still in the map moves that module from the map onto the found list. Names that are missing,
  /// because they are unknown or were already taken, leave the state unchanged.
  /// </summary>
  internal sealed class ModuleFoldStep : OptimizedClosures.FSharpFunc<Tuple<FSharpMap<string,Module>,FSharpList<Module>>,ActionBase,Tuple<FSharpMap<string,Module>,FSharpList<Module>>> {
    public Module Module;
    internal ModuleFoldStep(Module module) {
      Module = module;
    }
    public override Tuple<FSharpMap<string,Module>,FSharpList<Module>> Invoke(Tuple<FSharpMap<string,Module>,FSharpList<Module>> state, ActionBase action) {
      FSharpMap<string,Module> modules = state.Item1;
      FSharpList<Module> found = state.Item2;
      IProgramUnitCaller caller = action as IProgramUnitCaller;
      if (caller != null && caller.CallableUnitDefinition.Type == CallableUnitType.Module) {
        // The module name can depend on Module's parameters and on the action's first input, so it
        // is resolved per action rather than read as a constant.
        string moduleName = caller.CallableUnitDefinition.ModuleName.SafeGetTextValue(Module.Parameters, action.FirstInput, false);
        FSharpOption<Module> called = MapModule.TryFind<string,Module>(moduleName, modules);
        if (called != null) {
          return new Tuple<FSharpMap<string,Module>,FSharpList<Module>>(modules.Remove(moduleName), FSharpList<Module>.Cons(called.Value, found));
        }
      }
      return new Tuple<FSharpMap<string,Module>,FSharpList<Module>>(modules, found);
    }
  }

  /// <summary>
  /// Excludes one action: object.Equals is true for the same reference or when the action's own
  /// Equals says the two are equal.
  /// </summary>
  internal sealed class DifferentActionTest : FSharpFunc<ActionBase,bool> {
    public ActionBase Other;
    internal DifferentActionTest(ActionBase other) {
      Other = other;
    }
    public override bool Invoke(ActionBase action) {
      return !Equals(action, Other);
    }
  }

  /// <summary>
  /// Keeps warnings from one run session by ordinal comparison of session ids, and a null warning
  /// is never kept.
  /// </summary>
  internal sealed class WarningSessionMatcher : FSharpFunc<Warning,bool> {
    public string SessionId;
    internal WarningSessionMatcher(string sessionId) {
      SessionId = sessionId;
    }
    public override bool Invoke(Warning warning) {
      if (warning != null) {
        return string.Equals(warning.RunSessionId, SessionId);
      }
      return false;
    }
  }

  /// <summary>
  /// Decides one search condition for the captured action: matched is computed by the condition's
  /// runtime type, and IsNegated then decides the returned value. Unknown condition types give
  /// matched = false.
  /// </summary>
  internal sealed class ConditionEvaluator : FSharpFunc<ActionSearchConditionBase,bool> {
    public ActionBase Action;
    internal ConditionEvaluator(ActionBase action) {
      Action = action;
    }
    public override bool Invoke(ActionSearchConditionBase condition) {
      bool matched;
      if (condition is ActionSearchConditionAnnotationContains annotation) {
        switch (annotation.ConditionType) {
          case AnnotationConditionType.Contains:
            // The comparison ignores case by lowering both sides. For example, a note of "Load
            // Sales" matches the text "sales", while an empty note matches nothing.
            matched = Action.Note.Length > 0 && Action.Note.ToLower().Contains(annotation.Text.ToLower());
            break;
          case AnnotationConditionType.Exists:
            // Exists needs a note with at least one non-whitespace character.
            matched = !string.IsNullOrWhiteSpace(Action.Note);
            break;
          default:
            matched = false;
            break;
        }
      }
      else if (condition is ActionSearchConditionCallsIterates callsIterates) {
        IProgramUnitCaller caller = Action as IProgramUnitCaller;
        // Only actions that call a program unit can satisfy a calls or iterates condition.
        if (caller == null) {
          matched = false;
        }
        else if (Action.IsIteration) {
          // An iterating action matches the Iterates and CallsOrIterates modes, with the unit type
          // then checked by CallsIterates. The Calls mode never matches it, and any other mode
          // value goes to systemfail.
          switch (callsIterates.Mode) {
            case CallsIteratesMode.CallsOrIterates:
            case CallsIteratesMode.Iterates:
              matched = ModelWalker.CallsIterates(callsIterates, caller);
              break;
            case CallsIteratesMode.Calls:
              matched = false;
              break;
            default:
              matched = Morph.FSContracts.Helper.systemfail<bool>(StringLookup.LookupString(-1667705479));
              break;
          }
        }
        else {
          // A non-iterating action matches only the Calls and CallsOrIterates modes.
          switch (callsIterates.Mode) {
            case CallsIteratesMode.CallsOrIterates:
            case CallsIteratesMode.Calls:
              matched = ModelWalker.CallsIterates(callsIterates, caller);
              break;
            case CallsIteratesMode.Iterates:
              matched = false;
              break;
            default:
              matched = Morph.FSContracts.Helper.systemfail<bool>(StringLookup.LookupString(-1667705479));
              break;
          }
        }
      }
      else if (condition is ActionSearchConditionCategory category) {
        FSharpOption<ActionCategoryAttribute> attribute = ModelWalker.GetCategoryAttribute<ActionBase>(Action);
        if (attribute != null && string.Equals(attribute.Value.CategoryName, category.Category)) {
          // With the category equal, AnySubcategory accepts any tags, and otherwise the
          // subcategory must equal one of the attribute's tags exactly.
          matched = category.AnySubcategory || Array.Exists(attribute.Value.Tags, tag => string.Equals(category.Subcategory, tag));
        }
        else {
          matched = false;
        }
      }
      else if (condition is ActionSearchConditionCreatesUsesColumn createsUsesColumn) {
        matched = Action.RefColumnNames.Contains(createsUsesColumn.ColumnName);
      }
      else if (condition is ActionSearchConditionIsDisabled) {
        matched = Action.IsDisabled;
      }
      else if (condition is ActionSearchConditionIsFilter) {
        FSharpOption<ActionCategoryAttribute> attribute = ModelWalker.GetCategoryAttribute<ActionBase>(Action);
        // A filter is recognised by a fixed category name, plus a fixed tag among that category's
        // tags, both read through StringLookup.
        if (attribute != null && string.Equals(attribute.Value.CategoryName, StringLookup.LookupString(-1667705191))) {
          matched = Array.Exists(attribute.Value.Tags, tag => string.Equals(StringLookup.LookupString(-1667705207), tag));
        }
        else {
          matched = false;
        }
      }
      else if (condition is ActionSearchConditionCreatedModified createdModified) {
        ModificationState state = Action.ModificationState;
        CreatedModifiedMode mode = createdModified.Mode;
        if (state == ModificationState.Created) {
          // The Created state satisfies the Created and CreatedOrModified modes, and the Modified
          // state satisfies Modified and CreatedOrModified. Every other state matches none of
          // them.
          matched = mode == CreatedModifiedMode.CreatedOrModified || mode == CreatedModifiedMode.Created;
        }
        else if (state == ModificationState.Modified) {
          matched = mode == CreatedModifiedMode.CreatedOrModified || mode == CreatedModifiedMode.Modified;
        }
        else {
          matched = false;
        }
      }
      else if (condition is ActionSearchConditionRunsLongerThan runsLongerThan) {
        // Period is in seconds and is compared as milliseconds with a strict greater-than. For
        // example, Period 5 matches 5001 ms or more, but not exactly 5000 ms.
        matched = Action.Stopwatch.ElapsedMilliseconds > runsLongerThan.Period * 1000L;
      }
      else if (condition is ActionSearchConditionUsesDataConnector usesDataConnector) {
        IActionWithDataConnector connectorAction = Action as IActionWithDataConnector;
        matched = false;
        if (connectorAction != null) {
          DataConnectorDefinition definition = connectorAction.DataConnectorDefinition;
          bool scopeMatches;
          if (definition != null) {
            // An embedded condition wants a connector that is not shared, and a non-embedded one
            // wants a shared connector. The name is compared only once that scope agrees.
            scopeMatches = connectorAction.DataConnectorDefinition.IsShared == !usesDataConnector.IsEmbedded;
          }
          else {
            scopeMatches = false;
          }
          if (scopeMatches) {
            matched = string.Equals(usesDataConnector.DataConnectorName, connectorAction.DataConnectorDefinition.Name);
          }
        }
      }
      else if (condition is ActionSearchConditionUsesParameter usesParameter) {
        matched = Action.RefParameterNames.Contains(usesParameter.ParameterName);
      }
      else if (condition is ActionSearchConditionIsOfType isOfType) {
        // Type.ToString gives the namespace-qualified name, so the test is a suffix match on a
        // fixed prefix from StringLookup joined to TypeName.
        matched = Action.GetType().ToString().EndsWith(string.Concat(StringLookup.LookupString(-1667705157), isOfType.TypeName));
      }
      else {
        matched = false;
      }
      // The value goes on to ConditionMatcher: matched itself when IsNegated is set, and the
      // inverse of matched otherwise.
      if (condition.IsNegated) {
        return matched;
      }
      return !matched;
    }
  }

  /// <summary>
  /// Second half of the curried ModuleStateSplitter step. It extracts one callee's subtree from
  /// Modules and places it ahead of Accumulated, returning the reduced map with it.
  /// </summary>
  internal sealed class ModuleFoldState : FSharpFunc<Module,Tuple<FSharpMap<string,Module>,FSharpList<Module>>> {
    public FSharpMap<string,Module> Modules;
    public FSharpList<Module> Accumulated;
    internal ModuleFoldState(FSharpMap<string,Module> modules, FSharpList<Module> accumulated) {
      Modules = modules;
      Accumulated = accumulated;
    }
    public override Tuple<FSharpMap<string,Module>,FSharpList<Module>> Invoke(Module module) {
      Tuple<FSharpMap<string,Module>,FSharpList<Module>> extracted = ModelWalker.ExtractModule(Modules, module);
      FSharpMap<string,Module> remaining = extracted.Item1;
      FSharpList<Module> found = extracted.Item2;
      return new Tuple<FSharpMap<string,Module>,FSharpList<Module>>(remaining, Operators.op_Append<Module>(found, Accumulated));
    }
  }

  /// <summary>
  /// True when the action names the parameter, by ordinal string equality, or when it is a
  /// ParameterTableAction, whatever parameters that action names.
  /// </summary>
  internal sealed class ParameterReferenceTest : FSharpFunc<ActionBase,bool> {
    public string ParameterName;
    internal ParameterReferenceTest(string parameterName) {
      ParameterName = parameterName;
    }
    public override bool Invoke(ActionBase action) {
      if (SeqModule.Exists<string>(new StringEqualityTest(ParameterName), action.RefParameterNames)) {
        return true;
      }
      return action is ParameterTableAction;
    }
  }

  /// <summary>
  /// Picks out parameter conditions from a condition list by their runtime type.
  /// </summary>
  internal sealed class UsesParameterTest : FSharpFunc<ActionSearchConditionBase,bool> {
    internal UsesParameterTest() {
    }
    internal static readonly UsesParameterTest Instance = new UsesParameterTest();
    public override bool Invoke(ActionSearchConditionBase condition) {
      return condition is ActionSearchConditionUsesParameter;
    }
  }

  /// <summary>
  /// Chooser for MapModule.TryPick that accepts any entry, so TryPick returns the module with the
  /// lowest key, or None for an empty map.
  /// </summary>
  internal sealed class ModuleLookup : OptimizedClosures.FSharpFunc<string,Module,FSharpOption<Module>> {
    internal ModuleLookup() {
    }
    internal static readonly ModuleLookup Instance = new ModuleLookup();
    public override FSharpOption<Module> Invoke(string name, Module module) {
      return FSharpOption<Module>.Some(module);
    }
  }

  /// <summary>
  /// Key function that groups conditions by their runtime type.
  /// </summary>
  internal sealed class ActionTypeSelector : FSharpFunc<ActionSearchConditionBase,Type> {
    internal ActionTypeSelector() {
    }
    internal static readonly ActionTypeSelector Instance = new ActionTypeSelector();
    public override Type Invoke(ActionSearchConditionBase condition) {
      return condition.GetType();
    }
  }

  /// <summary>
  /// Ordinal string equality against Expected, where two nulls count as equal.
  /// </summary>
  internal sealed class StringEqualityTest : FSharpFunc<string,bool> {
    public string Expected;
    internal StringEqualityTest(string expected) {
      Expected = expected;
    }
    public override bool Invoke(string value) {
      return string.Equals(value, Expected);
    }
  }
}
