using System;
using System.Collections.Generic;

namespace Megaget
{
    public class SettingsStore
    {
        public delegate void PropertyChangedHandler(object sender, PropertyEventArgs args);

        public event PropertyChangedHandler PropertyChanged;
        public event EventHandler<PropertyDefaultArgs> PropertyDefault;

        private Dictionary<string, object> m_values = new Dictionary<string, object>();

        // A key never set asks PropertyDefault for its value.
        public object GetValue(string key)
        {
            object value;
            lock (m_values)
            {
                if (m_values.TryGetValue(key, out value))
                    return value;
            }
            PropertyDefaultArgs args = new PropertyDefaultArgs(key);
            if (PropertyDefault != null)
                PropertyDefault(this, args);
            return args.Value;
        }

        public void SetValue(string key, object value)
        {
            object oldValue = GetValue(key);
            lock (m_values)
            {
                m_values[key] = value;
            }
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyEventArgs(key, oldValue, value));
        }
    }
}
