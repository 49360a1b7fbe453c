/*
 * Notification service extension that adds a downloaded image to an incoming notification.
 * DidReceiveNotificationRequest keeps the content handler and a mutable copy of the content.
 * ProcessNotificationContent then awaits the download and attachment, hands the content back once
 * and clears that state. The image URL comes from the NotificationIcon payload key; if the
 * download fails or is empty, FallbackText replaces the body and FallbackURL is tried. The file is
 * saved in the temp images folder as MessageID-fileName and attached with the id "image".
 * TimeWillExpire delivers whatever content has been built so far.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Foundation;
using UserNotifications;

namespace VellaLia
{
    [Register("NotificationService")]
    public class NotificationService : UNNotificationServiceExtension
    {
        private Action<UNNotificationContent> ContentHandler
        {
            get;
            set;
        }

        private UNMutableNotificationContent BestAttemptContent
        {
            get;
            set;
        }
        
        protected NotificationService(IntPtr handle) : base(handle)
        {
            Utils.Log("############### New UNNotificationServiceExtension ###############");
        }

        public override void DidReceiveNotificationRequest(UNNotificationRequest request, Action<UNNotificationContent> contentHandler)
        {
            // Called when a new notification request is routed to your extension.
            this.ContentHandler = contentHandler;
            // The request's content cannot be changed, so every change goes to this mutable copy.
            this.BestAttemptContent = (UNMutableNotificationContent)request.Content.MutableCopy();

            Utils.Log("############### DidReceiveNotificationRequest ###############");
            Utils.Log(BestAttemptContent.UserInfo.ToString());
            
            ProcessNotificationContent();
        }

        /// <summary>
        /// The system does not await this async void method; completion is signalled only by
        /// calling ContentHandler. The null check covers the case where CleanUp has already run,
        /// for example after TimeWillExpire.
        /// </summary>
        private async void ProcessNotificationContent()
        {
            await DownloadAndAttachNotificationImageIfNeeded();

            if (ContentHandler == null)
            {
                return;
            }

            ContentHandler(BestAttemptContent);

            CleanUp();
        }

        private async Task DownloadAndAttachNotificationImageIfNeeded()
        {
            var content = BestAttemptContent;
            var userInfo = content.UserInfo;
            NSString NotificationIcon = "NotificationIcon";
            // This stays "" when there is no MessageID, so the saved file is named "-" followed by
            // the file name.
            var messageID = "";
            // Check if NotificationIcon exists
            if(userInfo == null || !userInfo.ContainsKey(new NSString(NotificationIcon)))
            {
                return;
            }

            if(userInfo.ContainsKey(new NSString("MessageID")))
            {
                messageID = userInfo["MessageID"].ToString();
            }

            string imageUrlString = userInfo[NotificationIcon].ToString();
            var response = await Utils.DownloadFileAsync(new Uri(imageUrlString));

            // If there is no FallbackURL, the retry downloads the original icon URL again.
            if( response == null || (response != null && response.data.Length == 0))
            {
                // Checks if there is a standard fall back message first
                if (userInfo.ContainsKey(new NSString("FallbackText")))
                {
                    content.Body = userInfo["FallbackText"].ToString();
                }

                // Checks if there is a fall back url
                if (userInfo.ContainsKey(new NSString("FallbackURL")))
                {
                    imageUrlString = userInfo["FallbackURL"].ToString();
                }


                // Try to download again with Fallback Image
                response = await Utils.DownloadFileAsync(new Uri(imageUrlString));
            }

            // Save downloaded file to the temp images folder
            if (response != null)
            {                
                Utils.Log(string.Format("Download Response Data Length: {0} FileName: {1}", response.data.Length, response.fileName));

                var tempPath = Path.GetFullPath(Utils.GetImageTempPath());
                // For example, MessageID 42 and file name icon.png give tempImages/42-icon.png.
                var filePath = Path.GetFullPath(Path.Combine(tempPath, messageID + "-" + response.fileName));
                var tempPrefix = tempPath.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                // GetFullPath resolves any ".." parts of the server-supplied name. A path that
                // ends up outside the temp folder stops processing, and no image is attached.
                if (!filePath.StartsWith(tempPrefix, StringComparison.Ordinal))
                {
                    Utils.Log("Download file name is not within the temp images folder: " + response.fileName);
                    return;
                }

                // Check if file already exists
                if (!System.IO.File.Exists(filePath))
                {
                    System.IO.File.WriteAllBytes(filePath, response.data);
                }

                Utils.Log("Download file has been saved successfuly : " + filePath);

                string id = "image";
                UNNotificationAttachmentOptions options = new UNNotificationAttachmentOptions();
                NSError err;
                NSUrl attachmentURL = new NSUrl(filePath, false);
                var notificationAttachment = UNNotificationAttachment.FromIdentifier(id, attachmentURL, options, out err);

                // This replaces any attachments already in the content with this single image.
                content.Attachments = new UNNotificationAttachment[] { notificationAttachment };
            }
        }

        public override void TimeWillExpire()
        {
            // Called just before the extension will be terminated by the system.
            // Use this as an opportunity to deliver your "best attempt" at modified content, otherwise the original push payload will be used.
            ContentHandler(BestAttemptContent);

            CleanUp();
        }

        /// <summary>
        /// Clearing both properties stops the content handler from being called again.
        /// </summary>
        private void CleanUp()
        {
            ContentHandler = null;
            BestAttemptContent = null;            
        }

        protected override void Dispose(bool disposing)
        {
            // Called when the extension is about to terminated.
            base.Dispose(disposing);            

            Utils.Log("Dispose NotificationService");            
        }

        ~NotificationService()
        {
            Utils.Log("Deinit NotificationService");            
        }
    }
    /// <summary>
    /// Carries the downloaded bytes and the chosen file name from Utils.DownloadFileAsync.
    /// </summary>
    public class DownloadFileResponse
    {
        public byte[] data { get; set; }
        public string fileName { get; set; }
    }
}
