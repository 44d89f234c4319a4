using System;
using System.IO;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.CSContracts.Actions;

namespace Morph.CSContracts
{
    /// <summary>
    /// Portion of path that was used to evaluate the final path
    /// </summary>
    public class PathInfo
    {
        #region Fields
        
        private readonly PathDefinition _firstPartDefinition;
        private readonly PathDefinition _secondPartDefinition;
        private readonly DependencyKind _kind;
        private readonly string _absolutePath = string.Empty;
        #endregion // Fields


        #region .ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="PathInfo"/> class.
        /// </summary>
        public PathInfo(string configValue, PathDefinitionType type, string absolutePath, string configPath, bool isFolder, DependencyKind dependencyKind)
        {
            // SecondPartDefinition stays null with this constructor.
            _firstPartDefinition = new PathDefinition(configValue, type, configPath);
            _absolutePath = absolutePath;
            IsFolder = isFolder;
            _kind = dependencyKind;
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="PathInfo"/> class.
        /// </summary>
        public PathInfo(PathDefinition firstPartDefinition, PathDefinition secondPartDefinition,
            string absolutePath, bool isFolder, DependencyKind dependencyKind)
        {
            _firstPartDefinition = firstPartDefinition;
            _secondPartDefinition = secondPartDefinition;
            _absolutePath = absolutePath;
            IsFolder = isFolder;
            _kind = dependencyKind;
        }

        #endregion // .ctor


        #region Properties

        /// <summary>
        /// Definition of the first part of the path
        /// </summary>
        public PathDefinition FirstPartDefinition
        {
            get
            {
                return _firstPartDefinition;
            }
        }
        
        /// <summary>
        /// Definition of the second part of the path, if any
        /// </summary>
        public PathDefinition SecondPartDefinition
        {
            get
            {
                return _secondPartDefinition;
            }
        }

        /// <summary>
        /// Determines whether the dependency is input or output
        /// </summary>
        public DependencyKind DependencyKind
        {
            get
            {
                return _kind;
            }
        }
        
        /// <summary>
        /// Absolute path to file (input or output depending on <see cref="DependencyKind"/>)
        /// </summary>
        public string AbsolutePath
        {
            get
            {
                return _absolutePath;
            }
        }

        /// <summary>
        /// True if absolute path is to be interpreted as folder path
        /// False (default) when this is just a file path
        /// </summary>
        public bool IsFolder { get; }

        #endregion // Properties

        #region Static methods

        /// <summary>
        /// Returns the evaluated path and its absolute form; the absolute form is null when the
        /// value is empty, has invalid path characters, or is relative while the project has no
        /// FilePath to resolve it against.
        /// </summary>
        private static (string path, string fullFilePath) getPathAndFullPath(TypifiedPath path, Project proj, ParameterCollection parameters, MetaDataset metaDataset)
        {
            string pathValue = path.SafeGetPathValue(parameters, metaDataset);
            string fullFilePath = null;
            // can't have invalid path chars
            bool filePathIsValid = pathValue.IndexOfAny(Path.GetInvalidPathChars()) == -1;
            if (!string.IsNullOrEmpty(pathValue) && filePathIsValid)
            {
                // An absolute value is returned as evaluated, without normalizing.
                if (!pathValue.IsRelativePath())
                {
                    fullFilePath = pathValue;
                }
                else if (!string.IsNullOrEmpty(proj.FilePath))
                {
                    // A relative value is resolved against the project file's location.
                    fullFilePath = ContractsUtil.SafeGetFullPath(pathValue, proj.FilePath);
                }
            }

            return (pathValue, fullFilePath);
        }

        /// <summary>
        /// Creates PathInfo from <see cref="TypifiedPath"/>. Non-throwing, the absolute path is null if file path is not valid or could not be calculated
        /// </summary>
        public static PathInfo FromTypifiedPath(TypifiedPath path, Project proj, ParameterCollection parameters, MetaDataset metaDataset, bool isFolder, DependencyKind dependencyKind)
        {
            (string pathValue, string fullFilePath) = getPathAndFullPath(path, proj, parameters, metaDataset);
            // The setting as written is stored as ConfigValue and the evaluated path as
            // ConfigPath.
            return new PathInfo(path.Value, PathDefinition.ConvertTypifiedPathTypeToPathDefinitionType(path.Type), fullFilePath, pathValue, isFolder, dependencyKind);
        }

        /// <summary>
        /// Creates absolute path from folder/file name combination. Non-throwing, the absolute path is null if file path is not valid or could not be calculated
        /// </summary>
        public static PathInfo Combined(TypifiedPath folderPath, TypifiedText fileName, Project proj, ParameterCollection parameters, MetaDataset metaDataset, DependencyKind dependencyKind, bool isFolder = false)
        {
            (string pathValue, string fullFilePath) = getPathAndFullPath(folderPath, proj, parameters, metaDataset);
            // GetFileName keeps only the last segment, so a file name value of "sub/a.csv" is
            // combined as "a.csv" and cannot move the file out of the folder.
            string fileNameValue = Path.GetFileName(fileName.GetTextValue(parameters, metaDataset));

            // When the folder cannot be resolved, the absolute path is null but both definitions
            // are still recorded.
            string concat = fullFilePath != null ? Path.Combine(fullFilePath, fileNameValue) : null;
            PathDefinition def = new PathDefinition(folderPath.Value, PathDefinition.ConvertTypifiedPathTypeToPathDefinitionType(folderPath.Type), pathValue);
            PathDefinition def1 = new PathDefinition(fileName.Value, PathDefinition.ConvertTypifiedTextTypeToPathDefinitionType(fileName.Type), fileNameValue);
            return new PathInfo(def, def1, concat, isFolder, dependencyKind);
        }
        
        /// <summary>
        /// Creates absolute path from folder/file name combination. Non-throwing, the absolute path is null if file path is not valid or could not be calculated
        /// </summary>
        public static PathInfo Combined(TypifiedPath folderPath, TypifiedPath fileName, Project proj, ParameterCollection parameters, MetaDataset metaDataset, DependencyKind dependencyKind)
        {
            (string folder, string fullPath) = getPathAndFullPath(folderPath, proj, parameters, metaDataset);
            (string file, string fullFilePath) = getPathAndFullPath(fileName, proj, parameters, metaDataset);

            // The file path is resolved on its own and then reduced to its name, so any folder it
            // names is replaced by the folder from folderPath.
            string fileNameValue = fullFilePath != null ? Path.GetFileName(fullFilePath) : Path.GetFileName(file);
            string concat = fullPath != null ? Path.Combine(fullPath, fileNameValue) : null;
            PathDefinition def = new PathDefinition(folderPath.Value, PathDefinition.ConvertTypifiedPathTypeToPathDefinitionType(folderPath.Type), folder);
            // A parameter keeps its own name as ConfigValue; any other type stores the bare file
            // name instead of the raw setting.
            PathDefinition def1 = new PathDefinition(
                fileName.Type == TypifiedPathType.Parameter ? fileName.Value : fileNameValue, 
                PathDefinition.ConvertTypifiedPathTypeToPathDefinitionType(fileName.Type), 
                fileNameValue);
            // This overload always describes a file, never a folder.
            return new PathInfo(def, def1, concat, false, dependencyKind);
        }

        /// <summary>
        /// Creates a file path from <see cref="InputFileDefinition"/>
        /// Returns empty array in case there is no local input file definition - not throwing, the absolute path is null if file path is not valid or could not be calculated
        /// </summary>
        public static PathInfo[] FromInputFileDefinition(InputFileDefinition fileDef, Project proj, ParameterCollection parameters, MetaDataset metaDataset, DependencyKind dependencyKind)
        {
            // Null or non-Single (several files) definitions give an empty array, never null, so callers can iterate
            // the result directly.
            if (fileDef == null || fileDef.Mode != InputFileDefinitionMode.Single)
            {
                return Array.Empty<PathInfo>();
            }

            (string pathValue, string fullFilePath) = getPathAndFullPath(fileDef.FileName, proj, parameters, metaDataset);
            PathInfo info = new PathInfo(fileDef.FileName.Value, PathDefinition.ConvertTypifiedPathTypeToPathDefinitionType(fileDef.FileName.Type), fullFilePath, pathValue, false, dependencyKind);
            return new[] { info };
        }
        
        #endregion // Static methods

        #region Overridden methods

        /// <summary>
        /// Determines whether this instance and a specified <see cref="object"/>, which must also be a
        /// <see cref="PathInfo"/> object, have the same <see cref="T:FirstPartDefinition"/>, <see cref="T:SecondPartDefinition"/>, <see cref="T:AbsolutePath"/> and <see cref="T:IsFolder"/>.
        /// </summary>
        public override bool Equals(object obj)
        {
            PathInfo pathInfo = obj as PathInfo;

            // DependencyKind is not compared, so an input and an output on the same path are
            // equal; GetHashCode also leaves it out, keeping the two consistent.
            return pathInfo != null &&
                   object.Equals(FirstPartDefinition, pathInfo.FirstPartDefinition) &&
                   object.Equals(SecondPartDefinition, pathInfo.SecondPartDefinition) &&
                   AbsolutePath == pathInfo.AbsolutePath &&
                   IsFolder == pathInfo.IsFolder;
        }

        /// <summary>
        /// Returns a hash code for this <see cref="PathInfo"/>.
        /// </summary>
        public override int GetHashCode()
        {
            // Uses the same four members as Equals; null parts contribute 0.
            return (((FirstPartDefinition != null ? FirstPartDefinition.GetHashCode() : 0) * 397 ^ 
                     (SecondPartDefinition != null ? SecondPartDefinition.GetHashCode() : 0)) * 397 ^ 
                    (AbsolutePath != null ? AbsolutePath.GetHashCode() : 0)) * 397 ^
                   IsFolder.GetHashCode();
        }

        /// <summary>
        /// Returns the path info as a string.
        /// </summary>
        public override string ToString()
        {
            return $"{{ FirstPartDefinition = {FirstPartDefinition}, SecondPartDefinition = {SecondPartDefinition}, AbsolutePath = {AbsolutePath}, IsFolder = {IsFolder} }}";
        }

        #endregion // Overridden methods
    }
}
