using System.Reflection;
using Lantedor.Synergis.Common.Config.Define;

// Constants.InstallationVersion reads the major.minor of this version.
[assembly: AssemblyVersion(Product.ProductVersion)]
[assembly: AssemblyFileVersion(Product.ProductVersion)]
