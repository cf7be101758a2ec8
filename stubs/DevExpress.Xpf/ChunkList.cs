// Compile-only stand-in for an unserved library (DevExpress WPF), written from its callers: DevExpress.Xpf.ChunkList.
using System.Collections.ObjectModel;

namespace DevExpress.Xpf.ChunkList
{
    public class ChunkList<T> : Collection<T>
    {
        public ChunkList() { }
        public ChunkList(int chunkSize, bool supportPropertyChanged, bool supportPropertyChanging) { }
    }
}
