using System;
using System.Collections;
using System.Configuration;

namespace Agilent.TMFramework.Example
{
  //=================================================================================
  //CLASS:        Program
  //
  /*! \brief   Reads the Agilent.TMFramework section of App.config, merged over the
   *           defaults of Config, and prints its nested settings.
  */
  //=================================================================================
  internal static class Program
  {
    private static void Main()
    {
      Print((IDictionary)ConfigurationManager.GetSection("Agilent.TMFramework"), "");
    }

    private static void Print(IDictionary settings, string indent)
    {
      foreach (DictionaryEntry entry in settings)
      {
        IDictionary child = entry.Value as IDictionary;
        Console.WriteLine(indent + entry.Key + (child == null ? " = " + entry.Value : ":"));
        if (child != null)
          Print(child, indent + "  ");
      }
    }
  }
}
