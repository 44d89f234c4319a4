/*
 * Holds a number format as two settable strings, a type and a format, with no validation.
 */
namespace Morph.DataDrivers.Qvd;

public class NumberFormat {
    private string type;
    private string format;

    public string Type {
        get { return type; }
        set { type = value; }
    }

    public string Format {
        get { return format; }
        set { format = value; }
    }
}
