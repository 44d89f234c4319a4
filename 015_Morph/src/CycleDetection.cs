using System;
using System.Collections.Generic;
using Morph.CSContracts.Actions;
using Morph.CSContracts;
using Morph.Engine;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;

internal static partial class CycleDetection{
/// <summary>
/// Depth-first visit that records the first cycle in the ref cell and leaves the rest of the graph
/// unvisited once one is set. The stack set holds the nodes on the current path, and an action is
/// removed when it returns.
/// </summary>
internal static void VisitForCycle(Dictionary<ActionBase,ActionBase[]>graph,HashSet<ActionBase>visited,HashSet<ActionBase>stack,Dictionary<ActionBase,ActionBase>parents,FSharpRef<FSharpOption<ActionBase[]>>cycle,ActionBase action){if(cycle.contents == (FSharpOption<ActionBase[]>)null){
         {visited.Add(action);stack.Add(action);}
            ActionBase[]found = null;
         // An action with no entry in the graph counts as having no inputs rather than causing an
         // error.
         ActionBase[]children;if(graph.TryGetValue(action,out found)){
          children = found;}else{
          children = Array.Empty<ActionBase>();}
         int index = 0;while(index < children.Length){
          ActionBase child= children[index];if(visited.Contains(child)){
           }else{
            {
             // The parent link is set before descending so that TracePath can later walk back from
             // the current action to the child that closes the cycle.
             parents[child]= action;CycleDetection.VisitForCycle(graph,visited,stack,parents,cycle,child);
            }
           // Only a child already visited and still on the current path closes a cycle; a visited
           // child off the path is a finished branch. The null check keeps the first cycle found.
           index = index + 1; continue;}if(stack.Contains(child) && cycle.contents == (FSharpOption<ActionBase[]>)null){
           // The path starts with the child and is extended through the parent links. This gives
           // the steps that form the loop.
           FSharpList<ActionBase>traversed= CycleDetection.TracePath(parents,child,action,FSharpList<ActionBase>.Cons(child,FSharpList<ActionBase>.Empty));cycle.contents = FSharpOption<ActionBase[]>.Some(ArrayModule.OfList<ActionBase>(traversed));}
          index = index + 1;}{stack.Remove(action);}}}

 internal static FSharpOption<ActionBase[]>FindCycleInGraph(Dictionary<ActionBase,ActionBase[]>graph){
         FSharpRef<FSharpOption<ActionBase[]>>cycle=new FSharpRef<FSharpOption<ActionBase[]>>((FSharpOption<ActionBase[]>)null);HashSet<ActionBase>visited= new HashSet<ActionBase>();HashSet<ActionBase>stack= new HashSet<ActionBase>();Dictionary<ActionBase,ActionBase>parents= new Dictionary<ActionBase,ActionBase>();using(Dictionary<ActionBase,ActionBase[]>.KeyCollection.Enumerator enumerator = graph.Keys.GetEnumerator()){
         ActionBase node= default(ActionBase);while (enumerator.MoveNext()){
          // Every key is tried as a root, so cycles in parts of the graph that cannot be reached
          // from other keys are still found. The loop stops starting new roots once a cycle is
          // recorded.
          node = enumerator.Current;if(!visited.Contains(node) && cycle.contents == (FSharpOption<ActionBase[]>)null){
          CycleDetection.VisitForCycle(graph,visited,stack,parents,cycle,node);}}}return cycle.contents;}

 internal static bool HasAction(ModelMetaDataset m){if(!LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<ModelMetaDataset>(m,(ModelMetaDataset)null)){
         ActionBase a= m.Action;return !LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<ActionBase>(a,(ActionBase)null);}else{
           return false;}}

 internal static ActionBase[]GetInputActions(ActionBase target){
         FSharpOption<ActionBase>first0;if(CycleDetection.HasAction(target.FirstInput)){
          first0 = FSharpOption<ActionBase>.Some(target.FirstInput.Action);}else{
            // With no explicit first input, the previous action in the table is used as the
            // implicit input. The first action in a table has none.
            if(!target.IsFirstInTable){
           first0 = FSharpOption<ActionBase>.Some(ActionNavigator.GetPreviousAction(target));}else{
           first0 = null;}}FSharpOption<ActionBase> first;first = first0;
  // The second input counts only for two-input actions, so a leftover SecondInput on a one-input
  // action is ignored.
  FSharpOption<ActionBase>second0;if(target.InputCount == 2 && CycleDetection.HasAction(target.SecondInput)){
          second0 = FSharpOption<ActionBase>.Some(target.SecondInput.Action);}else{
           second0 = null;}FSharpOption<ActionBase> second;second = second0;
  // Choose with the identity function drops the missing inputs, leaving zero, one or two actions
  // in input order.
  return ArrayModule.Choose<FSharpOption<ActionBase>,ActionBase>(CycleDetection.OptionIdentity.Instance,new FSharpOption<ActionBase>[]{first, second});}

 internal static FSharpOption<ActionBase[]>FindCycleInModel(Model model){
         // Duplicate actions in AllActions make Dictionary.Add throw.
         Dictionary<ActionBase,ActionBase[]> graph= new Dictionary<ActionBase,ActionBase[]>();ActionBase[]all0;if((all0 = model.AllActions) == null) {throw new ArgumentNullException(StringLookup.LookupString(-1667703484));}ActionBase[]all = all0;int index = 0;while(index < all.Length){
         ActionBase action= all[index];graph.Add(action,CycleDetection.GetInputActions(action));index = index + 1;}return CycleDetection.FindCycleInGraph(graph);}

 /// <summary>
 /// Works like VisitForCycle, but it computes the inputs on demand and records only whether a cycle
 /// exists. It stops expanding nodes once one is found.
 /// </summary>
 internal static void MarkLoopVisit(HashSet<ActionBase>visited,HashSet<ActionBase>stack,FSharpRef<bool>hasCycles,ActionBase action){if(hasCycles.contents){
           }else{
           {visited.Add(action);stack.Add(action);}
            ActionBase[]children= CycleDetection.GetInputActions(action);int index = 0;while(index < children.Length){
         ActionBase child= children[index];if(!visited.Contains(child)){
          CycleDetection.MarkLoopVisit(visited,stack,hasCycles,child);}else{
          if(stack.Contains(child)){
          hasCycles.contents = true;}}index = index + 1;}{stack.Remove(action);}}}

 /// <summary>
 /// The search covers only the actions reachable from this action through its inputs.
 /// </summary>
 internal static bool HasCycle(ActionBase action){
         HashSet<ActionBase>visited= new HashSet<ActionBase>();HashSet<ActionBase>stack= new HashSet<ActionBase>();FSharpRef<bool>hasCycles=new FSharpRef<bool>(false);CycleDetection.MarkLoopVisit(visited,stack,hasCycles,action);return hasCycles.contents;}

 internal sealed class OptionIdentity : FSharpFunc<FSharpOption<ActionBase>,FSharpOption<ActionBase>>{
  internal OptionIdentity(){
  }
  internal static readonly CycleDetection.OptionIdentity Instance = new CycleDetection.OptionIdentity();
  public override FSharpOption<ActionBase> Invoke(FSharpOption<ActionBase> option){
   return option;}
 }
}
