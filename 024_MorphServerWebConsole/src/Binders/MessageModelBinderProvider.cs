/*
 * Supplies MessageModelBinder only for parameters typed as System.Windows.Input.ICommand, and
 * returns null so other providers handle every other type. Each call scans this assembly for
 * public, non-nested, non-abstract classes that implement ICommand. It creates a binder for each
 * from its metadata and keys it by the type's full name, which is the value that a request's
 * messageType must match.
 */
using System.Reflection;
using System.Windows.Input;
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace Morph.Server.WebConsole.Binders;

public class MessageModelBinderProvider : IModelBinderProvider
{
    public IModelBinder? GetBinder(ModelBinderProviderContext context)
    {
        if (context == null)
        {
            throw new ArgumentNullException(nameof(context));
        }

        if (context.Metadata.ModelType != typeof(ICommand))
        {
            return null;
        }

        var binders = new Dictionary<string, IModelBinder>();

        foreach (var type in typeof(MessageModelBinderProvider).GetTypeInfo().Assembly.GetTypes())
        {
            var info = type.GetTypeInfo();
            if (!info.IsAbstract && !info.IsNested && info.IsClass && info.IsPublic && typeof(ICommand).IsAssignableFrom(type))
            {
                var metadata = context.MetadataProvider.GetMetadataForType(type);
                var binder = context.CreateBinder(metadata);
                binders.Add(type.FullName, binder);
            }
        }

        return new MessageModelBinder(context.MetadataProvider, binders);
    }
}
