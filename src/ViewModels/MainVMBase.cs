/*
 * Base of the view models of the main window's views (Home, the job lists, the players). MasterVM shows one
 * of them at a time and switches IsActive, which calls OnActivated / OnDeactivated (the player view models
 * are switched by their player views). A view model can show an overlay (OverlayIsActive, OverlayType),
 * names the licence limitations its jobs are created under, and takes part in closing and cancelling.
 */
using System;
using System.Windows;
using Ellemex.License;
using Ellemex.Recode.Helper;
using Ellemex.Recode.Resources;

namespace Ellemex.Recode.ViewModels
{
    public abstract class MainVMBase : ViewModelBase, IDisposable, IDefaultButtonFocus
    {
        protected const LicenseLimitationId CreateDVDVCDJobLimitationId = LicenseLimitationId.MMO_JOB_MANAGER_DVD_BD_BURN;
        protected const LicenseLimitationId CreateBDAVCHDLimitationId = LicenseLimitationId.MMO_JOB_MANAGER_DVD_BD_BURN;
        protected const LicenseLimitationId CreateAudioTranscodingJobLimitationId = LicenseLimitationId.MMO_JOB_MANAGER;
        protected const LicenseLimitationId BDJobRipping = LicenseLimitationId.LIM_BR_DirectRipping;

        public static readonly DependencyProperty OverlayIsActiveProperty = DependencyProperty.Register(
            "OverlayIsActive", typeof(bool), typeof(MainVMBase),
            new PropertyMetadata(false, (d, e) => ((MainVMBase)d).ReportPropertyChanged("OverlayIsActive")));

        private string _overlayType = string.Empty;
        private string _title = string.Empty;
        private bool _isActive;

        public event MoveFocusToDefaultButton MoveFocusToDefaultButtonEvent = delegate { };

        public bool OverlayIsActive
        {
            get { return (bool)GetValue(OverlayIsActiveProperty); }
            set { SetValue(OverlayIsActiveProperty, value); }
        }

        /// <summary>
        /// Which overlay is shown while OverlayIsActive; empty when none.
        /// </summary>
        public string OverlayType
        {
            get { return _overlayType; }
            set
            {
                _overlayType = value ?? string.Empty;
                ReportPropertyChanged("OverlayType");
            }
        }

        public virtual string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                ReportPropertyChanged("Title");
            }
        }

        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                if (_isActive == value)
                {
                    return;
                }
                _isActive = value;
                if (value)
                {
                    OnActivated();
                }
                else
                {
                    OnDeactivated();
                }
                ReportPropertyChanged("IsActive");
            }
        }

        protected virtual void OnActivated()
        {
        }

        protected virtual void OnDeactivated()
        {
        }

        public virtual void OnAppClosing()
        {
        }

        public virtual bool CanClose()
        {
            return true;
        }

        /// <summary>
        /// Asks whether the job being created may be discarded (unless that question was turned off or the
        /// program is closing); true lets the cancelling go on.
        /// </summary>
        public virtual bool Cancel()
        {
            if (Locator.Instance.MasterVM.IsAppClosing)
            {
                return true;
            }
            return RecodeMessageBox.ShowYesNo(StringLoader.Load("idsDlgMessageDiscardJob"), StringLoader.Load("idsDlgCaptionDiscardJob"),
                ref Locator.Options.Warnings.QuietDiscardJob);
        }

        /// <summary>
        /// Return in the view: asks the view to put the focus on its default button.
        /// </summary>
        public void FireMoveFocusToDefaultButtonEvent(object sender, EventArgs e)
        {
            MoveFocusToDefaultButtonEvent(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Nothing to release here; the view models that hold resources override it.
        /// </summary>
        protected virtual void Dispose(bool releaseManagedResources)
        {
        }
    }
}
