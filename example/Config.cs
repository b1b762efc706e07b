using System.Collections;

namespace Agilent.TMFramework.Example
{
  //=================================================================================
  //CLASS:        Config
  //
  /*! \brief   Default settings of this assembly. The section handler merges them
   *           before it reads App.config, whose values override them.
  */
  //=================================================================================
  public static class Config
  {
    public static IDictionary InitialConfigurationSettings
    {
      get
      {
        Hashtable logging = new Hashtable();
        logging["Level"] = "Warning";
        logging["Console"] = new Hashtable { { "name", "Console" } };
        Hashtable plugins = new Hashtable();
        plugins["Legacy"] = new Hashtable { { "name", "Legacy" }, { "path", "legacy.dll" } };
        Hashtable settings = new Hashtable();
        settings["ApplicationName"] = "Default";
        settings["Logging"] = logging;
        settings["Plugins"] = plugins;
        return settings;
      }
    }
  }
}
