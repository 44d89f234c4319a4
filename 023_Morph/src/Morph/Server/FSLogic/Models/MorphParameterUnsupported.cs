/*
 * A sealed, serializable MorphParameter that keeps its content in an internal XElement.
 */
using System;
using System.Xml.Linq;

namespace Morph.Server.FSLogic.Models;

[Serializable]
public sealed partial class MorphParameterUnsupported : MorphParameter {
    internal XElement xElem;
}
