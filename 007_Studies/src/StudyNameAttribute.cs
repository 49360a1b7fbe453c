/*
 * Gives a display name that is treated as a resource key: the first read of DisplayName looks the
 * stored text up in the study resources and, if found, replaces it with the localized string;
 * later reads return the cached result.
 */
using System;
using System.ComponentModel;

namespace SelreVel.Studies
{
    [AttributeUsage(AttributeTargets.All)]
    public class StudyNameAttribute : DisplayNameAttribute
    {
        private bool _localized;

        public StudyNameAttribute() {}

        public StudyNameAttribute(string displayName) : base(displayName)
        {
        }

        public override string DisplayName
        {
            get
            {
                if(!_localized)
                {
                    _localized = true;
                    string displayName = Properties.Resources.ResourceManager.GetString(DisplayNameValue);

                    if(displayName != null)
                    {
                        DisplayNameValue = displayName;
                    }
                }

                return DisplayNameValue;
            }
        }
    }
}
