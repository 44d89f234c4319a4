using System.Reflection;
using System.Runtime.InteropServices;

// General Information about an assembly is controlled through the following 
// set of attributes. Change these attribute values to modify the information
// associated with an assembly.
[assembly: AssemblyTitle("Morph")]
[assembly: AssemblyProduct("Morph")]

// Setting ComVisible to false makes the types in this assembly not visible 
// to COM components.  If you need to access a type in this assembly from 
// COM, set the ComVisible attribute to true on that type.
[assembly: ComVisible(false)]

// The following GUID is for the ID of the typelib if this project is exposed to COM
[assembly: Guid("A1CE1634-ED1D-4251-ABE3-EBCFE521A880")]

[assembly: AssemblyCompany("Example Software Ltd")]
[assembly: AssemblyVersion("4.7.2.3")]
[assembly: AssemblyFileVersion("4.7.2.3")]
