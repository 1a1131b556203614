/*
 * Owns an AklanFinderHolder created in its constructor, and the holder owns an AklanFinderClass
 * instance from the AkLanSzComV2Lib library. Both classes pass disposing: true to their Dispose
 * overload and then suppress finalization.
 */
using System;

internal sealed partial class AklanFinderHost : IDisposable
{
    #region Constructors

    public AklanFinderHost()
    {
        _Holder = new AklanFinderHolder();
    }

    #endregion

    #region Members

    private AklanFinderHolder _Holder;

    #endregion

    #region Disposing

    public void Dispose()
    {
        this.Dispose(disposing: true);
        // Suppressing finalization here means a finalizer, if one exists, will not repeat the
        // cleanup that Dispose(true) performed.
        GC.SuppressFinalize(this);
    }

    #endregion

    #region Helper Types

    private sealed partial class AklanFinderHolder : IDisposable
    {
        #region Constructors

        public AklanFinderHolder()
        {
            _AklanFinder = new AkLanSzComV2Lib.AklanFinderClass();
        }

        #endregion

        #region Unmanaged Resources

        #region Members

        private AkLanSzComV2Lib.IAklanFinder _AklanFinder;
        private Boolean _Disposed;

        #endregion Members

        #region Disposing

        public void Dispose()
        {
            this.Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        #endregion
        #endregion
    }

    #endregion
}
