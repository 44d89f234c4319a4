/*
 * Binds a polymorphic ICommand model. It reads the "<model>.messageType" value, looks that value
 * up as a full type name in the binder map built by MessageModelBinderProvider, and runs the
 * matching binder against the concrete type's metadata. A missing or unknown message type marks
 * binding as failed.
 */
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace Morph.Server.WebConsole.Binders;

public class MessageModelBinder : IModelBinder
{
    private readonly IModelMetadataProvider _metadataProvider;
    private readonly Dictionary<string, IModelBinder> _binders;

    public MessageModelBinder(
        IModelMetadataProvider metadataProvider,
        Dictionary<string, IModelBinder> binders)
    {
        _metadataProvider = metadataProvider;
        _binders = binders;
    }

    public async Task BindModelAsync(ModelBindingContext bindingContext)
    {
        // For example, the model name "command" gives "command.messageType". An empty model name
        // gives plain "messageType".
        var messageTypePropName = ModelNames.CreatePropertyModelName(bindingContext.ModelName, "messageType");
        var messageType = bindingContext.ValueProvider.GetValue(messageTypePropName);
        if (messageType == ValueProviderResult.None)
        {
            bindingContext.Result = ModelBindingResult.Failed();
            return;
        }

        if (!_binders.TryGetValue(messageType.FirstValue, out IModelBinder? messageTypeBinder))
        {
            bindingContext.Result = ModelBindingResult.Failed();
            return;
        }
        
        // Type.GetType with a name that is not assembly-qualified only searches the calling
        // assembly and the core library. It resolves here because the map keys are the full names
        // of types from this assembly.
        var messageModelType = Type.GetType(messageType.FirstValue);
        var boundModelMetadata = _metadataProvider.GetMetadataForType(messageModelType);
        
        ModelBindingResult nestedResult;
        using (bindingContext.EnterNestedScope(boundModelMetadata, fieldName: bindingContext.FieldName,
                   modelName: bindingContext.ModelName, model: null))
        {
            await messageTypeBinder.BindModelAsync(bindingContext);
            // The result has to be read inside the scope, because disposing the nested scope
            // restores the outer context's state, including Result.
            nestedResult = bindingContext.Result;
        }

        bindingContext.Result = nestedResult;
    }
}
