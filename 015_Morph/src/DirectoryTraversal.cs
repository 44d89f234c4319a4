/*
 * Walks a directory tree pre-order, calling an F# action on each directory before descending into
 * its subdirectories, down to a depth limit, and optionally swallowing exceptions; the path entry
 * point checks that the root exists and starts the recursion at depth zero.
 */
using System;
using System.IO;
using Microsoft.FSharp.Core;

internal static class DirectoryTraversal
{
    internal static void WalkDirectory(int maxDepth, bool ignoreExceptions, FSharpFunc<DirectoryInfo, Unit> action, int depth, DirectoryInfo root)
    {
        // When ignoreExceptions is true, a failure here abandons only the rest of this directory's
        // subtree, and the parent's loop continues with the next sibling.
        try
        {
            action.Invoke(root);
            // With maxDepth 1, the root (depth 0) and its direct subdirectories (depth 1) are
            // visited, but nothing deeper.
            if (depth < maxDepth)
            {
                foreach (DirectoryInfo directory in root.EnumerateDirectories())
                {
                    WalkDirectory(maxDepth, ignoreExceptions, action, depth + 1, directory);
                }
            }
        }
        catch (Exception) when (ignoreExceptions) // ignore if in 'ignoreExceptions' mode
        {
        }
    }

    internal static void WalkDirectoryPath(string path, int maxDepth, bool ignoreExceptions, FSharpFunc<DirectoryInfo, Unit> action)
    {
        DirectoryInfo root = new DirectoryInfo(path);
        if (!root.Exists)
        {
            throw new Exception(string.Format("{0} does not exist!", path));
        }
        WalkDirectory(maxDepth, ignoreExceptions, action, 0, root);
    }
}
