using System;

namespace Circular.CorelDraw.Core
{
    /// <summary>
    /// Envuelve una operación que modifica el documento sin registrar cambios.
    /// Si el documento estaba limpio, deja la bandera como estaba al terminar;
    /// además es seguro ante crashes: la bandera se restaura aunque la operación
    /// falle.
    /// </summary>
    public static class CleanState
    {
        /// <summary>
        /// Keeps a clean document clean: if it was not dirty before work, the flag is cleared
        /// afterwards even when work throws.
        /// </summary>
        public static T Keep<T>(
            Func<bool> isDirty, Action<bool> setDirty, Func<T> work)
        {
            bool wasDirty = isDirty();
            try { return work(); }
            finally
            {
                // Failures while restoring are swallowed so they never replace work's own
                // exception.
                if (!wasDirty) try { if (isDirty()) setDirty(false); } catch (Exception) { /* doc cerrado */ }
            }
        }
    }
}
