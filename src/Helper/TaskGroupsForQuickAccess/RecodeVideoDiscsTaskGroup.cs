/*
 * Builds the home screen's video-disc group with Blu-ray and DVD import tasks, each as a
 * disc-drive import plus a disc-folder import. Visibility and the licensed flag of each pair come
 * from the license limitation states, which are read fresh on every access to Tasks.
 */
using System;
using System.Windows.Media;
using System.Collections.Generic;
using Ellemex.Recode.Resources;
using Ellemex.Recode.Contracts;
using Ellemex.Recode.Helper.TaskGroupsForQuickAccess.TasksForRecodeVideoDiscs;
using Ellemex.License;
using Ellemex.Recode.CommonContracts;

namespace Ellemex.Recode.Helper.TaskGroupsForQuickAccess
{
    public class RecodeVideoDiscsTaskGroup : IHomeViewGroup
    {
        public string Title { get { return StringLoader.Load("idsVideoDiscsTitle"); } }
        public ImageSource Icon
        {
            get
            {
                return new System.Windows.Media.Imaging.BitmapImage(new System.Uri(@"/Resources/Icons/Icon_Video_CD_32x32.png", UriKind.Relative));
            }
        }

        public IEnumerable<IHomeViewTask> Tasks

        {
            get
            {
                // Tasks keep insertion order, so Blu-ray entries come before DVD entries.
                IList<IHomeViewTask> tasks = new List<IHomeViewTask>();

                // Import BD & BD Structure
                RecodeLimitationState existBDConsume = LicenseHelper.CheckLimitationState(LicenseLimitationId.RipDisc_ImportBRDisc, true);
                RecodeLimitationState existBDSturConsume = LicenseHelper.CheckLimitationState(LicenseLimitationId.RipDisc_ImportDVDBRStruct, true);
                // The Blu-ray pair appears only when neither the disc state nor the structure
                // state is NotAvailable, yet both tasks take their licensed flag from the disc
                // state alone.
                if (existBDConsume != RecodeLimitationState.NotAvailable && existBDSturConsume != RecodeLimitationState.NotAvailable)
                {
                    tasks.Add(new ImportBD(existBDConsume == RecodeLimitationState.NotLimited));
                    tasks.Add(new ImportBDStruct(existBDConsume == RecodeLimitationState.NotLimited));
                }

                // Import DVD & DVD Structure
                RecodeLimitationState existDVDConsume = LicenseHelper.CheckLimitationState(LicenseLimitationId.RipDisc_ImportDVD, true);
                // One DVD limitation state controls both DVD tasks: they are hidden when it is
                // NotAvailable and licensed only when it is NotLimited.
                if (existDVDConsume != RecodeLimitationState.NotAvailable)
                {
                    tasks.Add(new ImportDVD(existDVDConsume == RecodeLimitationState.NotLimited));
                    tasks.Add(new ImportDVDStruct(existDVDConsume == RecodeLimitationState.NotLimited));
                }


                return tasks;
            }
        }
    }
}
