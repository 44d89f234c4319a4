/*
 * Event arguments that carry a file manager location, a set of names and a drop action. All three
 * come from the primary constructor and each can be replaced later through its setter.
 */
using Morph.DataDrivers.FileManager.Locations;

internal sealed class LocationEventArgs(ILocation location, string[] names, DropAction payload) : System.EventArgs
{
    private ILocation _location = location;
    private string[] _names = names;
    private DropAction _payload = payload;

    public ILocation Location { get => this._location; set => this._location = value; }
    public string[] GetNames() => this._names;
    public void SetNames(string[] value) => this._names = value;
    public DropAction GetPayload() => this._payload;
    public void SetPayload(DropAction value) => this._payload = value;
}
