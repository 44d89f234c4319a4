/*
 * Version marker attribute that hands its version string to the VersionAttribute base constructor.
 */
namespace Morph.CSContracts.Attributes;

public class AnalysisViewVersionAttribute(string version) : VersionAttribute(version) { }
