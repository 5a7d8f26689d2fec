// Stand-in for the maker's Ellemex.License library (licence object, application ids); not the real library.
// It stands for a machine with no licence: every limitation is 0, no variant is licensed, nothing is startable.
using System;

namespace Ellemex.License
{
    [Flags]
    public enum GetLimitation_Flag
    {
        advanceUsage_dontAdvertise = 1,
        getOnly_dontAdvertise_dontConsume = 2,
        dontConsume = 4,
        advertiseButDontConsume = 8,
        IgnoreCache = 32
    }

    /// <summary>State of one limitation; the name part after '_' is what logs show.</summary>
    public enum LicenseLimitationState
    {
        LimitationState_NotLicensed = 0
    }

    public enum EllemexApplicationId
    {
        EllemexAppIDRecode = 1,
        EllemexAppIDEllemexVideo = 2
    }

    /// <summary>Licensed variants of an application; an install with no licence has none.</summary>
    public enum EllemexApplicationVariant
    {
    }

    public interface IApplicationLicense
    {
        /// <summary>Remaining count of a limitation; above 0 means the feature may be used.</summary>
        int GetLimitation(LicenseLimitationId id, GetLimitation_Flag flag = GetLimitation_Flag.getOnly_dontAdvertise_dontConsume);

        LicenseLimitationState GetLimitationState(LicenseLimitationId id);

        bool IsLimitationVisible(LicenseLimitationId id);

        bool GetApplicationState(EllemexApplicationId appId, EllemexApplicationVariant variant);

        string GetProductName();

        bool IsApplicationStartable(EllemexApplicationId appId);
    }

    /// <summary>
    /// The licence of this machine: none. Features stay visible (so they can be offered) but every
    /// limitation has no uses left, whatever flag is passed.
    /// </summary>
    public class ApplicationLicense : IApplicationLicense
    {
        public int GetLimitation(LicenseLimitationId id, GetLimitation_Flag flag = GetLimitation_Flag.getOnly_dontAdvertise_dontConsume)
        {
            return 0;
        }

        public LicenseLimitationState GetLimitationState(LicenseLimitationId id)
        {
            return LicenseLimitationState.LimitationState_NotLicensed;
        }

        public bool IsLimitationVisible(LicenseLimitationId id)
        {
            return true;
        }

        public bool GetApplicationState(EllemexApplicationId appId, EllemexApplicationVariant variant)
        {
            return false;
        }

        public string GetProductName()
        {
            return "Recode";
        }

        public bool IsApplicationStartable(EllemexApplicationId appId)
        {
            return false;
        }
    }

    /// <summary>Finds the maker's other applications; none of them is installed here.</summary>
    public class EllemexApplicationManager
    {
        public bool CheckAndDisplayApplication(EllemexApplicationId appId, IntPtr parentWindow)
        {
            return false;
        }
    }
}
