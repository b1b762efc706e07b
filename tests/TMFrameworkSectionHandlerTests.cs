/*
 * Checks how TMFrameworkSectionHandler turns a configuration XML element into nested dictionaries,
 * and how the defaults of the Config class below enter the result. Load parses an XML string and
 * calls Create with no parent or context, so each test sees only the defaults plus its own XML.
 * The tests expect keys to match in any case, child elements to become nested dictionaries, add,
 * remove and clear to edit entries, and every level to refuse writes.
 */
using System;
using System.Collections;
using System.Xml;
using Xunit;

namespace Agilent.TMFramework.Configuration.Tests
{
  //=================================================================================
  //CLASS:        Config
  //
  /*! \brief   Default settings of this test assembly, merged by the handler as
   *           those of any loaded Agilent.TMFramework assembly.
  */
  //=================================================================================
  public static class Config
  {
    /// <summary>
    /// Builds a new Hashtable on each read; the handler takes it as the defaults that XML
    /// overrides, so Timeout, Retries and Server appear in every Load result.
    /// </summary>
    public static IDictionary InitialConfigurationSettings
    {
      get
      {
        Hashtable server = new Hashtable();
        server["Host"] = "localhost";
        server["Port"] = "80";
        Hashtable settings = new Hashtable();
        settings["Timeout"] = "10";
        settings["Retries"] = "3";
        settings["Server"] = server;
        return settings;
      }
    }
  }

  public class TMFrameworkSectionHandlerTests
  {
    private static IDictionary Load(string xml)
    {
      XmlDocument document = new XmlDocument();
      document.LoadXml(xml);
      return (IDictionary)new TMFrameworkSectionHandler().Create(null, null, document.DocumentElement);
    }

    [Fact]
    public void AttributesAndElementsBecomeNestedCaseInsensitiveDictionaries()
    {
      // Db is both an attribute and two elements differing only in case; the attribute value is
      // expected under Value and both elements merged into one dictionary.
      IDictionary settings = Load("<s Name='app' Db='old'><Db Host='h'><Pool Size='5'><add name='Main' /></Pool></Db>" +
        "<DB Port='1'><add name='Spare' /></DB></s>");
      Assert.Equal("app", settings["NAME"]);
      IDictionary db = (IDictionary)settings["db"];
      Assert.Equal("old", db["Value"]);
      Assert.Equal("h", db["HOST"]);
      Assert.Equal("1", db["port"]);
      Assert.True(db.Contains("spare"));
      Assert.Equal("5", ((IDictionary)db["pool"])["size"]);
    }

    [Fact]
    public void AddRemoveAndClearChangeTheEntriesOfAnElement()
    {
      // Unnamed adds get keys counted from 1 among unnamed adds only, so first.log is 1 and
      // second.log is 2; removes of unknown or absent names must not throw, and clear also drops
      // the Kind attribute, leaving New alone.
      IDictionary settings = Load("<s><Logging Level='Debug'><add path='first.log' /><remove name='Missing' /><remove />" +
        "<add name='Console' /><add name='File' path='run.log' /><remove name='console' /><add path='second.log' /></Logging>" +
        "<Plugins Kind='x'><add name='Old' /><clear /><add name='New' /></Plugins></s>");
      IDictionary logging = (IDictionary)settings["Logging"];
      Assert.Equal("Debug", logging["Level"]);
      Assert.Equal("first.log", ((IDictionary)logging["1"])["path"]);
      Assert.Equal("second.log", ((IDictionary)logging["2"])["path"]);
      Assert.False(logging.Contains("Console"));
      Assert.Equal("File", ((IDictionary)logging["File"])["name"]);
      Assert.Equal("run.log", ((IDictionary)logging["File"])["path"]);
      IDictionary plugins = (IDictionary)settings["Plugins"];
      Assert.Single(plugins);
      Assert.True(plugins.Contains("New"));
    }

    [Fact]
    public void DefaultsOfLoadedFrameworkAssembliesAreMergedFirst()
    {
      // Timeout 30 overrides the default 10, remove deletes the default Retries, and server merges
      // into the default Server, keeping Host while replacing Port.
      IDictionary settings = Load("<s Timeout='30'><remove name='Retries' /><server Port='8080'><add name='Backup' /></server></s>");
      Assert.Equal("30", settings["Timeout"]);
      Assert.False(settings.Contains("Retries"));
      IDictionary server = (IDictionary)settings["SERVER"];
      Assert.Equal("localhost", server["host"]);
      Assert.Equal("8080", server["Port"]);
      Assert.True(server.Contains("Backup"));
    }

    [Fact]
    public void TheSettingsAreReadOnlyAtEveryLevel()
    {
      IDictionary settings = Load("<s><Db Host='h'><add name='Main' /></Db></s>");
      IDictionary db = (IDictionary)settings["Db"];
      Assert.True(settings.IsReadOnly);
      Assert.True(db.IsReadOnly);
      Assert.True(((IDictionary)db["Main"]).IsReadOnly);
      // Server comes only from the defaults, so merged defaults are read-only too.
      Assert.True(((IDictionary)settings["Server"]).IsReadOnly);
      Assert.Throws<InvalidOperationException>(() => db["Host"] = "x");
      Assert.Equal("h", db["Host"]);
    }
  }
}
