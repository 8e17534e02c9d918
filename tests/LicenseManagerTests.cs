using System;
using IXRARIX.Link;
using Xunit;

namespace IXRARIX.Licensing.Tests
{
    public class LicenseManagerTests : LicensingTest
    {
        private static readonly DateTime ReleaseDate = new DateTime(2019, 5, 3);

        private static LicenseManager NewManager()
        {
            return new LicenseManager(IXRARIXProduct.QM, 6, ReleaseDate);
        }

        [Fact]
        public void UnmanagedLinkSetupThrowsForAnUnknownProductBeforeAnyLicenceWork()
        {
            // Setup must reject the unknown product name before any licence work.
            Assert.Throws<NotImplementedException>(() => UnmanagedLink.Setup("quickbeam", 5));
        }

        [Fact]
        public void ABetaLicenceHoldsOnlyBeforeItsEndDate()
        {
            LicenseManager current = NewManager();
            // A beta licence that ends 30 days ahead is accepted and becomes the manager's
            // licence; one that ended yesterday leaves License null.
            Assert.True(current.IsBetaTester("Company", "Tester", "tester@example.com", DateTime.Today.AddDays(30)));
            Assert.Equal(LicenseType.BetaTest, current.License.License);

            LicenseManager ended = NewManager();
            Assert.False(ended.IsBetaTester("Company", "Tester", "tester@example.com", DateTime.Today.AddDays(-1)));
            Assert.Null(ended.License);
        }

        [Fact]
        public void ActivationIsRefusedByTheLicenceServer()
        {
            LicenseManager manager = NewManager();

            Assert.False(manager.ActivateSolo(61234567, "secret"));
            Assert.Equal(WrongIdOrPassword, manager.LastErrorMessage());

            Assert.False(manager.ActivateNetwork(Share, 61234567, "secret"));
            Assert.Equal(WrongIdOrPassword, manager.LastErrorMessage());
        }

        [Fact]
        public void ConnectingToAShareRecordsItAsTheLastUsedShare()
        {
            // Connecting fails on the empty share, yet a new manager still reports that share as
            // the default.
            Assert.False(NewManager().TryLicenseViaNetwork(Share, "Engineer"));

            Assert.Equal(Share, NewManager().GetDefaultShareDirPath());
        }

        [Fact]
        public void TheFreeTrialIsRegisteredStaysLockedForAWrongCodeAndIsDisabledWhenGivenUp()
        {
            LicenseManager manager = NewManager();
            Assert.Equal(FreeTrialState.NotStarted, manager.FreeTrialStatus());

            manager.RegisterTrial("engineer@example.com");
            Assert.Equal(FreeTrialState.Registered, manager.FreeTrialStatus());

            // A second manager reads the registration back from the registry.
            LicenseManager restarted = NewManager();
            Assert.Equal(FreeTrialState.Registered, restarted.FreeTrialStatus());
            Assert.Equal("engineer@example.com", restarted.GetEmail());

            // Unless the server answers with another state, unlocking keeps the current state.
            restarted.UnlockTrial("ABCDE1234");
            Assert.Equal(FreeTrialState.Registered, restarted.FreeTrialStatus());

            restarted.RemoveFreeTrial();
            Assert.Equal(FreeTrialState.Disabled, restarted.FreeTrialStatus());
            // Disabled and its reason come back from the registry in new managers.
            Assert.Equal(FreeTrialState.Disabled, NewManager().FreeTrialStatus());
            Assert.False(string.IsNullOrEmpty(NewManager().WhyState));
        }
    }
}
