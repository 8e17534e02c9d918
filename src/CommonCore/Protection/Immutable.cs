using System;
using System.Runtime.CompilerServices;

namespace CommonCore.Protection {
    internal class MetadataTokenResolver
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public MetadataTokenResolver()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static RuntimeTypeHandle ResolveTypeHandle(int token)
        {
            // The token must name a type in that module. An invalid token throws instead of
            // returning an empty handle.
            return moduleHandle.GetRuntimeTypeHandleFromMetadataToken(token);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static RuntimeFieldHandle ResolveFieldHandle(int token)
        {
            // Same rule as for types: the token must name a field in the first module, or the call
            // throws.
            return moduleHandle.GetRuntimeFieldHandleFromMetadataToken(token);
        }

        /// <summary>
        /// Only the first module is used, so every token passed to the resolvers must come from
        /// that module's metadata.
        /// </summary>
        internal static ModuleHandle moduleHandle = typeof(MetadataTokenResolver).Assembly.GetModules()[0].ModuleHandle;
    }
}

namespace IXRARIX.Link {
    
    public enum ProductLevel
    {
        AnalysisOnly = 0,
        TwoDDesign = 1,
        FullDesign = 2,
        Advanced = 3,
    }

    /// <summary>
    /// Denote the pre-defined products.
    /// </summary>
    public enum IXRARIXProduct
    {
        /// <summary>
        /// Numbering starts at 1, so a default zero value matches no named product.
        /// </summary>
        VA = 1,
        VADes = 2,
        VAAdv = 3,
        VF = 4,
        VP = 5,
        VS = 6,
        SB = 7,
        QRW = 8,
        QM = 9,
        QF = 10,
        QCW = 11,
        VX = 12,
        TS = 13,
        BS = 14,
        QS = 15,
        RL = 16,
        CB = 17,
        CS = 18,
        VA2D = 19,
    }

    /// <summary>
    /// Denote the valid license types.
    /// </summary>
    public enum LicenseType
    {
        /// <summary>
        /// Zero is None, so an unassigned licence type reads as having no licence.
        /// </summary>
        None = 0,
        SingleUser = 1,
        NetworkUser = 2,
        FreeTrial = 3,
        BetaTest = 4,
        Educational = 5,
    }
}

namespace IXRARIX.Licensing {
    /// <summary>
    /// Denote the validation result types.
    /// </summary>
    internal enum SoloStatus
    {
        /// <summary>
        /// No license.
        /// </summary>
        NoLicense = 0,
        /// <summary>
        /// Out of network seats.
        /// </summary>
        OutOfNetworkSeats,
        /// <summary>
        /// Network license missing.
        /// </summary>
        NetworkLicenseMissing,
        /// <summary>
        /// Validation has been performed and has a result.
        /// </summary>
        HaveResult,
    }

    internal enum FreeTrialState
    {
        NotStarted = 0,
        Registered = 1,
        Unlocked = 2,
        Expired = 3,
        Disabled = 4,
    }

    /// <summary>
    /// denote the SoloSuite product levels
    /// </summary>
    public enum SoloSuiteProduct
    {
        None = 0,
        Total,
        Building,
        Quick,
    }
}
