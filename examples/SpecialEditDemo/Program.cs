using System;
using System.IO;
using System.Reflection;

namespace SpecialEditDemo
{
    /// <summary>
    /// The host's part for the special-edit plug-ins: load the plug-in assembly, find EditSpecialNN
    /// by its number and call Edit(target, argument, out result).
    /// usage: mono SpecialEditDemo.exe 94 2500 "400/3"   ->  True [0003]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: SpecialEditDemo.exe <number> <target> [argument]");
                return 2;
            }
            var asm = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TELRIVIA.MLV5.SpecialEdit.dll"));
            var type = asm.GetType("TELRIVIA.MLV5.SpecialEdit.EditSpecial" + args[0].PadLeft(2, '0'), true);
            var edit = type.GetMethod("Edit", new[] { typeof(string), typeof(string), typeof(string).MakeByRefType() });
            var a = new object[] { args[1], args.Length > 2 ? args[2] : "", null };
            bool ok = (bool)edit.Invoke(Activator.CreateInstance(type), a);
            Console.WriteLine($"{ok} [{a[2]}]");
            return 0;
        }
    }
}
