/*
 * Supplies a description that is treated as a resource key: the first read of Description looks
 * the stored text up in the study resources and, when a match exists, replaces it with the
 * localized string.
 */
using System;
using System.ComponentModel;

namespace SelreVel.Studies
{
    [AttributeUsage(AttributeTargets.All)]
    public class StudyDescriptionAttribute : DescriptionAttribute
    {
        private bool _localized;

        public StudyDescriptionAttribute() {}

        public StudyDescriptionAttribute(string description) : base(description)
        {
        }

        public override string Description
        {
            get
            {
                // The lookup runs once per attribute instance, and a missing key leaves the
                // original text in place for every later read.
                if(!_localized)
                {
                    _localized = true;
                    string description = Properties.Resources.ResourceManager.GetString(DescriptionValue);

                    if(description != null)
                    {
                        DescriptionValue = description;
                    }
                }

                return DescriptionValue;
            }
        }
    }
}
