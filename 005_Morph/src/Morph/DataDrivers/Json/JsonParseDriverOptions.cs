using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.FSharp.Collections;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Json.JsonPath;
using Morph.DataServices;
using Morph.FSContracts;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Morph.DataDrivers.Json
{
    /// <summary>
    /// Holds JsonParseDriver options
    /// </summary>
    public struct JsonParseDriverOptions
    {
        #region Public Properties

        /// <summary>
        /// Name of the column to parse
        /// </summary>
        public string ColumnName;

        /// <summary>
        /// JSON path for the root node to parse
        /// </summary>
        public string JsonPath;

        /// <summary>
        /// Column name mode:
        /// * ChildPath - use whole json path of the subnode
        /// * ParentAndChildName - use separate json path for the parent and the name of the subnode</summary>
        public ParseJsonColumnNamesMode ColumnNamesMode;

        /// <summary>
        /// Dense parsing mode
        /// </summary>
        public bool IsDenseParse;

        /// <summary>
        /// Whether not not to drop the original column during parsing operation.
        /// </summary>
        public bool DontDeleteOriginalColumn;

        /// <summary>
        /// Whether to parse or take all child json paths
        /// </summary>
        public bool LoadAllPaths;

        /// <summary>
        /// Optional list of Child JSON paths to parse (When !ParseAllProperties)
        /// </summary>
        public List<string> SelectedChildPaths;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes driver from correspondent action and parameters
        /// </summary>
        /// <param name="action">ParseJson action to initializ driver for</param>
        /// <param name="parameters">Dastaset parameter collection from the flow context</param>
        public JsonParseDriverOptions(ParseJsonAction action, ParameterCollection parameters)
        {
            if (action == null) { throw new ArgumentNullException(nameof(action)); }

            if (parameters == null) { throw new ArgumentNullException(nameof(parameters)); }

            ColumnName = action.ColumnName;
            JsonPath = action.JsonPath.GetTextValue(parameters, ((ActionBase)action).FirstInput, false);
            ColumnNamesMode = action.ColumnNamesMode;
            IsDenseParse = (action.ParsingMode == JsonParsingMode.Dense);
            DontDeleteOriginalColumn = action.DontDeleteOriginalColumn;

            LoadAllPaths = action.ParseAllProperties;

            SelectedChildPaths = action.JsonProperties.ToList();
        }

        #endregion
    }
}
