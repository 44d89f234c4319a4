using System;
using System.Collections.Generic;
using System.Linq;
using Google.Apis.Drive.v3;
using Google.Apis.Drive.v3.Data;
using Renmerix.DataDrivers.GoogleApi.Drive;
using File = Google.Apis.Drive.v3.Data.File; // the build's implicit System.IO using would make File ambiguous
using Morph.CSContracts.Util;
using Morph.DataDrivers.FileTransfer.Exceptions;

namespace Morph.DataDrivers.GoogleApi.Drive
{
    /// <summary>
    /// Путь в диске.
    /// <para>
    /// Путь должен быть с правыми слэшами "/", без указания имени диска или домена.
    /// </para>
    /// <para>
    /// Если путь заканчивается на правый слэш, то это путь к папке.
    /// </para>
    /// <para>
    /// Если путь заканчивается не на правый слэш, то файл или папка не определены.
    /// </para>
    /// </summary>
    public class GoogleDrivePathInfo
    {
        /// <summary>
        /// Parents are collected from every entry, including entries whose item was not found, so a
        /// parent can be known while the item itself is missing.
        /// </summary>
        private readonly File[] filesMatchedParentFolderPath;
        private readonly FoundItem[] foundItems;
        private readonly File[] files;
        private readonly File[] folders;
        private readonly string path;

        private string fileOrFolderName;
        private string parentFolderPath;

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="parentFolderPath">Путь к родительской папке файла</param>
        /// <param name="fileName">Имя файла</param>
        /// <param name="foundItems">Найденные папки</param>
        public GoogleDrivePathInfo(string parentFolderPath, string fileName, IList<FoundItem> foundItems)
            : this(GoogleDrivePathUtil.Combine(parentFolderPath, fileName), foundItems)
        {
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="path">Путь к файлу или папке</param>
        /// <param name="foundItems">Найденные папки</param>
        public GoogleDrivePathInfo(string path, IList<FoundItem> foundItems)
        {
            if (path == null) throw new ArgumentNullException("path");
            if (foundItems == null) throw new ArgumentNullException("foundItems");

            this.path = path;

            // родительские папки файлов и соответстующие им
            this.filesMatchedParentFolderPath = foundItems
                .Where(a => a.ParentFolder != null)
                .Select(a => a.ParentFolder)
                .Distinct(GoogleDriveFileEqualitryComparer.Default)
                .ToArray();

            // This query is lazy, so each ToArray below runs the IsItemFound filter over
            // foundItems again.
            var notNullFoundItems = foundItems.Where(a => a.IsItemFound);

            // все найденные элементы
            this.foundItems = notNullFoundItems.ToArray();

            // файлы
            this.files = notNullFoundItems.Where(a => a.Item.MimeType != GoogleDriveApiMimeType.FolderMimeType).Select(a => a.Item).ToArray();

            // папки
            this.folders = notNullFoundItems.Where(a => a.Item.MimeType == GoogleDriveApiMimeType.FolderMimeType).Select(a => a.Item).ToArray();

            this.fileOrFolderName = null;
            this.parentFolderPath = null;

            // With no found item or no known parent, the name and parent come from splitting the
            // path text alone. A blank path gets an empty parent, which becomes "/" below.
            if (this.foundItems.Length == 0 || this.filesMatchedParentFolderPath.Length == 0)
            {
                if (!string.IsNullOrWhiteSpace(path))
                {
                    (string parentFile, string file) = NixBasedPathUtil.SplitPath(path);
                    this.parentFolderPath = parentFile;
                    this.fileOrFolderName = file;
                }
                else
                {
                    this.parentFolderPath = string.Empty;
                    this.fileOrFolderName = path;
                }
            }
            else if (this.foundItems.Length == 1 || this.filesMatchedParentFolderPath.Length == 1)
            {
                // если найден один файл или набор файлов,
                // которых сопоставляются с одной папкой,
                // в этом случае имя файла гарантированно известно
                this.fileOrFolderName = this.foundItems[0].Item.Name;
                // The parent is the path with the item name cut off the end, plus one more
                // character if the path ends with "/" but the name does not. For example,
                // "/docs/report/" with the name "report" gives 13 - 7 = 6 characters, "/docs/".
                // "/docs/report" gives 12 - 6 = 6, also "/docs/". The parent keeps its trailing
                // slash. When none of the branches apply, both fields stay null and their
                // properties throw.
                this.parentFolderPath = path.EndsWith("/") && !this.fileOrFolderName.EndsWith("/")
                    ? path.Substring(0, path.Length - (this.fileOrFolderName.Length + 1))
                    : path.Substring(0, path.Length - this.fileOrFolderName.Length);
            }

            // An item at the root gets "/" as its parent, never an empty string.
            if (this.parentFolderPath == string.Empty)
                this.parentFolderPath = "/";
        }

        /// <summary>
        /// Путь
        /// </summary>
        public string Path => path;

        /// <summary>
        /// Имя файла или папки
        /// <para>
        /// Выбрасывает исключение <see cref="AmbiguousFolderOrFile"/>,
        /// если имя неизвестно.
        /// </para>
        /// </summary>
        public string FileOrFolderName => fileOrFolderName ?? throw new AmbiguousFolderOrFile(Path);

        /// <summary>
        /// Путь к папке, в которой хранится файл или папка.
        /// <para>
        /// Если файл или папка находятся в корневой папке, то возвращается "/".
        /// Выбрасывает исключение <see cref="AmbiguousParentFolder"/>,
        /// если путь к родительской папке определить не удалось.
        /// </para>
        /// </summary>
        public string ParentFolderPath => parentFolderPath ?? throw new AmbiguousParentFolder(Path);

        /// <summary>
        /// Если true, то путь указывает на корневую папку на диске.
        /// То есть Path == string.Empty || Path == "/"
        /// </summary>
        public bool IsRootPath => Path == string.Empty || Path == "/";

        /// <summary>
        /// Если true, то по пути найден хотя бы один файл.
        /// </summary>
        public bool IsFileExists => files.Length > 0;

        /// <summary>
        /// Если true, то по пути найдена хотя бы одна папка.
        /// </summary>
        public bool IsFolderExists => folders.Length > 0;

        /// <summary>
        /// Если true, то по пути найден хотя бы один файл или папка.
        /// </summary>
        public bool IsFolderOrFileExists => foundItems.Length > 0;

        /// <summary>
        /// Если true, то найдена хотя бы одна родительская папка.
        /// </summary>
        public bool IsParentFolderExists => filesMatchedParentFolderPath.Length > 0;

        /// <summary>
        /// Количество найденных файлов и папок.
        /// </summary>
        public int ItemsCount => foundItems.Length;

        /// <summary>
        /// Количество найдеденных папок.
        /// </summary>
        public int FoldersCount => folders.Length;

        /// <summary>
        /// Количество найдеденных файлов.
        /// </summary>
        public int FilesCount => files.Length;

        /// <summary>
        /// Выбрасывает исключение <see cref="AmbiguousParentFolder"/>,
        /// если найдено несколько папок и невозможно определеить какая из них нужная.
        /// </summary>
        /// <returns></returns>
        public File FindUniqueParentFolder()
        {
            if (filesMatchedParentFolderPath.Length == 0)
                return null;

            // When several parents match, only the parents of items that were actually found are
            // counted. The result is ambiguous unless exactly one of them remains. With no
            // found item at all, there is nothing to narrow by, so it throws.
            if (filesMatchedParentFolderPath.Length > 1)
            {
                if (IsFolderOrFileExists)
                {
                    var folders = foundItems
                        .Where(a => a.IsItemFound && a.ParentFolder != null)
                        .Select(a => a.ParentFolder)
                        .Distinct(GoogleDriveFileEqualitryComparer.Default)
                        .ToArray();

                    if (folders.Length != 1)
                        throw new AmbiguousParentFolder(Path);

                    // This is reached only when IsFolderOrFileExists holds, so each found item
                    // passed the IsItemFound filter.
                    return folders[0];
                }
                else
                {
                    throw new AmbiguousParentFolder(Path);
                }
            }

            return filesMatchedParentFolderPath[0];
        }

        /// <summary>
        /// Ищет папку. Выбрасывает исключение <see cref="AmbiguousParentFolder"/>,
        /// если найдено несколько папок и невозможно определеить какая из них нужная.
        /// </summary>
        /// <returns>Удаленная папка.</returns>
        public File GetUniqueParentFolder()
        {
            // Returns null when no parent is known. An ambiguous parent still throws from
            // FindUniqueParentFolder.
            var folder = FindUniqueParentFolder();
            if (folder == null)
            {
                throw new ServerFolderNotFoundException(Path, $"Не найдена родительская папка файла '{Path}'.");
            }

            return folder;
        }

        /// <summary>
        /// Выбрасывает исключение <see cref="AmbiguousParentFolder"/>,
        /// если найдено несколько папок и невозможно определеить какая из них нужная.
        /// </summary>
        /// <returns></returns>
        public string FindUniqueParentFolderId()
        {
            return FindUniqueParentFolder()?.Id;
        }

        /// <summary>
        /// Ищет папку. Выбрасывает исключение <see cref="AmbiguousParentFolder"/>,
        /// если найдено несколько папок и невозможно определеить какая из них нужная.
        /// </summary>
        /// <returns>Уникальный Id папки, а точнее id ярлыка или папки</returns>
        public string GetUniqueActualParentFolderId()
        {
            // For a shortcut this gives the id from GetTargetId rather than the shortcut's own Id.
            return GetUniqueParentFolder().GetTargetId();
        }

        /// <summary>
        /// Возвращает ids найденных родительских папок.
        /// </summary>
        /// <returns></returns>
        public string[] GetParentFolderIds()
        {
            // The ids come from every parent found, not just the unique one.
            return Array.ConvertAll(filesMatchedParentFolderPath, a => a.Id);
        }

        /// <summary>
        /// Возвращает найденные папки.
        /// </summary>
        /// <returns>Возвращает объекты найденных папок</returns>
        public File[] GetFolders()
        {
            return folders;
        }

        /// <summary>
        /// Возвращает найденные папку или ярылки папок.
        /// </summary>
        /// <returns>Возвращает найденные элементы папок или ярлыков папок</returns>
        public FoundItem[] GetFoldersOrFolderShortcusts()
        {
            return foundItems.Where(a => a.IsFolderOrFolderShortcut).ToArray();
        }

        /// <summary>
        /// Возвращает id папок.
        /// </summary>
        /// <returns>Возвращает id папок</returns>
        public string[] GetFolderIds()
        {
            return Array.ConvertAll(folders, a => a.Id);
        }

        /// <summary>
        /// Возвращает id файлов.
        /// </summary>
        /// <returns>Возвращает id файлов</returns>
        public string[] GetFileIds()
        {
            return Array.ConvertAll(files, a => a.Id);
        }

        /// <summary>
        /// Ищет папку найденного пути.
        /// Если найдено несколько папок, выбрасывает исключение <see cref="AmbiguousFolder"/>.
        /// </summary>
        public File FindUniqueFolder()
        {
            if (folders.Length == 0)
                return null;

            if (folders.Length > 1)
                throw new AmbiguousFolder(Path);

            return folders[0];
        }

        /// <summary>
        /// Ищет файл или папку найденного пути.
        /// Выбрасывает исключение <see cref="AmbiguousFolderOrFile"/>,
        /// если найдено несколько файлов и невозможно определеить какой из них нужный.
        /// </summary>
        public FoundItem FindUniqueFileOrFolderItem()
        {
            // Ambiguity is checked before emptiness, so a path with several items always throws,
            // even when the caller only wants to know whether it exists.
            if (foundItems.Length > 1)
                throw new AmbiguousFolderOrFile(Path);

            if (foundItems.Length == 0)
                return null;

            return foundItems[0];
        }

        /// <summary>
        /// Ищет файл или папку найденного пути.
        /// Выбрасывает исключение <see cref="AmbiguousFolderOrFile"/>,
        /// если найдено несколько файлов и невозможно определеить какой из них нужный.
        /// </summary>
        public FoundItem GetUniqueFileOrFolderItem()
        {
            var item = FindUniqueFileOrFolderItem();
            if (item == null)
            {
                throw new ServerFileNotFoundException(Path, $"Не найден файл или папка '{Path}'.");
            }

            return item;
        }

        /// <summary>
        /// Ищет папку или ярлык папки найденного пути.
        /// Выбрасывает исключение, если найдено несколько элементов или найденный элемент не является папкой или ярлыком папки.
        /// </summary>
        public FoundItem FindUniqueFolderOrFolderShortcutItem()
        {
            // Any second item of any kind makes the result ambiguous. The folder check below
            // applies only to the single remaining item.
            if (foundItems.Length > 1)
                throw new Exception($"Найдено несколько папок и ярлыков по пути '{Path}'.");

            if (foundItems.Length == 0)
                return null;

            // A single item that is a plain file is rejected rather than returned as null.
            if (!foundItems[0].Item.IsFolderOrFolderShortcut())
                throw new Exception($"Найдено несколько папок и ярлыков по пути '{Path}', хотя ожидался тодлько один файл.");

            return foundItems[0];
        }

        /// <summary>
        /// Ищет папку или ярлык папки найденного пути.
        /// Выбрасывает исключение, если найдено несколько элементов или найденный элемент не является папкой или ярлыком папки.
        /// </summary>
        public FoundItem GetUniqueFolderOrFolderShortcutItem()
        {
            var item = FindUniqueFolderOrFolderShortcutItem();
            if (item == null)
            {
                throw new ServerFileNotFoundException(Path, $"Не найдена папка или ярлык папки '{Path}'.");
            }

            return item;
        }

        /// <summary>
        /// Ищет папку или ярлык папки найденного пути.
        /// Выбрасывает исключение, если найдено несколько элементов или найденный элемент не является папкой или ярлыком папки.
        /// </summary>
        public File FindUniqueFolderOrFolderShortcut()
        {
            // Same rules as FindUniqueFolderOrFolderShortcutItem, but this returns the File
            // instead of the FoundItem wrapper.
            if (foundItems.Length > 1)
                throw new Exception($"Найдено несколько папок и ярлыков по пути '{Path}'.");

            if (foundItems.Length == 0)
                return null;

            File folder = foundItems[0].Item;
            if (!folder.IsFolderOrFolderShortcut())
                throw new Exception($"Найдено несколько папок и ярлыков по пути '{Path}', хотя ожидался тодлько один файл.");

            return folder;
        }

        /// <summary>
        /// Ищет папку или ярлык папки найденного пути.
        /// Выбрасывает исключение, если найдено несколько элементов или найденный элемент не является папкой или ярлыком папки.
        /// </summary>
        public File GetUniqueFolderOrFolderShortcut()
        {
            var item = FindUniqueFolderOrFolderShortcut();
            if (item == null)
            {
                throw new ServerFolderNotFoundException(Path, $"Не найдена папка или ярлык папки '{Path}'.");
            }

            return item;
        }

        /// <summary>
        /// Ищет по пути единственный файл. Если файла нет, то возвращает null.
        /// Генерирует исключение <see cref="AmbiguousFile"/>, если файл не уникален по пути.
        /// </summary>
        public FoundItem FindUniqueFileOrFileShortcut()
        {
            // The count covers folders as well, so a file and a folder with the same name make the
            // path ambiguous here.
            if (foundItems.Length > 1)
                throw new AmbiguousFile(Path);

            if (foundItems.Length == 0)
                return null;

            // A single folder or folder shortcut is an error, not a missing file.
            if (foundItems[0].IsFolderOrFolderShortcut)
                throw new Exception($"Найдена папка '{Path}', хотя ожидался файл.");

            return foundItems[0];
        }

        /// <summary>
        /// Ищет по пути единственный файл. Если файла нет, то возвращает null.
        /// Генерирует исключение <see cref="AmbiguousFile"/>, если файл не уникален по пути.
        /// </summary>
        public File FindFile()
        {
            // Only non-folder items are counted, so a folder with the same name does not make this
            // ambiguous.
            if (files.Length == 0)
                return null;

            if (files.Length > 1)
                throw new AmbiguousFile(Path);

            return files[0];
        }

        /// <summary>
        /// Ищет по пути Id файла. Если файла нет, то возвращает null.
        /// Генерирует исключение <see cref="AmbiguousFile"/>, если файл не уникален по пути.
        /// Генерирует исключение <see cref="Exception"/>, если файл оказался ярлыком папки.
        /// </summary>
        public string FindActualFileId()
        {
            File file = FindFile();

            if (file == null)
                return null;

            // The files array holds only non-folder MIME types, so this can only trip on a folder
            // shortcut.
            if (file.IsFolderOrFolderShortcut())
                throw new Exception($"Найден ярлык '{Path}', хотя ожидался файл.");

            return file.GetTargetId();
        }

        /// <summary>
        /// Ищет по пути первый файл с указанным типом.
        /// Если файла нет, то возвращает null.
        /// Генерирует исключение <see cref="AmbiguousFile"/>, если файлов несколько.
        /// </summary>
        /// <param name="mimeType">Тип искомого файла</param>
        public File FindActualFileByMimeType(string mimeType)
        {
            // A folder MIME type is refused because the files array can never hold folders.
            StringUtil.EnsureNonEmptyStringArgument(mimeType, nameof(mimeType));
            if (mimeType == GoogleDriveApiMimeType.FolderMimeType) throw new ArgumentException("Тип папки не может использоваться для поиска файла.", nameof(mimeType));

            if (!files.Any(a => a.MimeType == mimeType))
                return null;

            if (files.Count(a => a.MimeType == mimeType) > 1)
                throw new AmbiguousFile(Path, mimeType);

            return files.First(a => a.MimeType == mimeType);
        }

        /// <summary>
        /// Возвращает массив пар 
        /// как Item1 имя папки или файла 
        /// как Item2 его полный путь.
        /// </summary>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public List<(string folder, string path)> GetNavigationChain()
        {
            // This throws when the path has no item or has more than one, so the chain always
            // starts from one known item.
            var uniqueIteam = GetUniqueFileOrFolderItem();
            string path = this.Path;

            PathItem pathItem = uniqueIteam.AsPathItem;

            var ret = new List<(string folder, string path)>();

            // Walks up one ParentFolder per path segment, pairing each item's name with its full
            // path, and stops at the root path. The PathItem chain must be at least as deep as the
            // path, or pathItem becomes null.
            while (path != string.Empty && path != "/")
            {
                ret.Add((pathItem.Item.Name, path));
                path = RemoveItemNameFromPath(path, pathItem.Item);
                pathItem = pathItem.ParentFolder;
            }

            // The last entry pairs the topmost item reached with "" or "/". The list runs from the
            // item up to the root.
            ret.Add((pathItem.Item.Name, path));
            return ret;
        }

        /// <summary>
        /// Strips the child's name, with or without a trailing "/", from the end of the path, and
        /// also drops the separator before it.
        /// </summary>
        internal static string RemoveItemNameFromPath(string path, File child)
        {
            string childFullName = child.Name;

            // The bare name is tried first, so for a path ending in "/" the "name/" form is the
            // one that matches.
            string removingString = path.EndsWith(childFullName)
                  ? childFullName
                  : path.EndsWith(childFullName + "/")
                     ? childFullName + "/"
                     : null;

            // Throws when the path does not end with the child's name, which means the path and
            // the item chain disagree.
            if (removingString == null)
            {
                throw new Exception($"Can't remove from path '{path}' the item '{child.Name}'.");
            }

            // One more character is removed to drop the "/" before the name, unless the name is
            // the whole path. For example, "/a/b/c" with child "c" keeps 6 - 1 - 1 = 4 characters,
            // "/a/b". "/a/b/" with child "b" removes "b/" and keeps 3, "/a". "c" with child "c"
            // keeps 0 characters, "", which ends the walk in GetNavigationChain.
            int removingStringLen = path.Length > removingString.Length ? path.Length - removingString.Length - 1 : path.Length - removingString.Length;
            return path.Remove(removingStringLen);
        }

    }
}
