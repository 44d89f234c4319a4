/*
 * Value types and domain kinds for Tableau flow parameters.
 */
using System;

namespace Morph.DataDrivers.Tableau.Models;

public enum FlowParameterType
{
    Integer,
    Real,
    String,
    Boolean,
}

public enum FlowParameterDomainType
{
    List,
    All,
    Binary,
}
