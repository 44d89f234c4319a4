/// <summary>
/// Where VariableStringWriter puts a long string variable: it starts the string, hands over the encoded
/// bytes piece by piece, and ends it with the count written and the padded width.
/// </summary>
internal interface IRecordWriter
{
    void StartString();

    void WriteCharBytes(byte[] buffer, int index, int count);

    void EndStringVariable(int written, int rawLength);
}
