namespace Morph.Server.Sdk.Model.SharedMemory
{
    /// <summary>
    /// A value of a space's shared memory as the server keeps it: nothing, a text, a number, a boolean or an error.
    /// </summary>
    public abstract class SharedMemoryValue
    {
        private SharedMemoryValue()
        {
        }

        public static SharedMemoryValue NewNothing() => new Nothing();

        public static SharedMemoryValue NewText(string value) => new Text(value);

        public static SharedMemoryValue NewNumber(decimal value) => new Number(value);

        public static SharedMemoryValue NewBoolean(bool value) => new Boolean(value);

        public static SharedMemoryValue NewError(string message) => new Error(message);

        public sealed class Nothing : SharedMemoryValue
        {
        }

        public sealed class Text : SharedMemoryValue
        {
            public Text(string value) => Value = value;

            public string Value { get; }
        }

        public sealed class Number : SharedMemoryValue
        {
            public Number(decimal value) => Value = value;

            public decimal Value { get; }
        }

        public sealed class Boolean : SharedMemoryValue
        {
            public Boolean(bool value) => Value = value;

            public bool Value { get; }
        }

        public sealed class Error : SharedMemoryValue
        {
            public Error(string message) => Message = message;

            public string Message { get; }
        }
    }
}
