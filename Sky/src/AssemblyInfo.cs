using System.Reflection;
using System.Runtime.CompilerServices;

// 有关程序集的常规信息通过以下特性集
// 控制。更改这些特性值可修改
// 与程序集关联的信息。

[assembly: AssemblyTitle("UpdateService")]
[assembly: AssemblyDescription("")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("")]
[assembly: AssemblyProduct("UpdateService")]
[assembly: AssemblyCopyright("Copyright ©  2013")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]

// 程序集的版本信息由下面四个值组成:
// 主版本
// 次版本
// 内部版本号
// 修订号
//
// 可以指定所有这些值，也可以再版本号末尾使用星号(*)，使用默认的
// 内部版本号和修订号:

[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
