/*
 * Converts one enum to another by member name; Enum.Parse throws when the target type lacks that
 * name.
 */
using System;

namespace Morph.Server.WebConsole.DtoBuilders.V1
{
    public static class GenericEnumDtoMapper<TResult, TModel>
        where TResult : Enum
        where TModel : Enum
    {
        public static TResult Convert(TModel model)
        {
            return (TResult)Enum.Parse(typeof(TResult), model.ToString());
        }
    }
}
