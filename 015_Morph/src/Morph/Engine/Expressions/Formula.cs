using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.DataDrivers;
using Morph.CSContracts;
using Morph.FSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Locations;
using Morph.CSContracts.Parameters;
using Morph.FSContracts.Types;
using Morph.DataServices.Expressions;

namespace Morph.Engine.Expressions
{
    /// <summary>
    /// Provides some context-aware extensions to the <see cref="DataServices.Formula"/> module.
    /// </summary>
    public static partial class Formula
    {
        /// <summary>
        /// Creates a context for formulas without attached block.
        /// </summary>
        /// <param name="callerAction">Optional running action.</param>
        /// <param name="model">Current model.</param>
        public static FormulaContext createGlobalContext( FSharpOption<ActionBase> callerAction, Model model )
        {
            // get caller's parent table
            FSharpOption<Table> callerTable = null;
            // F# represents None as null, so with no caller action the table, and with it the
            // table and group names, stay None.
            if ( callerAction != null )
            {
                var table = callerAction.Value.Table;
                // A caller whose Table is null yields None rather than Some(null).
                callerTable = table == null ? null : FSharpOption<Table>.Some( table );
            }

            // construct the project information object for formula context
            var project = new Morph.FSContracts.Types.Project( model.Project.FilePath, model.Project.FileName, model.Project.AppVersion );

            // Every entry in mln must be a NavigableLocation; any other type throws
            // InvalidCastException here.
            var moduleLocations =
                ListModule.OfSeq(
                    model.CallerLocations.Select( v => new Morph.DataServices.Expressions.ModuleLocation( ( v ).ProjectPath, v.ModuleName ) ) );

            // Map.ofSeq keeps the last value when a parameter name repeats.
            var parameters =
                MapModule.OfSeq(
                    ( model.Parameters ).Select( v => Tuple.Create( v.Name, v.Result ) ) );

            // Global formulas get no field map; createContext supplies one.
            FSharpOption<FSharpMap<string, FormulaFieldInfo>> fieldMap = null;
            var moduleName = model.Module.Name;

            FSharpOption<string> tableName =
                callerTable != null ? FSharpOption<string>.Some( callerTable.Value.Name ) : null;

            FSharpOption<string> groupName =
                callerTable != null ? FSharpOption<string>.Some( callerTable.Value.GroupName ) : null;

            return new FormulaContext( project, moduleLocations, parameters, fieldMap, moduleName, tableName, groupName, model.mlw );
        }

        /// <summary>
        /// Creates a context for formula belonging to specified block.
        /// </summary>
        /// <param name="callerAction">Running action.</param>
        /// <param name="dataset">Dataset the action handles.</param>
        /// <param name="model">Current model object.</param>
        public static FormulaContext createContext( FSharpOption<ActionBase> callerAction, Dataset dataset, Model model )
        {
            // Fields are layered onto the global context, so project, call stack, parameters and
            // caller names match what a global formula sees.
            var globalContext = createGlobalContext( callerAction, model );

            // construct the parameter map for the formula to run in
            var fieldMapping =
                MapModule.OfArray(
                    dataset.Fields
                        .Select( ( field, index ) =>
                        {
                            // Only constant columns carry a value; every other field gets None.
                            var constantColumn = field.Column as ConstantColumn;
                            FSharpOption<Cell> constant =
                                constantColumn != null ? FSharpOption<Cell>.Some( constantColumn.Constant ) : null;

                            // The index is the field's position in dataset.Fields, so the third
                            // field gets 2. If two fields share a name, the map keeps the later
                            // one.
                            var cinfo = new FormulaFieldInfo( field.Name, index, constant );

                            return Tuple.Create( field.Name, cinfo );
                        } )
                        .ToArray() );

            // construct the final context object 
            return new FormulaContext( globalContext.Project, globalContext.CallStack, globalContext.Parameters, FSharpOption<FSharpMap<string, FormulaFieldInfo>>.Some( fieldMapping ), globalContext.CallerModule, globalContext.CallerTable, globalContext.CallerBlock, globalContext.UserIdentity );
        }

        /// <summary>
        /// Evaluates global formula in a context of the specified model. Warnings are suppressed.
        /// </summary>
        public static Cell EvaluateGlobalFormulaNoWarnings( string expression, Model model )
        {
            // Parse and execution failures both come back as an error cell holding the exception
            // message, so callers never receive the exception.
            try
            {
                var globalFormula = parseGlobal( null, model, expression );
                return globalFormula.Execute.Invoke();
            }
            catch ( Exception ex )
            {
                return Cell.NewError( ex.Message );
            }
        }
    }
}
