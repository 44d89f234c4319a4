// The steps FolderProviderBase starts as tasks: resolve a folder by name (failing when it is
// missing), resolve a folder definition (the inbox or a named folder), and tell whether a named
// folder exists. Each goes through the provider's own abstract lookups.
using System.Runtime.CompilerServices;
using System.Threading;
using Microsoft.FSharp.Core;
using Morph.Engine.Email;
using Ply;

internal static partial class FolderLookup
{
    [System.Serializable]
    internal sealed class FolderFetchClosure<TFolder> : FSharpFunc<Unit, Ply<TFolder>>
    {
        public FolderProviderBase<TFolder> Provider;
        public CancellationToken Token;
        public string FolderName;

        internal FolderFetchClosure(FolderProviderBase<TFolder> provider, CancellationToken token, string folderName)
        {
            this.Provider = provider;
            this.Token = token;
            this.FolderName = folderName;
        }

        public override Ply<TFolder> Invoke(Unit unit)
        {
            TaskAwaiter<FSharpOption<TFolder>> awaiter = this.Provider.FindFolderByName(this.Token, this.FolderName).GetAwaiter();
            return TplPrimitives.Binder<TFolder>.Await<TaskAwaiter<FSharpOption<TFolder>>, FSharpOption<TFolder>>(ref awaiter, new FoundFolderContinuation<TFolder>(this.FolderName, awaiter));
        }
    }

    [System.Serializable]
    internal sealed class FoundFolderContinuation<TFolder> : FSharpFunc<Unit, Ply<TFolder>>
    {
        public string FolderName;
        public TaskAwaiter<FSharpOption<TFolder>> Awaiter;

        internal FoundFolderContinuation(string folderName, TaskAwaiter<FSharpOption<TFolder>> awaiter)
        {
            this.FolderName = folderName;
            this.Awaiter = awaiter;
        }

        public override Ply<TFolder> Invoke(Unit unit)
        {
            return RequireFolder<TFolder>(this.FolderName, this.Awaiter.GetResult());
        }
    }

    [System.Serializable]
    internal sealed class FolderDefinitionThunk<TFolder> : FSharpFunc<Unit, Ply<TFolder>>
    {
        public FolderProviderBase<TFolder> Provider;
        public CancellationToken Token;
        public EmailFolderDefinition Definition;

        internal FolderDefinitionThunk(FolderProviderBase<TFolder> provider, CancellationToken token, EmailFolderDefinition definition)
        {
            this.Provider = provider;
            this.Token = token;
            this.Definition = definition;
        }

        public override Ply<TFolder> Invoke(Unit unit)
        {
            TaskAwaiter<TFolder> awaiter;
            if (this.Definition is EmailFolderDefinition.Custom custom)
            {
                awaiter = this.Provider.ResolveFolderByName(this.Token, custom.Item).GetAwaiter();
            }
            else
            {
                awaiter = this.Provider.GetInboxFolder(this.Token).GetAwaiter();
            }
            return TplPrimitives.Binder<TFolder>.Await<TaskAwaiter<TFolder>, TFolder>(ref awaiter, new FolderResultContinuation<TFolder>(awaiter));
        }
    }

    [System.Serializable]
    internal sealed class FolderResultContinuation<TFolder> : FSharpFunc<Unit, Ply<TFolder>>
    {
        public TaskAwaiter<TFolder> Awaiter;

        internal FolderResultContinuation(TaskAwaiter<TFolder> awaiter)
        {
            this.Awaiter = awaiter;
        }

        public override Ply<TFolder> Invoke(Unit unit)
        {
            return new Ply<TFolder>(this.Awaiter.GetResult());
        }
    }

    [System.Serializable]
    internal sealed class FolderExistsThunk<TFolder> : FSharpFunc<Unit, Ply<bool>>
    {
        public FolderProviderBase<TFolder> Provider;
        public CancellationToken Token;
        public string FolderName;

        internal FolderExistsThunk(FolderProviderBase<TFolder> provider, CancellationToken token, string folderName)
        {
            this.Provider = provider;
            this.Token = token;
            this.FolderName = folderName;
        }

        public override Ply<bool> Invoke(Unit unit)
        {
            TaskAwaiter<FSharpOption<TFolder>> awaiter = this.Provider.FindFolderByName(this.Token, this.FolderName).GetAwaiter();
            return TplPrimitives.Binder<bool>.Await<TaskAwaiter<FSharpOption<TFolder>>, FSharpOption<TFolder>>(ref awaiter, new FolderExistsContinuation<TFolder>(awaiter));
        }
    }

    [System.Serializable]
    internal sealed class FolderExistsContinuation<TFolder> : FSharpFunc<Unit, Ply<bool>>
    {
        public TaskAwaiter<FSharpOption<TFolder>> Awaiter;

        internal FolderExistsContinuation(TaskAwaiter<FSharpOption<TFolder>> awaiter)
        {
            this.Awaiter = awaiter;
        }

        public override Ply<bool> Invoke(Unit unit)
        {
            // None is a null option, so a found folder is any non-null result.
            return new Ply<bool>(this.Awaiter.GetResult() != null);
        }
    }
}
