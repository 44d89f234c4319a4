using System;
using System.IO;
using System.IO.Abstractions;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.BusinessLogic.Services;

public interface ICachedDatatypesMap
{
    Stream GetContent();
    void Initialize();
}
