// Stand-in for the maker's CL application framework, which can't be had: the attributes that
// the program's AssemblyInfo.cs names, as plain markers that nothing reads here.
using System;

[AttributeUsage(AttributeTargets.Module)]
public class UsesCLVersionInfoAttribute : Attribute { }

[AttributeUsage(AttributeTargets.Assembly)]
public class ValidateStartStopSemanticsAttribute : Attribute { }

[AttributeUsage(AttributeTargets.Assembly)]
public class StartAndStopMethodsClassAttribute : Attribute
{
    public Type Class { get; private set; }

    public StartAndStopMethodsClassAttribute(Type c)
    {
        Class = c;
    }
}

[AttributeUsage(AttributeTargets.Module)]
public class UsesDisposeSemanticsAttribute : Attribute { }

[AttributeUsage(AttributeTargets.Module)]
public class UsesTranslatorAttribute : Attribute { }

[AttributeUsage(AttributeTargets.Module)]
public class UsesSettingsAttribute : Attribute { }
