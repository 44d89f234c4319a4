using System.Reflection;

[assembly: System.Reflection.AssemblyVersionAttribute("4.5.2.0")]
[assembly: System.Reflection.AssemblyFileVersionAttribute("4.5.2.0")]
