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

        /// <summary>The handler as the feature; null when it does not support it (callers test it with "is {}").</summary>
        public static TFeature GetFeature<TFeature>(this FileTransferHandlerBase handler)
            where TFeature : class
        {
            return handler as TFeature;
        }
    }
}
