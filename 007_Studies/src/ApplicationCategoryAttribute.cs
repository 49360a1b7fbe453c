/*
 * A category attribute whose shown text is looked up in the study resources under the category
 * key. Six static properties each create one shared instance on first use and return that same
 * instance afterward. The Volatility property uses the key "VolatilityIndicators", not its own
 * name.
 */
using System;
using System.ComponentModel;
using SelreVel.Studies.Properties;

namespace SelreVel.Studies
{
    /// <summary>
    /// The attribute can be applied more than once to the same target, and derived classes do not
    /// inherit it.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = false)]
    public class ApplicationCategoryAttribute : CategoryAttribute
    {
        private static ApplicationCategoryAttribute activity;
        private static ApplicationCategoryAttribute marketVelocity;
        private static ApplicationCategoryAttribute overboughtOversold;
        private static ApplicationCategoryAttribute trendFollowers;
        private static ApplicationCategoryAttribute trendIndicators;
        private static ApplicationCategoryAttribute volatility;

        /// <summary>
        /// The base parameterless constructor gives the default Misc category.
        /// </summary>
        public ApplicationCategoryAttribute()
        {
        }

        public ApplicationCategoryAttribute(string category) : base(category)
        {
        }

        /// <summary>
        /// CategoryAttribute calls this once, with the key, when the category text is first read.
        /// If the resources have no entry, GetString returns null and the base class keeps the raw
        /// key as the text.
        /// </summary>
        protected override string GetLocalizedString(string value)
        {
            return Resources.ResourceManager.GetString(value);
        }

        public static ApplicationCategoryAttribute Activity
        {
            get
            {
                // The instance is created on the first read and reused after that, so every caller
                // gets the same object.
                if (activity == null)
                {
                    activity = new ApplicationCategoryAttribute("Activity");
                }
                return activity;
            }
        }

        public static ApplicationCategoryAttribute MarketVelocity
        {
            get
            {
                if (marketVelocity == null)
                {
                    marketVelocity = new ApplicationCategoryAttribute("MarketVelocity");
                }
                return marketVelocity;
            }
        }

        public static ApplicationCategoryAttribute OverboughtOversold
        {
            get
            {
                if (overboughtOversold == null)
                {
                    overboughtOversold = new ApplicationCategoryAttribute("OverboughtOversold");
                }
                return overboughtOversold;
            }
        }

        public static ApplicationCategoryAttribute TrendFollowers
        {
            get
            {
                if (trendFollowers == null)
                {
                    trendFollowers = new ApplicationCategoryAttribute("TrendFollowers");
                }
                return trendFollowers;
            }
        }

        public static ApplicationCategoryAttribute TrendIndicators
        {
            get
            {
                if (trendIndicators == null)
                {
                    trendIndicators = new ApplicationCategoryAttribute("TrendIndicators");
                }
                return trendIndicators;
            }
        }

        public static ApplicationCategoryAttribute Volatility
        {
            get
            {
                if (volatility == null)
                {
                    volatility = new ApplicationCategoryAttribute("VolatilityIndicators");
                }
                return volatility;
            }
        }
    }
}
