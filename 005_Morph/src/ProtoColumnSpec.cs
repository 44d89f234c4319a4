// Pairs a column with its header or mapping text and its type hint.
internal struct ProtoColumnSpec
{
	public Morph.FSContracts.Field field;
	public string columnName;
	public Morph.DataDrivers.Integrators.DynamicProtoColumn.MappingTypeHint typeHint;
	public ProtoColumnSpec(Morph.FSContracts.Field fields, string headerOrMapping, Morph.DataDrivers.Integrators.DynamicProtoColumn.MappingTypeHint mappingTypeHint)
	{
		field = fields;
		columnName = headerOrMapping;
		typeHint = mappingTypeHint;
	}
}
