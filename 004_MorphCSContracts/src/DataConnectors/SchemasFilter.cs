namespace Morph.CSContracts.DataConnectors
{
}
