using System;
using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Util;
using System.Xml.Linq;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.DataConnectors;
namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// Holds a collection of parameters for an [Call] export action.
    /// </summary>
    public abstract class CallParameterCollectionBase<T> : XmlPersistableCollection<T> where T : CallParameterBase, new()
    {
		/// <summary>
		/// Defaults to false, so a collection built with a constructor that takes no flag rejects
		/// List-typed parameters on Read.
		/// </summary>
		private bool allowColumnsOrList;

        /// <summary>
        /// Initializes a new instance. 
        /// </summary>
        public CallParameterCollectionBase() { }

		public CallParameterCollectionBase(bool allowColumnsOrList)
		{
			this.AllowColumnsOrList = allowColumnsOrList;
		}

		public CallParameterCollectionBase(bool allowColumnsOrList, IEnumerable<T> items)
			: this(allowColumnsOrList)
		{
			AddRange(items);
		}

		public CallParameterCollectionBase(IEnumerable<T> items)
		{
			AddRange(items);
		}

        protected virtual String DuplicateParameterNamesText
        {
            get { return "Two or more parameters have an identical name. Ensure that parameters have unique names. Parameter names are treated case-insensitively."; }
        }

		public bool AllowColumnsOrList
		{
			get { return allowColumnsOrList; }
			// Private setter: only the constructors and Clone set it, so it does not change once a
			// collection is built.
			private set { allowColumnsOrList = value; }
		}

		// -
		// Lookup methods
		// --

		public T FindByName(string name)
        {
            // The match is case-sensitive, even though the duplicate check treats names
            // case-insensitively. SingleOrDefault returns null when nothing matches and throws
            // InvalidOperationException when two parameters share the exact name.
            return this.SingleOrDefault(f => f.ParameterName == name);
        }

		/// <summary>
		/// Returns the parameter names of all parameters in this collection.
		/// </summary>
		public IEnumerable<String> ParameterNames
		{
			get { return this.Select(parameter => parameter.ParameterName); }
		}

		// -
		// Underlying implementation of IXmlPersistable
		// --

		//Collects all the column names within the collection (appends to the supplied list)
		public void CollectColumnNames(List<String> names)
        {
            // Appends to the caller's list without clearing it or removing repeats.
            foreach (T parameter in this)
                parameter.Value.CollectColumnNames(names);
		}

		//Collects all the parameter names within the collection (appends to the supplied list)
		public void CollectParameterNames(List<String> names)
        {
            foreach (T parameter in this)
                parameter.Value.CollectParameterNames(names);
		}

		//Validates the properties of the object.
		public void ValidateProperties(ErrorCollection res, ParameterCollection parameters, MetaDataset metaDataset)
		{
			foreach (T parameter in this)
				parameter.ValidateProperties(res, parameters, metaDataset);

			// Runs after the per-parameter checks, so their errors come first in res. Names that
			// differ only by case count as duplicates.
			ValidationUtil.ValidateDuplicateNames(res, ParameterNames, DuplicateParameterNamesText, false);
		}

		//Reads the object from XML.
		public override void Read(XElement data)
		{
			base.Read(data);

			// Runs only after base.Read has loaded every item. A List-typed parameter therefore
			// throws while the collection already holds the items that were read.
			if (!AllowColumnsOrList)
				foreach (T parameter in this)
					if (parameter.Value.Type == TypifiedTextType.List)
						//Should have been checked during XSD validation.
						throw new Exception("A list is not supported here. A parameter must be defined as text, first value of a column or a parameter value.");
		}

		/// <summary>
		/// Clones this instance as a new object.
		/// </summary>
		protected TCol Clone<TCol>() where TCol : CallParameterCollectionBase<T>, new()
		{
			//Create result.
			TCol result = new TCol();

			//Copy settings.
			result.AllowColumnsOrList = AllowColumnsOrList;

			//Add cloned parameters.
			result.AddRange(this.Select(parameter => parameter.Clone<T>()));

			//Done.
			return result;
		}
    }
}
