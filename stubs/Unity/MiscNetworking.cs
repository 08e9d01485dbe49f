// Stand-in for UnityEngine.Networking: the game only keeps a UnityWebRequest and disposes of it; nothing reaches a network.
using System;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        bool disposed;
        public void Dispose() => disposed = true;
    }
}
