/*
 * A CategoryAttribute whose category text is looked up in the study resources by its key. Four
 * static, lazily created ApplicationCategoryAttribute instances provide the keys "Bands",
 * "Indexes", "MovingAverages" and "Oscillators". Those instances are built once on first access
 * and then reused.
 */
using SelreVel.Studies.Properties;
using System;
using System.ComponentModel;

namespace SelreVel.Studies
{
  [AttributeUsage(AttributeTargets.All, Inherited = false, AllowMultiple = true)]
  public class TypeCategoryAttribute : CategoryAttribute
  {
    /// <summary>
    /// These four fields start out null. Each one is filled the first time its property is read.
    /// </summary>
    private static ApplicationCategoryAttribute bands;
    private static ApplicationCategoryAttribute indexes;
    private static ApplicationCategoryAttribute movingAverages;
    private static ApplicationCategoryAttribute oscillators;

    public static ApplicationCategoryAttribute Bands
    {
      get
      {
        // Lazy creation means the same instance comes back on every later read.
        if (TypeCategoryAttribute.bands == null)
          TypeCategoryAttribute.bands = new ApplicationCategoryAttribute("Bands");
        return TypeCategoryAttribute.bands;
      }
    }

    public static ApplicationCategoryAttribute Indexes
    {
      get
      {
        if (TypeCategoryAttribute.indexes == null)
          TypeCategoryAttribute.indexes = new ApplicationCategoryAttribute("Indexes");
        return TypeCategoryAttribute.indexes;
      }
    }

    public static ApplicationCategoryAttribute MovingAverages
    {
      get
      {
        if (TypeCategoryAttribute.movingAverages == null)
          TypeCategoryAttribute.movingAverages = new ApplicationCategoryAttribute("MovingAverages");
        return TypeCategoryAttribute.movingAverages;
      }
    }

    public static ApplicationCategoryAttribute Oscillators
    {
      get
      {
        if (TypeCategoryAttribute.oscillators == null)
          TypeCategoryAttribute.oscillators = new ApplicationCategoryAttribute("Oscillators");
        return TypeCategoryAttribute.oscillators;
      }
    }

    public TypeCategoryAttribute()
    {
    }

    /// <summary>
    /// The category string passed here is the key that GetLocalizedString later looks up.
    /// </summary>
    public TypeCategoryAttribute(string category)
      : base(category)
    {
    }

    /// <summary>
    /// The category value is used as the resource name. ResourceManager.GetString returns null when
    /// no resource exists for that name, and CategoryAttribute then keeps the unlocalized value.
    /// </summary>
    protected override string GetLocalizedString(string value)
    {
      return Resources.ResourceManager.GetString(value);
    }
  }
}
