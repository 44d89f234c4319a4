/*
 * Adapter that passes the AnalysisViewBase overrides on to a host object set through SetHost. Each
 * action override first calls the host's apcv(), then calls the object returned by
 * aozz.__ne0479b0f3353371fe1b03e08(). Some of them follow with anro(). Only the view getter and
 * CanAnalyze tolerate a missing host; the other overrides need SetHost to have been called first.
 */
using Morph.CSContracts.Analysis;

namespace Views;

internal sealed class AnalysisViewAdapter : AnalysisViewBase
{
    /// <summary>
    /// Null until SetHost is called.
    /// </summary>
    private dje_zZH5UHNVJQYB264A9WAYZ48L3HMBA_ejd host;

    public AnalysisViewAdapter()
    {
    }

    public dje_zZH5UHNVJQYB264A9WAYZ48L3HMBA_ejd GetHost() => this.host;

    public void SetHost(dje_zZH5UHNVJQYB264A9WAYZ48L3HMBA_ejd host) => this.host = host;

    protected override AnalysisView __na7d44eace57327206a1e2f02() => this.GetHost()?.apcn();

    /// <summary>
    /// Yields false when the host or any step of the chain is null.
    /// </summary>
    protected override bool CanAnalyze() => this.GetHost()?.aozz.__ne0479b0f3353371fe1b03e08().anrc() ?? false;

    protected override void ExecuteStep()
    {
        this.GetHost().apcv();
        // Unlike the two overrides below, no anro() call follows anrk().
        this.GetHost().aozz.__ne0479b0f3353371fe1b03e08().anrk();
    }

    protected override void __n4075632e13dced8afebf39fa()
    {
        this.GetHost().apcv();
        this.GetHost().aozz.__ne0479b0f3353371fe1b03e08().anrd();
        this.GetHost().aozz.__ne0479b0f3353371fe1b03e08().anro();
    }

    protected override void __n4c024f4fd0baab1f5ff5c76a()
    {
        this.GetHost().apcv();
        this.GetHost().aozz.__ne0479b0f3353371fe1b03e08().anre();
        this.GetHost().aozz.__ne0479b0f3353371fe1b03e08().anro();
    }

    protected override void ExecuteWithObject(AnalysisObject analysisRule)
    {
        this.GetHost().apcv();
        // ExecuteWithObject and ReplaceObject both pass the rule to anrq(), but only this one
        // follows it with anro().
        this.GetHost().aozz.__ne0479b0f3353371fe1b03e08().anrq(analysisRule);
        this.GetHost().aozz.__ne0479b0f3353371fe1b03e08().anro();
    }

    protected override void RemoveObject(AnalysisObject analysisRule)
    {
        this.GetHost().apcv();
        // No anro() call follows the removal.
        this.GetHost().aozz.__ne0479b0f3353371fe1b03e08().anrm(analysisRule);
    }

    protected override void ReplaceObject(AnalysisObject analysisRule)
    {
        this.GetHost().apcv();
        this.GetHost().aozz.__ne0479b0f3353371fe1b03e08().anrq(analysisRule);
    }
}
