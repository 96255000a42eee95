/*
 * Keeps preferences as a flat list of section/key/value records. Two indexer wrappers let callers
 * read them as sections["section"]["key"]. Each indexer step creates a small view over the same
 * list, with no copying. Every value read scans the whole list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VALRELIO.Services.Identification.Context
{
    [Serializable]
    public class UserPreference
    {
        public string Section { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }
    }
    [Serializable]
    public class CurrentUserPreferenceSection
    {
        private List<UserPreference> _preferences;
        public CurrentUserPreferenceSection(List<UserPreference> preferences)
        {
            _preferences = preferences;
        }
        /// <summary>
        /// Returns a new view on every access. The view shares the caller's list, so later changes
        /// to that list show up through it.
        /// </summary>
        public CurrentUserPreference this[string preferenceSection]
        {
            get
            {
                return new CurrentUserPreference(_preferences, preferenceSection);
            }
        }
    }
    [Serializable]
    public class CurrentUserPreference
    {
        private string _section;
        private List<UserPreference> _preferences;
        public CurrentUserPreference(List<UserPreference> preferences, string section)
        {
            _preferences = preferences;
            _section = section;
        }
        private string _getPreferenceValue(string section, string key)
        {
            // Section and key are matched by exact, case-sensitive string equality.
            // SingleOrDefault throws InvalidOperationException if two records share the same
            // section and key.
            var preference = _preferences.SingleOrDefault(a => a.Section == section && a.Key == key);
            if (preference == null)
            {
                // A missing entry returns null, which looks the same as an entry whose Value is
                // null.
                return null;
            }
            return preference.Value;
        }
        public string this[string preferenceKey]
        {
            get
            {
                return _getPreferenceValue(_section, preferenceKey);
            }
        }
    }
}
