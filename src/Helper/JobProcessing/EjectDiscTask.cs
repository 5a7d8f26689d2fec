/*
 * Ejects the medium through the eject action of the burn helper's context, when a helper and a
 * context exist and the action can start. A failed eject is only logged as a warning, Start sets
 * no task state, and Stop does nothing.
 */
using System;
using Ellemex.Framework.Burn.ViewModel;
using Ellemex.Framework.Toolkit;
using Ellemex.Recode.Helper;
using Ellemex.Recode.JobManager;
using Ellemex.Recode.Resources;
using Ellemex.Recode.UtilityClasses;
using BurnAPILib;

namespace Ellemex.Recode.Helper.JobProcessing
{
    /// <summary>
    /// Ejects the disc from the recorder after burning.
    /// </summary>
    internal class EjectDiscTask : RecodeTask
    {
        private BurnHelper _burnHelper;

        public EjectDiscTask(BurnHelper burnHelper)
            : base(0)
        {
            _burnHelper = burnHelper;
        }

        public override void Start()
        {
            BurnContext burnContext;
            // The context is read once into a local, so the same instance is both checked and
            // used.
            if ((_burnHelper != null) && ((burnContext = _burnHelper.BurnContext) != null))
            {
                if (burnContext.Actions.Eject.CanStart)
                {
                    try
                    {
                        burnContext.Actions.Eject.Start();
                    }
                    catch (Exception)
                    {
                        Logger.Warn("Failed to eject the optical media!");
                    }
                }
            }
        }

        public override void Stop()
        {
            
        }
    }
}
