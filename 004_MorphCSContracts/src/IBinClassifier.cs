/// <summary>
/// Finds the bin a number falls in, given the ascending bin boundaries; CellCounter.CountCells takes
/// a struct implementing it, so the classification is bound at compile time.
/// </summary>
interface IBinClassifier
{
    int FindBin(decimal value, decimal[] binBoundaries);
}
