/*
 * Attribute that tags any target with a FeatureLevel, allowed once per target and not inherited.
 * Two instances are equal when their levels match, and the hash uses the level so it agrees with
 * Equals.
 */
using System;

namespace SelreVel.Studies
{
    [AttributeUsage(AttributeTargets.All, Inherited = false, AllowMultiple = false)]
    public class FeatureLevelAttribute : Attribute
    {
        FeatureLevel _level;

        public FeatureLevelAttribute(FeatureLevel level)
        {
            _level = level;
        }

        public override bool Equals(object obj)
        {
            if (obj == this)
                return true;

            FeatureLevelAttribute attr = obj as FeatureLevelAttribute;
            return attr != null && attr.FeatureLevel == _level;
        }

        public override int GetHashCode()
        {
            return _level.GetHashCode();
        }

        /// <summary>
        /// True when the level equals Default's level, which is Basic.
        /// </summary>
        public override bool IsDefaultAttribute()
        {
            return Equals(Default);
        }

        public FeatureLevel FeatureLevel
        {
            get { return _level; }
        }

        public readonly static FeatureLevelAttribute Basic = new FeatureLevelAttribute(FeatureLevel.Basic);
        public readonly static FeatureLevelAttribute Advanced = new FeatureLevelAttribute(FeatureLevel.Advanced);
        /// <summary>
        /// Refers to the same instance as Basic.
        /// </summary>
        public readonly static FeatureLevelAttribute Default = Basic;
    }
}
