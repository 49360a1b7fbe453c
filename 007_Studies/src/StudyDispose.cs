/*
 * Empty IDisposable whose constructor and Dispose both do nothing and hold no state.
 */
using System;

namespace SelreVel.Studies
{
    public class StudyDispose : System.IDisposable
    {
        #region IDisposable Members

        public void Dispose()
        {
            
        }

        #endregion

        public StudyDispose()
        {
            
        }
    }
}
