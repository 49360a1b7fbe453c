/*
 * Picks the one file system the application reads and writes user files through, and turns a
 * client-data handler's request and response calls into file and folder objects.
 * ClientDataFileSystem sends each call with the user branch to its handler and turns the
 * ClientDataResponse into nodes, an AspenFileInfo, or null or false plus an error string in an out
 * parameter. ClientDataFile and ClientDataDirectory keep only a path and go back through the same
 * file system's handler to read, write, delete and rename. LocalClientDataHandler answers the same
 * calls from a folder on disk, writing listings in the zero-ended form the listing parser splits.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace SelreVel.IO
{
    /// <summary>
    /// The file systems of the application: the user's files kept by the server (through the client-data
    /// handler of the core) or, when the server keeps none, on the local disk under the application's folder.
    /// </summary>
    public class FileSystemManager
    {
        /// <summary>
        /// The only instance, since the constructor is private; the storage flag and LocalRoot are
        /// static, so every reader of AspenFileSystem sees the same choice.
        /// </summary>
        public static readonly FileSystemManager Instance = new FileSystemManager();

        /// <summary>True when the user's files are kept by the server.</summary>
        public static bool ServerFileStorage { get; set; }

        /// <summary>The local folder of the user's files when the server keeps none.</summary>
        public static string LocalRoot = Path.Combine(Path.GetTempPath(), "SelreVel");

        /// <summary>
        /// Built on the first read of AspenFileSystem that falls to local storage and kept from
        /// then on, so a later change to LocalRoot does not move it.
        /// </summary>
        private IAspenFileSystem localFileSystem;

        private FileSystemManager()
        {
        }

        public IClientDataHandler ClientDataHandler { get; set; }

        /// <summary>
        /// Read only while ServerFileStorage is true; set it before any read that should reach the
        /// server's files.
        /// </summary>
        public IAspenFileSystem RemoteFileSystem { get; set; }

        /// <summary>The file system in use: the server's when it keeps the files, the local one otherwise.</summary>
        public IAspenFileSystem AspenFileSystem
        {
            get
            {
                // Server storage needs both the flag and a remote system; with the flag on but no
                // remote system set, reads fall back to the local folder.
                if (ServerFileStorage && RemoteFileSystem != null)
                    return RemoteFileSystem;
                if (localFileSystem == null)
                    localFileSystem = new ClientDataFileSystem(new LocalClientDataHandler(LocalRoot));
                return localFileSystem;
            }
        }

        /// <summary>A file system over the files the server keeps for the client.</summary>
        public static IAspenFileSystem CreateServerFileSystem(IClientDataHandler clientDataHandler)
        {
            // Each call wraps the handler in a new ClientDataFileSystem, so subscribers to one
            // wrapper's events hear nothing from another over the same handler.
            return new ClientDataFileSystem(clientDataHandler);
        }
    }

    /// <summary>
    /// A file system over the client-data operations (write, get, info, delete, rename, list, create folder) of a
    /// client-data handler: the server's, or the local disk's.
    /// </summary>
    internal class ClientDataFileSystem : IAspenFileSystem
    {
        /// <summary>
        /// Passed as the branch of every handler call made through this file system and its nodes;
        /// LocalClientDataHandler ignores the branch.
        /// </summary>
        internal const int USER_BRANCH = 0;

        private readonly IClientDataHandler handler;

        internal ClientDataFileSystem(IClientDataHandler handler)
        {
            this.handler = handler;
        }

        internal IClientDataHandler Handler
        {
            get { return handler; }
        }

        public event FileSystemEventHandler Created;
        public event FileSystemEventHandler Changed;
        public event FileSystemEventHandler Deleted;
        public event RenamedEventHandler Renamed;

        /// <summary>
        /// Fails as a whole: a null or unsuccessful response gives null and an error string, while
        /// a successful response with no data gives an empty list.
        /// </summary>
        public List<IAspenNode> GetDirectoryListing(string path, bool recursive, out string errString)
        {
            errString = "";
            ClientDataResponse resp = handler.ClientDataDir(USER_BRANCH, path, recursive);
            if (resp == null || !resp.Success)
            {
                errString = "Can't list " + path;
                return null;
            }
            List<IAspenNode> nodes = new List<IAspenNode>();
            string text = resp.Data == null ? "" : System.Text.Encoding.UTF8.GetString(resp.Data);
            // the entries end each in a zero byte, as the server lists them
            foreach (string line in text.Split(new[] { '\0' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // A trailing slash marks a folder and is cut from the node's path; the path is
                // kept as the handler lists it, which for the local handler is relative to its
                // root, so listing "docs" gives nodes such as "docs/a.txt".
                bool isDir = line.EndsWith("/");
                string name = isDir ? line.Substring(0, line.Length - 1) : line;
                nodes.Add(isDir ? (IAspenNode)new ClientDataDirectory(this, name) : new ClientDataFile(this, name));
            }
            return nodes;
        }

        public AspenFileInfo GetFileInfo(string path, out string errString)
        {
            ClientDataResponse resp = handler.ClientDataGetFileInfo(USER_BRANCH, path);
            // A response that succeeds but finds no file counts as failure as well; all three
            // cases give the same message.
            errString = (resp != null && resp.Success && resp.FileExists) ? "" : "No such file: " + path;
            // The response is dereferenced only when the error string is empty, and that needs a
            // non-null response.
            return errString.Length == 0 ? new AspenFileInfo(resp.IsDirectory, resp.ModDateLow, resp.ModDateHigh, resp.FileSize) : null;
        }

        /// <summary>
        /// Created is raised with null arguments, and only after the handler reports success; the
        /// returned node carries the path as given.
        /// </summary>
        public IAspenDirectory CreateDirectory(string path, out string errString)
        {
            ClientDataResponse resp = handler.ClientDataCreateDir(USER_BRANCH, path);
            errString = (resp != null && resp.Success) ? "" : "Can't create " + path;
            if (errString.Length > 0)
                return null;
            if (Created != null)
                Created(this, null);
            return new ClientDataDirectory(this, path);
        }

        /// <summary>
        /// Makes no handler call: the node exists only as a path until WriteBytes stores data, and
        /// only a null or empty path is refused.
        /// </summary>
        public IAspenFile CreateFile(string path, out string errString)
        {
            errString = "";
            if (string.IsNullOrEmpty(path))
            {
                errString = "No path";
                return null;
            }
            return new ClientDataFile(this, path);
        }

        /// <summary>
        /// Each check is one info request; a failed request reads as absent, and a path of the
        /// other kind gives false.
        /// </summary>
        public bool DirectoryExists(string path)
        {
            ClientDataResponse resp = handler.ClientDataGetFileInfo(USER_BRANCH, path);
            return resp != null && resp.Success && resp.FileExists && resp.IsDirectory;
        }

        public bool FileExists(string path)
        {
            ClientDataResponse resp = handler.ClientDataGetFileInfo(USER_BRANCH, path);
            return resp != null && resp.Success && resp.FileExists && !resp.IsDirectory;
        }

        /// <summary>
        /// Reads the whole source into memory and writes it in one call; once the destination node
        /// is made, WriteBytes replaces the error string CreateFile set.
        /// </summary>
        public IAspenFile CopyFile(IAspenFile sourceFile, string destFilePath, out string errString)
        {
            IAspenFile dest = CreateFile(destFilePath, out errString);
            if (dest == null || !dest.WriteBytes(sourceFile.ReadBytes(), out errString))
                return null;
            return dest;
        }

        public string ExpandPath(string path)
        {
            // A null path becomes empty; %NAME% parts are replaced from the process environment,
            // and names it doesn't hold stay as written.
            return Environment.ExpandEnvironmentVariables(path ?? "");
        }

        /// <summary>
        /// Called by ClientDataFile.WriteBytes after a successful write; subscribers get null
        /// arguments and no path.
        /// </summary>
        internal void FileChanged()
        {
            if (Changed != null)
                Changed(this, null);
        }
    }

    /// <summary>A file or folder of the client data: what both do through the file system's handler.</summary>
    internal abstract class ClientDataNode
    {
        protected readonly ClientDataFileSystem fileSystem;
        protected readonly string path;

        protected ClientDataNode(ClientDataFileSystem fileSystem, string path)
        {
            this.fileSystem = fileSystem;
            this.path = path;
        }

        /// <summary>
        /// Permissions are not asked of the handler: both always read as true.
        /// </summary>
        public bool IsReadPermission { get { return true; } }
        public bool IsWritePermission { get { return true; } }
        public string FullName { get { return path; } }
        public string Description { get { return path; } }

        public bool Delete(out string errString)
        {
            // With the local handler a folder is deleted together with everything under it.
            ClientDataResponse resp = fileSystem.Handler.ClientDataDelete(ClientDataFileSystem.USER_BRANCH, path);
            errString = (resp != null && resp.Success) ? "" : "Can't delete " + path;
            return errString.Length == 0;
        }

        public IAspenNode Rename(string newPath, out string errString)
        {
            ClientDataResponse resp = fileSystem.Handler.ClientDataRename(ClientDataFileSystem.USER_BRANCH, path, newPath);
            errString = (resp != null && resp.Success) ? "" : "Can't rename " + path;
            // On success the node returned is a new one of the same kind at newPath; this node
            // keeps the old path.
            return errString.Length == 0 ? At(newPath) : null;
        }

        /// <summary>the same kind of node at another path</summary>
        protected abstract IAspenNode At(string newPath);
    }

    internal class ClientDataFile : ClientDataNode, IAspenFile
    {
        internal ClientDataFile(ClientDataFileSystem fileSystem, string path) : base(fileSystem, path)
        {
        }

        public bool IsDirectory { get { return false; } }
        /// <summary>
        /// Path.GetExtension includes the leading dot and gives an empty string when the name has
        /// none.
        /// </summary>
        public string Extension { get { return Path.GetExtension(path); } }
        public string Name { get { return Path.GetFileName(path); } }

        protected override IAspenNode At(string newPath)
        {
            return new ClientDataFile(fileSystem, newPath);
        }

        public byte[] ReadBytes()
        {
            ClientDataResponse resp = fileSystem.Handler.ClientDataGetFile(ClientDataFileSystem.USER_BRANCH, path);
            // The whole content in one array, or null when the request fails, so callers tell
            // failure from an empty file by the null.
            return (resp != null && resp.Success) ? resp.Data : null;
        }

        public bool WriteBytes(byte[] data, out string errString)
        {
            // A null array is written as an empty file.
            ClientDataResponse resp = fileSystem.Handler.ClientDataWriteFile(ClientDataFileSystem.USER_BRANCH, path, data ?? new byte[0]);
            errString = (resp != null && resp.Success) ? "" : "Can't write " + path;
            if (errString.Length == 0)
                fileSystem.FileChanged();
            return errString.Length == 0;
        }

        /// <summary>Reads the file as an XML-serialized object of the type.</summary>
        public object ReadObject(Type type, out string errString)
        {
            errString = "";
            byte[] data = ReadBytes();
            if (data == null)
            {
                errString = "Can't read " + path;
                return null;
            }
            // Read failures and deserialization failures both give null; the error string tells
            // them apart, the latter carrying the exception's message.
            try
            {
                using (MemoryStream ms = new MemoryStream(data))
                    return new XmlSerializer(type).Deserialize(ms);
            }
            catch (Exception e)
            {
                errString = e.Message;
                return null;
            }
        }

        public bool WriteObject(object obj, out string errString)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // Serializes by the object's runtime type; serializer exceptions are not caught
                // here and reach the caller, and only the write's outcome goes through errString.
                new XmlSerializer(obj.GetType()).Serialize(ms, obj);
                return WriteBytes(ms.ToArray(), out errString);
            }
        }
    }

    internal class ClientDataDirectory : ClientDataNode, IAspenDirectory
    {
        internal ClientDataDirectory(ClientDataFileSystem fileSystem, string path) : base(fileSystem, path)
        {
        }

        public bool IsDirectory { get { return true; } }
        public string Extension { get { return ""; } }
        /// <summary>
        /// The trailing slash is trimmed first, so "a/b/" is named "b" rather than an empty string.
        /// </summary>
        public string Name { get { return Path.GetFileName(path.TrimEnd('/')); } }

        protected override IAspenNode At(string newPath)
        {
            return new ClientDataDirectory(fileSystem, newPath);
        }

        public List<IAspenNode> GetFileSystemEntries(out string errString)
        {
            return fileSystem.GetDirectoryListing(path, false, out errString);
        }
    }

    /// <summary>The client-data operations on a folder of the local disk (the user's files when the server keeps none).</summary>
    internal class LocalClientDataHandler : IClientDataHandler
    {
        private readonly string root;

        internal LocalClientDataHandler(string root)
        {
            this.root = root;
        }

        private string Full(string path)
        {
            // Leading slashes and backslashes are stripped because Path.Combine returns its second
            // argument alone when that one is rooted; with root R, "/docs/a" becomes R/docs/a
            // instead of /docs/a.
            return Path.Combine(root, (path ?? "").TrimStart('/', '\\'));
        }

        public ClientDataResponse ClientDataWriteFile(int branch, string path, byte[] data)
        {
            try
            {
                string full = Full(path);
                // Missing parent folders are made first; only an IOException turns into a failed
                // response, and other exceptions reach the caller.
                Directory.CreateDirectory(Path.GetDirectoryName(full));
                File.WriteAllBytes(full, data);
                return new ClientDataResponse(true);
            }
            catch (IOException)
            {
                return new ClientDataResponse(false);
            }
        }

        public ClientDataResponse ClientDataGetFile(int branch, string path)
        {
            string full = Full(path);
            return File.Exists(full) ? new ClientDataResponse(File.ReadAllBytes(full)) : new ClientDataResponse(false);
        }

        public ClientDataResponse ClientDataGetFileInfo(int branch, string path)
        {
            string full = Full(path);
            bool isDir = Directory.Exists(full);
            bool exists = isDir || File.Exists(full);
            long size = exists && !isDir ? new FileInfo(full).Length : 0;
            // The modification time as a UTC FILETIME, split into its low 32 bits and the rest: a
            // value of 0x100000005 gives low 5 and high 1. Size stays 0 for folders, and both stay
            // 0 for a missing path.
            long mod = exists ? File.GetLastWriteTimeUtc(full).ToFileTimeUtc() : 0;
            return new ClientDataResponse(exists, isDir, mod & 0xffffffffL, mod >> 32, size);
        }

        public ClientDataResponse ClientDataDelete(int branch, string path)
        {
            string full = Full(path);
            // Folders are removed recursively; a path that is neither a folder nor a file gives a
            // failed response.
            if (Directory.Exists(full))
                Directory.Delete(full, true);
            else if (File.Exists(full))
                File.Delete(full);
            else
                return new ClientDataResponse(false);
            return new ClientDataResponse(true);
        }

        public ClientDataResponse ClientDataRename(int branch, string sourcePath, string destPath)
        {
            string src = Full(sourcePath), dest = Full(destPath);
            // The source's kind decides which move is used; nothing here creates the destination's
            // parent folder.
            if (Directory.Exists(src))
                Directory.Move(src, dest);
            else if (File.Exists(src))
                File.Move(src, dest);
            else
                return new ClientDataResponse(false);
            return new ClientDataResponse(true);
        }

        public ClientDataResponse ClientDataDir(int branch, string path, bool recursive)
        {
            string full = Full(path);
            if (!Directory.Exists(full))
                return new ClientDataResponse(false);
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            foreach (string entry in Directory.GetFileSystemEntries(full, "*", recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly))
            {
                // Entries are relative to the root, not to the listed folder, with backslashes
                // turned into slashes; a folder gets a trailing slash and each entry ends in a
                // zero byte, so root R and entry R\docs\sub give "docs/sub/" then the zero.
                string rel = Path.GetRelativePath(root, entry).Replace('\\', '/');
                sb.Append(Directory.Exists(entry) ? rel + "/" : rel).Append('\0');
            }
            return new ClientDataResponse(System.Text.Encoding.UTF8.GetBytes(sb.ToString()));
        }

        public ClientDataResponse ClientDataCreateDir(int branch, string path)
        {
            // Directory.CreateDirectory also succeeds when the folder already exists, so that case
            // reports success too.
            Directory.CreateDirectory(Full(path));
            return new ClientDataResponse(true);
        }
    }
}
