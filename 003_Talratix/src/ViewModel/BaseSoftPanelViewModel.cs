/*
 * Abstract base for soft-panel view models: it holds a change-notifying PVars reference and
 * requires subclasses to supply an advance-options flag plus async apply and command handlers that
 * report success as a bool.
 */
using System.Threading;
using System.Threading.Tasks;
using Talratix.Model;

namespace Talratix.ViewModel
{
    abstract class BaseSoftPanelViewModel : ConnectedViewModel
    {
        #region Properties

        public abstract bool EnableAdvanceOptions { get; set; }
        private SoftPanelViewModel pVars;
        public SoftPanelViewModel PVars
        {
            get
            {
                return pVars;
            }
            set
            {
                pVars = value;
                OnPropertyChanged(nameof(PVars));
            }
        }

        /// <summary>
        /// Enabled by default; subclasses may override it to disable the panel.
        /// </summary>
        public virtual bool SoftPanelEnabled
        {
            get
            {
                return true;
            }
        }

        public abstract Task<bool> HandleApplyAsync(VariableHolder holder, CancellationToken ctoken);
        public abstract Task<bool> ExecuteCommandAsync(CommandHolder holder, CancellationToken ctoken);


        #endregion
    }
}
