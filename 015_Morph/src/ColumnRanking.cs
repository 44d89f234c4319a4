/*
 * Computes per-row results for a column: cumulative shares of a numeric field, running totals
 * through a supplied accumulator, selection flags, and dense or competition ranks over a
 * bit-packed, dictionary-encoded column. Most operations are curried function objects. They are
 * first given an output array (totals, cells, ranks or flags) and then an array of row indices for
 * one group, which they walk in order, writing each result at that row's index. Ranking plans
 * first sort the row indices by the column's vocabulary values and then pass the sorted rows to
 * the chosen ranking routine, so the ranks depend on that order. AddRunningTotalField handles a
 * zero-row dataset itself and passes every other case to BuildRunningTotalFields.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using RankingType = Morph.CSContracts.RankingType;
using RunningTotalAction = Morph.CSContracts.Actions.RunningTotalAction;
using ActionBase = Morph.CSContracts.Actions.ActionBase;

[CompilationMapping(SourceConstructFlags.Module)]
internal static partial class ColumnRanking {

/// <summary>
/// Union with four cases told apart by Tag: 0 carries a decimal step, 1 an int step, 2 a cell step,
/// and 3 (Default) carries nothing. Each step takes an output array first and a row-index array
/// second.
/// </summary>
[Serializable][StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)][CompilationMapping(SourceConstructFlags.SumType | SourceConstructFlags.NonPublicRepresentation)]
internal class RankingChoice {
/// <summary>
/// Case discriminator; it must match the base(...) value each case constructor passes, since code
/// may branch on Tag rather than on the subclass type.
/// </summary>
[DebuggerBrowsable(DebuggerBrowsableState.Never)]internal readonly int Tag;
/// <summary>
/// Single shared instance for tag 3, the case with no step function.
/// </summary>
[DebuggerBrowsable(DebuggerBrowsableState.Never)]internal static readonly RankingChoice Default = new RankingChoice(3);
[DebuggerNonUserCode]internal RankingChoice(int tag){Tag=tag;}
[SpecialName][DebuggerNonUserCode]
internal object __DebugDisplay(){
// The debugger display formats with %+A, while ToString below uses %A.
return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<RankingChoice, string>>(new PrintfFormat<FSharpFunc<RankingChoice, string>, Unit, string, string, string>("%+A")).Invoke(this);
}
public override string ToString(){
return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<RankingChoice, string>>(new PrintfFormat<FSharpFunc<RankingChoice, string>, Unit, string, string, RankingChoice>("%A")).Invoke(this);
}
[Serializable][SpecialName][DebuggerTypeProxy(typeof(DecimalStepDebugView))]
internal sealed class DecimalStepCase : RankingChoice {
/// <summary>
/// Curried step: given a totals array of nullable decimals, returns an action over one group's row
/// indices.
/// </summary>
[DebuggerBrowsable(DebuggerBrowsableState.Never)]internal readonly FSharpFunc<Nullable<decimal>[], FSharpFunc<int[], Unit>> DecimalStep;
[DebuggerNonUserCode]internal DecimalStepCase(FSharpFunc<Nullable<decimal>[], FSharpFunc<int[], Unit>> step):base(0){DecimalStep=step;}
}
/// <summary>
/// The debugger proxies hold only the case object, since the raw step fields are hidden from the
/// debugger.
/// </summary>
[SpecialName]
internal sealed class FieldStepDebugView {
[DebuggerBrowsable(DebuggerBrowsableState.Never)]internal FieldStepCase Case;
[DebuggerNonUserCode]public FieldStepDebugView(FieldStepCase value){Case=value;}
}
[Serializable][SpecialName][DebuggerTypeProxy(typeof(FieldStepDebugView))]
internal sealed class FieldStepCase : RankingChoice {
/// <summary>
/// Step that writes Cell results directly into the given array, the shape FieldAssignClosure
/// provides.
/// </summary>
[DebuggerBrowsable(DebuggerBrowsableState.Never)]internal readonly FSharpFunc<Cell[], FSharpFunc<int[], Unit>> CellStep;
[DebuggerNonUserCode]internal FieldStepCase(FSharpFunc<Cell[], FSharpFunc<int[], Unit>> step):base(2){CellStep=step;}
}
[Serializable][SpecialName][DebuggerTypeProxy(typeof(IntStepDebugView))]
internal sealed class IntStepCase : RankingChoice {
/// <summary>
/// Same shape as the decimal step, but with nullable int totals.
/// </summary>
[DebuggerBrowsable(DebuggerBrowsableState.Never)]internal readonly FSharpFunc<Nullable<int>[], FSharpFunc<int[], Unit>> IntStep;
[DebuggerNonUserCode]internal IntStepCase(FSharpFunc<Nullable<int>[], FSharpFunc<int[], Unit>> step):base(1){IntStep=step;}
}
[SpecialName]
internal sealed class IntStepDebugView {
[DebuggerBrowsable(DebuggerBrowsableState.Never)]internal IntStepCase Case;
[DebuggerNonUserCode]public IntStepDebugView(IntStepCase value){Case=value;}
}
[SpecialName]
internal sealed class DecimalStepDebugView {
[DebuggerBrowsable(DebuggerBrowsableState.Never)]internal DecimalStepCase Case;
[DebuggerNonUserCode]public DecimalStepDebugView(DecimalStepCase value){Case=value;}
}
}

[Serializable]
internal sealed class FieldAssignClosure:OptimizedClosures.FSharpFunc<Cell[], int[], Unit>{
public Field TargetField;
[DebuggerNonUserCode]internal FieldAssignClosure(Field field){TargetField=field;}
public override Unit Invoke(Cell[] cells, int[] rows){
AssignShares(TargetField, cells, rows);return null;
}
}

/// <summary>
/// Writes, for each numeric row in the order given, the running sum divided by the group total, so
/// the last numeric row gets 1. For example, values 2, 3, 5 give a total of 10 and cells 0.2, 0.5
/// and 1.0. Non-numeric rows are left untouched.
/// </summary>
[CompilationArgumentCounts(new int[]{1,1,1})]
internal static void AssignShares(Field field, Cell[] cells, int[] rows){
int i;FSharpOption<decimal> total;Cell error;Nullable<decimal> sum, seed=default(Nullable<decimal>);
// The total comes from folding DecimalSumClosure from a null seed; a null result returns at once
// and writes no cell.
sum=ArrayModule.Fold<int, Nullable<decimal>>(new DecimalSumClosure(field), seed, rows);
total=sum.HasValue?FSharpOption<decimal>.Some(sum.Value):null;
if(total==null)return;
// Dividing a decimal by zero throws, so a zero total instead puts the same error cell in every row
// of the group; values 3 and -3 also reach this branch.
if(total.Value==0m){
error=Cell.NewError("Aggregate not valid over non-numeric values");if(rows==null)throw new ArgumentNullException("array");i=0;while(i<rows.Length){
cells[rows[i]]=error;i=i+1;}
return;}
// The fold's result is discarded; this pass runs only for its writes into cells.
ArrayModule.Fold<int, decimal>(new DecimalSumStep(field, cells, total.Value), 0m, rows);
}

[Serializable]
internal sealed partial class DecimalSumClosure:OptimizedClosures.FSharpFunc<Nullable<decimal>, int, Nullable<decimal>>{
public Field TargetField;
[DebuggerNonUserCode]internal DecimalSumClosure(Field field){TargetField=field;}
}

[Serializable]
internal sealed class DecimalSumStep:OptimizedClosures.FSharpFunc<decimal, int, decimal>{
public Field TargetField;public Cell[] Cells;public decimal Total;
[DebuggerNonUserCode]internal DecimalSumStep(Field field, Cell[] cells, decimal total){TargetField=field;Cells=cells;Total=total;}
public override decimal Invoke(decimal runningSum, int row){
Cell cell=TargetField[row];
if(cell.IsNumber){
Cell.Number number=(Cell.Number)cell;decimal value=number.Item, sum=runningSum+value;
// Total is nonzero here because AssignShares returns early on zero.
Cells[row]=Cell.NewNumber(sum/Total);
return sum;}return runningSum;
}
}

[Serializable]
internal sealed class DecimalAccumulator:FSharpFunc<int[], Unit>{
public Field TargetField;public Func<Nullable<decimal>, Cell, Nullable<decimal>> Accumulator;public Nullable<decimal>[] Totals;
[DebuggerNonUserCode]internal DecimalAccumulator(Field field, Func<Nullable<decimal>, Cell, Nullable<decimal>> accumulator, Nullable<decimal>[] totals){TargetField=field;Accumulator=accumulator;Totals=totals;}
public override Unit Invoke(int[] rows){
AccumulateRunningTotals<decimal>(Totals, Accumulator, TargetField, rows);return null;
}
}

/// <summary>
/// The running value starts null on each call, so each group is totaled on its own. Results go to
/// totals[row], not to the row's position in rows, so a group need not be contiguous. If the
/// accumulator adds numbers and rows [4, 1] hold 2 and 5, then totals[4]=2 and totals[1]=7. Rows
/// not listed keep what totals already held.
/// </summary>
[CompilationArgumentCounts(new int[]{1,1,1,1})]
internal static void AccumulateRunningTotals<T>(Nullable<T>[] totals, Func<Nullable<T>, Cell, Nullable<T>> accumulator, Field field, int[] rows) where T:struct{if(rows==null)throw new ArgumentNullException("array");
Nullable<T> running=default(Nullable<T>);
int i=0;
while(i<rows.Length){
// Order matters: each row's result includes every earlier row in the array, not rows with smaller
// indices.
int row=rows[i];running=accumulator.Invoke(running, field[row]);
totals[row]=running;i=i+1;}
}

[Serializable]
internal sealed class DecimalAccumulatorFactory:FSharpFunc<Nullable<decimal>[], FSharpFunc<int[], Unit>>{
public Field TargetField;public Func<Nullable<decimal>, Cell, Nullable<decimal>> Accumulator;
[DebuggerNonUserCode]internal DecimalAccumulatorFactory(Field field, Func<Nullable<decimal>, Cell, Nullable<decimal>> accumulator){TargetField=field;Accumulator=accumulator;}
public override FSharpFunc<int[], Unit> Invoke(Nullable<decimal>[] totals){
return new DecimalAccumulator(TargetField, Accumulator, totals);
}
}

[Serializable]
internal sealed class SortWithRankComparer:FSharpFunc<int[], int[]>{
[DebuggerBrowsable(DebuggerBrowsableState.Never)]public FSharpFunc<int, FSharpFunc<int, int>> Comparer;
[DebuggerNonUserCode]internal SortWithRankComparer(FSharpFunc<int, FSharpFunc<int, int>> comparer){Comparer=comparer;}
public override int[] Invoke(int[] rows){
return ArrayModule.SortWith<int>(Comparer, rows);
}
}

[Serializable]
internal sealed class MarkSelectedRows:FSharpFunc<int[], Unit>{
public Nullable<int>[] Selected;
[DebuggerNonUserCode]internal MarkSelectedRows(Nullable<int>[] selected){Selected=selected;}
public override Unit Invoke(int[] rows){
if(rows==null)throw new ArgumentNullException("array");int i=0;while(i<rows.Length){
Selected[rows[i]]=1;i=i+1;}
return null;
}
}

[Serializable]
internal sealed class MarkSelectedRowsFactory:FSharpFunc<Nullable<int>[], FSharpFunc<int[], Unit>>{
[DebuggerNonUserCode]internal MarkSelectedRowsFactory(){}
internal static readonly MarkSelectedRowsFactory Instance=new MarkSelectedRowsFactory();
public override FSharpFunc<int[], Unit> Invoke(Nullable<int>[] selected){
return new MarkSelectedRows(selected);
}
}

/// <summary>
/// Dense maps to DenseRankFunction and Competition to OrdinalRankFunction; any other RankingType
/// goes to Helper.systemfail with "match failure". The result is curried as ranks array, then
/// column, then rows.
/// </summary>
internal static FSharpFunc<Nullable<int>[], FSharpFunc<CompressedColumn, FSharpFunc<int[], Unit>>> SelectRankingFunction(RankingType rankingType){
switch(rankingType){
case RankingType.Dense:return DenseRankFunction.Instance;
case RankingType.Competition:return OrdinalRankFunction.Instance;
default:return Helper.systemfail<FSharpFunc<Nullable<int>[], FSharpFunc<CompressedColumn, FSharpFunc<int[], Unit>>>>("match failure");}
}

[Serializable]
internal sealed class DenseRankFunction:OptimizedClosures.FSharpFunc<Nullable<int>[], CompressedColumn, int[], Unit>{
[DebuggerNonUserCode]internal DenseRankFunction(){}
internal static readonly DenseRankFunction Instance=new DenseRankFunction();
public override Unit Invoke(Nullable<int>[] ranks, CompressedColumn column, int[] rows){
AssignDenseRanks(ranks, column, rows);return null;
}
}

[Serializable]
internal sealed class OrdinalRankFunction:OptimizedClosures.FSharpFunc<Nullable<int>[], CompressedColumn, int[], Unit>{
[DebuggerNonUserCode]internal OrdinalRankFunction(){}
internal static readonly OrdinalRankFunction Instance=new OrdinalRankFunction();
public override Unit Invoke(Nullable<int>[] ranks, CompressedColumn column, int[] rows){
AssignOrdinalRanks(ranks, column, rows);return null;
}
}

/// <summary>
/// Expects rows already sorted so that equal vocabulary ids are adjacent. Each new significant id
/// raises the rank by one and ties share it: ids A, A, B, C give 1, 1, 2, 3. Rows whose value is
/// not significant get no rank and consume none.
/// </summary>
[CompilationArgumentCounts(new int[]{1,1,1})]
internal static void AssignDenseRanks(Nullable<int>[] ranks, CompressedColumn column, int[] rows){
int rank=0, previousId=-1;
if(rows==null)throw new ArgumentNullException("array");int i=0;
while(i<rows.Length){
int row=rows[i];CompressedBitArray vector=column.Vector;
// Casting to ulong turns a negative row into a huge value, so one unsigned compare rejects both
// negative and too-large rows.
ulong position=(ulong)row;
if(position>=vector.CountUL)throw new IndexOutOfRangeException();
// Ids are packed end to end, BitWidth bits each, in 64-bit words: offset = row × width, word =
// offset / 64, shift = offset mod 64. With width 5, row 13 gives offset 65, word 1 and shift 1.
ulong bitOffset=position*vector.BitWidthUL;int shift=(int)(bitOffset&63ul), word=(int)(bitOffset>>6);
ulong[] words=vector.Array;ulong mask=vector.Mask;int width=vector.BitWidth, room=64-shift;
ulong packed;
// With fewer than width bits left in the word, the id spans two words. With width 5, row 12 gives
// offset 60 and room 4, so 4 low bits come from words[0] and 1 high bit from words[1].
if(width>room){
ulong low=words[word]>>shift;ulong next=words[word+1];
// Takes the width-room low bits of the next word and places them above the room bits from the
// current word; the right shift already leaves just room bits, so the low part needs no mask.
ulong high=next&(1ul<<(width-room))-1ul;
packed=low|high<<room;}
else{
// Fits in one word: shift it down and mask it to width bits.
packed=words[word]>>shift&mask;}
int id=(int)packed;
Cell value=column.Vocabulary[id];
if(Cell.IsSignificant(value)){
if(id==previousId)
ranks[row]=rank;
else{
rank=rank+1;ranks[row]=rank;
}
}
// previousId is updated for every row, including rows whose value is not significant.
previousId=id;i=i+1;}
}

[CompilationArgumentCounts(new int[]{1,1,1})]
internal static void AssignOrdinalRanks(Nullable<int>[] ranks, CompressedColumn column, int[] rows){
int nextRank=1, lastRank=0, previousId=-1;
if(rows==null)throw new ArgumentNullException("array");int i=0;while(i<rows.Length){
int row=rows[i];CompressedBitArray vector=column.Vector;
ulong position=(ulong)row;
if(position>=vector.CountUL)throw new IndexOutOfRangeException();
ulong bitOffset=position*vector.BitWidthUL;
int shift=(int)(bitOffset&63ul), word=(int)(bitOffset>>6);
ulong[] words=vector.Array;ulong mask=vector.Mask;int width=vector.BitWidth, room=64-shift;
ulong packed;
if(width>room){
ulong low=words[word]>>shift;ulong next=words[word+1];
ulong high=next&(1ul<<(width-room))-1ul;
packed=low|high<<room;}
else{
packed=words[word]>>shift&mask;}
int id=(int)packed;
Cell value=column.Vocabulary[id];
if(Cell.IsSignificant(value)){if(id==previousId){
ranks[row]=lastRank;
// A tie still uses up a rank, which creates the gap after the tie.
nextRank=nextRank+1;}
else{
ranks[row]=nextRank;
lastRank=nextRank;nextRank=nextRank+1;}}
previousId=id;i=i+1;}
}

[Serializable]
internal sealed class SortThenApplyBound:FSharpFunc<int[], Unit>{
[DebuggerBrowsable(DebuggerBrowsableState.Never)]public FSharpFunc<int[], int[]> First;
[DebuggerBrowsable(DebuggerBrowsableState.Never)]public FSharpFunc<int[], Unit> Second;
[DebuggerNonUserCode]internal SortThenApplyBound(FSharpFunc<int[], int[]> first, FSharpFunc<int[], Unit> second){First=first;Second=second;}
public override Unit Invoke(int[] rows){
return Second.Invoke(First.Invoke(rows));
}
}

[Serializable]
internal sealed class BoundRankingPlan:FSharpFunc<Nullable<int>[], FSharpFunc<int[], Unit>>{
public RunningTotalAction TotalAction;public CompressedColumn Column;
[DebuggerNonUserCode]internal BoundRankingPlan(RunningTotalAction action, CompressedColumn column){TotalAction=action;Column=column;}
public override FSharpFunc<int[], Unit> Invoke(Nullable<int>[] ranks){
FSharpFunc<int[], int[]> sort;FSharpFunc<int, FSharpFunc<int, int>> comparer=new VocabularyIndexComparer(Column);sort=new SortWithRankComparer(comparer);FSharpFunc<int[], Unit> assign=FSharpFunc<Nullable<int>[], CompressedColumn>.InvokeFast<FSharpFunc<int[], Unit>>(SelectRankingFunction(TotalAction.RankingType), ranks, Column);
return new SortThenApplyBound(sort, assign);
}
}

[Serializable]
internal sealed class RankingPlan:FSharpFunc<Nullable<int>[], FSharpFunc<int[], Unit>>{
public RunningTotalAction TotalAction;public CompressedColumn Column;
[DebuggerNonUserCode]internal RankingPlan(RunningTotalAction action, CompressedColumn column){TotalAction=action;Column=column;}
public override FSharpFunc<int[], Unit> Invoke(Nullable<int>[] ranks){
FSharpFunc<int[], int[]> sort;FSharpFunc<int, FSharpFunc<int, int>> comparer=new VocabularyRankComparer(Column);sort=new SortWithVocabularyComparer(comparer);FSharpFunc<int[], Unit> assign=FSharpFunc<Nullable<int>[], CompressedColumn>.InvokeFast<FSharpFunc<int[], Unit>>(SelectRankingFunction(TotalAction.RankingType), ranks, Column);
return new SortThenApply(sort, assign);
}
}

[Serializable]
internal sealed class VocabularyRankComparer:OptimizedClosures.FSharpFunc<int, int, int>{
public CompressedColumn Column;
[DebuggerNonUserCode]internal VocabularyRankComparer(CompressedColumn column){Column=column;}
public override int Invoke(int leftRow, int rightRow){
CompressedBitArray vector=Column.Vector;
ulong position=(ulong)rightRow;
if(position>=vector.CountUL)throw new IndexOutOfRangeException();
ulong bitOffset=position*vector.BitWidthUL;
int shift=(int)(bitOffset&63ul);int word=(int)(bitOffset>>6);
ulong[] words=vector.Array;ulong mask=vector.Mask;
int width=vector.BitWidth;int room=64-shift;
ulong low, high, packed;
if(width>room){
low=words[word]>>shift;ulong next=words[word+1];
high=next&(1ul<<(width-room))-1ul;packed=low|high<<room;}
else{packed=words[word]>>shift&mask;}
int rightId=(int)packed;
vector=Column.Vector;position=(ulong)leftRow;
if(position>=vector.CountUL)throw new IndexOutOfRangeException();
bitOffset=position*vector.BitWidthUL;
shift=(int)(bitOffset&63ul);word=(int)(bitOffset>>6);
words=vector.Array;mask=vector.Mask;width=vector.BitWidth;room=64-shift;
if(width>room){
low=words[word]>>shift;ulong next=words[word+1];
high=next&(1ul<<(width-room))-1ul;
packed=low|high<<room;}
else{
packed=words[word]>>shift&mask;}
int leftId=(int)packed;
// Equal ids mean equal values, so the Cell comparison is skipped.
if(rightId==leftId)return 0;
return Column.Vocabulary[rightId].CompareTo(Column.Vocabulary[leftId]);}}

[Serializable]
internal sealed class SortThenApply:FSharpFunc<int[], Unit>{
[DebuggerBrowsable(DebuggerBrowsableState.Never)]public FSharpFunc<int[], int[]> First;
[DebuggerBrowsable(DebuggerBrowsableState.Never)]public FSharpFunc<int[], Unit> Second;
[DebuggerNonUserCode]internal SortThenApply(FSharpFunc<int[], int[]> first, FSharpFunc<int[], Unit> second){First=first;Second=second;}
public override Unit Invoke(int[] rows){
return Second.Invoke(First.Invoke(rows));
}}

[CompilationArgumentCounts(new int[]{1,1,1})]
internal static int CompareRowsByVocabulary<TLeft, TRight>(CompressedColumn column, TLeft left, TRight right){
CompressedBitArray vector=column.Vector;
ulong position=LanguagePrimitives.ExplicitDynamic<TLeft, ulong>(left);
if(position>=vector.CountUL)throw new IndexOutOfRangeException();
ulong bitOffset=position*vector.BitWidthUL;
int shift=(int)(bitOffset&63ul), word=(int)(bitOffset>>6);
ulong[] words=vector.Array;ulong mask=vector.Mask;int width=vector.BitWidth, room=64-shift;
ulong low, high, packed;
if(width>room){
low=words[word]>>shift;ulong next=words[word+1];
high=next&(1ul<<(width-room))-1ul;packed=low|high<<room;}
else{packed=words[word]>>shift&mask;}
int leftId=(int)packed;
vector=column.Vector;position=LanguagePrimitives.ExplicitDynamic<TRight, ulong>(right);
if(position>=vector.CountUL)throw new IndexOutOfRangeException();
bitOffset=position*vector.BitWidthUL;
shift=(int)(bitOffset&63ul);word=(int)(bitOffset>>6);
words=vector.Array;mask=vector.Mask;width=vector.BitWidth;room=64-shift;
if(width>room){
low=words[word]>>shift;ulong next=words[word+1];
high=next&(1ul<<(width-room))-1ul;
packed=low|high<<room;}
else{
packed=words[word]>>shift&mask;}
int rightId=(int)packed;
if(leftId==rightId)return 0;
return column.Vocabulary[leftId].CompareTo(column.Vocabulary[rightId]);
}

[CompilationArgumentCounts(new int[]{1,1,1})]
internal static int CompareMappedVocabulary<TLeft, TRight>(FSharpFunc<TLeft, ulong> leftIndex, FSharpFunc<TRight, ulong> rightIndex, CompressedColumn column, TLeft left, TRight right){
CompressedBitArray vector=column.Vector;
ulong position=leftIndex.Invoke(left);
if(position>=vector.CountUL)throw new IndexOutOfRangeException();
ulong bitOffset=position*vector.BitWidthUL;
int shift=(int)(bitOffset&63ul), word=(int)(bitOffset>>6);
ulong[] words=vector.Array;ulong mask=vector.Mask;
int width=vector.BitWidth, room=64-shift;
ulong low, high, packed;
if(width>room){
low=words[word]>>shift;ulong next=words[word+1];
high=next&(1ul<<(width-room))-1ul;packed=low|high<<room;}
else{packed=words[word]>>shift&mask;}
int leftId=(int)packed;vector=column.Vector;
position=rightIndex.Invoke(right);
if(position>=vector.CountUL)throw new IndexOutOfRangeException();
bitOffset=position*vector.BitWidthUL;
shift=(int)(bitOffset&63ul);word=(int)(bitOffset>>6);words=vector.Array;mask=vector.Mask;
width=vector.BitWidth;room=64-shift;
if(width>room){
low=words[word]>>shift;ulong next=words[word+1];
high=next&(1ul<<(width-room))-1ul;
packed=low|high<<room;}
else{packed=words[word]>>shift&mask;}
int rightId=(int)packed;
// Ids are compared before values, so two rows holding the same id return 0 without a vocabulary
// lookup.
if(leftId==rightId)return 0;
return column.Vocabulary[leftId].CompareTo(column.Vocabulary[rightId]);}

[Serializable]
internal sealed class IntAccumulator:FSharpFunc<int[], Unit>{
public Field TargetField;public Func<Nullable<int>, Cell, Nullable<int>> Accumulator;public Nullable<int>[] Totals;
[DebuggerNonUserCode]internal IntAccumulator(Field field, Func<Nullable<int>, Cell, Nullable<int>> accumulator, Nullable<int>[] totals){TargetField=field;Accumulator=accumulator;Totals=totals;}
public override Unit Invoke(int[] rows){
AccumulateRunningTotals<int>(Totals, Accumulator, TargetField, rows);return null;
}
}

[Serializable]
internal sealed class IntAccumulatorFactory:FSharpFunc<Nullable<int>[], FSharpFunc<int[], Unit>>{
public Field TargetField;public Func<Nullable<int>, Cell, Nullable<int>> Accumulator;
[DebuggerNonUserCode]internal IntAccumulatorFactory(Field field, Func<Nullable<int>, Cell, Nullable<int>> accumulator){TargetField=field;Accumulator=accumulator;}
public override FSharpFunc<int[], Unit> Invoke(Nullable<int>[] totals){
return new IntAccumulator(TargetField, Accumulator, totals);
}
}

[CompilationArgumentCounts(new int[]{1,1})]
internal static Field[] AddRunningTotalField(Morph.Engine.EvaluationContext context, RunningTotalAction action){
System.Tuple<Dataset, Field[], int> properties=action.Properties;
int rowCount=properties.Item3;Field[] fields=properties.Item2;CancellationToken token=context.CancellationToken;
if(rowCount==0)return Morph.DataServices.DatasetModule.AppendField(Morph.DataServices.FieldModule.createZeroLengthColumn(action.NewColumnName), fields);
// F# unit is represented as null.
Unit none=null;
return BuildRunningTotalFields(action, rowCount, fields, token, none);}

[Serializable]
internal sealed class VocabularyIndexComparer:OptimizedClosures.FSharpFunc<int, int, int>{
public CompressedColumn Column;
[DebuggerNonUserCode]internal VocabularyIndexComparer(CompressedColumn column){Column=column;}
public override int Invoke(int leftRow, int rightRow){
CompressedBitArray vector=Column.Vector;
ulong position=(ulong)leftRow;
if(position>=vector.CountUL)throw new IndexOutOfRangeException();
ulong bitOffset=position*vector.BitWidthUL;
int shift=(int)(bitOffset&63ul), word=(int)(bitOffset>>6);
ulong[] words=vector.Array;
ulong mask=vector.Mask;
int width=vector.BitWidth, room=64-shift;
ulong low, high, packed;
if(width>room){
low=words[word]>>shift;
ulong next=words[word+1];
high=next&(1ul<<(width-room))-1ul;
packed=low|high<<room;}
else{packed=words[word]>>shift&mask;}
int leftId=(int)packed;
vector=Column.Vector;position=(ulong)rightRow;
if(position>=vector.CountUL)throw new IndexOutOfRangeException();
bitOffset=position*vector.BitWidthUL;
shift=(int)(bitOffset&63ul);word=(int)(bitOffset>>6);
words=vector.Array;mask=vector.Mask;width=vector.BitWidth;room=64-shift;
if(width>room){
low=words[word]>>shift;ulong next=words[word+1];
high=next&(1ul<<(width-room))-1ul;
packed=low|high<<room;}
else{
packed=words[word]>>shift&mask;}
int rightId=(int)packed;
if(leftId==rightId)return 0;
return Column.Vocabulary[leftId].CompareTo(Column.Vocabulary[rightId]);}}

[Serializable]
internal sealed class SortWithVocabularyComparer:FSharpFunc<int[], int[]>{
[DebuggerBrowsable(DebuggerBrowsableState.Never)]public FSharpFunc<int, FSharpFunc<int, int>> Comparer;
[DebuggerNonUserCode]internal SortWithVocabularyComparer(FSharpFunc<int, FSharpFunc<int, int>> comparer){Comparer=comparer;}
public override int[] Invoke(int[] rows){
return ArrayModule.SortWith<int>(Comparer, rows);
}
}
}
