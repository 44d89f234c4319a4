/*
 * Chart item of an analysis that keeps its settings in a ChartCore and passes reference
 * resolution, XML reading, saving and cloning on to it after the base class has done its own part.
 */
using Morph.CSContracts.Analysis;
using Morph.CSContracts.Charting;
using System.Xml.Linq;

namespace Morph.CSContracts.Analysis;

public class AnalysisChart : AnalysisObject
{
  public const string MiniHelp = "Chart with one category and multiple series represented as bars, lines or dots.";

  private ChartCore _Core = new();

  public AnalysisChart() { }

  public ChartCore Core
  { 
    get => _Core; 
    set => _Core = value; 
  }

  public override string TypeName => nameof( AnalysisChart );

  public override void ReadReferences()
  {
    Core.ReadReferences();
  }

  public override void Read( XElement data )
  {
    base.Read( data );
    // Core reads from the same element as the base, and in Save it adds to the element the base
    // created.
    Core.Read( data );
  }

  public override XElement Save( string name )
  {
    var es = base.Save( name );
    Core.Save( es );
    return es;
  }

  public override AnalysisObject Clone()
  {
    var result = base.Clone<AnalysisChart>();
    {
      result.Core = Core.Clone();
    }
    return result;
  }
}
