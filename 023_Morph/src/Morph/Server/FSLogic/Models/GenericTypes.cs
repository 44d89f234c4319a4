using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models;
