namespace SelreVel.Charts
{
    /// <summary>
    /// The flag is static, so every instance shares one value.
    /// </summary>
    public class ChartConfig
    {
        #region Properties

        /// <summary>
        /// Аггрегируем дневные данные из минутных
        /// </summary>
        public static bool BuildBarDayFromMTAB { get; set; }
    
        #endregion
        #region Constructor

        /// <summary>
        /// Creating an instance leaves the static flag unchanged.
        /// </summary>
        public ChartConfig()
        {
        }

        #endregion
    }
}
