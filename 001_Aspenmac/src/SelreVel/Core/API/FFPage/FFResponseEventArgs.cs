namespace SelreVel.Core.API.FFPage
{

    #region Event Args

    /// <summary>
    /// Container class which is handed to FFPageReceiver Response Listeners to signify
    /// recept of a particular page.
    /// </summary>
    public class FFResponseEventArgs
    {
        int pageNumber;
        FFPageHolder pageHolder;
        bool success;

        /// <summary>
        /// Leaves Success false, PageNumber 0 and the holder null; ToString then prints only
        /// "Unsuccessful".
        /// </summary>
        internal FFResponseEventArgs()
        {
        }

        /// <summary>
        /// Any args built with a page number are marked successful, even with a null holder.
        /// </summary>
        internal FFResponseEventArgs(int pageNumber, FFPageHolder pageHolder)
        {
            this.pageNumber = pageNumber;
            this.pageHolder = pageHolder;
            success = true;
        }

        /// <summary>
        /// Was this message successfully received?
        /// </summary>
        public bool Success
        {
            get
            {
                return success;
            }
        }

        /// <summary>
        /// What page number is being handed off.
        /// </summary>
        public int PageNumber
        {
            get
            {
                return pageNumber;
            }
        }

        /// <summary>
        /// What is the body about?  The PageHolder is filled w/ the data
        /// you need to get the job done.
        /// </summary>
        public FFPageHolder FFPageHolder
        {
            // Null when Success is false.
            get
            {
                return pageHolder;
            }
        }

        public override string ToString()
        {
            return (Success) ? ("FFResponseEventArgs pageNumber " + pageNumber + ", pageHolder " + pageHolder) : "FFResponseEventArgs Unsuccessful";
        }
    }
    #endregion
}
