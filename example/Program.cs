// The example host: creates the named public class of the library, sets its Name=Value
// properties, calls Show(IntPtr.Zero) and prints the result and the Configuration it gives back.
// A dialog's error reaches it through Application.ThreadException, written to standard error.
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;

static class Program
{
    static int Main(string[] args)
    {
        if (args.Length == 0)
        {
            Console.Error.WriteLine("usage: Example.exe ClassName [Property=Value ...]");
            return 2;
        }
        Type type = typeof(PelriTix.PositionSense.Tracker).Assembly.GetType("PelriTix.PositionSense." + args[0], true);
        object app = Activator.CreateInstance(type);
        for (int i = 1; i < args.Length; i++)
        {
            int equals = args[i].IndexOf('=');
            PropertyInfo property = type.GetProperty(args[i].Substring(0, equals));
            property.SetValue(app, TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(args[i].Substring(equals + 1)));
        }
        Application.ThreadException += (sender, e) => Console.Error.WriteLine(e.Exception.Message);
        object result = type.GetMethod("Show", new[] { typeof(IntPtr) }).Invoke(app, new object[] { IntPtr.Zero });
        Console.WriteLine("Show returned " + result);
        PropertyInfo configuration = type.GetProperty("Configuration");
        if (configuration != null)
            Console.WriteLine("Configuration=" + configuration.GetValue(app));
        return 0;
    }
}
