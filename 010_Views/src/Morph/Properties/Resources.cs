namespace Morph.Properties
{
	/// <summary>
	/// Strongly typed accessor over the Morph.Properties.Resources resource set; every property
	/// reads through one shared ResourceManager.
	/// </summary>
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
	[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
	public partial class Resources
	{
		private static global::System.Resources.ResourceManager resourceMan;
		private static global::System.Globalization.CultureInfo resourceCulture;
		
		[global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
		internal Resources()
		{
		}
		
		/// <summary>
		///   Returns the cached ResourceManager instance used by this class.
		/// </summary>
		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		public static global::System.Resources.ResourceManager ResourceManager
		{
			get
			{
				// Created lazily on first access; two threads racing here may each build a
				// manager, and the last assignment wins, which is harmless since both read the
				// same resources.
				if (object.ReferenceEquals(resourceMan, null))
				{
					global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Morph.Properties.Resources", typeof(Resources).Assembly);
					resourceMan = temp;
				}
				return resourceMan;
			}
		}
		
		/// <summary>
		///   Overrides the current thread's CurrentUICulture property for all
		///   resource lookups using this strongly typed resource class.
		/// </summary>
		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		public static global::System.Globalization.CultureInfo Culture
		{
			get
			{
				return resourceCulture;
			}
			// Null (the default) means lookups use the current thread's CurrentUICulture.
			set
			{
				resourceCulture = value;
			}
		}
		
		public static string Cookie
		{
			get
			{
				// Returns null when no "Cookie" entry exists for the culture or its fallbacks.
				return ResourceManager.GetString("Cookie", resourceCulture);
			}
		}

		// Texts the examples list shows and the file extensions it builds paths with, read off the member names
		// (no resource set holds them).
		public static string TitleExamples => "Examples";

		public static string MorphProjectExt => ".morph";

		public static string HtmFileExt => ".htm";
	}
}
