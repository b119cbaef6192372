using System;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)] internal sealed class ModuleInitializerAttribute : Attribute { }
}

namespace Tests.Foundation
{
    /// <summary>
    /// Logger and ConfigUtilities name their files after Assembly.GetEntryAssembly(), which is null in the
    /// test host's domain under Mono. Before any test runs, an empty exe is executed in this domain so it
    /// becomes the entry assembly, as the program's own exe is.
    /// </summary>
    internal static class EntryAssembly
    {
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init()
        {
            if (Assembly.GetEntryAssembly() != null) return;
            var dir = Path.Combine(Path.GetTempPath(), "TestsHost" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var ab = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("TestsHost"), AssemblyBuilderAccess.Save, dir);
            var type = ab.DefineDynamicModule("TestsHost", "TestsHost.exe").DefineType("Program");
            var main = type.DefineMethod("Main", MethodAttributes.Public | MethodAttributes.Static, typeof(void), Type.EmptyTypes);
            main.GetILGenerator().Emit(OpCodes.Ret);
            type.CreateType();
            ab.SetEntryPoint(main);
            ab.Save("TestsHost.exe");
            AppDomain.CurrentDomain.ExecuteAssembly(Path.Combine(dir, "TestsHost.exe"));
            try { Directory.Delete(dir, true); } catch (IOException) { }
        }
    }
}
