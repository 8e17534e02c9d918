/*
 * Tests the Solo licensing helpers: how a licence product option maps to a product level, and that
 * priming a manager for the QM product deletes a local licence file it cannot verify.
 */
using System;
using System.IO;
using com.softwarekey.Client.Licensing;
using IXRARIX.Link;
using Xunit;

namespace IXRARIX.Licensing.Tests
{
    public class SoloTests : LicensingTest
    {
        [Fact]
        public void LevelOfReadsTheOptionNameThenTheOptionIdThenFallsBack()
        {
            // The recognised option name decides the level even though an option ID is also set.
            Assert.Equal(ProductLevel.TwoDDesign, SoloProducts.LevelOf(IXRARIXProduct.VA, new LicenseProductOption { OptionName = "2D Design", ProdOptionID = 26745 }));
            Assert.Equal(ProductLevel.FullDesign, SoloProducts.LevelOf(IXRARIXProduct.VA, new LicenseProductOption { OptionName = "Standard", ProdOptionID = 17429 }));
            // With an unknown name and ID, VA falls back to AnalysisOnly.
            Assert.Equal(ProductLevel.AnalysisOnly, SoloProducts.LevelOf(IXRARIXProduct.VA, new LicenseProductOption { OptionName = "Standard", ProdOptionID = 1 }));
            Assert.Equal(ProductLevel.AnalysisOnly, SoloProducts.LevelOf(IXRARIXProduct.QM, new LicenseProductOption { OptionName = "Advanced" }));
        }

        [Fact]
        public void TheSearchDeletesAnUnverifiableLocalLicenceFile()
        {
            // The flag is static, so this setting carries over to later tests.
            SoloManager.IsRunningFromIde = false;
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "IXRARIX");
            // Recorded so cleanup removes the folder only if this test created it.
            bool folderWasThere = Directory.Exists(folder);
            string file = Path.Combine(folder, "License", "QuickMasonryLicenseFile.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // Unsigned content that cannot pass signature checks.
            File.WriteAllText(file, "<License>unsigned</License>");
            try
            {
                Assert.False(new SoloManager(IXRARIXProduct.QM, 6, new DateTime(2019, 5, 3)).PrimeManagerForUse());
                Assert.False(File.Exists(file));
            }
            finally
            {
                // Runs even when an assertion fails; File.Delete does not throw if the file is
                // already gone.
                File.Delete(file);
                if (!folderWasThere)
                    Directory.Delete(folder, true);
            }
        }
    }
}
