// Stand-in for UnityEngine.Networking upload and download handlers (Unity engine).
using System;
using System.Text;

namespace UnityEngine.Networking
{
    public class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }

        /// <summary>
        /// Nothing happens here; in Unity, Dispose frees the handler's native memory.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            this.data = data;
        }
    }

    public class DownloadHandler : IDisposable
    {
        public byte[] data { get; private set; }
        public bool isDone { get; private set; }
        public string text => data == null ? "" : Encoding.UTF8.GetString(data);

        internal void Receive(byte[] bytes)
        {
            data = bytes;
            isDone = true;
        }

        public void Dispose()
        {
        }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }
}
