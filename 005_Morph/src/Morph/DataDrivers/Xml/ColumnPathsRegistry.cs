/*
 * Records, for each column path found, whether it is single, repeating or an attribute, as a
 * dictionary from path to PathType. The Mark methods set a path's type while refusing some
 * transitions, and the Is methods query it. RemoveDescendantPaths drops a path together with
 * everything under it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Morph.DataDrivers.Xml
{
    public class ColumnPathsRegistry
        : Dictionary<string, PathType>
    {
        public ColumnPathsRegistry()
        { }

        public ColumnPathsRegistry(Dictionary<string, PathType> columns)
            :base(columns)
        { }

        public void RemoveDescendantPaths(string path)
        {
            // The path itself is removed too, and so is every path under it, "a/b" for "a"; a
            // sibling that only shares its prefix, such as "ab" for "a", stays. ToList copies the
            // keys first so removing them does not break the enumeration.
            foreach (var descendantPath in Keys.Where(k => k == path || k.StartsWith(path.TrimEnd('/') + "/")).ToList())
            {
                Remove(descendantPath);
            }
        }

        public bool IsPathWasAddedEarlier(string path)
        {
            return ContainsKey(path);
        }

        public bool IsPathWasMarkedAsRepeating(string path)
        {
            return ContainsKey(path) && this[path] == PathType.Repeating;
        }

        public bool IsPathWasMarkedAsSingle(string path)
        {
            return ContainsKey(path) && this[path] == PathType.Single;
        }

        public bool IsPathWasMarkedAsAttribute(string path)
        {
            return ContainsKey(path) && this[path] == PathType.Attribute;
        }

        /// <summary>
        /// Only an attribute path is refused; a path already marked single is overwritten with
        /// repeating.
        /// </summary>
        public void MarkPathAsRepeating(string path)
        {
            if (IsPathWasMarkedAsAttribute(path))
                throw new InvalidOperationException("attributes can't be repeating");

            this[path] = PathType.Repeating;
        }

        /// <summary>
        /// Throws for attribute paths and for paths already single, so marking a path single twice
        /// fails, but a repeating path is turned back into single.
        /// </summary>
        public void MarkPathAsSingle(string path)
        {
            if (IsPathWasMarkedAsAttribute(path))
                throw new InvalidOperationException("attributes can't be repeating");

            if (IsPathWasMarkedAsSingle(path))
                throw new InvalidOperationException("attributes can't be repeating");

            this[path] = PathType.Single;
        }

        /// <summary>
        /// Refuses single and repeating paths; an attribute path may be marked again.
        /// </summary>
        public void MarkPathAsAttribute(string path)
        {
            if (IsPathWasMarkedAsRepeating(path))
                throw new InvalidOperationException("attributes can't be repeating");

            if (IsPathWasMarkedAsSingle(path))
                throw new InvalidOperationException("attributes can't be repeating");

            this[path] = PathType.Attribute;
        }

        public List<string> GetPathsList()
        {
            // Keys come in dictionary enumeration order.
            return this.Select(p => p.Key).ToList();
        }

        /// <summary>
        /// Returns the registry itself, not a copy, so changes made through the result change the
        /// registry.
        /// </summary>
        public Dictionary<string, PathType> GetPathsDictionary()
        {
            return this;
        }
    }
}
