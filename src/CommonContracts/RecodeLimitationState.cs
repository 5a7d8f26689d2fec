// State of a licence limitation as the program sees it. LicenseHelper.CheckLimitationState gives one of three states:
// Available (licensed), Visible (offered but limited: using it advertises or consumes) and Disabled (not offered);
// the other names that callers compare with mean one of these. The default value grants nothing.
namespace Ellemex.Recode.CommonContracts
{
    public enum RecodeLimitationState
    {
        Disabled = 0,
        NotAvailable = Disabled,
        Unavailable = Disabled,
        Forbidden = Disabled,
        Lock = Disabled,

        Visible = 1,
        Advertise = Visible,
        LimitationWillApply = Visible,
        DisabledAdvertisement = Visible,
        NotLicensed = Visible,
        ForceEllemex = Visible,

        Available = 2,
        Allowed = Available,
        Enabled = Available,
        Ok = Available,
        Full = Available,
        Exceeded = Available,
        ValidWithoutAd = Available,
        NotLimited = Available,
        NO_LIMITATION = Available,
        Nolimit = Available,
    }
}
