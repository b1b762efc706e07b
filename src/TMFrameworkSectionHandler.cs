using System;
using System.Xml;
using System.Collections;
using System.Collections.Specialized;
using System.Configuration;
using System.Reflection;

//disable warnings about obsolete methods
#pragma warning disable 0618

namespace Agilent.TMFramework.Configuration
{
  //=================================================================================
  //CLASS:        ConfigDictionary
  //
  /*! \brief   Modified hybrid dictionary with read-only flags.
  */
  //=================================================================================
  [Serializable]
  internal class ConfigDictionary : HybridDictionary, IDictionary
  {

    private bool m_readOnly;

    /// <summary>
    /// Passing true makes key lookup case-insensitive, so "Add" and "add", or differently cased
    /// setting names, refer to the same entry.
    /// </summary>
    public ConfigDictionary() : base(true)
    {
    }

    //=================================================================================
    //METHOD:   MakeReadOnly
    /*! \brief   Makes this configuration setting and all children settings read-only.
    */
    //=================================================================================
    internal void MakeReadOnly()
    {
      foreach (DictionaryEntry item in this)
      {
        ConfigDictionary consettingdictionary = item.Value as ConfigDictionary;
        if (consettingdictionary != null)
          consettingdictionary.MakeReadOnly();
      }
      // Children are locked before this level. Nested dictionaries reached only through
      // non-ConfigDictionary values are not locked.
      m_readOnly = true;
    }

    //=================================================================================
    //METHOD:   MergeInitialSettings
    /*! \brief    Initializes default settings from initial dictionary.
     *   \param   mergeDictionary  A dictionary of initial settings.
    */
    //=================================================================================
    internal void MergeInitialSettings(IDictionary mergeDictionary)
    {
      foreach (DictionaryEntry entry in mergeDictionary)
      {
        IDictionary consubsection = entry.Value as IDictionary;
        if (consubsection != null)
        {
          // Nested dictionaries are copied into new case-insensitive ConfigDictionary instances,
          // so a provider's own dictionary is never stored. This also lets MakeReadOnly reach
          // every level.
          ConfigDictionary newConSection = new ConfigDictionary();
          // A later assembly's default for the same key replaces an earlier one, and does so whole
          // rather than merging into it.
          this[entry.Key] = newConSection;
          newConSection.MergeInitialSettings(consubsection);
        }
        else
          this[entry.Key] = entry.Value;
      }
    }

    #region IDictionary Members

    bool IDictionary.IsReadOnly
    {
      get
      {
        return m_readOnly;
      }
    }

    object IDictionary.this[object key]
    {
      get
      {
        // Reads through this class's own indexer, not the IDictionary one, so nothing here checks
        // the read-only flag.
        return this[key];
      }
      set
      {
        // A caller holding the settings as IDictionary gets InvalidOperationException once
        // MakeReadOnly has run. Add, Remove and Clear have no such check.
        if (m_readOnly)
          throw new InvalidOperationException();
        // Writes through this class's own indexer, so no interface check runs again and there is
        // no recursion. Only callers that go through IDictionary are blocked once the dictionary
        // is read-only.
        this[key] = value;
      }
    }

    #endregion


  }


  //=================================================================================
  //CLASS:        TMFrameworkSectionHandler
  //
  /*! \brief   Implements a .NET-standard configuration section handler for the
   *           Agilent.TMFramework configuration section.
  
  */
  //=================================================================================
  public class TMFrameworkSectionHandler : IConfigurationSectionHandler
  {
    //=================================================================================
    //METHOD:   ParseSection
    /*! \brief   Parses a section of the configuration file and builds up a section
     *           setting dictionary.
  
     \param   settings A dictionary of settings for this section, will be filled by the 
                       function.
     \param   section  A parsed representation of a section in the configuration file.
    */
    //=================================================================================
    private void ParseSection(ConfigDictionary settings, XmlNode section)
    {
      if (section == null)
        return;

      //read and store in dictionary all section's attribute/value pairs
      foreach (XmlNode item in section.Attributes)
        settings[item.Name] = item.Value;

      int nextAddNumber = 1;
      //read and store in dictionary all section's inner sections
      foreach (XmlNode settingnode in section.ChildNodes)
      {
        if (settingnode.NodeType != XmlNodeType.Element)
          continue;
        if (!settingnode.HasChildNodes)
        {
          //we are on a leaf node - possibly a add/remove command
          string nodename = settingnode.Name.Trim();
          if (string.Compare(nodename, "add", true) == 0)
          {
            XmlNode keyNode = settingnode.Attributes.GetNamedItem("name");
            string key;
            if (keyNode == null)
            {
              //no key, step the number up
              key = nextAddNumber.ToString();
              nextAddNumber++;
            }
            else
              key = keyNode.Value;

            //create a new configuration entry and store away 
            ConfigDictionary newConSection = new ConfigDictionary();
            settings[key] = newConSection;
            // The new entry also stores every attribute of the add element, "name" included, so
            // name="x" gives settings["x"]["name"] == "x".
            foreach (XmlNode attribute in settingnode.Attributes)
              newConSection[attribute.Name] = attribute.Value;

            continue;
          }
          else if (string.Compare(nodename, "remove", true) == 0)
          {
            //an element is being removed. So find the key for the element
            //and remove it
            XmlNode keyNode = settingnode.Attributes.GetNamedItem("name");
            if (keyNode == null)
              continue;
            if (!settings.Contains(keyNode.Value))
              continue;
            settings.Remove(keyNode.Value);
          }
          else if (string.Compare(nodename, "clear", true) == 0)
            //erase all elements
            settings.Clear();
        }
        else
        {
          ConfigDictionary newConSection = null;
          if (settings.Contains(settingnode.Name))
          {
            // An element that repeats an existing key merges into the existing nested dictionary,
            // so later elements add to or override earlier values.
            newConSection = settings[settingnode.Name] as ConfigDictionary;
            //if this element already exists but does not have an inner dictionary,
            //we need to put its value into a Value key in a dictionary
            if (newConSection == null)
            {
              // An existing plain string value, such as one set by an attribute of the same name,
              // is kept under the key "Value" before the element's contents are parsed into it.
              string elemval = settings[settingnode.Name] as string;
              newConSection = new ConfigDictionary();
              if (elemval != null)
                newConSection.Add("Value", elemval);

              settings[settingnode.Name] = newConSection;
            }
          }
          else
            newConSection = new ConfigDictionary();
          ParseSection(newConSection, settingnode);
          // This stores the result again, so a newly created dictionary ends up in settings even
          // when the branch above did not store it.
          settings[settingnode.Name] = newConSection;
        }
      }
    }

    //=================================================================================
    //METHOD:   MergeTMFrameworkInitialSettings
    /*! \brief    Merges initial .NET standard settings into the configuration
     *            dictionary.  \param   settings  A dictionary of settings for this
     *            section.
    */
    //=================================================================================
    private void MergeTMFrameworkInitialSettings(ConfigDictionary settings)
    {
      //We'll find the assemblies with names beginning in "Agilent.TMFramework", and
      //look for their initial settings. For this to be used in Xcellence projects and 
      //running under ASP.NET we want to find the assemblies by going through all
      //current AppDomain's assemblies rather than using .GetExecutingAssembly() method.
      foreach (Assembly currAssembly in AppDomain.CurrentDomain.GetAssemblies())
      {
        string assemblyName = currAssembly.GetName().Name;
        // StartsWith here is ordinal and case-sensitive, so only exact-case assembly names take
        // part.
        if (!assemblyName.StartsWith("Agilent.TMFramework"))
          continue;
        // Looks for a type named "<assembly name>.Config", for example
        // "Agilent.TMFramework.Core.Config", and does not throw when it is missing.
        string settingsClassName = assemblyName + ".Config";
        //Find each assembly's standard settings class and read its InitialConfigurationSettings.
        Type configSettingsType = currAssembly.GetType(settingsClassName, false, false);
        if (configSettingsType != null)
          MergeInitialSettings(settings, configSettingsType);
      }
    }

    //=================================================================================
    //METHOD:   MergeInitialSettings
    /*! \brief   Checks whether the settings provider has a static property named
     *           "InitialConfigurationSettings" and tries to load the settings from
     *           there using reflection.
  
     \param   settings  A dictionary of settings for this section.
     \param   settingsProvider  A Type that implements the settings provider requirements
     (usually the X.Config class in Properties folder). 
     \remark  Initial configuration settings are contained in a property of the part's
     X.Config class.
    */
    //=================================================================================
    private void MergeInitialSettings(ConfigDictionary settings, Type settingsProvider)
    {
      if (settingsProvider == null)
        return;
      IDictionary initialsettings = null;
      try
      {
        //if Type has a static InitialConfigurationSettings property, get it and
        //apply its initial settings
        initialsettings = settingsProvider.InvokeMember("InitialConfigurationSettings",
          BindingFlags.Static | BindingFlags.DeclaredOnly | BindingFlags.Public |
          BindingFlags.NonPublic | BindingFlags.GetProperty, null, null, new object[] { }) as IDictionary;
      }
      catch
      {
      }

      // A property that returns a value which is not an IDictionary is ignored the same way as a
      // missing one.
      if (initialsettings == null)
        return;

      //settings found, apply them to the standard settings
      settings.MergeInitialSettings(initialsettings);
    }


    #region IConfigurationSectionHandler Members

    //=================================================================================
    //METHOD:   Create
    /*! \brief   .NET configuration section handler creation.
  
     \param   parent          The parent section to inherit from.  This should be null,
     as we will not be calling to read in the TMFramework settings from 
     other configuration file locations.
     \param   configContext   Evidence for our custom settings.  This will always be null.
     \param   section         An Xml node for the section we will be looking at.
     \return  A dictionary of settings.
    */
    public object Create(object parent, object configContext, XmlNode section)
    {
      //Do not worry about parent and evidence.  We do not accept cascading config files.
      //create a Dictionary to contain our settings
      ConfigDictionary settings = new ConfigDictionary();
      //merge all .NET standard initial settings into the configuration
      MergeTMFrameworkInitialSettings(settings);
      // Parsing runs after the defaults are merged, so file values override framework defaults and
      // a remove or clear can delete them.
      ParseSection(settings, section);
      //make the configuration settings readonly
      settings.MakeReadOnly();

      // Every call builds a new dictionary. The returned object is read-only only through
      // IDictionary's indexer and IsReadOnly.
      return settings;
    }

    #endregion
  }

} //namespace Agilent.TMFramework.Configuration

#pragma warning restore 0618
