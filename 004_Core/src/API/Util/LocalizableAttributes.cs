using System;
using System.ComponentModel;
using System.Resources;

namespace SelreVel.Core.API.Util
{
    /// <summary>
    /// Looks a text up by its key in the resources named after a type; the key itself when there is none.
    /// </summary>
    internal static class LocalizedText
    {
        internal static string Lookup(string key, Type resourceType)
        {
            if (resourceType == null)
                return key;
            try
            {
                string text = new ResourceManager(resourceType).GetString(key);
                return text ?? key;
            }
            catch (MissingManifestResourceException)
            {
                return key;
            }
        }
    }

    /// <summary>
    /// A property category whose text is looked up in the resources of a type.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class LocalizableCategoryAttribute : CategoryAttribute
    {
        private readonly Type resourceType;

        public LocalizableCategoryAttribute(string category, Type resourceType) : base(category)
        {
            this.resourceType = resourceType;
        }

        protected override string GetLocalizedString(string value)
        {
            return LocalizedText.Lookup(value, resourceType);
        }
    }

    /// <summary>
    /// A property description whose text is looked up in the resources of a type.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class LocalizableDescriptionAttribute : DescriptionAttribute
    {
        private readonly Type resourceType;
        private bool localized;

        public LocalizableDescriptionAttribute(string description, Type resourceType) : base(description)
        {
            this.resourceType = resourceType;
        }

        public override string Description
        {
            get
            {
                if (!localized)
                {
                    DescriptionValue = LocalizedText.Lookup(DescriptionValue, resourceType);
                    localized = true;
                }
                return DescriptionValue;
            }
        }
    }

    /// <summary>
    /// The type converter of the classes whose properties carry localizable categories and
    /// descriptions: their properties are shown expanded.
    /// </summary>
    public class LocalizableTypeConverter : ExpandableObjectConverter
    {
    }
}
