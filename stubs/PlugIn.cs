/*
 * Stands in for the CMS (EPiServer): the plug-in attributes and the store of the values that an
 * administrator saves for a plug-in, kept for the application's lifetime.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;

namespace EPiServer.PlugIn
{
    public enum PlugInArea
    {
        None
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class GuiPlugInAttribute : Attribute
    {
        public string DisplayName { get; set; }

        public PlugInArea Area { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class PlugInPropertyAttribute : Attribute
    {
        public string Description { get; set; }

        /// <summary>
        /// The control that edits the property
        /// </summary>
        public Type AdminControl { get; set; }

        /// <summary>
        /// The property of the control that holds the value
        /// </summary>
        public string AdminControlValue { get; set; }
    }

    public static class PlugInSettings
    {
        private static readonly ConcurrentDictionary<Type, IDictionary<string, object>> _saved = new ConcurrentDictionary<Type, IDictionary<string, object>>();

        public static event EventHandler SettingsChanged;

        /// <summary>
        /// The values saved for a plug-in type, by property name
        /// </summary>
        public static IDictionary<string, object> Load(Type plugInType)
        {
            return _saved.TryGetValue(plugInType, out IDictionary<string, object> _values) ? _values : new Dictionary<string, object>();
        }

        public static void Save(Type plugInType, IDictionary<string, object> values)
        {
            _saved[plugInType] = values;
            SettingsChanged?.Invoke(null, EventArgs.Empty);
        }

        /// <summary>
        /// Sets each [PlugInProperty] property that has a saved value; the others keep theirs
        /// </summary>
        public static void AutoPopulate(object plugIn)
        {
            IDictionary<string, object> _values = Load(plugIn.GetType());
            foreach (PropertyInfo _property in plugIn.GetType().GetProperties()) {
                if (_property.IsDefined(typeof(PlugInPropertyAttribute)) && _values.TryGetValue(_property.Name, out object _value)) {
                    _property.SetValue(plugIn, Convert.ChangeType(_value, _property.PropertyType));
                }
            }
        }
    }
}
