using System;

namespace SelreVel.IO
{
    /// <summary>
    /// Abstraction of a file on any file system. Could be extended to represent
    /// files on a TCP file system.
    /// </summary>
    public interface IAspenFile : IAspenNode
    {
        /// <summary>
        /// For files that can be deserialized, read the contents of the file
        /// and deserialize it into an object.
        /// </summary>
        /// <param name="type">The type of object that is stored in this file.</param>
        /// <param name="errString">Error string or empty on success.</param>
        object ReadObject(Type type, out string errString);

        /// <summary>
        /// For files that can be deserialized, serialize the object and write
        /// overwrite any existing file.
        /// </summary>
        /// <param name="obj">The object to serialize.</param>
        /// <param name="errString">Error string or empty on success.</param>
        /// <returns>True if successful, otherwise false.</returns>
        bool WriteObject(object obj, out string errString);

        /// <summary>
        /// Reads the file into a byte array.
        /// </summary>
        /// <returns>Bytes of the file or null on an error.</returns>
        byte[] ReadBytes();

        /// <summary>
        /// Writes the bytes to the file.
        /// </summary>
        /// <returns>True if successful, otherwise false.</returns>
        /// <param name="data">Data to write.</param>
        /// <param name="errString">Error string or empty on success.</param>
        bool WriteBytes(byte[] data, out string errString);

    }
}
