namespace IXRARIX.Licensing
{
    /// <summary>
    /// Products that can be licensed.
    /// </summary>
    public enum IXRARIXProduct
    {
        VA = 1,
        VF = 4,
        VP = 5,
        VS = 6,
        SB = 7,
        /// <summary>
        /// The numbers are explicit and not contiguous, so new members must not reuse or renumber
        /// existing values.
        /// </summary>
        QRW = 8,
        QM = 9,
        QF = 10,
        QCW = 11,
        VX = 12,
        CB = 17,
        CS = 18,
    }

    /// <summary>
    /// Kind of license in use.
    /// </summary>
    public enum LicenseType
    {
        /// <summary>
        /// None is zero, the default value of an unset LicenseType field.
        /// </summary>
        None = 0,
        SingleUser = 1,
        NetworkUser = 2,
        FreeTrial = 3,
        BetaTest = 4,
        Educational = 5,
    }

    /// <summary>
    /// Feature level of a product.
    /// </summary>
    public enum ProductLevel
    {
        /// <summary>
        /// Levels rise in feature order from zero, which is the default.
        /// </summary>
        AnalysisOnly = 0,
        WithDesign = 1,
        Advanced = 2,
    }
}
