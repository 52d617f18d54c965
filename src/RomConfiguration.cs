/*
 * Holds the rear, side and top camera settings and turns them into a Base64 string and back. Save
 * writes the object with BinaryFormatter. Load decodes and deserializes it through
 * ConfigurationBinder, which limits the types allowed. Load returns null on a null or empty
 * string, on bad Base64 and on any deserialization error.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace PelriTix.PositionSense
{
  [Serializable]
  internal class RomConfiguration
  {
    public AtCameraConfiguration Rear = new AtCameraConfiguration();
    public AtCameraConfiguration Side = new AtCameraConfiguration();
    public AtCameraConfiguration Top = new AtCameraConfiguration();

    #region Configuration serialization
    public static string Save(RomConfiguration cfg)
    {
      string config = string.Empty;

      using (MemoryStream stream = new MemoryStream())
      {

        BinaryFormatter fmt = new BinaryFormatter();

        fmt.Serialize(stream, cfg);

        // GetBuffer can be longer than the data written, so only the first Position bytes are
        // encoded. For example, if the buffer is 256 bytes and 180 were written, 180 bytes are
        // encoded.
        config = System.Convert.ToBase64String(stream.GetBuffer(), 0, (int)stream.Position);
      }

      return (config);
    }

    public static RomConfiguration Load(string cfg)
    {
      RomConfiguration configuration = null;
      try
      {
        if (!string.IsNullOrEmpty(cfg))
        {
          // The resolver is attached only for this deserialization and detached in the finally
          // block, even when an exception is thrown.
          AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(_AssemblyResolve);
          try
          {
            using (MemoryStream stream = new MemoryStream(System.Convert.FromBase64String(cfg)))
            {
              BinaryFormatter deserializer = new BinaryFormatter();
              deserializer.Binder = new ConfigurationBinder();

              configuration = (RomConfiguration)deserializer.Deserialize(stream);
            }
          }
          catch
          {
            #region Do nothing
            //do nothing
            #endregion
          }
          finally
          {
            AppDomain.CurrentDomain.AssemblyResolve -= new ResolveEventHandler(_AssemblyResolve);
          }
        }
      }
      catch
      {
        #region Do nothing
        //do nothing
        #endregion
      }
      return (configuration);
    }

    /// <summary>
    /// Matches only the simple name before the first comma against the assemblies already loaded. A
    /// requested name that differs only in version, culture or key still binds to the loaded
    /// assembly. If nothing matches, it returns null.
    /// </summary>
    private static Assembly _AssemblyResolve(object sender, ResolveEventArgs args)
    {
      Assembly resolvedAsm = null;
      string targetAsmName = args.Name.Split(',')[0];
      Assembly[] asms = AppDomain.CurrentDomain.GetAssemblies();
      foreach (Assembly asm in asms)
      {
        if (targetAsmName == asm.FullName.Split(',')[0])
        {
          resolvedAsm = asm;
          break;
        }
      }
      return (resolvedAsm);
    }

    /// <summary>
    /// Restricts deserialization to this assembly's types, value types,
    /// strings and generic collections of those.
    /// </summary>
    private sealed class ConfigurationBinder : SerializationBinder
    {
      public override Type BindToType(string assemblyName, string typeName)
      {
        // With throwOnError false, a type that can't be resolved comes back null and is refused,
        // just like a type that isn't allowed.
        Type type = Type.GetType(typeName + ", " + assemblyName, false);
        if (type == null || !IsAllowed(type))
        {
          throw new SerializationException("Type not allowed in configuration: " + typeName);
        }
        return (type);
      }

      private static bool IsAllowed(Type type)
      {
        if (type.IsArray)
        {
          return (IsAllowed(type.GetElementType()));
        }
        // A closed generic needs every type argument to be allowed before its definition is
        // checked. List<AtCameraConfiguration> passes because its argument belongs to this
        // assembly and List`1 is in System.Collections.Generic. A Dictionary with a Type argument
        // fails on Type.
        if (type.IsGenericType && !type.IsGenericTypeDefinition)
        {
          foreach (Type arg in type.GetGenericArguments())
          {
            if (!IsAllowed(arg))
            {
              return (false);
            }
          }
          type = type.GetGenericTypeDefinition();
        }
        if (type.Assembly == typeof(RomConfiguration).Assembly)
        {
          return (true);
        }
        if (type.IsValueType || type == typeof(string))
        {
          return (true);
        }
        return (type.Assembly == typeof(object).Assembly && type.Namespace == "System.Collections.Generic");
      }
    }
    #endregion
  }
}
