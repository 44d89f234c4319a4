/*
 * Binds one request value, such as "Read|write", into an array of TEnumType. It splits the value
 * on '|', ',' or ';' and parses each part case-insensitively. If any part fails to parse, or the
 * target type is not TEnumType[], it records a model error and leaves the result unset.
 */
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace Morph.Server.WebConsole.Binders;

public class EnumArrayModelBinder<TEnumType> : IModelBinder where TEnumType : struct
{
    public Task BindModelAsync(ModelBindingContext bindingContext)
    {
        if (bindingContext == null)
            throw new ArgumentNullException(nameof(bindingContext));

        var modelName = bindingContext.ModelName;
        var valueProviderResult = bindingContext.ValueProvider.GetValue(modelName);
        // When the value is absent or empty, the method returns with no result and no error, so
        // the parameter keeps its default value.
        if (valueProviderResult == ValueProviderResult.None)
        {
            return Task.CompletedTask;
        }

        bindingContext.ModelState.SetModelValue(modelName, valueProviderResult);

        // Only the first value is used, so a repeated query key is ignored after its first
        // occurrence.
        var value = valueProviderResult.FirstValue;
        if (string.IsNullOrEmpty(value))
        {
            return Task.CompletedTask;
        }

        // RemoveEmptyEntries drops empty segments, so "a,,b;" yields two parts.
        var valueParts = value.Split(new[] { '|', ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
        var parsedValues = new TEnumType[valueParts.Length];

        for (int i = 0; i < valueParts.Length; i++)
        {
            // Enum.TryParse also accepts numeric strings, including numbers that are not defined
            // members of the enum.
            if (Enum.TryParse<TEnumType>(valueParts[i], true, out var parsedValue))
            {
                parsedValues[i] = parsedValue;
            }
            else
            {
                bindingContext.ModelState.TryAddModelError(modelName, $"Invalid enum value for {typeof(TEnumType).Name}");
                return Task.CompletedTask;
            }
        }

        // The model type is checked only after parsing, so a bad enum value is reported before a
        // type mismatch.
        if (bindingContext.ModelType != typeof(TEnumType[]))
        {
            bindingContext.ModelState.TryAddModelError(modelName, $"Invalid model value type, expected {typeof(TEnumType[]).Name}");
            return Task.CompletedTask;
        }

        bindingContext.Result = ModelBindingResult.Success(parsedValues);
        return Task.CompletedTask;
    }
}
