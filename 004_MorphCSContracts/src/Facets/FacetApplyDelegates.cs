/*
 * Holds optional callbacks for facet presentation updates and the end of all updates.
 */
#nullable enable
using System;

namespace Morph.CSContracts.Facets;

public class FacetApplyDelegates
{
    public Action<FacetViewBase>? OnFacetPresentationUpdated;
    public Action<UpdateEndedCode>? OnAllUpdatesFinished; 
}
