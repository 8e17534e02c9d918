/*
 * Checks ManageIT's static calls for product QM against a fresh share. It covers accepting and
 * refusing share paths, loading, activation, the manual request file, the response path, refresh
 * and deactivate. ManageIT keeps the share between calls, so most tests set it first.
 */
using System.IO;
using IXRARIX.Link;
using Xunit;

namespace IXRARIX.Licensing.Tests
{
    public class ManageITTests : LicensingTest
    {
        [Fact]
        public void SetNetworkSharePathTakesAWritableFolderAndKeepsItForAMissingOne()
        {
            // Null means the folder was accepted.
            Assert.Null(ManageIT.SetNetworkSharePath(Share));
            Assert.Equal(Share, ManageIT.GetNetworkSharePath);

            // A missing subfolder is refused, and the earlier share is kept.
            string refusal = ManageIT.SetNetworkSharePath(Path.Combine(Share, "missing"));

            Assert.StartsWith("Please manually create a share folder", refusal);
            Assert.Equal(Share, ManageIT.GetNetworkSharePath);
        }

        [Fact]
        public void SetNetworkSharePathRefusesADriveLetterPath()
        {
            ManageIT.SetNetworkSharePath(Share);

            // A drive-letter path is refused even though it exists.
            Assert.StartsWith("Please enter a UNC network path", ManageIT.SetNetworkSharePath("C:"));
            Assert.Equal(Share, ManageIT.GetNetworkSharePath);
        }

        [Fact]
        public void LoadFindsNoLicenceInAnEmptyShareAndRefusesAnUnverifiableOne()
        {
            ManageIT.SetNetworkSharePath(Share);
            Assert.Null(ManageIT.Load(IXRARIXProduct.QM));

            File.WriteAllText(Path.Combine(Share, "QuickMasonryLicenseFile.xml"), "<License>unsigned</License>");

            Assert.Null(ManageIT.Load(IXRARIXProduct.QM));
            Assert.False(string.IsNullOrEmpty(ManageIT.LastError));
        }

        [Fact]
        public void ActivateIsRefusedWithTheWrongIdOrPasswordMessage()
        {
            ManageIT.SetNetworkSharePath(Share);

            Assert.False(ManageIT.Activate(Share, IXRARIXProduct.QM, 61234567, "secret"));
            Assert.Equal(WrongIdOrPassword, ManageIT.LastError);
        }

        [Fact]
        public void GenerateManualRequestFileWritesTheRequestIntoTheShare()
        {
            ManageIT.SetNetworkSharePath(Share);

            Assert.True(ManageIT.GenerateManualRequestFile(Share, IXRARIXProduct.QM, 61234567, "secret"));

            // The request page is written into the given share under the product's name.
            string request = File.ReadAllText(Path.Combine(Share, "QuickMasonry-Activation-Request.html"));
            Assert.Contains("61234567", request);
            Assert.Contains("232144", request);
        }

        [Fact]
        public void ActivateWithResponseFailsForAMissingOrUnverifiableResponse()
        {
            ManageIT.SetNetworkSharePath(Share);
            string response = Path.Combine(Share, "response.xml");

            // A missing response file fails at reading, before any verification.
            Assert.False(ManageIT.ActivateWithResponse(Share, IXRARIXProduct.QM, response));
            Assert.StartsWith("Failed to read manual response file", ManageIT.LastError);

            File.WriteAllText(response, "<Response>unsigned</Response>");

            // A readable but unsigned response fails verification instead, with another message.
            Assert.False(ManageIT.ActivateWithResponse(Share, IXRARIXProduct.QM, response));
            Assert.StartsWith("Sorry, the license-file is incorrect or corrupt.", ManageIT.LastError);
        }

        [Fact]
        public void RefreshAndDeactivateFindNoLicence()
        {
            ManageIT.SetNetworkSharePath(Share);

            // With no licence in the share, both calls find nothing.
            Assert.Null(ManageIT.Refresh(IXRARIXProduct.QM));
            Assert.False(ManageIT.Deactivate(IXRARIXProduct.QM));
        }
    }
}
