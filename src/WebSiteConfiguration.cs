using System;
using System.Collections.Generic;
using System.Configuration;
using System.Web.Configuration;
using TELTATRO.CoreKit;

namespace TELTATRO.WebServiceKit
{
    /// <summary>
    /// Provides Configuration Updater for managing a web configuration file.
    /// An IPropertyHolder implementation, supports "attribute" property lookup/save,
    /// including whether impersonation is turned on.
    /// </summary>
    public class WebSiteConfiguration : Controller, IPropertyHolder
    {
        Configuration mConfiguration;
        AppSettingsSection mAppSettings;
        string mWebSite;

        #region Properties

        /// <summary>
        /// Returns the WebSite the configuration is associated with, as specified on
        /// construction. Returns null when none was specified.
        /// </summary>
        public string WebSite
        {
            get
            {
                return mWebSite;
            }
        }

        /// <summary>
        /// Returns the file path associated with the configuration file.
        /// </summary>
        public IUrl FilePath
        {
            get
            {
                return new Url(mConfiguration.FilePath);
            }
        }

        #endregion

        #region Initialize

        /// <summary>
        /// Constructs a configuration controller for the given virtual path. Pass
        /// null as the web site to open the configuration of the virtual path in the
        /// current site, or name the web site to open it within that site.
        /// </summary>
        public WebSiteConfiguration(string webSite, string virtualPath)
        {
            // A null webSite opens the virtual path within the current site.
            if (webSite == null)
                mConfiguration = WebConfigurationManager.OpenWebConfiguration(virtualPath);
            else
                mConfiguration = WebConfigurationManager.OpenWebConfiguration(virtualPath, webSite);

            // Null if the file has no appSettings section of that type, in which case attribute
            // lookups and sets throw.
            mAppSettings = mConfiguration.GetSection("appSettings") as AppSettingsSection;
            mWebSite = webSite;
        }

        #endregion

        #region Saving to File
        /// <summary>
        /// Saves the configuration file to disk.
        /// </summary>
        public void Save()
        {
            // Changes made through SetProperty and SetImpersonation reach the file only through
            // this call.
            mConfiguration.Save();
        }

        /// <summary>
        /// Supplies whether the Configuration file is enabled for Impersonation.
        /// </summary>
        public void SetImpersonation(bool enabled)
        {
            var section = mConfiguration.GetSection("system.web/identity") as IdentitySection;
            // Throws if the identity section cannot be read as an IdentitySection.
            section.Impersonate = enabled;
        }
        #endregion

        #region Default Handling


        /// <summary>
        /// Provides default handling for this configuration controller. Returns
        /// the supplied default value.
        /// </summary>
        public virtual object GetDefaultAttributeValue(string attribute, object defValue)
        {
            return defValue;
        }

        /// <summary>
        /// Provides a default name to value lookup by property path encapsulation.
        /// Attribute paths are passed on to GetDefaultAttributeValue; all others
        /// return the supplied default value.
        /// </summary>
        public virtual object GetDefaultValue(PropertyPath path, object defValue)
        {
            string subpropOne = path.TryGetAt(0);
            
            // The "nattribute" and "iattribute" prefixes reach defaults here, but TryGetProperty
            // and SetProperty only read and write "attribute".
            if (subpropOne == "attribute" || subpropOne == "nattribute" || subpropOne == "iattribute")
            {
                string attrName = path.Last;

                return GetDefaultAttributeValue(attrName, defValue);
            }
            return defValue;
        }

        #endregion

        #region Looking Up and Setting Attributes

        /// <summary>
        /// Returns the Boolean Value associated with the given attribute
        /// name, or false when it isn't set.
        /// </summary>
        /// <returns>
        /// Boolean value from the configuration file.
        /// </returns>
        public virtual bool LookupAttributeBool(string prop)
        {
            // Any value that GetBooleanValue cannot read as a boolean, and a missing key, give
            // false.
            return Value.GetBooleanValue( LookupAttributeString( prop, null ), false );
        }

        /// <summary>
        /// Returns the String Value associated with the given attribute
        /// name.
        /// </summary>
        public virtual string LookupAttributeString(string prop, string def)
        {
            PropertyPath path = new PropertyPath("attribute", prop);
            // The default passes through GetStringValue as well as any stored value.
            return Value.GetStringValue(TryGetProperty(path, null), def);
        }

        /// <summary>
        /// Sets the value by using an attribute string.
        /// </summary>
        public virtual void SetAttribute(string prop, object value)
        {
            PropertyPath path = new PropertyPath("attribute", prop);
            SetProperty(path, value);
        }

        /// <summary>
        /// Sets the string value once turning it into a path.
        /// </summary>
        public virtual void SetAttributeString(string prop, string value)
        {
            PropertyPath path = new PropertyPath("attribute", prop);
            SetProperty(path, value);
        }

        #endregion

        #region Get and Set Primary

        /// <summary>
        /// For attributes, uses appSettings.Settings and creates a new key
        /// element when the attribute hasn't been set and value is not null.
        /// Sets the value to the associated string given and turns value
        /// into a string. If the attribute value is found and the supplied
        /// value is null, removes the entry.
        /// To remove an attribute entry for attribute
        /// "Test", use a path of attribute.Test and set the value to null. Otherwise,
        /// the value supplied will be turned into a string.
        /// </summary>
        public virtual void SetProperty(PropertyPath path, object value)
        {
            // Paths whose first part is not "attribute" are ignored without error.
            string subpropOne = path.TryGetAt(0);
            string attrName = path.Last;

            if (subpropOne == "attribute")
            {
                string attrValue;
                KeyValueConfigurationElement myElement = mAppSettings.Settings[attrName];

                if (myElement != null)
                {
                    // Null removes an existing key; a null value for a key that is not present
                    // does nothing.
                    if (value == null)
                    {
                        mAppSettings.Settings.Remove(attrName);
                        return;
                    }
                    attrValue = Value.GetStringValue(value);
                    myElement.Value = attrValue;
                } 

                else if (value != null)
                {
                    attrValue = Value.GetStringValue(value);
                    mAppSettings.Settings.Add(attrName, attrValue);
                }
                return;
            } 
        }

        /// <summary>
        /// Provides name to value lookup by property path encapsulation. Attributes
        /// are read from appSettings; when not found, the lookup falls back to
        /// GetDefaultValue.
        /// </summary>
        public virtual object TryGetProperty(PropertyPath path, object defValue)
        {
            string subpropOne = path.TryGetAt(0);
            string attrName = path.Last;

            if (subpropOne == "attribute")
            {
  
                KeyValueConfigurationElement myElement = mAppSettings.Settings[attrName];

                if (myElement == null)
                    return GetDefaultValue(path, defValue);

                // A key that is present returns its stored string, even when it is empty, without
                // falling back to the default.
                return myElement.Value;
            }
            return GetDefaultValue(path, defValue);
        }
        #endregion

    }
}
