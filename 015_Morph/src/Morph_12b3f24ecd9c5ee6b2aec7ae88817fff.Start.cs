// The Invoke body of the catalog command start declared in Morph_12b3f24ecd9c5ee6b2aec7ae88817fff.cs: it
// runs the action's command against the catalog service of the server run (ServerRunEnv), in the run's
// own space, and hands the awaited result to CatalogCommandContinuation. Retry is set for the commands
// whose value is appended to the input as a column (Get metric value, Get state value with AppendColumn).
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Parameters;
using Morph.Engine;
using Morph.Engine.Types;
using Morph.FSContracts;
using Morph.FSContracts.Catalog;
using Ply;

internal static partial class CatalogCommandRunner
{
   internal sealed partial class CatalogCommandStart
   {
      public override Ply<ActionResult> Invoke(Unit unit)
      {
         ServerRunEnv env = CatalogItemActionMapper.ServerEnvOf(Context, "Catalog commands");
         ICatalogServiceShim catalog = env.CatalogServiceShim;
         ParameterCollection parameters = Context.Model.Parameters;
         ModelMetaDataset input = Command.FirstInput;
         CancellationToken token = Context.CancellationToken;
         FSharpOption<string> space = FSharpOption<string>.Some(env.SpaceName);
         FSharpRef<bool> retry = new FSharpRef<bool>(false);

         MaterializedAssetDesignator Asset(CatalogAssetDefinition definition) => definition.Materialize(parameters, input);
         string Text(TypifiedText text) => text.GetTextValue(parameters, input);
         Cell Value(TypifiedText text) => text.GetValueAsCell(parameters, input, false);
         FSharpOption<string> OptionalColumn(bool use, string column) => use ? FSharpOption<string>.Some(column) : FSharpOption<string>.None;

         Task<RetrievalResult> call;
         switch (Command.Command)
         {
            case CatalogCommandListItems listItems:
               call = catalog.ListItems(space, listItems.InDirectory ? Asset(listItems.Directory) : MaterializedAssetDesignator.CatalogRootDirectory, token);
               break;
            case CatalogCommandListDirectories listDirectories:
               call = catalog.ListDirectories(space, listDirectories.InDirectory ? Asset(listDirectories.Directory) : MaterializedAssetDesignator.CatalogRootDirectory, token);
               break;
            case CatalogCommandAddOrUpdateFields addOrUpdate:
               call = catalog.AddOrUpdateFields(space, Asset(addOrUpdate.Item), addOrUpdate.FieldNameColumnName,
                  OptionalColumn(addOrUpdate.UseDescriptionColumn, addOrUpdate.DescriptionsColumnName),
                  OptionalColumn(addOrUpdate.UseIsOptionalColumn, addOrUpdate.IsOptionalColumnName),
                  addOrUpdate.DeleteItemFieldsNotOnList, input.Dataset, token);
               break;
            case CatalogCommandUpdateAssetDescription update:
               call = catalog.UpdateDescriptions(space, Asset(update.Item),
                  update.UpdateShortDescription ? FSharpOption<string>.Some(Text(update.ShortDescription)) : FSharpOption<string>.None,
                  update.UpdateLongDescription ? FSharpOption<string>.Some(Text(update.LongDescription)) : FSharpOption<string>.None,
                  token);
               break;
            case CatalogCommandListFields listFields:
               call = catalog.ListFields(space, Asset(listFields.Item), token);
               break;
            case CatalogCommandDeleteFields deleteFields:
               call = catalog.DeleteFields(space, Asset(deleteFields.ItemPath),
                  deleteFields.Mode == CatalogCommandDeleteFieldsMode.Selected ? FSharpOption<string[]>.Some(deleteFields.FieldNames.ToArray()) : FSharpOption<string[]>.None,
                  token);
               break;
            case CatalogCommandDeleteItem deleteItem:
               call = catalog.DeleteItem(space, Asset(deleteItem.ItemPath), deleteItem.FailIfNotExists, token);
               break;
            case CatalogCommandMoveItem moveItem:
               call = catalog.MoveItem(space, Asset(moveItem.ItemPath), Asset(moveItem.TargetDirectoryPath), ToOverwriteBehavior(moveItem.OverwriteBehavior), token);
               break;
            case CatalogCommandRenameItem renameItem:
               call = catalog.RenameItem(space, Asset(renameItem.ItemPath), Text(renameItem.NewName), ToOverwriteBehavior(renameItem.OverwriteBehavior), token);
               break;
            case CatalogCommandCreateDirectory createDirectory:
               call = catalog.CreateDirectory(space, Asset(createDirectory.ParentPath), Text(createDirectory.DirectoryName), createDirectory.FailIfExists, token);
               break;
            case CatalogCommandDeleteDirectory deleteDirectory:
               call = catalog.DeleteDirectory(space, Asset(deleteDirectory.DirectoryPath), deleteDirectory.FailIfNotExists, token);
               break;
            case CatalogCommandMoveDirectory moveDirectory:
               call = catalog.MoveDirectory(space, Asset(moveDirectory.DirectoryPath), Asset(moveDirectory.TargetDirectoryPath), moveDirectory.FailIfExists, token);
               break;
            case CatalogCommandRenameDirectory renameDirectory:
               call = catalog.RenameDirectory(space, Asset(renameDirectory.DirectoryPath), Text(renameDirectory.DesiredName), renameDirectory.FailIfExists, token);
               break;
            case CatalogCommandSetMetricValue setMetric:
               call = catalog.SetMetricValue(space, Asset(setMetric.ItemPath), Value(setMetric.NewValue), token);
               break;
            case CatalogCommandGetMetricValue getMetric:
               retry.contents = getMetric.AppendColumn;
               call = catalog.GetMetricValue(space, Asset(getMetric.ItemPath), token);
               break;
            case CatalogCommandIncrementMetric increment:
               call = catalog.IncrementMetric(space, Asset(increment.ItemPath), Value(increment.Value), token);
               break;
            case CatalogCommandSetStateValue setState:
               call = catalog.SetStateValue(space, Asset(setState.ItemPath), Value(setState.NewValue), token);
               break;
            case CatalogCommandGetStateValue getState:
               retry.contents = getState.AppendColumn;
               call = catalog.GetStateValue(space, Asset(getState.ItemPath), token);
               break;
            default:
               throw new NotSupportedException("Catalog command " + Command.Command?.GetType().Name + " is not supported.");
         }
         TaskAwaiter<RetrievalResult> awaiter = call.GetAwaiter();
         return TplPrimitives.Binder<ActionResult>.Await<TaskAwaiter<RetrievalResult>, RetrievalResult>(ref awaiter, new CatalogCommandContinuation(Context, Command, retry, awaiter));
      }

      private static OverwriteBehavior ToOverwriteBehavior(CatalogCommandOverwriteBehavior behavior) => behavior switch
      {
         CatalogCommandOverwriteBehavior.Overwrite => OverwriteBehavior.Overwrite,
         CatalogCommandOverwriteBehavior.Fail => OverwriteBehavior.Fail,
         _ => OverwriteBehavior.DoNothing
      };
   }
}
