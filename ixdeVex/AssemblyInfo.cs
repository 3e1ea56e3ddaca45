#region NameSpaces

using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

#endregion

#region Assembly attribute

// General Information about an assembly is controlled through the following 
// set of attributes. Change these attribute values to modify the information
// associated with an assembly.
[assembly: AssemblyTitle( "rennovo-RRB" )]
[assembly: AssemblyDescription( "" )]
[assembly: AssemblyCompany( "ObnoRix" )]
[assembly: AssemblyProduct( "rennovo-RRB" )]
[assembly: AssemblyTrademark( "" )]

// Setting ComVisible to false makes the types in this assembly not visible 
// to COM components.  If you need to access a type in this assembly from 
// COM, set the ComVisible attribute to true on that type.

[assembly: ComVisible( false )]

// The following GUID is for the ID of the typelib if this project is exposed to COM

[assembly: Guid( "71a085c0-b61e-495f-a4e3-e1a51b43ca7f" )]

// VersionInfo

[module: UsesCLVersionInfo]

[assembly: ValidateStartStopSemantics]
[assembly: StartAndStopMethodsClass( typeof( ixdeVex.CL.Application.Application ) )]

[module: UsesDisposeSemantics]

[module: UsesTranslator]
[module: UsesSettings]

#endregion
