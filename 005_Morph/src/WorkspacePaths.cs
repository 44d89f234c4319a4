/*
 * Derives every working path from one root directory. Most folders sit under an "xlsx" subfolder
 * of the root, while the config file and project.json sit directly under the root. Each method
 * recomputes its path with Path.Combine, and nothing here touches the file system.
 */
using Morph.CSContracts;
using Morph.CSContracts.Util;
using System;
using System.IO;

internal sealed partial class WorkspacePaths
{
    private readonly string _rootDir;

    private readonly string _xlsxDir;

    private WorkspacePaths(string spoolDir)
    {
        _ = spoolDir ?? throw new ArgumentNullException(nameof(spoolDir));

        this._rootDir = spoolDir;

        this._xlsxDir = Path.Combine(this._rootDir, "xlsx");
    }

    public static WorkspacePaths CreateEmpty()
    {
        return new WorkspacePaths(string.Empty);
    }

    public static WorkspacePaths FromProject(ScratchFolder scratchFolder)
    {
        _ = scratchFolder ?? throw new ArgumentNullException(nameof(scratchFolder));

        return new WorkspacePaths(scratchFolder.GetWorkPath());
    }

    public string WorkDirectory()
    {
        return this._xlsxDir;
    }

    public string DataDirectory()
    {
        return Path.Combine(this._xlsxDir, "load_proc_lua");
    }

    public string CacheDirectory()
    {
        // This folder is nested under DataDirectory, so it is not the same as TempDirectory,
        // although both end in "proc".
        return Path.Combine(DataDirectory(), "proc");
    }

    public string LogDirectory()
    {
        return Path.Combine(this._xlsxDir, "callbacks");
    }

    public string TempDirectory()
    {
        return Path.Combine(this._xlsxDir, "proc");
    }

    public string ConfigFilePath()
    {
        return Path.Combine(this._rootDir, "config", "_GLOBALS.lua");
    }

    public string RootConfigPath()
    {
        return Path.Combine(this._rootDir, "project.json");
    }

    public string SchemaDirectory()
    {
        return Path.Combine(this._xlsxDir, "schema");
    }

    public string OutputDirectory()
    {
        return Path.Combine(this._xlsxDir, "output");
    }

    public string ArchiveDirectory()
    {
        return Path.Combine(this._xlsxDir, "archive");
    }

    public string TempSubdirectory()
    {
        return Path.Combine(TempDirectory(), "_GLOBALS");
    }

    private string ResolveRelative(string baseDir, string absoluteOrRelative)
    {
        // A leading '/' means relative to the root rather than to baseDir. The slash is removed
        // because Path.Combine would otherwise return the rooted second argument unchanged.
        // Example: "/a.xlsx" resolves to the root plus a.xlsx, while "b.xlsx" resolves to baseDir
        // plus b.xlsx.
        if (absoluteOrRelative.Length > 0 && absoluteOrRelative[0] == '/')
        {
            return Path.Combine(this._rootDir, absoluteOrRelative.Substring(1));
        }
        else
        {
            return Path.Combine(baseDir, absoluteOrRelative);
        }
    }

    public string ResolveWorkPath(string relativePath)
    {
        return ResolveRelative(WorkDirectory(), relativePath);
    }

    public string ResolveWorkPath(CatalogDefinition catalogDefinition)
    {
        return ResolveWorkPath(catalogDefinition.RelativePath());
    }

    public string GetCacheFilePath(string luaRequestPath)
    {
        // Only the file name is kept, so the request path's directories and old extension are
        // dropped and the cache file always lands directly in CacheDirectory. Example:
        // "sub/load.xlsx" gives "load" followed by the LUA extension.
        var luaFileName = Path.GetFileNameWithoutExtension(luaRequestPath) + MorphMasks.Extension.LUA;

        return Path.Combine(CacheDirectory(), luaFileName);
    }

    public string GetCacheFilePath(CatalogDefinition catalogDefinition)
    {
        return GetCacheFilePath(catalogDefinition.RelativePath());
    }

    public string GetLogFilePath(string relativePath)
    {
        return Path.Combine(LogDirectory(), relativePath);
    }

    public string GetDataFilePath(NonEmptyPair pair)
    {
        return Path.Combine(DataDirectory(), pair.Value);
    }

    public string GetDataFilePath(SheetRelation sheetRelation)
    {
        if (sheetRelation == null) throw new ArgumentNullException(nameof(sheetRelation));

        return Path.Combine(DataDirectory(), sheetRelation.GetRelationId());
    }
}
