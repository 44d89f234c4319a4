using System.Reflection;

[assembly: AssemblyCompany("Example Software")]
[assembly: AssemblyProduct("Morph")]
[assembly: AssemblyCopyright("© 2016 Example Author")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]
[assembly: AssemblyVersion("6.1.0.3")]
[assembly: AssemblyFileVersion("6.1.0.3")]
[assembly: AssemblyInformationalVersion("6.1.0.3")]
