namespace SelreVel.Core.API.Util
{
    /// <summary>
    /// An object that can be disposed and tells whether it is. The delegate queues skip the
    /// delegates sent on behalf of a disposed sender.
    /// </summary>
    public interface IAspenDisposable
    {
        bool IsDisposed { get; }

        void Dispose();
    }
}
