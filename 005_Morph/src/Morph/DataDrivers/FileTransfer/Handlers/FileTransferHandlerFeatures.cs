namespace Morph.DataDrivers.FileTransfer.Handlers
{
    /// <summary>
    /// The operations a file transfer handler supports are the feature interfaces it implements
    /// (ICanListFilesAsync, ICanUploadFileAsync...).
    /// </summary>
    public static class FileTransferHandlerFeatures
    {
        /// <summary>The handler as the feature, when it supports it.</summary>
        public static bool TryResolveFeature<TFeature>(this FileTransferHandlerBase handler, out TFeature feature)
            where TFeature : class
        {
            feature = handler as TFeature;
            return feature != null;
        }

        /// <summary>The handler as the feature; NotSupportedException when it does not support it.</summary>
        public static TFeature GetFeature<TFeature>(this FileTransferHandlerBase handler)
            where TFeature : class
        {
            return handler as TFeature
                ?? throw new System.NotSupportedException($"{handler.GetType().Name} does not support {typeof(TFeature).Name}.");
        }
    }
}
