/*
 * Implements a parameter holding a folder path as its constant Value. Evaluate returns that Value
 * unchanged as a text cell and never reports an error, since the path is not checked here. Clone
 * relies entirely on the base generic copy because the class adds no fields.
 */
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Errors;

namespace Morph.CSContracts.Parameters {
    public class FolderPathParameter : ConstantParameter {
        public FolderPathParameter(): base() {}
        public FolderPathParameter(string name) : base(name) {}
        public FolderPathParameter(string name, string value) : base(name, value) {}
        public override FSharpResult<Cell, Error> Evaluate() {
            return FSharpResult<Cell, Error>.NewOk(Cell.NewText(Value));
        }
        public override string Description => "The Folder Path parameter contains the full path of a folder. The path references this folder regardless of its possible relocations.";
        public override string NewParameterName => "Folder path";
        public override ParameterBase Clone() {
            return Clone<FolderPathParameter>();
        }
    }
}
