/*
 * Navigation tree node with a name, a path and a list of child folders, where each child folder
 * carries only a name.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.Spaces
{
    public sealed class SpaceNavigationItem
    {
        public string Name { get; set; }

        public List<SpaceNavigationFolder> Folders { get; set; }

        /// <summary>
        /// Same as id.
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// Both constructors create an empty Folders list, so callers can add folders without a
        /// null check; the parameterless one leaves Name and Path null.
        /// </summary>
        public SpaceNavigationItem(string name, string path)
        {
            this.Name = name;
            this.Folders = new List<SpaceNavigationFolder>();
            this.Path = path;
        }

        /// <summary>
        /// For root.
        /// </summary>
        public SpaceNavigationItem()
        {
            this.Folders = new List<SpaceNavigationFolder>();
        }

        public override string ToString()
        {
            return $"SpaceNavigationFolder(\"{Name}\", \"{Path}\")";
        }
    }

    /// <summary>
    /// Child entry of a navigation item, with only a name.
    /// </summary>
    public sealed class SpaceNavigationFolder
    {
        public string Name { get; set; }
    }
}
