/*
 * Base for the window presenters: Dispose releases the presenter's managed resources once.
 */
using System;

namespace RendaTro.Excel.DbfMate.Common
{
    /// <summary>
    /// Disposable presenter base.
    /// </summary>
    public abstract class PresenterBase : IDisposable
    {
        private bool _disposed;

        public void Dispose()
        {
            if (!_disposed)
            {
                DisposeManagedResources();
                _disposed = true;
            }
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases managed resources.
        /// </summary>
        protected abstract void DisposeManagedResources();
    }
}
