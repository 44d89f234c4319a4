/*
 * Encodes a content model into a Handle and decodes a Handle back into a chosen model type.
 */
using Morph.Server.WebConsole.Models;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.WebConsole.Services;

public interface IHandleEncoder
{
    Handle EncodeModel(IHandeEncodedContentModel contentModel);

    T DecodeHandle<T>(Handle handle) where T : IHandeEncodedContentModel;
}
