/*
 * Window controller for secondary screen windows, created from the nib through its handle
 * constructor. It has no outlets or behaviour of its own.
 */
using System;
using AppKit;
using Foundation;
using Messaging;
using iqinvest;
using static iqinvest.MAPIPost;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using VellaLia;

namespace VellaLia
{
    [Register("NewScreenWindowController")]
    public class NewScreenWindowController : NSWindowController
    {
        #region Constructors
        public NewScreenWindowController(IntPtr handle) : base(handle)
        {
        }
        #endregion

        void ReleaseDesignerOutlets()
        {
        }
    }
}
