/*
 * Carries out the core's file operations on the user's server storage by turning each call into
 * client-data requests and folding the answers into one ClientDataResponse. Every request goes
 * through Ask, which sends it with CoreMain's message sender, waits up to 30 seconds and keeps
 * only client-data responses. Simple reduces the answers to a success flag, Data joins their
 * payloads, file info reads the first answer's fields, and a write sends the factory's requests
 * one after another.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using SelreVel.Core.API.Main;
using SelreVel.Core.Msg.asapClientRqst;
using SelreVel.Core.Msg.asapServerResp;
using SelreVel.IO;
using SelreVel.Logging;

namespace SelreVel.Core.API.ClientData
{
    /// <summary>
    /// The user's files kept by the server: each operation is a client-data request (or, for a write, a chain of
    /// them) answered by client-data responses; the caller waits for the answer.
    /// </summary>
    public class ClientDataHandler : IClientDataHandler
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Applies to each request separately, so a write split into several requests can wait up
        /// to 30 seconds per request.
        /// </summary>
        private static readonly TimeSpan TIMEOUT = TimeSpan.FromSeconds(30);

        private readonly CoreMain coreMain;

        internal ClientDataHandler(CoreMain coreMain)
        {
            this.coreMain = coreMain;
        }

        private List<ClientDataResp> Ask(BaseClientSynchRqst rqst)
        {
            List<ClientDataResp> resps = new List<ClientDataResp>();
            // With no sender or no connection nothing is sent and the empty list comes back, which
            // every caller treats as failure.
            if (coreMain.MsgSender == null || !coreMain.Connected)
                return resps;
            foreach (BaseServerSynchResp resp in coreMain.MsgSender.SendAndWait(rqst, TIMEOUT))
            {
                ClientDataResp cdr = resp as ClientDataResp;
                if (cdr != null)
                    resps.Add(cdr);
            }
            return resps;
        }

        private ClientDataResponse Simple(BaseClientSynchRqst rqst)
        {
            List<ClientDataResp> resps = Ask(rqst);
            // Success needs at least one answer and all of them successful; an empty list, from a
            // lost connection or a wait that brought nothing, gives false.
            return new ClientDataResponse(resps.Count > 0 && resps.TrueForAll(r => r.wasSuccessful()));
        }

        /// <summary>the data of all the answers' segments, one after another</summary>
        private ClientDataResponse Data(BaseClientSynchRqst rqst)
        {
            List<ClientDataResp> resps = Ask(rqst);
            if (resps.Count == 0 || !resps.TrueForAll(r => r.wasSuccessful()))
                return new ClientDataResponse(false);
            using (MemoryStream ms = new MemoryStream())
            {
                // Segments are joined in the order Ask returned them: answers of 3 and 2 bytes
                // give one 5-byte array.
                foreach (ClientDataResp resp in resps)
                    ms.Write(resp.Data, 0, resp.Data.Length);
                return new ClientDataResponse(ms.ToArray());
            }
        }

        public ClientDataResponse ClientDataWriteFile(int branch, string path, byte[] data)
        {
            foreach (ClientDataWriteFileRqst rqst in ClientDataWriteFileRqst.factory(branch, path, data))
            {
                List<ClientDataResp> resps = Ask(rqst);
                // Only the last answer to each request is checked, and the first failure stops the
                // loop; requests already sent are not undone.
                if (resps.Count == 0 || !resps[resps.Count - 1].wasSuccessful())
                    return new ClientDataResponse(false);
            }
            return new ClientDataResponse(true);
        }

        public ClientDataResponse ClientDataGetFile(int branch, string path)
        {
            return Data(new ClientDataGetFileRqst(branch, path));
        }

        public ClientDataResponse ClientDataGetFileInfo(int branch, string path)
        {
            List<ClientDataResp> resps = Ask(new ClientDataGetFileInfoRqst(branch, path));
            // Only the first answer is read; any further ones are ignored.
            if (resps.Count == 0 || !resps[0].wasSuccessful())
                return new ClientDataResponse(false);
            ClientDataResp r = resps[0];
            return new ClientDataResponse(r.fileExists(), r.isDirectory(), r.modDateLow(), r.modDateHigh(), r.fileSize());
        }

        public ClientDataResponse ClientDataDelete(int branch, string path)
        {
            return Simple(new ClientDataDeleteRqst(branch, path));
        }

        public ClientDataResponse ClientDataRename(int branch, string sourcePath, string destPath)
        {
            return Simple(new ClientDataRenameRqst(branch, sourcePath, destPath));
        }

        public ClientDataResponse ClientDataDir(int branch, string path, bool recursive)
        {
            return Data(new ClientDataDirRqst(branch, path, recursive));
        }

        public ClientDataResponse ClientDataCreateDir(int branch, string path)
        {
            return Simple(new ClientDataCreateDirRqst(branch, path));
        }
    }
}
