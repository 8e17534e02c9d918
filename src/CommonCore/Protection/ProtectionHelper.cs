/*
 * Gives a class whose constructors and Initialize method have empty bodies, so calling Initialize
 * does nothing beyond triggering the empty static constructor on first use.
 */
using System.Runtime.CompilerServices;

namespace CommonCore.Protection {
    internal class ProtectionHelper
    {
        #region Constructors

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ProtectionHelper()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static ProtectionHelper()
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// NoInlining keeps every call to this empty method an actual call at run time.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void Initialize()
        {
        }

        #endregion

        #region Fields
        private static bool initialized;

        #endregion

    }
}
