using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

// General Information about an assembly is controlled through the following 
// set of attributes. Change these attribute values to modify the information
// associated with an assembly.
[assembly:AssemblyTitle("BrisaTec.ProfileUnity.Client.Logoff")]
[assembly:AssemblyDescription("")]
[assembly:AssemblyConfiguration("")]
[assembly:AssemblyCompany("Renvetor Labs Inc.")]
[assembly:AssemblyProduct("BrisaTec.ProfileUnity.Client.Logoff")]
[assembly:AssemblyCopyright("Copyright © Renvetor Labs Inc. 2018-2022")]
[assembly:AssemblyTrademark("")]
[assembly:AssemblyCulture("")]

// Setting ComVisible to false makes the types in this assembly not visible 
// to COM components.  If you need to access a type in this assembly from 
// COM, set the ComVisible attribute to true on that type.
[assembly:ComVisible(false)]
[assembly:CLSCompliant(true)]

// The following GUID is for the ID of the typelib if this project is exposed to COM
[assembly:Guid("0f319a2e-a77f-4a2e-bc68-a55fb890a5c1")]

// Version information for an assembly consists of the following four values:
//
// Major Version
//     Minor Version 
//     Build Number
//     Revision
//
[assembly:AssemblyVersion("6.9.5.9811")]
[assembly:AssemblyFileVersion("6.9.5.9811")]

// At LogLevel Debug the [Log] interception proxies the internal classes.
[assembly:InternalsVisibleTo("DynamicProxyGenAssembly2")]
