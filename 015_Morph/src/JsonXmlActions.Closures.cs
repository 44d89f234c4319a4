using Morph.FSContracts;

// The field mappers the JSON and XML runners hand to their drivers: each new field the driver makes
// becomes a field of the action (ActionBase.NewField/NewFields), so it gets the action's lineage and
// meta column.
internal static partial class JsonXmlActions
{
    internal sealed partial class ModifyJsonClosure
    {
        public Field MapField(Field field) => Action.NewField(field);
    }

    internal sealed partial class ParseJsonClosure
    {
        public Field[] MapFields(Field[] fields) => Action.NewFields(fields);
    }

    internal sealed partial class ExtractJsonClosure
    {
        public Field[] MapFields(Field[] fields) => Action.NewFields(fields);
    }

    internal sealed partial class SplitJsonClosure
    {
        public Field MapField(Field field) => Action.NewField(field);
    }

    internal sealed partial class ParseXmlClosure
    {
        public Field[] MapFields(Field[] fields) => Action.NewFields(fields);
    }
}
